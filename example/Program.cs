// The start: does the host's part around the plug-in (BepInEx's loader, the game, the player's keys and
// clicks) and reads the player's actions from standard input, one a line, stepping two frames after each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using HG;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    public class Game
    {
        private readonly TextWriter output;
        /// <summary>
        /// Clickables in the order the last show printed them, with "#n" meaning entry n-1. Only
        /// the next show clears the list, so some entries may have been destroyed since.
        /// </summary>
        private readonly List<IPointerClickHandler> numbered = new List<IPointerClickHandler>();
        /// <summary>
        /// Set when its Addressables load completes, which happens at the constructor's own frame
        /// step, so it is ready before the first command.
        /// </summary>
        private GameObject commandPickerPanel;
        public readonly GameObject plugin;
        public readonly HUD hud;

        /// <summary>Loads the plug-in as BepInEx does, starts a run and makes the HUD.</summary>
        public Game(string gameFolder, TextWriter output)
        {
            this.output = output;
            // Set before the plug-in is added, because its Awake binds config through Config,
            // whose file is ConfigPath plus the GUID, such as
            // <gameFolder>/BepInEx/config/CommandQueue.cfg.
            Paths.GameRootPath = gameFolder;
            Paths.ConfigPath = Path.Combine(gameFolder, "BepInEx", "config");
            RoR2Application.isInSinglePlayer = true;
            PauseStopController.instance = new PauseStopController();
            plugin = new GameObject("BepInEx_Manager");
            // AddComponent runs the plug-in's Awake at once, so its hooks are in place before the
            // run and the HUD are made.
            plugin.AddComponent<CommandQueue.CommandQueue>();
            Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Command/CommandPickerPanel.prefab").Completed += h => commandPickerPanel = h.Result;
            Run.Begin();
            hud = Object.Instantiate(LegacyResourcesAPI.Load<GameObject>("Prefabs/HUDSimple"), null).GetComponent<HUD>();
            Host.Step();
        }

        public void Do(string line)
        {
            var ctrl = line.StartsWith("ctrl ");
            // Splits into at most two parts, so the argument keeps its spaces: "ctrl click Moon
            // Glass" gives ctrl true, command "click" and argument "Moon Glass". Only click uses
            // ctrl.
            var words = (ctrl ? line.Substring(5) : line).Split(' ', 2);
            var argument = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "tab":
                    // Holding Tab opens the scoreboard at the HUD's next LateUpdate. Its first
                    // activation wakes the ScoreboardController, which runs the scoreboard hooks.
                    Host.HeldKeys.Add(KeyCode.Tab);
                    break;
                case "untab":
                    Host.HeldKeys.Remove(KeyCode.Tab);
                    break;
                case "click":
                    Click(argument, ctrl);
                    break;
                case "type":
                    // FirstOrDefault(i => i) uses Unity's bool test to skip the objects that have
                    // no input field.
                    var input = Visible().Select(v => v.go.GetComponent<TMP_InputField>()).FirstOrDefault(i => i);
                    if (input)
                        input.text = argument;
                    else
                        output.WriteLine("no input field");
                    break;
                case "cube":
                    // Throws on an unknown name. A number also parses, so "cube 20" reaches the
                    // tier that has no enum name.
                    Cube((ItemTier)Enum.Parse(typeof(ItemTier), argument));
                    break;
                case "run":
                    Run.Begin();
                    break;
                case "show":
                    Show();
                    break;
                case "unload":
                    // Unity's Destroy is deferred, so the plug-in's OnDestroy runs during the two
                    // steps below.
                    Object.Destroy(plugin);
                    break;
                default:
                    output.WriteLine($"unknown: {line}");
                    break;
            }
            // Two frames: what the UI starts in one frame, such as a page re-applied on opening, ends in the next.
            Host.Step();
            Host.Step();
        }

        /// <summary>Active objects, depth first, none under a CanvasGroup of alpha 0.</summary>
        private IEnumerable<(GameObject go, int depth)> Visible()
        {
            // Roots are RectTransforms without a parent, so only UI trees are listed, in the order
            // FindObjectsOfType gives them.
            return Object.FindObjectsOfType<RectTransform>().Where(t => !t.parent).SelectMany(t => Visible(t.gameObject, 0));
        }

        private static IEnumerable<(GameObject go, int depth)> Visible(GameObject go, int depth)
        {
            // Stopping before the children hides the whole subtree, which is why checking
            // activeSelf is enough here.
            if (!go.activeSelf || go.TryGetComponent<CanvasGroup>(out var group) && group.alpha == 0f)
                yield break;
            yield return (go, depth);
            foreach (Transform child in go.transform)
                foreach (var visible in Visible(child.gameObject, depth + 1))
                    yield return visible;
        }

        private static string Label(GameObject go) => go.GetComponentInChildren<TMP_Text>()?.text;

        private static string TooltipTitle(GameObject go) =>
            go.TryGetComponent<TooltipProvider>(out var tooltip) && tooltip.enabled ? tooltip.titleText : null;

        private void Show()
        {
            if (PauseStopController.instance.isPaused)
                output.WriteLine("[paused]");
            numbered.Clear();
            foreach (var (go, depth) in Visible())
            {
                var line = new string(' ', depth * 2) + go.name;
                if (go.TryGetComponent<TMP_Text>(out var text) && text.enabled && text.text.Length > 0)
                    line += $" \"{text.text}\"";
                if (!string.IsNullOrEmpty(TooltipTitle(go)))
                    line += $" ({TooltipTitle(go)})";
                if (go.TryGetComponent<IPointerClickHandler>(out var clickable))
                {
                    numbered.Add(clickable);
                    // Numbers start at 1 in print order. A disabled Selectable still gets a number
                    // and can still be clicked by it.
                    line += $" #{numbered.Count}";
                    if (clickable is Selectable selectable && !selectable.interactable)
                        line += " [disabled]";
                }
                output.WriteLine(line);
            }
        }

        private void Click(string target, bool ctrl)
        {
            IPointerClickHandler clickable;
            if (target.StartsWith("#"))
                clickable = numbered.ElementAtOrDefault(int.Parse(target.Substring(1)) - 1);
            else
                clickable = Visible().Select(v => v.go.GetComponent<Button>())
                    .FirstOrDefault(b => b && b.interactable && (Label(b.gameObject) == target || TooltipTitle(b.gameObject) == target));
            // An entry destroyed since the show is not a null reference, yet Unity's bool test on
            // it is false.
            if (clickable == null || clickable is Object obj && !obj)
            {
                output.WriteLine($"no button {target}");
                return;
            }
            if (ctrl)
                Host.HeldKeys.Add(KeyCode.LeftControl);
            clickable.OnPointerClick(new PointerEventData());
            // Released either way, so Ctrl never stays held past one click.
            Host.HeldKeys.Remove(KeyCode.LeftControl);
        }

        /// <summary>A command essence of the tier opens for the player.</summary>
        private void Cube(ItemTier tier)
        {
            var cube = new GameObject("CommandCube");
            var picker = cube.AddComponent<PickupPickerController>();
            picker.panelPrefab = commandPickerPanel;
            // Every item of the tier, each marked available as the run says: "cube Tier1" offers
            // Syringe, Lens and Bandage, with Bandage unavailable.
            picker.options = ItemCatalog.allItemDefs.Where(item => item.tier == tier)
                .Select(item => PickupCatalog.FindPickupIndex(item.itemIndex))
                .Select(pickup => new PickupPickerController.Option { pickupIndex = pickup, available = Run.instance.IsPickupAvailable(pickup) })
                .ToArray();
            picker.onPickupSelected += pickup => output.WriteLine($"picked {Language.GetString(PickupCatalog.GetPickupDef(pickup).nameToken)}");
            // Goes through the OnDisplayBegin hooks. A panel exists afterwards only if the chain
            // reached the controller's own OnDisplayBegin.
            picker.Interact();
            if (picker.panelInstance)
            {
                output.WriteLine("picker opened");
                Object.Destroy(picker.panelInstance);
            }
            Object.Destroy(cube);
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var game = new Game(args[0], Console.Out);
            string line;
            // Lines are trimmed, so a blank line becomes an unknown command, which still steps two
            // frames.
            while ((line = Console.ReadLine()) != null)
                game.Do(line.Trim());
        }
    }
}

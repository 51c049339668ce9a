/*
 * Sits on the scoreboard and turns it into a three-page panel: the scoreboard's own children move
 * into a wrapper, two page roots sit beside it, and a top bar of three buttons switches between
 * them. Awake collects references and prefabs, and OnEnable builds the UI through RebuildUI,
 * retrying each frame until UIFactory is ready. Showing a page other than the scoreboard can pause
 * a single-player game. LateUpdate widens the scoreboard to match the item bar and grows the top
 * bar when the buttons need more height. OnDestroy puts the children back and restores the
 * scoreboard's size.
 */
using System.Collections;
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using RoR2.UI.SkinControllers;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace CommandQueue.UI
{
    internal class UIManager : MonoBehaviour
    {
        private enum Page
        {
            Queue,
            Scoreboard,
            Saves
        }

        /// <summary>
        /// Static, so the chosen page carries over to every later instance and rebuild; it starts
        /// on the scoreboard.
        /// </summary>
        private static Page displayedPage = Page.Scoreboard;

        private GameObject itemIconPrefab;
        private ItemInventoryDisplay itemInventoryDisplayPrefab;
        private ScoreboardController scoreboard;

        private GameObject container;
        private CanvasGroup containerGroup;
        private GameObject queueContainer;
        private GameObject saveLoadContainer;
        private UIFactory.ButtonWrapper scoreboardButton;
        private UIFactory.ButtonWrapper queueButton;
        private UIFactory.ButtonWrapper saveLoadButton;
        private QueuePage queuePage;
        private SavesPage savesPage;
        private readonly List<GameObject> topButtons = new List<GameObject>();
        /// <summary>
        /// Reused buffer for GetWorldCorners in LateUpdate, so no array is allocated each frame.
        /// </summary>
        private readonly Vector3[] corners = new Vector3[4];
        /// <summary>
        /// True only while the current pause was started by UpdatePause, so leaving a page never
        /// lifts a pause begun elsewhere.
        /// </summary>
        private bool pausedByUs;
        private HUD hud;
        private RectTransform scoreboardTransform;

        /// <summary>
        /// Normalized height where the top bar starts: the pages span 0 to 0.93 of the scoreboard's
        /// height and the buttons span the remaining top 7%.
        /// </summary>
        private const float TopBarStart = 0.93f;
        private float minTopBarHeight;
        /// <summary>
        /// Offset by which the pages are pushed down and the buttons are stretched down; -1 means
        /// no offset has been applied yet.
        /// </summary>
        private float topBarExtraHeight;
        private bool scoreboardLaidOutByHudMod;

        /// <summary>
        /// Saved before the first width change; null means the scoreboard has not been resized, so
        /// RestoreScoreboardSize does nothing.
        /// </summary>
        private Vector2? originalOffsetMin;
        private Vector2? originalOffsetMax;

        private void ShowPage(Page page)
        {
            displayedPage = page;
            ApplyDisplayedPage();
            // Only an explicit switch refreshes the saves page; ApplyDisplayedPage alone does not.
            if (page == Page.Saves)
            {
                savesPage?.Refresh();
            }
        }

        private void ApplyDisplayedPage()
        {
            if (container && queueContainer && saveLoadContainer)
            {
                var showScoreboard = displayedPage == Page.Scoreboard;
                // The wrapped scoreboard is hidden through alpha and raycast blocking rather than
                // SetActive, so its objects stay active while another page is shown.
                containerGroup.alpha = showScoreboard ? 1 : 0;
                containerGroup.interactable = showScoreboard;
                containerGroup.blocksRaycasts = showScoreboard;
                queueContainer.SetActive(displayedPage == Page.Queue);
                saveLoadContainer.SetActive(displayedPage == Page.Saves);
            }

            // Buttons are marked even when the containers are missing.
            UIFactory.MarkButton(queueButton, displayedPage == Page.Queue);
            UIFactory.MarkButton(scoreboardButton, displayedPage == Page.Scoreboard);
            UIFactory.MarkButton(saveLoadButton, displayedPage == Page.Saves);

            if (displayedPage == Page.Queue)
            {
                queuePage?.RefreshSelection();
            }

            UpdatePause();
        }

        private void UpdatePause()
        {
            var controller = PauseStopController.instance;
            if (!controller)
            {
                return;
            }

            // Pausing needs solo play, the config option, this component to be active and enabled,
            // and a page other than the scoreboard.
            var shouldPause = RoR2Application.isInSinglePlayer &&
                              !RoR2Application.isInLocalMultiPlayer &&
                              ModConfig.pauseWhileOpen.Value &&
                              isActiveAndEnabled &&
                              displayedPage != Page.Scoreboard;

            // If the game is already paused by something else, pausedByUs stays false, and that
            // pause is later left alone.
            if (shouldPause && !controller.isPaused)
            {
                controller.Pause(true);
                pausedByUs = true;
            }
            else if (!shouldPause && pausedByUs)
            {
                if (controller.isPaused)
                {
                    controller.Pause(false);
                }

                pausedByUs = false;
            }
        }

        private void DestroyUI()
        {
            // SavesPage has no teardown call; its objects are removed when saveLoadContainer is
            // destroyed below.
            queuePage?.Destroy();
            queuePage = null;
            savesPage = null;

            foreach (var button in topButtons)
            {
                if (button)
                {
                    Destroy(button);
                }
            }

            topButtons.Clear();

            if (container != null)
            {
                // Moves the original scoreboard children back out of the wrapper before it is
                // destroyed, so they are not destroyed with it.
                ReparentChildren(scoreboard.GetComponent<RectTransform>(), container.transform);
                Destroy(container);
                Destroy(queueContainer);
                Destroy(saveLoadContainer);
                container = null;
            }
        }

        private static void ReparentChildren(Transform dest, Transform source)
        {
            var children = new List<Transform>();
            foreach (Transform child in source)
            {
                // Leaves dest out, so moving a parent's children into one of its own children
                // never parents dest to itself.
                if (child != dest)
                {
                    children.Add(child);
                }
            }

            foreach (var child in children)
            {
                // worldPositionStays is false, so each child keeps its local position and anchors
                // under the new parent.
                child.SetParent(dest, false);
            }
        }

        private RectTransform CreatePageRoot(string name, Transform parent)
        {
            var rectTransform = UIFactory.CreateRect(parent, name);
            UIFactory.SetAnchors(rectTransform, 0, 0, 1, TopBarStart);
            IgnoreScoreboardLayout(rectTransform);
            rectTransform.gameObject.SetActive(false);
            return rectTransform;
        }

        /// <summary>
        /// ignoreLayout stops the scoreboard's layout group from positioning the added objects, so
        /// their own anchors decide where they sit.
        /// </summary>
        private static void IgnoreScoreboardLayout(Component component)
        {
            if (!component.TryGetComponent<LayoutElement>(out var layout))
            {
                layout = component.gameObject.AddComponent<LayoutElement>();
            }

            layout.ignoreLayout = true;
        }

        private static void CopyLayout(HorizontalOrVerticalLayoutGroup source, GameObject target)
        {
            HorizontalOrVerticalLayoutGroup group = source is VerticalLayoutGroup
                ? target.AddComponent<VerticalLayoutGroup>()
                : target.AddComponent<HorizontalLayoutGroup>();
            // A new RectOffset is built so the target does not share the source's padding object.
            group.padding = new RectOffset(
                source.padding.left,
                source.padding.right,
                source.padding.top,
                source.padding.bottom);
            group.spacing = source.spacing;
            group.childAlignment = source.childAlignment;
            group.childControlWidth = source.childControlWidth;
            group.childControlHeight = source.childControlHeight;
            group.childForceExpandWidth = source.childForceExpandWidth;
            group.childForceExpandHeight = source.childForceExpandHeight;
            group.childScaleWidth = source.childScaleWidth;
            group.childScaleHeight = source.childScaleHeight;
            group.reverseArrangement = source.reverseArrangement;
        }

        public void RebuildUI()
        {
            // Teardown comes first, so repeated calls never stack wrappers or buttons.
            DestroyUI();

            if (!gameObject.activeSelf || !UIFactory.TryInit())
            {
                return;
            }

            var origTransform = scoreboard.GetComponent<RectTransform>();

            // We keep a new object "container" to manage layout and to clean up.
            container = new GameObject("CommandQueueScoreboardWrapper", typeof(RectTransform));
            var containerTransform = container.GetComponent<RectTransform>();
            containerTransform.SetParent(origTransform, false);
            UIFactory.SetAnchors(containerTransform, 0, 0, 1, TopBarStart);
            IgnoreScoreboardLayout(containerTransform);

            // The wrapper copies the scoreboard's layout group so the moved children are arranged
            // as before.
            if (origTransform.TryGetComponent<HorizontalOrVerticalLayoutGroup>(out var originalLayout))
            {
                CopyLayout(originalLayout, container);
            }

            containerGroup = container.AddComponent<CanvasGroup>();

            // Runs after the wrapper is parented to the scoreboard and skips it, but before the
            // page roots and buttons exist, so only the original children go into the wrapper.
            ReparentChildren(containerTransform, origTransform);

            var queueRoot = CreatePageRoot("CommandQueueContainer", origTransform);
            queueContainer = queueRoot.gameObject;
            queuePage = new QueuePage(queueRoot, itemIconPrefab, itemInventoryDisplayPrefab);

            var saveLoadRoot = CreatePageRoot("SaveLoadContainer", origTransform);
            saveLoadContainer = saveLoadRoot.gameObject;
            savesPage = new SavesPage(saveLoadRoot);

            // The three buttons split the top bar into thirds by anchor.
            scoreboardButton = CreateTopButton(origTransform, "Scoreboard", 0f, 0.333f, Page.Scoreboard);
            queueButton = CreateTopButton(origTransform, "Command Queue", 0.333f, 0.667f, Page.Queue);
            saveLoadButton = CreateTopButton(origTransform, "Saves", 0.667f, 1, Page.Saves);

            var buttonSkin = scoreboardButton.gameObject.GetComponent<ButtonSkinController>();
            // Without a button skin the minimum is 0, so the top bar never grows.
            minTopBarHeight = buttonSkin && buttonSkin.skinData
                ? buttonSkin.skinData.buttonStyle.recommendedHeight
                : 0f;
            // -1 cannot be within 0.5 of any extra value, which is at least 0, so the next call
            // always applies offsets.
            topBarExtraHeight = -1f;
            UpdateTopBarHeight();

            ApplyDisplayedPage();
            // The page state is applied once more a frame later as well.
            StartCoroutine(ApplyNextFrame());
        }

        private IEnumerator ApplyNextFrame()
        {
            yield return null;
            ApplyDisplayedPage();
        }

        public void Awake()
        {
            if (!CommandQueue.IsLoaded)
            {
                // Without the loaded plugin, the component removes itself before any hooks or
                // references are set up.
                Destroy(this);
                return;
            }

            scoreboard = GetComponent<ScoreboardController>();
            scoreboardTransform = (RectTransform)scoreboard.transform;
            // The implicit bool conversion is true when the scoreboard has any LayoutGroup; width
            // matching is then skipped.
            scoreboardLaidOutByHudMod = scoreboard.GetComponent<LayoutGroup>();
            hud = GetComponentInParent<HUD>();
            itemInventoryDisplayPrefab = scoreboard.stripPrefab.GetComponent<ScoreboardStrip>().itemInventoryDisplay;

            // The item icon prefab is taken from the HUDSimple prefab's inventory display.
            var orig = LegacyResourcesAPI.Load<GameObject>("Prefabs/HUDSimple").GetComponent<HUD>();
            itemIconPrefab = orig.itemInventoryDisplay.itemIconPrefab;
            CommandQueue.PluginUnloaded += HandlePluginUnloaded;
        }

        private void HandlePluginUnloaded()
        {
            // DestroyImmediate runs OnDestroy at once, so the UI is torn down and the scoreboard
            // restored during the unload call.
            DestroyImmediate(this);
        }

        private void OnDestroy()
        {
            CommandQueue.PluginUnloaded -= HandlePluginUnloaded;
            DestroyUI();
            RestoreScoreboardSize();
        }

        private void LateUpdate()
        {
            UpdateTopBarHeight();

            // With width matching off or a layout group present, any saved offsets are put back
            // each frame; once restored this is a no-op.
            if (!ModConfig.matchItemBarWidth.Value || scoreboardLaidOutByHudMod)
            {
                RestoreScoreboardSize();
                return;
            }

            var barTransform = hud && hud.itemInventoryDisplay
                ? hud.itemInventoryDisplay.transform as RectTransform
                : null;
            var parentRect = scoreboardTransform.parent as RectTransform;
            if (!barTransform || !parentRect || !barTransform.gameObject.activeInHierarchy)
            {
                return;
            }

            barTransform.GetWorldCorners(corners);
            // corners[0] is bottom-left and corners[2] is top-right; both are converted into the
            // parent's local space so they compare with its rect.
            var barLeft = parentRect.InverseTransformPoint(corners[0]).x;
            var barRight = parentRect.InverseTransformPoint(corners[2]).x;
            // An item bar narrower than 400 units leaves the scoreboard unchanged.
            if (barRight - barLeft < 400)
            {
                return;
            }

            if (!originalOffsetMin.HasValue)
            {
                originalOffsetMin = scoreboardTransform.offsetMin;
                originalOffsetMax = scoreboardTransform.offsetMax;
            }

            var rect = parentRect.rect;
            var offsetMin = scoreboardTransform.offsetMin;
            var offsetMax = scoreboardTransform.offsetMax;
            // offsetMin.x is the edge's distance from its anchor point: with parent xMin -960,
            // width 1920 and anchorMin.x 0.25, the anchor sits at -480, so barLeft -600 gives
            // -120.
            offsetMin.x = barLeft - (rect.xMin + rect.width * scoreboardTransform.anchorMin.x);
            offsetMax.x = barRight - (rect.xMin + rect.width * scoreboardTransform.anchorMax.x);

            // A squared distance of 0.25 is 0.5 units, so sub-pixel differences do not cause an
            // assignment every frame.
            if ((offsetMin - scoreboardTransform.offsetMin).sqrMagnitude > .25f ||
                (offsetMax - scoreboardTransform.offsetMax).sqrMagnitude > .25f)
            {
                scoreboardTransform.offsetMin = offsetMin;
                scoreboardTransform.offsetMax = offsetMax;
            }
        }

        private void UpdateTopBarHeight()
        {
            if (container == null)
            {
                return;
            }

            // Example: a scoreboard 500 units tall leaves a 35-unit bar; with a recommended button
            // height of 48, extra is 13.
            var inventoryTextHeight = scoreboardTransform.rect.height * (1 - TopBarStart);
            var extra = Mathf.Max(0, minTopBarHeight - inventoryTextHeight);
            if (Mathf.Abs(extra - topBarExtraHeight) < .5f)
            {
                return;
            }

            topBarExtraHeight = extra;
            // The pages' tops move down by extra and the buttons' bottoms move down by the same
            // amount, so the bar grows downward into the page area.
            foreach (var page in new[] { container, queueContainer, saveLoadContainer })
            {
                var rect = (RectTransform)page.transform;
                rect.offsetMax = new Vector2(rect.offsetMax.x, -extra);
            }

            foreach (var button in topButtons)
            {
                var rect = (RectTransform)button.transform;
                rect.offsetMin = new Vector2(rect.offsetMin.x, -extra);
            }
        }

        private void RestoreScoreboardSize()
        {
            if (!originalOffsetMin.HasValue || !scoreboardTransform)
            {
                return;
            }

            scoreboardTransform.offsetMin = originalOffsetMin.Value;
            scoreboardTransform.offsetMax = originalOffsetMax.Value;
            originalOffsetMin = null;
            originalOffsetMax = null;
        }

        private void OnEnable()
        {
            // Without built UI, a rebuild is attempted; otherwise the page state is applied again
            // on the next frame.
            if (container == null)
            {
                TryRebuild();
            }
            else
            {
                StartCoroutine(ApplyNextFrame());
            }
        }

        private void OnDisable()
        {
            // isActiveAndEnabled is already false during OnDisable, so this lifts a pause started
            // here; pausedByUs is then cleared in every case.
            UpdatePause();
            pausedByUs = false;
        }

        private void TryRebuild()
        {
            if (UIFactory.TryInit())
            {
                RebuildUI();
                return;
            }

            // Retries once per frame, stopping when the component is disabled or a UI already
            // exists.
            StartCoroutine(RetryRoutine());

            IEnumerator<object> RetryRoutine()
            {
                yield return null;
                if (isActiveAndEnabled && container == null)
                {
                    TryRebuild();
                }
            }
        }

        private UIFactory.ButtonWrapper CreateTopButton(RectTransform origTransform, string text, float xMin, float xMax, Page page)
        {
            // Each button's callback captures its own page value.
            var button = UIFactory.CreateButton(
                origTransform,
                text,
                () => ShowPage(page));
            UIFactory.SetAnchors(button.rectTransform, xMin, TopBarStart, xMax, 1);
            IgnoreScoreboardLayout(button.rectTransform);
            topButtons.Add(button.gameObject);
            return button;
        }
    }
}

/*
 * Sets the plug-in up and takes it down. Awake binds the config, fills the tier data, turns the
 * queue on, hooks every scoreboard's Awake to add a UIManager, turns the HUD preview on and starts
 * loading the command picker panel. OnDestroy turns the preview, the hook and the queue off, most
 * recent first, releases the load and raises PluginUnloaded last, so IsLoaded is true only in
 * between.
 */
using System;
using BepInEx;
using CommandQueue.Features;
using CommandQueue.UI;
using RoR2.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace CommandQueue
{
    [BepInPlugin(GUID, "CommandQueue", "1.0.0")]
    public class CommandQueue : BaseUnityPlugin
    {
        /// <summary>
        /// GUID also names the config file, CommandQueue.cfg, under the config path.
        /// </summary>
        public const string GUID = "CommandQueue";

        public static bool IsLoaded { get; private set; }

        /// <summary>Raised from OnDestroy, after everything else the plug-in set up is undone.</summary>
        public static event Action PluginUnloaded;

        /// <summary>The command essence's picker panel; null until its load finishes.</summary>
        public static GameObject CommandUIPrefab { get; private set; }

        private AsyncOperationHandle<GameObject> commandUIHandle;

        private void Awake()
        {
            ModConfig.Init(Config);
            TierInfo.Init();
            QueueManager.Enable();
            On.RoR2.UI.ScoreboardController.Awake += ScoreboardController_Awake;
            QueuePreviewHud.Enable();
            commandUIHandle = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Command/CommandPickerPanel.prefab");
            commandUIHandle.Completed += handle => CommandUIPrefab = handle.Result;
            IsLoaded = true;
        }

        private void OnDestroy()
        {
            IsLoaded = false;
            QueuePreviewHud.Disable();
            On.RoR2.UI.ScoreboardController.Awake -= ScoreboardController_Awake;
            QueueManager.Disable();
            Addressables.Release(commandUIHandle);
            CommandUIPrefab = null;
            PluginUnloaded?.Invoke();
        }

        private static void ScoreboardController_Awake(On.RoR2.UI.ScoreboardController.orig_Awake orig, ScoreboardController self)
        {
            // The scoreboard's own Awake runs first, so the UIManager is added to a scoreboard
            // that has already set itself up.
            orig(self);
            self.gameObject.AddComponent<UIManager>();
        }
    }
}

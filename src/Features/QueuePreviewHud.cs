/*
 * Keeps exactly one QueuePreviewHost on each HUD while enabled. Enable hooks HUD.Awake so HUDs
 * created later get a host, and it also attaches hosts to the HUDs already active in the scene.
 * Disable removes the hook and destroys every host, including hosts on inactive objects. The
 * enabled flag makes repeated Enable or Disable calls do nothing.
 */
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace CommandQueue.Features
{
    internal static class QueuePreviewHud
    {
        private static bool enabled;

        public static void Enable()
        {
            if (enabled)
            {
                return;
            }

            enabled = true;
            On.RoR2.UI.HUD.Awake += HUD_Awake;
            foreach (var hud in Object.FindObjectsOfType<HUD>())
            {
                Attach(hud);
            }
        }

        public static void Disable()
        {
            if (!enabled)
            {
                return;
            }

            enabled = false;
            On.RoR2.UI.HUD.Awake -= HUD_Awake;

            foreach (var host in Object.FindObjectsOfType<QueuePreviewHost>(true))
            {
                Object.Destroy(host);
            }
        }

        /// <summary>
        /// The HUD's own Awake runs first, so the host is added to a HUD that has finished its own
        /// setup.
        /// </summary>
        private static void HUD_Awake(On.RoR2.UI.HUD.orig_Awake orig, HUD self)
        {
            orig(self);
            Attach(self);
        }

        private static void Attach(HUD hud)
        {
            // Skips HUDs that already carry a host, so Enable followed by a later Awake never adds
            // a second host.
            if (!hud.GetComponent<QueuePreviewHost>())
            {
                var host = hud.gameObject.AddComponent<QueuePreviewHost>();
                host.hud = hud;
            }
        }
    }
}

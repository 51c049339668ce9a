// Stand-in for the MMHOOK hook events (namespace On.*), not MMHOOK: each event wraps a method of the
// stand-in game; the hook added last runs first and calls the one before it through orig.
using System.Collections.Generic;

namespace On.RoR2.UI
{
    public static class HUD
    {
        public delegate void orig_Awake(global::RoR2.UI.HUD self);

        public delegate void hook_Awake(orig_Awake orig, global::RoR2.UI.HUD self);

        private static readonly List<hook_Awake> hooks = new List<hook_Awake>();

        public static event hook_Awake Awake { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void Run(global::RoR2.UI.HUD self, orig_Awake orig)
        {
            foreach (var hook in hooks.ToArray())
            {
                var inner = orig;
                orig = s => hook(inner, s);
            }
            orig(self);
        }
    }

    public static class ScoreboardController
    {
        public delegate void orig_Awake(global::RoR2.UI.ScoreboardController self);

        public delegate void hook_Awake(orig_Awake orig, global::RoR2.UI.ScoreboardController self);

        private static readonly List<hook_Awake> hooks = new List<hook_Awake>();

        public static event hook_Awake Awake { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void Run(global::RoR2.UI.ScoreboardController self, orig_Awake orig)
        {
            foreach (var hook in hooks.ToArray())
            {
                var inner = orig;
                orig = s => hook(inner, s);
            }
            orig(self);
        }
    }
}

namespace On.RoR2
{
    public static class PickupPickerController
    {
        public delegate void orig_OnDisplayBegin(global::RoR2.PickupPickerController self);

        public delegate void hook_OnDisplayBegin(orig_OnDisplayBegin orig, global::RoR2.PickupPickerController self);

        private static readonly List<hook_OnDisplayBegin> hooks = new List<hook_OnDisplayBegin>();

        public static event hook_OnDisplayBegin OnDisplayBegin { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void Run(global::RoR2.PickupPickerController self, orig_OnDisplayBegin orig)
        {
            foreach (var hook in hooks.ToArray())
            {
                var inner = orig;
                orig = s => hook(inner, s);
            }
            orig(self);
        }
    }
}

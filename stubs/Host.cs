// Stand-in host's controls (namespace HG), not the game's: what the host program does to the stand-in
// engine, stepping a frame and holding keys.
using System.Collections.Generic;
using UnityEngine;

namespace HG
{
    public static class Host
    {
        /// <summary>The keys the player holds; Input.GetKey answers from these.</summary>
        public static readonly HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();

        /// <summary>One frame: pending Addressables loads finish, coroutines step, LateUpdate runs, then
        /// the objects given to Destroy go.</summary>
        public static void Step() => Engine.Step();
    }
}

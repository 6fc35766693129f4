// Stand-in for the game's generated hook events (On.RoR2.UI): hooks around HUD.Awake; later hooks wrap earlier ones.
using System.Collections.Generic;

namespace On.RoR2.UI
{
    public static class HUD
    {
        public delegate void orig_Awake(global::RoR2.UI.HUD self);
        public delegate void hook_Awake(orig_Awake orig, global::RoR2.UI.HUD self);
        private static readonly List<hook_Awake> awake = new List<hook_Awake>();
        public static event hook_Awake Awake { add => awake.Add(value); remove => awake.Remove(value); }

        internal static void CallAwake(global::RoR2.UI.HUD self, orig_Awake original)
        {
            var call = original;
            foreach (var hook in awake) { var next = call; var h = hook; call = s => h(next, s); }
            call(self);
        }
    }
}

namespace On.RoR2.UI.MainMenu
{
    // Hooks of the main menu (none used; the namespace is imported).
    public static class MainMenuController { }
}

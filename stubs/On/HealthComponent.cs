// Stand-in for the game's hook events (On.RoR2.*, made by its hook generator): hooks wrapped around HealthComponent's methods.
using System.Collections.Generic;

namespace On.RoR2
{
    public static class HealthComponent
    {
        public delegate void orig_TakeDamageProcess(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamageProcess(orig_TakeDamageProcess orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        static readonly List<hook_TakeDamageProcess> takeDamageProcess = new List<hook_TakeDamageProcess>();
        public static event hook_TakeDamageProcess TakeDamageProcess { add => takeDamageProcess.Add(value); remove => takeDamageProcess.Remove(value); }

        // The hook added last runs first; each one's orig calls the one added before it, the first calls the game's own method.
        internal static void CallTakeDamageProcess(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo, orig_TakeDamageProcess original)
        {
            orig_TakeDamageProcess chain = original;
            foreach (var hook in takeDamageProcess.ToArray()) { var inner = chain; var h = hook; chain = (s, d) => h(inner, s, d); }
            chain(self, damageInfo);
        }
    }
}

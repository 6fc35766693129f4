using System.Collections.Generic;
using RoR2;

namespace SasukeMangekyouMod.Forms
{
    // The Susanoo unlock: Mithrix defeated in a run in which this user's gauge never hit 0.
    public static class FormUnlock
    {
        // Masters live for one run, so a new run starts clean.
        internal static readonly HashSet<CharacterMaster> emptied = new HashSet<CharacterMaster>();

        public static bool Met(DamageReport report, NetworkUser networkUser) =>
            report.victimBodyIndex == BodyCatalog.FindBodyIndex("BrotherHurtBody") && networkUser && networkUser.master && !emptied.Contains(networkUser.master);
    }
}

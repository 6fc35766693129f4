/*
 * Registers all fourteen of the survivor's entity state types with the content module in one pass.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou {
    public static class SasukeStates {
        /// <summary>
        /// A state class missing from this list is never passed to Content.AddEntityState, so any
        /// new state class needs its own line here.
        /// </summary>
        public static void Init() {
            Content.AddEntityState(typeof(SasukeMain));
            Content.AddEntityState(typeof(SasukeIntro));
            Content.AddEntityState(typeof(SasukePrimary));
            Content.AddEntityState(typeof(Kusanagi));
            Content.AddEntityState(typeof(AirSlash));
            Content.AddEntityState(typeof(LightningDive));
            Content.AddEntityState(typeof(ChidoriCharge));
            Content.AddEntityState(typeof(ChidoriDash));
            Content.AddEntityState(typeof(EntonCharge));
            Content.AddEntityState(typeof(EntonRelease));
            Content.AddEntityState(typeof(Shunshin));
            Content.AddEntityState(typeof(ChidoriNagashi));
            Content.AddEntityState(typeof(AmaterasuCast));
            Content.AddEntityState(typeof(AmaterasuIgnite));
        }
    }
}

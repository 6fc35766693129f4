/*
 * Registers every entity state class the character uses with the mod's Content module. This lets
 * the skill and body setup refer to them, from the main and intro states to each skill's states.
 */
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou
{
    public static class SasukeStates
    {
        /// <summary>
        /// A state class left out of this list is not registered through this method.
        /// </summary>
        public static void Init()
        {
            Content.AddEntityState(typeof(SasukeMain));
            Content.AddEntityState(typeof(SasukeIntro));
            Content.AddEntityState(typeof(SasukePrimary));
            Content.AddEntityState(typeof(Kusanagi));
            Content.AddEntityState(typeof(AirSlash));
            Content.AddEntityState(typeof(LightningDive));
            Content.AddEntityState(typeof(ChidoriCharge));
            Content.AddEntityState(typeof(ChidoriDash));
            Content.AddEntityState(typeof(Shunshin));
            Content.AddEntityState(typeof(AmaterasuCast));
            Content.AddEntityState(typeof(AmaterasuIgnite));
        }
    }
}

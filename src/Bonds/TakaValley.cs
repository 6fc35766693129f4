using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Bonds
{
    /// <summary>
    /// Sasuke's actor in the bond's valley scene: a Chidori gathers in his hand, sounds mark its
    /// forming and the meeting, and it ends in a lightning burst.
    /// </summary>
    public class TakaValley : KizunaMod.KizunaValleyActor
    {
        internal static void Register()
        {
            KizunaMod.KizunaValley.Register("Sage", false, () => new TakaValley());
        }

        public TakaValley()
        {
            // These fields configure the base valley actor: the hand child the Chidori gathers at,
            // its prefab, scale, growth and glow colour.
            handChild = "ChidoriPoint";
            jutsuPrefab = SasukeAssets.chidoriOrbPrefab;
            jutsuScale = 0.8f;
            jutsuGrowth = 1;
            glow = new Color(0.6f, 0.8f, 1);
        }

        protected override GameObject MakeModel() => ModelOf(KizunaMod.Kizuna.OwnBodyPrefab("QuaneniaSasukeMangekyouBody"));
        protected override void Formed() => Sound(SasukeSounds.chidoriGather);
        protected override void Met() => Sound(SasukeSounds.chidoriDash);
        protected override void Burst()
        {
            // The final burst scales with the stage's character scale. Puffs use 0.6 × the size
            // they are given.
            Effect(SasukeAssets.lightningBurstEffect, stage.Core, 1.5f * stage.CharacterScale);
            Sound(SasukeSounds.chidoriBlast);
        }
        protected override void Puff(Vector3 at, float size) => Effect(SasukeAssets.lightningBurstEffect, at, 0.6f * size);
    }
}

/*
 * Runs the arrow volley as a timed sequence. On entry he hides, and the server picks a perch and
 * the foes to aim at. At 0.3 s he appears on the perch and the server warns each landing. Arrows
 * then leave every 0.5 s from 1.9 s, each flying 0.8 s before BossStrike.After resolves its blast
 * on the server. At the last landing plus 0.4 s he is placed back near the target, and one second
 * later the authority returns to the main state.
 */
using System.Collections.Generic;
using EntityStates;
using HG;
using On.RoR2.UI;
using On.RoR2.UI.MainMenu;
using R2API;
using RoR2;
using RoR2.Artifacts;
using RoR2.CharacterAI;
using RoR2.Projectile;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    // Arrow volley: he vanishes and reappears perched on the arena's last head, then looses one
    // warned arrow at each marked foe, each landing in a burning blast. Afterwards he drops back
    // down near his target.
    public class BossArrows : BossState
    {
        public int count = 3;   // arrows in the volley

        readonly List<CharacterBody> marks = new List<CharacterBody>();
        Vector3 perch;
        int loosed;
        bool perched, back;

        /// <summary>
        /// Release time of arrow i. With the default three arrows they leave at 1.9, 2.4 and 2.9 s.
        /// </summary>
        float Loose(int i) => 1.9000001f + i * 0.5f;

        /// <summary>
        /// Floored at one, so the timing stays defined when count is zero or negative.
        /// </summary>
        int Count => Mathf.Max(1, count);

        public override void OnEnter()
        {
            base.OnEnter();
            Flicker(true);
            Hide(true);
            Say(SasukeVoiceLines.Awaken, false);
            if (!NetworkServer.active) return;
            // The 0.4 s invulnerability covers the 0.3 s he stays hidden before perching.
            characterBody.AddTimedBuff(RoR2.RoR2Content.Buffs.HiddenInvincibility, 0.4f);
            KizunaMod.KizunaArena arena = KizunaMod.KizunaArena.current;
            perch = arena != null && arena.heads.Length > 0
                ? BossStrike.Ground(arena.heads[arena.heads.Length - 1], 4f, 10f)   // the arena's last head
                : characterBody.footPosition + Vector3.up * 25f;                        // no arena – he hangs above where he began
            List<CharacterBody> foes = TakaBossBrain.Foes(Team);
            // Foes are reused in turn when there are fewer of them than count. For example, two
            // foes and three arrows give foe 0, foe 1, foe 0.
            for (int i = 0; i < count && foes.Count > 0; i++) marks.Add(foes[i % foes.Count]);
        }

        /// <summary>
        /// count is written with the state so clients, which never fill marks, still work out the
        /// same Loose times and lastLand as the server.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer) { base.OnSerialize(writer); writer.Write(count); }
        public override void OnDeserialize(NetworkReader reader) { base.OnDeserialize(reader); count = reader.ReadInt32(); }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!perched && fixedAge >= 0.3f)
            {
                perched = true;
                if (NetworkServer.active)
                {
                    PlaceFeet(perch);
                    // With three arrows the buff lasts 1.6 + 1.5 + 0.8 = 3.9 s from 0.3 s. It runs
                    // to 4.2 s, just past the 4.1 s return.
                    characterBody.AddTimedBuff(SasukeBuffs.susanooActiveBuff, 1.6f + Count * 0.5f + 0.8f);
                    for (int i = 0; i < marks.Count; i++)
                        if (marks[i]) BossVfx.Warn(BossVfx.Shape.Circle, marks[i].footPosition, Vector3.forward, 9f, Loose(i) + 0.8f - 0.3f, BossVfx.red, 0f, marks[i].gameObject, 0.8f);
                }
                CharacterBody target = TargetBody;
                if (target) Face(target.footPosition);
                Hide(false);
                Flicker(false);
                Play("KizunaThrow", 2f, 0.05f);
                Util.PlaySound(SasukeSounds.susanooForm, gameObject);
            }
            // While perched, the server re-places him at the perch every tick and clients only
            // hold position.
            if (perched && !back) { if (NetworkServer.active) PlaceFeet(perch); else Hold(); }

            while (perched && loosed < Count && fixedAge >= Loose(loosed)) LooseOne(loosed++);

            // The last landing plus 0.4 s: with three arrows, 2.9 + 0.8 + 0.4 = 4.1 s.
            float lastLand = Loose(Count - 1) + 0.8f + 0.4f;
            if (!back && fixedAge >= lastLand)
            {
                back = true;
                Flicker(true);
                if (NetworkServer.active)
                {
                    CharacterBody target = TargetBody;
                    Vector3 spot = target ? Short(perch, BossStrike.Ground(target.footPosition, 3f, 40f)) : perch;
                    PlaceFeet(spot);
                    if (target) Face(target.footPosition);
                }
                Flicker(false);
                Play("Land", 0.6f, 0.03f);
            }
            if (back && isAuthority && fixedAge >= lastLand + 1f) outer.SetNextStateToMain();
        }

        void LooseOne(int i)
        {
            Util.PlaySound(MangekyouSounds.finisherSlash, gameObject);
            // The sound plays on every peer, but only the server fires. It also returns when i is
            // past the end of marks, which happens when count is zero or below while Count is
            // still one, and when that mark's object is gone.
            if (!NetworkServer.active || i >= marks.Count || !marks[i]) return;
            Vector3 landing = BossStrike.Ground(marks[i].footPosition, 3f, 40f);
            Vector3 launch = characterBody.corePosition + Vector3.up * 2f;
            BossVfx.Fly(BossVfx.Look.Arrow, launch, landing, 0.8f, 6f, 4f);
            CharacterBody self = characterBody;
            BossStrike.After(0.8f, delegate
            {
                if (!self) return;
                List<CharacterBody> burnt = new List<CharacterBody>();
                BossStrike.Hit(self, body => {
                    bool on = BossStrike.InCircle(landing, 9f, body, 10f, 6f);
                    if (on) burnt.Add(body);
                    return on;
                }, 4.5f, BossStrike.Away(landing, 2400f, 900f), RoR2.DamageTypeCombo.GenericSpecial,
                    1f, null, null);
                foreach (CharacterBody body in burnt) BossStrike.Burn(self, body, 4f, 0.6f);
                if (SasukeAssets.amaterasuIgniteEffect) EffectManager.SpawnEffect(SasukeAssets.amaterasuIgniteEffect, new EffectData { origin = landing, scale = 9f }, true);
                if (MangekyouContent.waveEffect) EffectManager.SpawnEffect(MangekyouContent.waveEffect, new EffectData { origin = landing, scale = 9f }, true);
                EffectManager.SimpleSoundEffect(SasukeAssets.amaterasuIgniteSoundEvent.index, landing, true);
                BossStrike.Shake(landing, 3f, 0.5f, 80f);
                // k = 0 lights the centre, and k = 1 to 4 light points 4 units out at 72°, 144°,
                // 216° and 288°, so the centre takes the 0° slot.
                for (int k = 0; k < 5; k++) BossStrike.GrassFire.Ignite(self, landing + Quaternion.AngleAxis(k * 72f, Vector3.up) * Vector3.forward * (k == 0 ? 0f : 4f));
            });
        }

        public override void OnExit() { Release(0.2f); base.OnExit(); }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}

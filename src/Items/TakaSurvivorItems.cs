/*
 * Defines two server-side survivor items that both hook HealthComponent.TakeDamageProcess to
 * cancel a hit before the original damage code runs. Each item's ready buff is the shared state:
 * the hook only acts while the body carries it, the item's ItemBehavior takes it away when the
 * effect fires, and its FixedUpdate gives it back once the cooldown ends. The Ribcage cancels a
 * hit that would leave health at or below 30% and grants brief invincibility, and stacks two and
 * three add a blast and a barrier. The Shield cancels one non-DoT hit from another attacker in
 * front of the body and answers with an igniting counter-blast. Each Init must run to create the
 * buffs and register the hook.
 */
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Items
{
    public static class SusanooRibcageItem
    {
        /// <summary>
        /// Threshold is a fraction of full combined health, and duration is in seconds for both the
        /// invincibility and the visual buff.
        /// </summary>
        public const float threshold = 0.30f, duration = 3f;
        private const float barrier = 0.5f;
        /// <summary>
        /// These arrays are indexed by stack level minus one, clamped to 1..3. Strike values
        /// multiply body damage, so level 1's zero strike never fires because Raise returns early.
        /// </summary>
        private static readonly float[] cooldown = { 25, 20, 20 };
        private static readonly float[] strike = { 0f, 12f, 30f }, strikeRadius = { 0f, 12f, 16f };

        public static BuffDef readyBuff, cooldownBuff, activeBuff;

        public static void Init(AssetBundle bundle)
        {
            Sprite spr = bundle.LoadAsset<Sprite>("texSasukeMangekyouRibcageReadyBuffIcon");
            // The ready and cooldown buffs share one icon. Only the cooldown buff stacks, and its
            // stack count shows the seconds left.
            readyBuff = Modules.Content.CreateAndAddBuff("SasukeMangekyouRibcageReady", spr, new Color(0.6f, 0.3f, 1f), false, false);
            cooldownBuff = Modules.Content.CreateAndAddBuff("SasukeMangekyouRibcageCooldown", spr, Color.gray, true, false);
            activeBuff = Modules.Content.CreateAndAddBuff("SasukeMangekyouRibcageActive", null, new Color(0.6f, 0.3f, 1f), false, false);
            // The active buff only drives the temporary Susanoo visual added below, so it is
            // hidden from the buff bar.
            activeBuff.isHidden = true;
            if (SasukeAssets.susanooPrefab)
            {
                GameObject prefab = TakaItems.RuntimePrefab(null, "SasukeMangekyouItemRibcage");
                GameObject susanoo = GameObject.Instantiate(SasukeAssets.susanooPrefab, prefab.transform);
                susanoo.transform.localPosition = Vector3.down * 0.9f;
                susanoo.transform.localRotation = Quaternion.identity;
                susanoo.transform.localScale = Vector3.one * 1.1f;
                SasukeAssets.BodyVisual(prefab);
                // The visual stays attached only while the body has the active buff, which Raise
                // adds for the same duration as the invincibility.
                R2API.TempVisualEffectAPI.AddTemporaryVisualEffect(prefab, delegate (CharacterBody b)
                {
                    return b && activeBuff && b.HasBuff(activeBuff);
                }, true, "");
            }
            On.RoR2.HealthComponent.TakeDamageProcess += TakeDamageProcess;
        }


        private static void TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo damageInfo)
        {
            try
            {
                // Only the server decides, and only while the ready buff is present. Hits marked
                // BypassBlock are never intercepted.
                if (NetworkServer.active && self != null && self.alive && self.body != null && damageInfo != null && !damageInfo.rejected && damageInfo.damage > 0f
                    && readyBuff != null && self.body.HasBuff(readyBuff)
                    && (damageInfo.damageType.damageType & DamageType.BypassBlock) == 0)
                {
                    float raw = damageInfo.damage;
                    // This estimates the damage after armor so the health check sees roughly what
                    // the hit would do. Armor 50 scales by 100/150, giving about 0.67×, and armor
                    // -50 scales by 2 - 100/150, giving about 1.33×. BypassArmor skips the
                    // scaling.
                    if ((damageInfo.damageType.damageType & DamageType.BypassArmor) == 0)
                    {
                        float armor = self.body.armor;
                        raw *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
                    }
                    // With 1000 full health, 400 current and a 150 estimate, 250 <= 300, so the
                    // hit is cancelled.
                    if (self.combinedHealth - raw <= self.fullCombinedHealth * threshold)
                    {
                        Behavior behavior = self.body.GetComponent<Behavior>();
                        if (behavior != null)
                        {
                            // The hit is marked rejected before orig runs, so the original damage
                            // code receives it already rejected.
                            damageInfo.rejected = true;
                            behavior.Raise();
                        }
                    }
                }
            }
            catch (System.Exception e) { Log.Error("Susanoo's Ribcage: " + e); }
            orig(self, damageInfo);
        }

        public class Behavior : CharacterBody.ItemBehavior
        {
            /// <summary>
            /// Seconds of cooldown remaining. Zero or less means ready.
            /// </summary>
            private float left;
            private bool started;

            private void FixedUpdate()
            {
                if (!NetworkServer.active || !body) return;
                // The ready buff is granted once, on the first server tick after the behaviour
                // appears.
                if (!started)
                {
                    started = true;
                    SetStacks(readyBuff, 1);
                }
                if (left <= 0f) return;
                left -= Time.fixedDeltaTime;
                // The cooldown buff's stack count is the remaining time rounded up. With 3.2s left
                // it shows 4, and it drops to 0 when time runs out, in the same tick that ready
                // returns.
                SetStacks(cooldownBuff, Mathf.CeilToInt(Mathf.Max(0f, left)));
                if (left <= 0f) SetStacks(readyBuff, 1);
            }

            internal void Raise()
            {
                // Removing ready first stops the hook from firing again until FixedUpdate counts
                // left back down to zero.
                SetStacks(readyBuff, 0);
                int level = Mathf.Clamp(stack, 1, 3);
                left = SusanooRibcageItem.cooldown[level - 1];
                body.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, duration);
                body.AddTimedBuff(activeBuff, duration);
                if (SasukeAssets.susanooSoundEvent) EffectManager.SimpleSoundEffect(SasukeAssets.susanooSoundEvent.index, body.corePosition, true);
                // Level 1 ends here with only invincibility. Level 2 continues to a 12× damage
                // blast of radius 12, and level 3 to a 30× blast of radius 16.
                if (level < 2 || !body.teamComponent) return;

                new BlastAttack
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = body.teamComponent.teamIndex,
                    position = body.corePosition,
                    radius = SusanooRibcageItem.strikeRadius[level - 1],
                    baseDamage = body.damage * SusanooRibcageItem.strike[level - 1],
                    baseForce = 2000f,
                    procCoefficient = 1f,
                    crit = body.RollCrit(),
                    falloffModel = BlastAttack.FalloffModel.None,
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                    damageColorIndex = DamageColorIndex.Item,
                    damageType = DamageTypeCombo.Generic
                }.Fire();
                if (MangekyouContent.slashMarkEffect) EffectManager.SpawnEffect(MangekyouContent.slashMarkEffect, new EffectData
                {
                    origin = body.corePosition,
                    scale = SusanooRibcageItem.strikeRadius[level - 1]
                }, true);

                // Only level 3 also gets a barrier worth half of full combined health.
                if (level < 3 || !body.healthComponent) return;
                body.healthComponent.AddBarrier(body.healthComponent.fullCombinedHealth * barrier);
            }

            private void SetStacks(BuffDef buff, int stacks)
            {
                // SetBuffCount is only called when the count actually changes, and a null buff is
                // skipped.
                if (buff && body.GetBuffCount(buff) != stacks) body.SetBuffCount(buff.buffIndex, stacks);
            }


            private void OnDestroy()
            {
                if (!NetworkServer.active || !body) return;
                // Removing the item clears the ready and cooldown display buffs.
                SetStacks(readyBuff, 0);
                SetStacks(cooldownBuff, 0);
            }
        }
    }

    public static class SusanooShieldItem
    {
        /// <summary>
        /// A half-angle of 70° gives a 140° frontal cone. Damage values multiply body damage, and
        /// radii are in world units.
        /// </summary>
        private const float halfAngle = 70f, counterDamage = 12f, counterRadius = 6f;
        private const float storedCap = 2f, pillarDamage = 15f, pillarRadius = 4f;
        /// <summary>
        /// Cooldown in seconds, indexed by clamped stack level minus one.
        /// </summary>
        private static readonly float[] cooldown = { 6f, 4.5f, 4f };

        public static BuffDef readyBuff;

        public static void Init(AssetBundle bundle)
        {
            Sprite spr = bundle.LoadAsset<Sprite>("texSasukeMangekyouSusanooShieldBuffIcon");
            if (!spr) spr = bundle.LoadAsset<Sprite>("texSasukeMangekyouItemRibcageIcon");
            readyBuff = Modules.Content.CreateAndAddBuff("SasukeMangekyouSusanooShieldReady", spr, new Color(0.62f, 0.32f, 1f), false, false);
            On.RoR2.HealthComponent.TakeDamageProcess += TakeDamageProcess;
        }
        private static void TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo damageInfo)
        {
            // Blocking needs a live attacker that is not the body itself. DoT ticks and
            // BypassBlock hits always pass through.
            if (NetworkServer.active && self != null && self.alive && self.body != null && damageInfo != null && !damageInfo.rejected && readyBuff != null && self.body.HasBuff(readyBuff) && damageInfo.attacker && damageInfo.attacker != self.gameObject && (damageInfo.damageType.damageType & (DamageType.BypassBlock | DamageType.DoT)) == 0)
            {
                Behavior behavior = self.body.GetComponent<Behavior>();
                if ((behavior && behavior.FromFront(damageInfo.attacker.transform.position))) { damageInfo.rejected = true; behavior.Counter(damageInfo); }
            }
            orig(self, damageInfo);
        }

        public class Behavior : CharacterBody.ItemBehavior
        {
            /// <summary>
            /// Fixed time at which the buff may return. It starts at zero, so the buff is granted
            /// on the first server tick.
            /// </summary>
            private float readyAt;
            private int Level => Mathf.Clamp(stack, 1, 3);

            private void FixedUpdate()
            {
                if (!NetworkServer.active || !body || !readyBuff) return;
                // HasBuff keeps the buff at a single stack.
                if (Time.fixedTime >= readyAt && !body.HasBuff(readyBuff)) body.AddBuff(readyBuff);
            }

            public bool FromFront(Vector3 from)
            {
                // Facing comes from the aim direction, or from the transform when there is no
                // input bank. It switches to characterDirection when aiming is near zero or
                // unavailable.
                Vector3 facing = body.inputBank ? body.inputBank.aimDirection : body.transform.forward;
                if (body.characterDirection && (!body.inputBank || body.inputBank.aimDirection.sqrMagnitude < 0.01f)) facing = body.characterDirection.forward;
                Vector3 to = from - body.corePosition;
                // Both vectors are flattened so that height differences don't affect the cone
                // test.
                facing.y = 0f; to.y = 0f;
                // An attacker within 0.5 units horizontally, or an undefined facing, always counts
                // as in front.
                return to.sqrMagnitude < 0.25f || facing.sqrMagnitude < 0.01f || Vector3.Angle(facing, to) <= halfAngle;
            }

            public void Counter(DamageInfo stopped)
            {
                // The buff is removed now, and FixedUpdate re-adds it after 6, 4.5 or 4 seconds
                // depending on level.
                readyAt = Time.fixedTime + cooldown[Level - 1];
                if (body.HasBuff(readyBuff)) body.RemoveBuff(readyBuff);
                // The impact effect is placed 1.2 units from the body's center, toward the
                // attacker.
                Vector3 contact = body.corePosition + (stopped.attacker.transform.position - body.corePosition).normalized * 1.2f;
                if (SusanooContent.impactEffect) EffectManager.SpawnEffect(SusanooContent.impactEffect, new EffectData { origin = contact, scale = 2f }, true);
                Util.PlaySound(SusanooSounds.hit, gameObject);

                CharacterBody target = stopped.attacker.GetComponent<CharacterBody>();
                Vector3 point = target ? target.corePosition : stopped.attacker.transform.position;
                // A body with no team component falls back to the player team for the
                // counter-blasts.
                TeamIndex team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player;
                // The reflected amount is capped at twice body damage. With body damage 10 and a
                // blocked 50, reflected is 20 and the blast deals 10×12+20 = 140 base damage.
                float reflected = Mathf.Min(stopped.damage, body.damage * 2f);
                DamageTypeCombo combo = DamageTypeCombo.Generic;
                combo.damageType |= DamageType.IgniteOnHit;
                new BlastAttack
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = team,
                    position = point,
                    radius = counterRadius,
                    baseDamage = body.damage * counterDamage + reflected,
                    procCoefficient = 1f,
                    crit = body.RollCrit(),
                    falloffModel = BlastAttack.FalloffModel.None,
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                    damageColorIndex = DamageColorIndex.Item,
                    damageType = combo
                }.Fire();
                if (SasukeAssets.amaterasuGroundEffect) EffectManager.SpawnEffect(SasukeAssets.amaterasuGroundEffect, new EffectData { origin = point, rotation = Quaternion.identity, scale = counterRadius }, true);

                // Only level 3 adds a 15× pillar at the target's feet, using the same igniting
                // damage type.
                if (Level < 3) return;
                Vector3 pillar = target ? target.footPosition : point;
                new BlastAttack
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = team,
                    position = pillar,
                    radius = pillarRadius,
                    baseDamage = body.damage * pillarDamage,
                    procCoefficient = 1f,
                    crit = body.RollCrit(),
                    falloffModel = BlastAttack.FalloffModel.None,
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                    damageColorIndex = DamageColorIndex.Item,
                    damageType = combo
                }.Fire();
                if (SusanooContent.burstEffect) EffectManager.SpawnEffect(SusanooContent.burstEffect, new EffectData { origin = pillar, scale = pillarRadius }, true);
            }

            private void OnDestroy()
            {
                // Removing the item takes away the ready buff so the hook stops blocking.
                if (NetworkServer.active && body && readyBuff && body.HasBuff(readyBuff)) body.RemoveBuff(readyBuff);
            }
        }
    }
}

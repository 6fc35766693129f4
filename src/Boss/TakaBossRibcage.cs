/*
 * Gives the rival a timed shield that takes hits in his place on the server, and a stagger once it
 * breaks. Raise sets a guard of 6 percent of his full health for 6 seconds. While it lasts, each
 * incoming blow is rejected and subtracted from the guard. When the guard is spent, Drop
 * interrupts his Body machine into BossRibStagger, whose down buff makes him take 1.5 times damage
 * until it ends. Each tick, FixedUpdate lets the cage lapse on time or when the rival is changing
 * or dead, and shows the remaining guard on the rival's bar. Init must run first, since Down and
 * SetDown do nothing without the buff.
 */
using EntityStates;
using HG;
using KizunaMod;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    /// <summary>The Taka rival's Susanoo, as a ribcage: while it is up it takes the blows in his place, until a guard worth six percent of his life is spent. Then the cage breaks and he staggers, and while staggered he takes half again the damage.</summary>
    public class TakaBossRibcage : MonoBehaviour, IOnIncomingDamageServerReceiver
    {
        public static void Init()
        {
            // Creates the non-stacking stagger buff, hidden from the buff bar; Down and SetDown
            // stay inert until this has run.
            TakaBossRibcage.downBuff = SasukeMangekyouMod.Modules.Content.CreateAndAddBuff("SasukeMangekyouBossStaggered", null, TakaBossSusanoo.violet, canStack: false, isDebuff: false);
            TakaBossRibcage.downBuff.isHidden = true;
        }

        public static bool Down(CharacterBody body)
        {
            // False when the body or the buff is missing.
            return body && TakaBossRibcage.downBuff && body.HasBuff(TakaBossRibcage.downBuff);
        }

        public static void SetDown(CharacterBody body, bool on)
        {
            // Only the server changes buffs. Each branch checks the buff first, so calling SetDown
            // twice with the same value changes nothing.
            if (!NetworkServer.active || !body || !TakaBossRibcage.downBuff)
            {
                return;
            }
            if (on && !body.HasBuff(TakaBossRibcage.downBuff))
            {
                body.AddBuff(TakaBossRibcage.downBuff);
                return;
            }
            if (!on && body.HasBuff(TakaBossRibcage.downBuff))
            {
                body.RemoveBuff(TakaBossRibcage.downBuff);
            }
        }

        private void Awake()
        {
            // The components are cached once; FixedUpdate and the damage hook do nothing without a
            // body and a rival.
            this.body = base.GetComponent<CharacterBody>();
            this.health = base.GetComponent<HealthComponent>();
            this.rival = base.GetComponent<KizunaRivalBoss>();
        }

        /// <summary>How much the cage can take before it breaks: six percent of his full health.</summary>
        private float Full
        {
            get
            {
                // With 20000 full health the guard is 1200; it never goes below 1, and is 1 when
                // there is no health component.
                return !this.health ? 1f : Mathf.Max(1f, this.health.fullHealth * 0.06f);
            }
        }

        public bool Up
        {
            get
            {
                return this.up;
            }
        }

        internal void Raise()
        {
            if (!NetworkServer.active || !this.body)
            {
                return;
            }
            this.up = true;
            this.guard = this.Full;
            this.until = Time.fixedTime + 6f;
            // Clearing the timed buff before adding it keeps only one 6-second Susanoo buff, even
            // when Raise is called while the cage is already up.
            this.body.ClearTimedBuffs(SasukeBuffs.susanooActiveBuff);
            this.body.AddTimedBuff(SasukeBuffs.susanooActiveBuff, 6f);
            if (SasukeMangekyouMod.Survivors.SasukeMangekyou.SasukeAssets.susanooSoundEvent)
            {
                EffectManager.SimpleSoundEffect(SasukeMangekyouMod.Survivors.SasukeMangekyou.SasukeAssets.susanooSoundEvent.index, this.body.corePosition, true);
            }
            Log.Info("the Taka rival's Susanoo ribcage rises: a guard of " + this.guard.ToString("0"));
        }

        private void Drop(bool burst)
        {
            this.up = false;
            this.guard = 0f;
            if (this.body)
            {
                this.body.ClearTimedBuffs(SasukeBuffs.susanooActiveBuff);
            }
            // A quiet drop, on expiry or death, ends here without the burst or the stagger.
            if (!burst)
            {
                return;
            }
            if (SusanooContent.impactEffect)
            {
                EffectManager.SpawnEffect(SusanooContent.impactEffect, new EffectData
                {
                    origin = this.body.corePosition,
                    scale = 6f
                }, true);
            }
            EntityStateMachine entityStateMachine = EntityStateMachine.FindByCustomName(base.gameObject, "Body");
            EntityState state = entityStateMachine ? entityStateMachine.state : null;
            // The stagger takes over only if the current state yields to Death priority; the
            // entrance, at Death + 2, is left to finish.
            if (entityStateMachine && (state == null || state.GetMinimumInterruptPriority() <= InterruptPriority.Death))
            {
                entityStateMachine.SetInterruptState(new BossRibStagger(), InterruptPriority.Death);
            }
            Log.Info("the Taka rival's Susanoo ribcage is broken: he staggers");
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active || !this.body || !this.rival)
            {
                return;
            }
            // The cage drops quietly when the rival is changing or no longer alive.
            if (this.up && (this.rival.changing || !this.health || !this.health.alive))
            {
                this.Drop(false);
            }
            if (this.up && Time.fixedTime >= this.until)
            {
                this.Drop(false);
                Log.Info("the Taka rival's Susanoo ribcage fades, whole");
            }
            if (this.up)
            {
                // The bar shows the guard left as a fraction, so 600 of 1200 shows 0.5. After a
                // drop, -1 is sent once to clear it, and shown keeps that from repeating every
                // tick.
                this.rival.SetGuard(Mathf.Clamp01(this.guard / this.Full), TakaBossSusanoo.violet);
                this.shown = true;
            }
            else if (this.shown)
            {
                this.shown = false;
                this.rival.SetGuard(-1f, TakaBossSusanoo.violet);
            }
        }

        public void OnIncomingDamageServer(DamageInfo info)
        {
            // Rejected, empty or negative blows pass untouched, and nothing is changed while the
            // rival is changing.
            if (info == null || info.rejected || !this.body || !this.rival || this.rival.changing || info.damage <= 0f)
            {
                return;
            }
            if (TakaBossRibcage.Down(this.body))
            {
                // While staggered, each blow grows by half (100 becomes 150) and the cage is not
                // consulted.
                info.damage *= 1.5f;
                return;
            }
            if (!this.up)
            {
                return;
            }
            // The whole blow is absorbed even if it exceeds the guard left: a 500 blow against 200
            // leaves -300, breaks the cage, and none of it reaches his health.
            this.guard -= info.damage;
            info.rejected = true;
            this.Spark(info.position);
            if (this.guard <= 0f)
            {
                this.Drop(true);
            }
        }

        private void Spark(Vector3 at)
        {
            // Sparks are limited to one every 0.12 seconds so a burst of hits does not flood
            // effects.
            if (Time.fixedTime - this.lastSpark < 0.12f)
            {
                return;
            }
            this.lastSpark = Time.fixedTime;
            GameObject spark = SusanooContent.impactEffect ? SusanooContent.impactEffect : SasukeMangekyouMod.Survivors.SasukeMangekyou.SasukeAssets.hitSparkEffect;
            if (spark)
            {
                EffectManager.SpawnEffect(spark, new EffectData
                {
                    origin = ((at != Vector3.zero) ? at : this.body.corePosition),
                    scale = 1.2f
                }, true);
            }
        }

        [ConCommand(commandName = "tkboss_ribs", flags = ConVarFlags.ExecuteOnServer, helpText = "Taka boss dev: tkboss_ribs [share] = none: the Susanoo's ribcage rises now; a share: a blow of that share of his bar from the first player")]
        private static void CCRibs(ConCommandArgs args)
        {
            // The loop walks a snapshot of the body list, so bodies that are killed or spawned
            // during the loop cannot change it.
            foreach (CharacterBody characterBody in new System.Collections.Generic.List<CharacterBody>(CharacterBody.readOnlyInstancesList))
            {
                TakaBossRibcage ribcage = TakaBoss.IsBoss(characterBody) ? characterBody.GetComponent<TakaBossRibcage>() : null;
                if (ribcage && characterBody.healthComponent)
                {
                    // With no argument the cage rises; with one, the boss takes that share of his
                    // full health, so 0.1 deals 10 percent, as armour-piercing damage.
                    if (args.Count == 0)
                    {
                        ribcage.Raise();
                    }
                    else
                    {
                        // The blow is credited to the first player's body if there is one,
                        // otherwise to no attacker.
                        CharacterMaster characterMaster = PlayerCharacterMasterController.instances.Count > 0 ? PlayerCharacterMasterController.instances[0].master : null;
                        GameObject attacker = (characterMaster && characterMaster.GetBody()) ? characterMaster.GetBody().gameObject : null;
                        characterBody.healthComponent.TakeDamage(new DamageInfo
                        {
                            attacker = attacker,
                            inflictor = attacker,
                            damage = characterBody.healthComponent.fullHealth * args.GetArgFloat(0),
                            position = characterBody.corePosition,
                            procCoefficient = 0f,
                            damageType = DamageType.BypassArmor | DamageType.IgniteOnHit
                        });
                        // The log shows his health, whether the cage is up with its guard left,
                        // and whether he is staggered after the blow.
                        UnityEngine.Debug.Log(string.Format("[SasukeMangekyou] the rival: {0:0}/{1:0}, ribcage up {2} ({3:0} left), staggered {4}", new object[]
                        {
                            characterBody.healthComponent.combinedHealth,
                            characterBody.healthComponent.fullCombinedHealth,
                            ribcage.up,
                            ribcage.guard,
                            TakaBossRibcage.Down(characterBody)
                        }));
                    }
                }
            }
        }

        public static BuffDef downBuff;

        private CharacterBody body;

        private HealthComponent health;

        private KizunaRivalBoss rival;

        private float guard;

        private float until;

        private bool up;

        private bool shown;

        private float lastSpark = -10f;
    }
}

/*
 * Filters damage to the boss on the server by Susanoo stage, and drives the guard bar and pace
 * each physics tick. Without a stage, hits pass untouched. A broken Susanoo takes 25% more. At
 * stage two, shielded frontal hits are rejected and banked in stored, while hits from behind build
 * toward a stun. At stage one, hits are cut to 35% while their full amount cracks the shell, and
 * reaching the crack limit interrupts into BossSusBroken. Other code calls Mend, Raise and Spend
 * to reset the shell, reset the guard and drain the bank.
 */
using KizunaMod;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    /// <summary>
    /// Stage one's ribcage takes only a share of each hit until it cracks, and
    /// stage two's guard turns frontal hits into stored power. The weak point
    /// takes extra damage.
    /// </summary>
    public class TakaBossArmor : MonoBehaviour, IOnIncomingDamageServerReceiver
    {
        private CharacterBody body;
        private HealthComponent health;
        private KizunaRivalBoss rival;
        private HurtBox weak;
        /// <summary>
        /// Full pre-reduction damage taken by the stage-one shell since the last Mend.
        /// </summary>
        private float cracks;
        /// <summary>The break animation is playing; the cracking stops at once.</summary>
        private bool breaking;
        /// <summary>Damage taken from behind while stage two's guard is up.</summary>
        private float fromBehind;
        private bool guardBroken;
        private bool armourShown;

        /// <summary>What the next arm can spend.</summary>
        public float stored { get; private set; }

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            health = GetComponent<HealthComponent>();
            rival = GetComponent<KizunaRivalBoss>();
        }

        private void Start()
        {
            Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            Transform spot = model ? FindWeak(model) : null;
            // If no hurtbox is named SasukeWeakPoint, weak stays null and Weak always returns
            // false.
            weak = spot ? spot.GetComponent<HurtBox>() : null;
        }

        private static Transform FindWeak(Transform model)
        {
            HurtBox[] boxes = model.GetComponentsInChildren<HurtBox>(true);
            for (int i = 0; i < boxes.Length; i++)
            {
                if (boxes[i].name == "SasukeWeakPoint") return boxes[i].transform;
            }
            return null;
        }

        /// <summary>A fifth of the whole bar can be knocked off the shell.</summary>
        private float CrackLimit
        {
            // Example: 5000 full health gives a limit of 1000. The limit is at least 1, so it
            // never divides by zero.
            get { return health ? Mathf.Max(1f, health.fullHealth * 0.2f) : 1f; }
        }

        public void Mend()
        {
            cracks = 0f;
            breaking = false;
        }

        public void Raise()
        {
            stored = 0f;
            fromBehind = 0f;
            guardBroken = false;
        }

        public float Spend()
        {
            // Hands over the bank and empties it. The amount is kept in lastKept for reading
            // afterwards.
            float kept = stored;
            lastKept = kept;
            stored = 0f;
            return kept;
        }

        public float lastKept { get; private set; }

        /// <summary>Someone got behind stage two, for this arm and no other.</summary>
        public bool GuardBroken { get { return guardBroken; } }

        private void FixedUpdate()
        {
            if (!NetworkServer.active || !body || !rival) return;
            int stage = TakaBossSusanoo.Stage(body);
            // && binds tighter than ||, so the pace is 2.5 either when a stage is up and broken,
            // or when the ribcage is down on its own.
            rival.paceBoost = stage > 0 && TakaBossSusanoo.Broken(body)
                || TakaBossRibcage.Down(body) ? 2.5f : 1f;
            // The bar is hidden once, with -1, on leaving stage one. armourShown stops the hide
            // from repeating every tick.
            if (stage != 1 || rival.changing)
            {
                if (armourShown)
                {
                    armourShown = false;
                    rival.SetGuard(-1f, TakaBossSusanoo.violet);
                }
                return;
            }
            // Shows the guard left: 500 cracks against a 1000 limit gives 0.5, and a broken
            // Susanoo shows 0.
            rival.SetGuard(TakaBossSusanoo.Broken(body) ? 0f
                : 1f - Mathf.Clamp01(cracks / CrackLimit), TakaBossSusanoo.violet);
            armourShown = true;
        }

        public void OnIncomingDamageServer(DamageInfo info)
        {
            // Rejected hits and hits during a stage change pass unchanged.
            if (info == null || info.rejected || !body || !rival || rival.changing) return;
            int stage = TakaBossSusanoo.Stage(body);
            if (stage == 0) return;
            if (TakaBossSusanoo.Broken(body))
            {
                // A weak-point hit stacks on top: 100 becomes 125, then 187.5.
                info.damage *= 1.25f;
                Weak(info);
                return;
            }
            if (stage == 2)
            {
                if (!TakaBossSusanoo.Shielding(body)) return;
                if (FromFront(info, 60f))
                {
                    // Banked in units of the boss's own damage. A 300 hit with body.damage 20 adds
                    // 15. Max(1) guards a zero damage stat.
                    stored += info.damage / Mathf.Max(1f, body.damage);
                    info.rejected = true;
                    Spark(info.position, 1.4f);
                }
                else
                {
                    fromBehind += info.damage;
                    // The threshold is 3% of full health, summed over hits from behind. It trips
                    // only once until Raise clears guardBroken.
                    if (!guardBroken && fromBehind >= health.fullHealth * 0.03f)
                    {
                        guardBroken = true;
                        EntityStateMachine machine = EntityStateMachine.FindByCustomName(
                            gameObject, "Body");
                        if (machine) machine.SetInterruptState(new BossEmsStunned(),
                            EntityStates.InterruptPriority.Death);
                        Log.Info("the Taka rival's guard is broken from behind");
                    }
                }
                return;
            }
            // A hit on the weak point does not crack the shell.
            if (Weak(info)) return;
            // Cracks count the full hit, so a 100 hit adds 100 cracks but deals 35.
            cracks += info.damage;
            info.damage *= 0.35f;
            Spark(info.position, 1f);
            // breaking stops more interrupts until Mend clears it.
            if (breaking || cracks < CrackLimit) return;
            breaking = true;
            rival.SetGuard(0f, TakaBossSusanoo.violet);
            EntityStateMachine own = EntityStateMachine.FindByCustomName(
                gameObject, "Body");
            if (own) own.SetInterruptState(new BossSusBroken(),
                EntityStates.InterruptPriority.Death);
            Log.Info("the Taka rival's Susanoo ribcage is broken");
        }

        /// <summary>True when the hit carried its own weak point's hurtbox.</summary>
        private bool Weak(DamageInfo info)
        {
            if (!weak || !weak.gameObject.activeInHierarchy) return false;
            Collider solid = weak.GetComponent<Collider>();
            if (!solid || !solid.enabled || info.inflictedHurtbox != weak) return false;
            // The 1.5 boost is skipped if the hit already carries WeakPointHit, but it still
            // counts as a weak-point hit.
            if ((info.damageType.damageType & DamageType.WeakPointHit) == 0)
            {
                info.damage *= 1.5f;
                info.damageColorIndex = DamageColorIndex.WeakPoint;
            }
            return true;
        }

        private bool FromFront(DamageInfo info, float halfAngle)
        {
            Vector3 asked = info.attacker
                ? info.attacker.transform.position : info.position;
            Vector3 at = BossStrike.Flat(asked - body.corePosition);
            Vector3 facing = BossStrike.Flat(body.characterDirection
                ? body.characterDirection.forward : body.transform.forward);
            // Uses the attacker's position, or the hit point if there is no attacker. Anything
            // within 0.5 units on the flat plane counts as frontal, since its direction is
            // unreliable.
            return at.sqrMagnitude < 0.25f || Vector3.Angle(facing, at) <= halfAngle;
        }

        private float lastSpark = -10f;

        private void Spark(Vector3 at, float scale)
        {
            // Throttled to one spark per 0.12s, so a burst of hits spawns few effects.
            if (Time.fixedTime - lastSpark < 0.12f) return;
            lastSpark = Time.fixedTime;
            GameObject stock = SusanooContent.impactEffect
                ? SusanooContent.impactEffect : SasukeAssets.hitSparkEffect;
            if (stock) EffectManager.SpawnEffect(stock,
                new EffectData { origin = at, scale = scale }, true);
        }
    }
}

using EntityStates;
using RoR2;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using System.Collections.Generic;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SkillStates
{
    // Amaterasu: ignites the target under the crosshair (or the ground it rests on),
    // plus Uchiha-marked enemies in line of sight, up to 5 targets in all.
    public class AmaterasuCast : BaseSkillState
    {
        private float duration;
        private bool released;

        public override void OnEnter()
        {
            base.OnEnter();

            // Throw the hand forward — no charge. The eyes snap to Mangekyou.
            this.duration = 0.45f;
            this.PlayAnimation("Gesture, Override", "Amaterasu", "ThrowBomb.playbackRate", 0.65f);
            SharinganEyes.Mangekyou(this.gameObject, 1.5f);
            Util.PlaySound(SasukeSounds.amaterasuCast, this.gameObject);
            StormVoice.Say(this.gameObject, SasukeVoiceLines.Amaterasu);
            this.StartAimMode(this.duration + 0.5f);
            // A short flash at the eye.
            Transform eyes = this.FindModelChild("EyePoint");
            if (eyes && SasukeAssets.mangekyouFlashPrefab)
                UnityEngine.Object.Destroy(Object.Instantiate(SasukeAssets.mangekyouFlashPrefab, eyes.position, eyes.rotation, eyes), 1f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The targets are only picked on the authority, once, after 0.25 s, so the aim used is
            // the one at release rather than at cast.
            if (!this.isAuthority || this.released || this.fixedAge < 0.25f) return;

            this.released = true;
            // The ignite state is given what is left of the 0.45 s cast, but at least 0.05 s. For
            // example, a release at 0.25 s leaves 0.2 s.
            AmaterasuIgnite ignite = new AmaterasuIgnite { remaining = Mathf.Max(0.05f, duration - fixedAge), crit = this.RollCrit() };
            PickTargets(ignite);
            outer.SetNextState(ignite);
        }

        // Where the flame lands: the thing the crosshair is on, or — if the aim
        // finds nobody — the ground it hits. Follow-ups: other Uchiha-marked foes
        // in line of sight.
        private void PickTargets(AmaterasuIgnite ignite)
        {
            Ray aim = this.GetAimRay();
            TeamIndex team = this.GetTeam();
            HashSet<HealthComponent> taken = new HashSet<HealthComponent>();

            HurtBox primary = AmaterasuAim.AtCrosshair(aim, team, this.healthComponent, 60f, out bool hitWorld, out Vector3 worldPoint);
            if (primary)
            {
                ignite.targets.Add(HurtBoxReference.FromHurtBox(primary));
                taken.Add(primary.healthComponent);
            }
            else if (hitWorld)
            {
                ignite.hasGround = true;
                ignite.groundPoint = worldPoint;
            }

            // A cone of 0 disables the angle test, so any marked enemy in sight within 40 m
            // qualifies, even one behind.
            List<CharacterBody> follow = AmaterasuAim.MarkedInSight(aim, team, 40f, 0f, true, taken);
            foreach (CharacterBody body in follow)
            {
                // The cap counts the crosshair target, so with one there are at most four
                // follow-ups; a ground hit adds no target.
                if (ignite.targets.Count >= 5) break;
                ignite.targets.Add(HurtBoxReference.FromHurtBox(body.mainHurtBox));
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }

    // Aiming and target collection helpers.
    internal static class AmaterasuAim
    {
        // The first damageable hurtbox under the crosshair, up to the world point
        // the aim ray hits (or max range).
        public static HurtBox AtCrosshair(Ray aim, TeamIndex team, HealthComponent self, float range,
            out bool hitWorld, out Vector3 worldPoint)
        {
            hitWorld = Physics.Raycast(aim, out RaycastHit world, range, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
            worldPoint = hitWorld ? world.point : aim.GetPoint(range);

            // Every hurtbox under the crosshair, nearest first, until one belongs
            // to someone a shot would actually damage.
            float length = hitWorld ? world.distance + 0.5f : range;
            RaycastHit[] hits = Physics.SphereCastAll(aim, 1f, length, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            // SphereCastAll returns its hits in no set order, so they are sorted by distance to
            // pick the nearest valid one.
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (RaycastHit hit in hits)
            {
                HurtBox hurtBox = hit.collider ? hit.collider.GetComponent<HurtBox>() : null;
                if (!hurtBox || !hurtBox.healthComponent || !hurtBox.healthComponent.alive) continue;
                if (hurtBox.healthComponent == self) continue;
                if (!FriendlyFireManager.ShouldDirectHitProceed(hurtBox.healthComponent, team)) continue;
                return hurtBox;
            }
            return null;
        }

        // Uchiha-marked enemies in the ray's line of sight, nearest first. `skip` holds
        // healthcomponents already chosen as this cast's targets. `skipBurning` drops
        // anyone already wreathed in Amaterasu.
        public static List<CharacterBody> MarkedInSight(Ray aim, TeamIndex team, float range,
            float coneDegrees, bool skipBurning, System.Collections.Generic.ICollection<HealthComponent> skip)
        {
            List<CharacterBody> found = new List<CharacterBody>();
            // -2 lies below every cosine, so a cone of zero or less accepts every direction.
            float cos = coneDegrees > 0f ? Mathf.Cos(coneDegrees * Mathf.Deg2Rad) : -2f;

            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                if (!body || !Bonds.TakaKizuna.Marked(body)) continue;
                if (!body.healthComponent || !body.healthComponent.alive || !body.mainHurtBox) continue;
                if (skipBurning && body.HasBuff(SasukeBuffs.amaterasuBuff)) continue;
                if (skip != null && skip.Contains(body.healthComponent)) continue;
                if (!body.teamComponent || !TeamManager.IsTeamEnemy(team, body.teamComponent.teamIndex)) continue;

                Vector3 to = body.corePosition - aim.origin;
                // Squared lengths are compared here to avoid a square root; a range of 40 compares
                // against 1600.
                if (to.sqrMagnitude > range * range) continue;
                if (cos > -1f && Vector3.Dot(to.normalized, aim.direction.normalized) < cos) continue;

                // Visible by line of sight: terrain in between hides the mark.
                if (Physics.Linecast(aim.origin, body.corePosition, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    continue;

                found.Add(body);
            }

            found.Sort((a, b) =>
                (a.corePosition - aim.origin).sqrMagnitude.CompareTo((b.corePosition - aim.origin).sqrMagnitude));
            return found;
        }
    }
}

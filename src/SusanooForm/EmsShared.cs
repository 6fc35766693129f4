/*
 * Helpers shared by the EMS states. They provide a flattened facing vector, flames placed and kept
 * along the sword blade, an igniting blast with a burst effect, and a downward raycast that snaps
 * points to the ground. The caller owns the flame list: LightBlade fills it, FollowBlade moves it
 * each frame, and Douse empties it.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
	internal static class EmsShared
	{
		public static Vector3 Forward(CharacterDirection direction, Transform transform)
		{
			Vector3 forward = direction ? direction.forward : transform.forward;
			forward.y = 0f;
			// A facing that is nearly vertical or zero-length falls back to world forward rather
			// than normalizing to zero.
			return forward.sqrMagnitude > 0.001f ? forward.normalized : Vector3.forward;
		}

		public static void LightBlade(Transform swordBase, Transform swordTip, List<GameObject> flames)
		{
			if (!swordBase || !swordTip) return;
			for (int i = 0; i < 4; i++)
			{
				GameObject flame = EntonVisuals.Flames(BladePoint(swordBase, swordTip, i), 1.287f, 2f);
				if (flame) flames.Add(flame);
			}
		}

		public static Vector3 BladePoint(Transform swordBase, Transform swordTip, int i)
		{
			// t = (i+1)/4.4 gives 0.23, 0.45, 0.68 and 0.91 for i = 0..3, so the flames stop short
			// of the tip.
			return Vector3.Lerp(swordBase.position, swordTip.position, (i + 1f) / 4.4f);
		}

		public static void FollowBlade(Transform swordBase, Transform swordTip, List<GameObject> flames)
		{
			if (!swordBase || !swordTip) return;
			// Destroyed flames are skipped but keep their slot, so the remaining flames stay at
			// the blade points for their index.
			for (int i = 0; i < flames.Count; i++)
				if (flames[i]) flames[i].transform.position = BladePoint(swordBase, swordTip, i);
		}

		public static void Douse(List<GameObject> flames)
		{
			foreach (GameObject flame in flames) EntonVisuals.Douse(flame, 0.6f);
			flames.Clear();
		}

		public static void Amaterasu(EntityStates.EntityState state, GameObject attacker, TeamIndex team, Vector3 at, float radius, float damage, bool crit, DamageSource source, float force, Vector3 push = default)
		{
			EntonVisuals.Burst(at, radius * 0.8f);
			new BlastAttack
			{
				attacker = attacker,
				inflictor = attacker,
				teamIndex = team,
				attackerFiltering = AttackerFiltering.NeverHitSelf,
				position = at,
				radius = radius,
				falloffModel = BlastAttack.FalloffModel.None,
				baseDamage = damage,
				baseForce = force,
				bonusForce = push == Vector3.zero ? Vector3.up * 400f : push,
				crit = crit,
				damageType = new DamageTypeCombo { damageType = DamageType.IgniteOnHit, damageSource = source },
				procCoefficient = 1f
			}.Fire();
		}

		public static Vector3 Ground(Vector3 point, float above = 6f, float below = 12f)
		{
			RaycastHit hit;
			// The ray starts `above` units over the point and reaches `below` units under it; with
			// the defaults it covers 6 up to 12 down. A miss returns the point unchanged.
			if (Physics.Raycast(point + Vector3.up * above, Vector3.down, out hit, above + below, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
				return hit.point;
			return point;
		}
	}
}

/*
 * Ground object for the Kagutsuchi special. It lays 30 flame points, raises them one by one with
 * an igniting blast each, burns them all on a timer, then detonates them in a fast ripple and
 * destroys itself. Every instance shows the flames and plays the sounds, but only the authority
 * instance deals damage. Spawn sets the owner, team and stats before Lay, so it is the way to
 * create one.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
	public class KagutsuchiField : MonoBehaviour
	{
		/// <summary>
		/// At 0.02 s between successive detonations, all 30 points finish within 0.58 s.
		/// </summary>
		const float detonateRipple = 0.02f;

		readonly List<Vector3> points = new List<Vector3>();

		readonly List<float> radii = new List<float>();

		readonly List<GameObject> flames = new List<GameObject>();

		float detonateAt = -1f;

		GameObject owner;

		TeamIndex team;

		bool authority;

		float damageStat;

		bool crit;

		float age;

		float nextTick;

		int risen;

		int detonated;

		public static void Spawn(CharacterBody body, Vector3 from, Vector3 way, bool authority, float damageStat, bool crit)
		{
			KagutsuchiField field = new GameObject("KagutsuchiField") { transform = { position = from } }.AddComponent<KagutsuchiField>();
			field.owner = body ? body.gameObject : null;
			// The team falls back to Player when there is no body or team component.
			field.team = body && body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player;
			field.authority = authority;
			field.damageStat = damageStat;
			field.crit = crit;
			field.Lay(from, way);
		}

		void Lay(Vector3 from, Vector3 way)
		{
			// Distances are multiples of way's length. First a line of 10 points from 4 to 36.4,
			// with radius growing 6% per step (3.2 up to about 4.93). Then a ring of 8 at 7, and a
			// ring of 12 at 13 offset by half a step.
			for (int i = 0; i < 10; i++)
				Add(from + way * (4f + i * 3.6f), 3.2f * (1f + i * 0.06f));
			for (int i = 0; i < 8; i++)
				Add(from + Quaternion.AngleAxis(i * 360f / 8, Vector3.up) * way * 7f, 3.2f);
			for (int i = 0; i < 12; i++)
				Add(from + Quaternion.AngleAxis((i + 0.5f) * 360f / 12, Vector3.up) * way * 13f, 3.2f);
		}

		void Add(Vector3 point, float radius)
		{
			// Each point is snapped to the ground and raised 1.2 units.
			points.Add(EmsShared.Ground(point) + Vector3.up * 1.2f);
			radii.Add(radius);
		}

		void FixedUpdate()
		{
			age += Time.fixedDeltaTime;
			// Points rise 0.05 s apart, so the 30th rises at about 1.45 s.
			while (risen < points.Count && age >= risen * 0.05f)
				Rise(risen++);
			// Once every point has risen, detonation is set 2.2 s later and the first burn tick
			// 0.5 s later.
			if (risen >= points.Count && detonateAt < 0f)
			{
				detonateAt = age + 2.2f;
				nextTick = age + 0.5f;
			}
			// Ticks fall at +0.5, +1.0, +1.5 and +2.0 s, giving four burns before the +2.2 s
			// detonation.
			if (detonateAt > 0f && age < detonateAt && age >= nextTick)
			{
				nextTick += 0.5f;
				if (authority)
					for (int i = 0; i < points.Count; i++) Burn(i);
			}
			if (detonateAt > 0f && age >= detonateAt)
			{
				// The sounds play only on the first detonation frame.
				if (detonated == 0)
				{
					Util.PlaySound(SasukeSounds.amaterasuIgnite, gameObject);
					Util.PlaySound(SusanooSounds.slam, gameObject);
				}
				while (detonated < points.Count && age >= detonateAt + detonated * detonateRipple)
					Detonate(detonated++);
				// Destruction is delayed 0.5 s, and OnDestroy douses any flames still alive.
				if (detonated >= points.Count) Destroy(gameObject, 0.5f);
			}
		}

		void Rise(int i)
		{
			if (authority)
				EmsShared.Amaterasu(null, owner, team, points[i], radii[i], 3.5f * damageStat, crit, DamageSource.Special, 800f);
			GameObject flame = EntonVisuals.Flames(points[i] - Vector3.up * 0.9f, radii[i] * 0.75f, 1f);
			if (flame) flames.Add(flame);
		}

		void Burn(int i)
		{
			// The burn blast does 0.8× damage over 85% of the point's radius, with no force and a
			// 0.3 proc coefficient.
			new BlastAttack
			{
				attacker = owner,
				inflictor = owner,
				teamIndex = team,
				attackerFiltering = AttackerFiltering.NeverHitSelf,
				position = points[i],
				radius = radii[i] * 0.85f,
				falloffModel = BlastAttack.FalloffModel.None,
				baseDamage = 0.8f * damageStat,
				baseForce = 0f,
				crit = crit,
				damageType = new DamageTypeCombo { damageType = DamageType.Generic, damageSource = DamageSource.Special },
				procCoefficient = 0.3f
			}.Fire();
		}

		void Detonate(int i)
		{
			if (authority)
				EmsShared.Amaterasu(null, owner, team, points[i], 4.2f * radii[i] / 3.2f, 4f * damageStat, crit, DamageSource.Special, 1600f);
			if (i < flames.Count && flames[i]) EntonVisuals.Douse(flames[i], 0.8f);
		}

		void OnDestroy()
		{
			foreach (GameObject flame in flames)
				if (flame) EntonVisuals.Douse(flame, 0.5f);
		}
	}
}

/*
 * Tilts the Susanoo model's arm bones upward after animation, or its chest bone when no arm bone
 * is found. The tilt eases toward a requested angle until a deadline, then back to zero. Get finds
 * or adds the component on a model, and Awake collects the bones once. Aim sets the goal and the
 * deadline, and LateUpdate applies the eased rotation on top of each frame's animated pose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
	public class EmsAim : MonoBehaviour
	{
		/// <summary>
		/// The blend factor 1 - e^(-12·dt) does not depend on frame rate; at dt = 1/60 it closes
		/// about 18% of the remaining gap each frame.
		/// </summary>
		const float easeRate = 12f;

		const string chestBone = "3sss00t0 spine1";

		static readonly string[] armBones = { "3sss00t0 r upperarm", "3sss00t0 l upperarm" };

		Transform[] bones;

		float target;

		float current;

		float until;

		public static EmsAim Get(Transform model)
		{
			if (!model) return null;
			EmsAim aim = model.GetComponent<EmsAim>();
			return aim ? aim : model.gameObject.AddComponent<EmsAim>();
		}

		void Awake()
		{
			List<Transform> found = new List<Transform>();
			Transform chest = null;
			foreach (Transform transform in GetComponentsInChildren<Transform>(true))
			{
				if (Array.IndexOf(armBones, transform.name) >= 0) found.Add(transform);
				else if (transform.name == chestBone) chest = transform;
			}
			// The chest is used only when no arm bone matched, so the arms are never tilted
			// together with the chest.
			if (found.Count == 0 && chest) found.Add(chest);
			bones = found.ToArray();
			if (bones.Length == 0) Log.Warning("EmsAim: no arm of the EMS's Susanoo found");
		}

		public void Aim(float upDegrees, float seconds)
		{
			target = upDegrees;
			until = Time.time + seconds;
		}

		void LateUpdate()
		{
			// After the deadline the goal drops to 0, so the tilt eases back out instead of
			// snapping off.
			float goal = Time.time <= until ? target : 0f;
			current = Mathf.Lerp(current, goal, 1f - Mathf.Exp(-easeRate * Time.deltaTime));
			if (Mathf.Abs(current) < 0.2f || bones == null) return;
			// LateUpdate runs after the animator, so pre-multiplying rotates the already posed
			// bones about the model's right axis by 85% of the eased angle.
			Quaternion up = Quaternion.AngleAxis(-current * 0.85f, transform.right);
			foreach (Transform bone in bones)
				if (bone) bone.rotation = up * bone.rotation;
		}
	}
}

/*
 * Per-body tally of damage blocked while guarding. Raised resets it, Stopped adds non-negative
 * amounts from ShieldBlock, and Spend returns the total and resets it.
 */
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
	public class EmsShield : MonoBehaviour
	{
		public float stopped;

		public static EmsShield Get(RoR2.CharacterBody body)
		{
			EmsShield shield = body.GetComponent<EmsShield>();
			return shield ? shield : body.gameObject.AddComponent<EmsShield>();
		}

		public void Raised() { stopped = 0f; }

		public void Stopped(float damage) { stopped += Mathf.Max(0f, damage); }

		public float Spend()
		{
			float spent = stopped;
			stopped = 0f;
			return spent;
		}
	}
}

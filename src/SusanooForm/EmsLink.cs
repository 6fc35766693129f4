/*
 * Per-body flag for whether a link window is open: it is open while guarding is set or until the
 * time set by Open. Close clears both.
 */
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
	public class EmsLink : MonoBehaviour
	{
		float until = -99f;

		public bool guarding;

		public static EmsLink Get(RoR2.CharacterBody body)
		{
			EmsLink link = body.GetComponent<EmsLink>();
			return link ? link : body.gameObject.AddComponent<EmsLink>();
		}

		public void Open(float seconds)
		{
			// Max keeps a shorter Open call from cutting an already longer window.
			until = Mathf.Max(until, Time.time + seconds);
		}

		public void Close()
		{
			until = -99f;
			guarding = false;
		}

		public bool Linkable => guarding || Time.time <= until;
	}
}

using System.Collections.Generic;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou
{
    // The animator's states and clips as the skill states ask for them.
    public static class SasukeAnimator
    {
        private static Dictionary<string, float> lengths;

        /// <summary>The state when the layer holds it, else the fallback.</summary>
        public static string Resolve(Animator animator, string layer, string state, string fallback)
        {
            int index = animator ? animator.GetLayerIndex(layer) : -1;
            return index >= 0 && animator.HasState(index, Animator.StringToHash(state)) ? state : fallback;
        }

        /// <summary>The clip's length in seconds, read once from the survivor model's controller; 1 for a clip it lacks.</summary>
        public static float ClipLength(string clip)
        {
            if (lengths == null)
            {
                lengths = new Dictionary<string, float>();
                GameObject model = SasukeMangekyouSurvivor.instance != null ? SasukeMangekyouSurvivor.instance.characterModelObject : null;
                Animator animator = model ? model.GetComponentInChildren<Animator>() : null;
                if (animator && animator.runtimeAnimatorController)
                    foreach (AnimationClip each in animator.runtimeAnimatorController.animationClips) lengths[each.name] = each.length;
            }
            return lengths.TryGetValue(clip, out float length) ? length : 1f;
        }
    }
}

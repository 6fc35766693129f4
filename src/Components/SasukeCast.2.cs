/*
 * Tracks one cast per body, reached through Get. Light replaces any earlier effect, and Chirp
 * stores the looping sound's playing ID so Clear can fade it out. Update polls the body state
 * machine only while a cast is active.
 */
using EntityStates.SasukeMangekyou;
using RoR2;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components {
    // Holds the lightning effect of a cast and its looping sound, and clears both once the body state machine
    // leaves a Chidori state.
    public class SasukeCast : MonoBehaviour {
        public GameObject lightning;
        public bool onBlade;
        public Vector3 wallInto;
        private bool active;
        private EntityStateMachine bodyMachine;
        private uint chirp;

        /// <summary>
        /// An ID of 0 means no sound is stored.
        /// </summary>
        public void Chirp(uint playingId) { chirp = playingId; }

        public static SasukeCast Get(GameObject body) {
            SasukeCast component = body.GetComponent<SasukeCast>();
            return component ? component : body.AddComponent<SasukeCast>();
        }

        // the effect is spawned parented to its anchor child
        public void Light(ChildLocator childLocator, GameObject prefab, string anchor, bool blade) {
            // Clears first, so the previous effect and sound are stopped before the new ones
            // start.
            Clear();
            Transform parent = childLocator ? childLocator.FindChild(anchor) : null;
            // With no anchor or prefab, the component stays inactive after the Clear.
            if (!parent || !prefab) return;
            lightning = Object.Instantiate(prefab, parent);
            lightning.transform.localPosition = Vector3.zero;
            lightning.transform.localRotation = Quaternion.identity;
            onBlade = blade;
            active = true;
        }

        public void Clear() {
            if (lightning) Destroy(lightning);
            lightning = null;
            onBlade = false;
            active = false;
            // The sound fades out linearly over 150 ms.
            if (chirp != 0) AkSoundEngine.StopPlayingID(chirp, 150, AkCurveInterpolation.AkCurveInterpolation_Linear);
            chirp = 0;
        }

        private void Update() {
            if (!active) return;
            // Found by the custom name "Body" and cached after the first lookup.
            if (!bodyMachine) bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (!bodyMachine || !(bodyMachine.state is IChidoriState)) Clear();
        }

        private void OnDestroy() { Clear(); }
    }
}

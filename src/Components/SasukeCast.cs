/*
 * Keeps one lightning effect, parented to a model child, and one sound id per body. Light replaces
 * any earlier effect. Update clears both once the "Body" state machine is missing or leaves an
 * IChidoriState, and Get adds the component on first use.
 */
using RoR2;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components
{
    public class SasukeCast : MonoBehaviour
    {
        public GameObject lightning;
        public bool onBlade;
        public Vector3 wallInto;
        EntityStateMachine bodyMachine;
        uint chirp;
        bool active;

        /// <summary>
        /// Kept so Clear can stop the sound; 0 means nothing is playing.
        /// </summary>
        public void Chirp(uint playingId) => chirp = playingId;
        public static SasukeCast Get(GameObject body)
        {
            SasukeCast cast = body.GetComponent<SasukeCast>();
            return cast ? cast : body.AddComponent<SasukeCast>();
        }

        public void Light(ChildLocator childLocator, GameObject prefab, string anchor, bool blade)
        {
            Clear();
            Transform anchorTransform = childLocator ? childLocator.FindChild(anchor) : null;
            if (!anchorTransform || !prefab) return;
            lightning = UnityEngine.Object.Instantiate(prefab, anchorTransform);
            lightning.transform.localPosition = Vector3.zero;
            lightning.transform.localRotation = Quaternion.identity;
            onBlade = blade;
            active = true;
        }

        public void Clear()
        {
            if (lightning) Destroy(lightning);
            lightning = null;
            onBlade = false;
            active = false;
            // Fades the sound out linearly over 150 ms instead of cutting it.
            if (chirp != 0) AkSoundEngine.StopPlayingID(chirp, 150, AkCurveInterpolation.AkCurveInterpolation_Linear);
            chirp = 0;
        }

        void Update()
        {
            if (!active) return;
            // Looked up lazily on the first active frame and cached afterwards.
            if (!bodyMachine) bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (!bodyMachine || !(bodyMachine.state is IChidoriState)) Clear();
        }

        void OnDestroy() => Clear();
    }
}

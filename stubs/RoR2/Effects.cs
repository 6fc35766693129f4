// Stand-in for the game (RoR2): effects (EffectManager, EffectData, EffectComponent, VFXAttributes, DestroyOnTimer), screen shake, overlays and temporary visuals. They place objects and draw nothing.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class EffectData
    {
        public Vector3 origin, start;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f, genericFloat;
        public uint genericUInt;
        public Color32 color = new Color32(255, 255, 255, 255);
        public GameObject rootObject;
        public short modelChildIndex = -1;
        public EffectData() { }
        public EffectData Clone() => (EffectData)MemberwiseClone();
    }

    public class EffectComponent : MonoBehaviour
    {
        public EffectData effectData;
        public bool positionAtReferencedTransform, parentToReferencedTransform, applyScale, disregardZScale;
        public string soundName;
        void Start()
        {
            if (effectData == null) return;
            var root = effectData.rootObject ? effectData.rootObject.transform : null;
            if (root && positionAtReferencedTransform) { transform.position = root.position; transform.rotation = root.rotation; }
            if (root && parentToReferencedTransform) transform.SetParent(root, true);
            if (applyScale) transform.localScale = new Vector3(effectData.scale, effectData.scale, disregardZScale ? 1f : effectData.scale);
            if (!string.IsNullOrEmpty(soundName)) Util.PlaySound(soundName, gameObject);
        }
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, Always }
        public VFXPriority vfxPriority;
        public bool DoNotPool;
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        public bool resetAgeOnDisable;
        float age;
        void FixedUpdate() { age += Time.fixedDeltaTime; if (age >= duration) Destroy(gameObject); }
        void OnDisable() { if (resetAgeOnDisable) age = 0f; }
    }

    public static class EffectManager
    {
        // Every spawn request, kept for the host to read.
        public static readonly List<(GameObject prefab, EffectData data)> spawned = new List<(GameObject, EffectData)>();
        public static readonly List<(NetworkSoundEventIndex sound, Vector3 position)> sounds = new List<(NetworkSoundEventIndex, Vector3)>();

        /// <summary>
        /// transmit is ignored here and nothing is sent to clients. In the game, a true value sends
        /// the effect over the network to clients.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            effectData = effectData?.Clone() ?? new EffectData();
            spawned.Add((effectPrefab, effectData));
            if (!effectPrefab) return;
            var go = Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            var ec = go.GetComponent<EffectComponent>();
            if (ec) ec.effectData = effectData;
        }
        public static void SimpleImpactEffect(GameObject effectPrefab, Vector3 hitPos, Vector3 normal, bool transmit)
            => SpawnEffect(effectPrefab, new EffectData { origin = hitPos, rotation = normal == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(normal) }, transmit);
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            if (!obj) return;
            var ml = obj.GetComponent<ModelLocator>();
            var cl = ml && ml.modelTransform ? ml.modelTransform.GetComponent<ChildLocator>() : null;
            var muzzle = cl ? cl.FindChild(muzzleName) : null;
            var data = new EffectData { origin = muzzle ? muzzle.position : obj.transform.position, rootObject = obj, modelChildIndex = (short)(cl ? cl.FindChildIndex(muzzleName) : -1) };
            SpawnEffect(effectPrefab, data, transmit);
        }
        /// <summary>
        /// The sound is only recorded in the list and never played. In the game, the networked
        /// sound event is played at the given position.
        /// </summary>
        public static void SimpleSoundEffect(NetworkSoundEventIndex soundEventIndex, Vector3 soundPosition, bool transmit) => sounds.Add((soundEventIndex, soundPosition));
    }

    public struct Wave
    {
        public float amplitude, frequency, cycleOffset;
    }

    public class ShakeEmitter : MonoBehaviour
    {
        public static readonly List<ShakeEmitter> instances = new List<ShakeEmitter>();
        public bool amplitudeTimeDecay = true;
        public Wave wave;
        public float duration, radius, age;
        void OnEnable() => instances.Add(this);
        void OnDisable() => instances.Remove(this);
        void Update() { age += Time.deltaTime; if (age >= duration) Destroy(gameObject); }
        public static ShakeEmitter CreateSimpleShakeEmitter(Vector3 position, Wave wave, float duration, float radius, bool amplitudeTimeDecay)
        {
            var go = new GameObject("ShakeEmitter");
            go.transform.position = position;
            var s = go.AddComponent<ShakeEmitter>();
            s.wave = wave; s.duration = duration; s.radius = radius; s.amplitudeTimeDecay = amplitudeTimeDecay;
            return s;
        }
    }

    public class TemporaryOverlayInstance
    {
        public bool animateShaderAlpha;
        public Material originalMaterial, materialInstance;
        public GameObject assignedGameObject;
        public CharacterModel assignedCharacterModel;
        internal bool removed;
        public void AddToCharacterModel(CharacterModel model)
        {
            assignedCharacterModel = model;
            // This stub hands out the original material itself, so every overlay shares one asset.
            // The game makes a new material copy for each overlay.
            materialInstance = originalMaterial;
            if (model && !model.temporaryOverlays.Contains(this)) model.temporaryOverlays.Add(this);
        }
        public void RemoveFromCharacterModel() { if (assignedCharacterModel) assignedCharacterModel.temporaryOverlays.Remove(this); assignedCharacterModel = null; }
        public void Destroy() { RemoveFromCharacterModel(); removed = true; TemporaryOverlayManager.overlays.Remove(this); }
    }

    public static class TemporaryOverlayManager
    {
        internal static readonly List<TemporaryOverlayInstance> overlays = new List<TemporaryOverlayInstance>();
        public static TemporaryOverlayInstance AddOverlay(GameObject go)
        {
            var o = new TemporaryOverlayInstance { assignedGameObject = go };
            overlays.Add(o);
            return o;
        }
    }

    // A visual that follows a body while its condition holds; on exit it turns on its exit components.
    public class TemporaryVisualEffect : MonoBehaviour
    {
        public enum VisualState { Enter, Exit }
        public float radius = 1f;
        public Transform parentTransform, visualTransform;
        public MonoBehaviour[] enterComponents, exitComponents;
        public HealthComponent healthComponent;
        public VisualState visualState;
        VisualState shown = (VisualState)(-1);
        void Start() => Apply();
        void Update()
        {
            if (!healthComponent || !healthComponent.alive) visualState = VisualState.Exit;
            if (parentTransform) { transform.position = parentTransform.position; }
            Apply();
        }
        void Apply()
        {
            if (shown == visualState) return;
            shown = visualState;
            foreach (var c in (visualState == VisualState.Enter ? enterComponents : exitComponents) ?? new MonoBehaviour[0]) if (c) c.enabled = true;
            if (visualTransform && visualState == VisualState.Enter) visualTransform.localScale = Vector3.one * radius;
        }
    }
}

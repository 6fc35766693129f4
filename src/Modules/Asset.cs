/*
 * Loads crosshair prefabs by name from the game's legacy resources and turns asset bundle prefabs
 * into registered effects. All the LoadEffect overloads lead into the four-argument one. That
 * overload adds any component an effect lacks and puts the effect def into the mod's content pack.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Modules
{
    public static class Asset
    {
        /// <summary>
        /// For example, a crosshairName of "Standard" loads the path
        /// "Prefabs/Crosshair/StandardCrosshair".
        /// </summary>
        public static GameObject LoadCrosshair(string crosshairName) => LegacyResourcesAPI.Load<GameObject>("Prefabs/Crosshair/" + crosshairName + "Crosshair");

        public static GameObject LoadEffect(AssetBundle bundle, string resourceName) => LoadEffect(bundle, resourceName, "", false);

        public static GameObject LoadEffect(AssetBundle bundle, string resourceName, bool parentToTransform) => LoadEffect(bundle, resourceName, "", parentToTransform);

        // A bundle prefab made into one of the game's effects and registered; null when the bundle lacks it.
        public static GameObject LoadEffect(AssetBundle bundle, string resourceName, string soundName, bool parentToTransform)
        {
            GameObject effect = bundle.LoadAsset<GameObject>(resourceName);
            if (!effect)
            {
                Log.ErrorAssetBundle(resourceName, bundle.name);
                return null;
            }
            Ensure<DestroyOnTimer>(effect);
            Ensure<NetworkIdentity>(effect);
            Ensure<VFXAttributes>(effect).vfxPriority = VFXAttributes.VFXPriority.Always;
            EffectComponent component = Ensure<EffectComponent>(effect);
            component.parentToReferencedTransform = parentToTransform;
            // The effect is always placed at the referenced transform; parentToTransform only
            // decides whether it also follows that transform.
            component.positionAtReferencedTransform = true;
            component.soundName = soundName;
            Content.CreateAndAddEffectDef(effect);
            return effect;
        }

        /// <summary>
        /// A component the prefab already has is reused with its own settings, so only missing
        /// components are added.
        /// </summary>
        static T Ensure<T>(GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            return component ? component : gameObject.AddComponent<T>();
        }
    }
}

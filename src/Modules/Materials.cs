using RoR2;
using UnityEngine;

namespace SasukeMangekyouMod.Modules
{
    public static class Materials
    {
        // The game's standard shader.
        public static Shader hotpoo = LegacyResourcesAPI.Load<Shader>("Shaders/Deferred/HGStandard");

        // A bundle material moved onto the game's shader.
        public static Material LoadMaterial(AssetBundle bundle, string materialName)
        {
            Material material = bundle.LoadAsset<Material>(materialName);
            if (!material)
            {
                Log.ErrorAssetBundle(materialName, bundle.name);
                return null;
            }
            material.shader = hotpoo;
            return material;
        }

        public static void SetEmission(Material material, float power, Color color)
        {
            material.EnableKeyword("_EMISSION");
            material.SetColor("_EmColor", color);
            material.SetFloat("_EmPower", power);
        }

        // The shader's _Cull: 2 hides back faces, 0 draws both sides.
        public static void SetCull(Material material, bool cull) => material.SetFloat("_Cull", cull ? 2f : 0f);
    }
}

/*
 * Loads the survivor's textures, materials and effect prefabs from an asset bundle into static
 * fields, registers its network sounds, and builds a few prefabs at runtime. Init stores the
 * bundle and then runs three steps in a fixed order: materials, effects, body visuals. Materials
 * must come before effects because the lightning-arc setup copies arcMaterial into each arc
 * component. Missing bundle assets are mostly logged and left null, and the arc and body-visual
 * helpers skip setup on a null prefab. Body visuals are shown per body through predicates that
 * test buffs from SasukeBuffs and the Mangekyou genjutsu buff.
 */
using R2API;
using RoR2;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou
{
    public static class SasukeAssets
    {
        // particle effects
        public static GameObject chidoriOrbPrefab;
        public static GameObject chidoriBladePrefab;
        public static GameObject dashTrailPrefab;
        public static GameObject sharinganFlashPrefab;
        public static GameObject mangekyouFlashPrefab;
        public static GameObject susanooPrefab;

        public static GameObject lightningBurstEffect;
        public static GameObject hitSparkEffect;
        public static GameObject shunshinBurstEffect;

        public static GameObject counterFlashEffect;

        public static GameObject amaterasuIgniteEffect;
        public static GameObject amaterasuGroundEffect;
        public static GameObject amaterasuSpreadEffect;

        // attached visuals
        public static GameObject tomoeMarkPrefab;
        public static GameObject amaterasuFlamesPrefab;
        public static GameObject chidoriShockPrefab;

        // placed areas
        public static GameObject amaterasuSurfacePrefab;

        public static Material amaterasuOverlayMaterial;

        // materials
        public static Material bladeTrailMaterial;
        public static Material bladeTrailLightningMaterial;
        public static Material bladeTrailDarkMaterial;
        public static Material arcMaterial;
        public static Material ghostMaterial;
        public static Material bloodMaterial;

        // HUD faces
        public static Texture sharinganEyes;
        public static Texture mangekyouEyes;
        public static Texture plainEyes;

        // sounds
        public static NetworkSounds kusanagiHitSoundEvent;
        public static NetworkSounds lightningHitSoundEvent;
        public static NetworkSounds bladeLightningHitSoundEvent;
        public static NetworkSounds chidoriBlastSoundEvent;
        public static NetworkSounds amaterasuIgniteSoundEvent;
        public static NetworkSounds susanooSoundEvent;

        /// <summary>
        /// Kept so the private loaders can reach the bundle without it being passed around, so none
        /// of them may run before Init assigns it.
        /// </summary>
        private static AssetBundle _assetBundle;

        public static void Init(AssetBundle assetBundle)
        {
            _assetBundle = assetBundle;

            kusanagiHitSoundEvent = Content.CreateAndAddNetworkSounds(SasukeSounds.kusanagiHit);
            lightningHitSoundEvent = Content.CreateAndAddNetworkSounds(SasukeSounds.lightningHit);
            bladeLightningHitSoundEvent = Content.CreateAndAddNetworkSounds(SasukeSounds.bladeLightningHit);
            chidoriBlastSoundEvent = Content.CreateAndAddNetworkSounds(SasukeSounds.chidoriBlast);
            amaterasuIgniteSoundEvent = Content.CreateAndAddNetworkSounds(SasukeSounds.amaterasuIgnite);
            susanooSoundEvent = Content.CreateAndAddNetworkSounds(SasukeSounds.susanooForm);

            // Unlike the two textures below, a missing Sharingan face is not logged and just stays
            // null.
            sharinganEyes = assetBundle.LoadAsset<Texture>("texSasukeEyes");

            mangekyouEyes = assetBundle.LoadAsset<Texture>("texSasukeEyesMangekyou");
            if (!mangekyouEyes) Log.ErrorAssetBundle("texSasukeEyesMangekyou", assetBundle.name);

            plainEyes = assetBundle.LoadAsset<Texture>("texSasukeEyesPlain");
            if (!plainEyes) Log.ErrorAssetBundle("texSasukeEyesPlain", assetBundle.name);

            // LoadMaterials has to run before CreateEffects. AddArcs reads arcMaterial at call
            // time, so swapping the order would give every arc component a null material.
            LoadMaterials();
            CreateEffects();
            CreateBodyVisuals();
        }

        private static void LoadMaterials()
        {
            bladeTrailMaterial = LoadBundleMaterial("matSasukeBladeTrail");
            bladeTrailLightningMaterial = LoadBundleMaterial("matSasukeBladeTrailLightning");
            bladeTrailDarkMaterial = LoadBundleMaterial("matSasukeBladeTrailDark");
            arcMaterial = LoadBundleMaterial("matSasukeArc");
            ghostMaterial = LoadBundleMaterial("matSasukeGhost");
            bloodMaterial = LoadBundleMaterial("matSasukeBlood");
            amaterasuOverlayMaterial = LoadBundleMaterial("matSasukeAmaterasuOverlay");
        }

        private static void CreateEffects()
        {
            chidoriOrbPrefab = LoadBundlePrefab("SasukeChidoriOrb");
            // A lifetime of -1 here gives the arcs a 0.05 interval in AddArcs, while the burst's
            // positive 0.28 gives 0.04.
            AddArcs(chidoriOrbPrefab, LightningArcs.Shape.Sphere, 4, 0.45f, 1f, 0.035f, -1);

            chidoriBladePrefab = LoadBundlePrefab("SasukeChidoriBlade");
            AddArcs(chidoriBladePrefab, LightningArcs.Shape.Segment, 3, 0.25f, 0.6f, 0.03f, -1);

            dashTrailPrefab = LoadBundlePrefab("SasukeDashTrail");
            sharinganFlashPrefab = LoadBundlePrefab("SasukeSharinganFlash");
            mangekyouFlashPrefab = LoadBundlePrefab("SasukeMangekyouFlash");
            // Only this flash fades its light (over 0.6). The dash trail, Sharingan flash and
            // Susanoo prefabs are stored exactly as loaded.
            LightFade.AddTo(mangekyouFlashPrefab, 0.6f);

            susanooPrefab = LoadBundlePrefab("SasukeSusanooRibcage");

            lightningBurstEffect = LoadScaledEffect("SasukeLightningBurst", 1.5f);
            AddArcs(lightningBurstEffect, LightningArcs.Shape.Sphere, 7, 0.6f, 1.15f, 0.06f, 0.28f);
            LightFade.AddTo(lightningBurstEffect, 0.3f);

            amaterasuIgniteEffect = LoadScaledEffect("SasukeAmaterasuIgnite", 1.5f);
            LightFade.AddTo(amaterasuIgniteEffect, 0.5f);

            // The second argument is the DestroyOnTimer lifetime, not a scale, so the ground
            // effect lasts 5 seconds while its size comes from the spawning effect data.
            amaterasuGroundEffect = LoadScaledEffect("SasukeAmaterasuGround", 5f);

            hitSparkEffect = LoadEffect("SasukeHitSpark");
            shunshinBurstEffect = LoadEffect("SasukeShunshinBurst");

            counterFlashEffect = LoadEffect("SasukeCounterFlash");
            LightFade.AddTo(counterFlashEffect, 0.4f);

            // The 1.5 is again a lifetime. The spread is not a scaled effect, and it only gets its
            // FlameStreak if the bundle actually held the prefab.
            amaterasuSpreadEffect = LoadEffect("SasukeAmaterasuSpread", 1.5f);
            if (amaterasuSpreadEffect) amaterasuSpreadEffect.AddComponent<FlameStreak>().duration = 0.3f;
        }

        private static GameObject LoadBundlePrefab(string name)
        {
            // Returns null when the asset is absent, after logging. Callers that add components
            // guard against that themselves.
            GameObject prefab = _assetBundle.LoadAsset<GameObject>(name);
            if (!prefab) Log.ErrorAssetBundle(name, _assetBundle.name);
            return prefab;
        }

        // Runtime-created prefabs hang off an inactive container kept for the whole session,
        // so they stay dormant until instantiated.
        private static Transform runtimePrefabs;
        /// <summary>
        /// For a null source, an empty GameObject is created at the scene root and then moved under
        /// the holder with local coordinates kept. A non-null source is cloned directly under it.
        /// Either way the copy sits beneath an inactive parent, and its name is overwritten so the
        /// clone suffix is dropped.
        /// </summary>
        private static GameObject RuntimePrefab(GameObject source, string name)
        {
            // The holder is made lazily on first use and survives scene loads, so later calls keep
            // reusing the same container.
            if (!runtimePrefabs)
            {
                GameObject holder = new GameObject("SasukeRuntimePrefabs");
                holder.SetActive(false);
                Object.DontDestroyOnLoad(holder);
                runtimePrefabs = holder.transform;
            }
            GameObject prefab = source ? Object.Instantiate(source, runtimePrefabs) : new GameObject();
            if (!source) prefab.transform.SetParent(runtimePrefabs, false);
            prefab.name = name;
            return prefab;
        }

        private static Material LoadBundleMaterial(string name)
        {
            Material material = _assetBundle.LoadAsset<Material>(name);
            if (!material) Log.ErrorAssetBundle(name, _assetBundle.name);
            return material;
        }

        /// <summary>
        /// Defaults to a one-second lifetime. Pooling is switched off on every effect loaded this
        /// way, so each spawn is a fresh instance destroyed by its own timer.
        /// </summary>
        private static GameObject LoadEffect(string name, float lifetime = 1f)
        {
            GameObject prefab = Asset.LoadEffect(_assetBundle, name, "", false);
            if (prefab)
            {
                prefab.GetComponent<DestroyOnTimer>().duration = lifetime;
                prefab.GetComponent<VFXAttributes>().DoNotPool = true;
            }
            return prefab;
        }

        // effects that take their scale from the effect data they are spawned with
        private static GameObject LoadScaledEffect(string name, float lifetime = 1f)
        {
            GameObject prefab = LoadEffect(name, lifetime);
            if (prefab) prefab.GetComponent<EffectComponent>().applyScale = true;
            return prefab;
        }

        /// <summary>
        /// Does nothing for a null prefab. The interval is chosen from lifetime: a positive
        /// lifetime such as 0.28 gets 0.04, and zero or a negative value such as -1 gets 0.05.
        /// </summary>
        private static void AddArcs(GameObject prefab, LightningArcs.Shape shape, int count,
            float reachMin, float reachMax, float width, float lifetime)
        {
            if (!prefab) return;
            LightningArcs arcs = prefab.AddComponent<LightningArcs>();
            arcs.shape = shape;
            arcs.count = count;
            arcs.reachMin = reachMin;
            arcs.reachMax = reachMax;
            arcs.width = width;
            arcs.lifetime = lifetime;
            arcs.interval = lifetime > 0f ? 0.04f : 0.05f;
            arcs.material = arcMaterial;
        }

        private static void CreateBodyVisuals()
        {
            // The tomoe ring only shows on a Sharingan mark that hasn't also been turned into a genjutsu.
            tomoeMarkPrefab = BodyVisual(LoadBundlePrefab("SasukeTomoeMark"));
            // BodyVisual returns null when the mark prefab is missing, hence this guard. If the
            // genjutsu buff was never created, the second test passes and the mark alone decides.
            if (tomoeMarkPrefab) TempVisualEffectAPI.AddTemporaryVisualEffect(tomoeMarkPrefab,
                body => body && body.HasBuff(SasukeBuffs.sharinganMarkBuff) &&
                    (!MangekyouContent.genjutsuBuff || !body.HasBuff(MangekyouContent.genjutsuBuff)), true);

            // Loaded as a plain prefab with no body-visual setup or predicate attached.
            amaterasuSurfacePrefab = LoadBundlePrefab("SasukeAmaterasuSurface");

            // RuntimePrefab never returns null, so unlike the tomoe mark this needs no guard
            // before adding AmaterasuBody.
            amaterasuFlamesPrefab = BodyVisual(RuntimePrefab(null, "SasukeAmaterasuBurning"));
            amaterasuFlamesPrefab.AddComponent<AmaterasuBody>();
            TempVisualEffectAPI.AddTemporaryVisualEffect(amaterasuFlamesPrefab, body => body && body.HasBuff(SasukeBuffs.amaterasuBuff), true);

            chidoriShockPrefab = BodyVisual(ChidoriShock());
            TempVisualEffectAPI.AddTemporaryVisualEffect(chidoriShockPrefab, body => body && body.HasBuff(SasukeBuffs.chidoriShockBuff), true);
        }

        /// <summary>
        /// Builds a sphere of three persistent-style arcs (lifetime -1) plus a flickering child
        /// point light. The light's colour matches the chidoriShockBuff colour in SasukeBuffs.
        /// </summary>
        private static GameObject ChidoriShock()
        {
            GameObject prefab = RuntimePrefab(null, "SasukeChidoriShock");
            AddArcs(prefab, LightningArcs.Shape.Sphere, 3, 0.5f, 1.1f, 0.035f, -1);

            GameObject lightGo = new GameObject("Light");
            // Passing false keeps the light at the prefab's local origin.
            lightGo.transform.SetParent(prefab.transform, false);
            Light pointLight = lightGo.AddComponent<Light>();
            pointLight.type = LightType.Point;
            pointLight.color = new Color(0.5f, 0.75f, 1f);
            pointLight.intensity = 1.5f;
            pointLight.range = 3f;
            lightGo.AddComponent<LightFlicker>();

            return prefab;
        }

        // The timer is enabled when the visual exits, so it is destroyed shortly after the buff ends.
        internal static GameObject BodyVisual(GameObject prefab)
        {
            if (!prefab) return null;

            // The visual transform is the prefab root itself, so everything on the prefab, arcs
            // and lights included, is what enters and exits.
            TemporaryVisualEffect visual = prefab.AddComponent<TemporaryVisualEffect>();
            visual.visualTransform = prefab.transform;

            DestroyOnTimer timer = prefab.AddComponent<DestroyOnTimer>();
            timer.duration = 0.3f;
            // Disabled so it does not count down while the buff holds; exit enables it, and 0.3
            // seconds later the object is destroyed.
            timer.enabled = false;

            // An empty array rather than null, so there is nothing to toggle on entry.
            visual.enterComponents = new MonoBehaviour[0];
            visual.exitComponents = new MonoBehaviour[] { timer };

            return prefab;
        }
    }
}

/*
 * Loads and builds the visual and sound assets for Sasuke's skills into static fields, which other
 * code reads once Init has run. Init stores the bundle, registers six network sound events, and
 * loads the eye textures. It then runs LoadMaterials, CreateEffects and CreateBodyVisuals in that
 * order, because AddArcs copies arcMaterial when it is called and SoftBurst clones
 * lightningBurstEffect. A missing bundle asset is logged and left null, and the local helpers pass
 * null prefabs through instead of throwing. Prefabs built in code are parked under an inactive
 * holder, and three body visuals are registered with conditions that depend on buffs.
 */
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou
{
    // The VFX, overlay materials and assets for Sasuke's skills.
    public static class SasukeAssets
    {
        /// <summary>
        /// Set during Init by CreateEffects and CreateBodyVisuals. A prefab loaded from the bundle
        /// stays null when its asset is missing. amaterasuFlamesPrefab and chidoriShockPrefab are
        /// built in code and are never null.
        /// </summary>
        public static GameObject chidoriOrbPrefab;
        public static GameObject chidoriBladePrefab;

        public static GameObject dashTrailPrefab;
        public static GameObject sharinganFlashPrefab;
        public static GameObject mangekyouFlashPrefab;
        public static GameObject susanooPrefab;
        public static GameObject lightningBurstEffect;
        public static GameObject nagashiBurstEffect;
        public static GameObject nagashiPulseEffect;
        public static GameObject hitSparkEffect;
        public static GameObject shunshinBurstEffect;
        public static GameObject counterFlashEffect;
        public static GameObject amaterasuIgniteEffect;
        public static GameObject amaterasuGroundEffect;
        public static GameObject amaterasuSpreadEffect;
        public static GameObject tomoeMarkPrefab;
        public static GameObject amaterasuFlamesPrefab;
        public static GameObject chidoriShockPrefab;
        public static GameObject amaterasuSurfacePrefab;

        /// <summary>
        /// Set by LoadMaterials; each one stays null, with an error logged, if the bundle lacks it.
        /// </summary>
        public static Material amaterasuOverlayMaterial;
        public static Material bladeTrailMaterial;
        public static Material bladeTrailLightningMaterial;
        public static Material bladeTrailDarkMaterial;
        public static Material arcMaterial;
        public static Material ghostMaterial;
        public static Material bloodMaterial;

        // The eye textures.
        public static Texture sharinganEyes;
        public static Texture mangekyouEyes;
        public static Texture plainEyes;

        /// <summary>
        /// Created and registered through Modules.Content at the start of Init, one for each
        /// SasukeSounds entry used here.
        /// </summary>
        public static Modules.NetworkSounds kusanagiHitSoundEvent;
        public static Modules.NetworkSounds lightningHitSoundEvent;
        public static Modules.NetworkSounds bladeLightningHitSoundEvent;
        public static Modules.NetworkSounds chidoriBlastSoundEvent;
        public static Modules.NetworkSounds amaterasuIgniteSoundEvent;
        public static Modules.NetworkSounds susanooSoundEvent;

        private static AssetBundle _assetBundle;
        /// <summary>
        /// Created lazily by RuntimePrefab and tested with Unity's null check, so a destroyed
        /// holder is rebuilt on the next call.
        /// </summary>
        private static Transform runtimePrefabs;

        public static void Init(AssetBundle assetBundle)
        {
            // Must come first, because every private loader below reads _assetBundle rather than
            // taking it as a parameter.
            _assetBundle = assetBundle;

            kusanagiHitSoundEvent = Modules.Content.CreateAndAddNetworkSounds(SasukeSounds.kusanagiHit);
            lightningHitSoundEvent = Modules.Content.CreateAndAddNetworkSounds(SasukeSounds.lightningHit);
            bladeLightningHitSoundEvent = Modules.Content.CreateAndAddNetworkSounds(SasukeSounds.bladeLightningHit);
            chidoriBlastSoundEvent = Modules.Content.CreateAndAddNetworkSounds(SasukeSounds.chidoriBlast);
            amaterasuIgniteSoundEvent = Modules.Content.CreateAndAddNetworkSounds(SasukeSounds.amaterasuIgnite);
            susanooSoundEvent = Modules.Content.CreateAndAddNetworkSounds(SasukeSounds.susanooForm);
            sharinganEyes = assetBundle.LoadAsset<Texture>("texSasukeEyes");
            mangekyouEyes = assetBundle.LoadAsset<Texture>("texSasukeEyesMangekyou");
            // A missing Mangekyou or plain texture logs an error and leaves its field null;
            // nothing here substitutes another texture.
            if (!mangekyouEyes) Log.ErrorAssetBundle("texSasukeEyesMangekyou", assetBundle.name);
            plainEyes = assetBundle.LoadAsset<Texture>("texSasukeEyesPlain");
            if (!plainEyes) Log.ErrorAssetBundle("texSasukeEyesPlain", assetBundle.name);

            // Must run before the next two steps, because AddArcs reads arcMaterial at the moment
            // it is called.
            LoadMaterials();
            CreateEffects();
            CreateBodyVisuals();
        }

        private static void LoadMaterials()
        {
            // The blade trails.
            bladeTrailMaterial = LoadBundleMaterial("matSasukeBladeTrail");
            bladeTrailLightningMaterial = LoadBundleMaterial("matSasukeBladeTrailLightning");
            bladeTrailDarkMaterial = LoadBundleMaterial("matSasukeBladeTrailDark");

            // The lightning arcs.
            arcMaterial = LoadBundleMaterial("matSasukeArc");
            ghostMaterial = LoadBundleMaterial("matSasukeGhost");
            bloodMaterial = LoadBundleMaterial("matSasukeBlood");

            // The Amaterasu overlay.
            amaterasuOverlayMaterial = LoadBundleMaterial("matSasukeAmaterasuOverlay");
        }

        private static void CreateEffects()
        {
            // Chidori's orb: lasting lightning arcs around a sphere.
            chidoriOrbPrefab = LoadBundlePrefab("SasukeChidoriOrb");
            AddArcs(chidoriOrbPrefab, Components.LightningArcs.Shape.Sphere, 4, 0.45f, 1f, 0.035f, -1f);

            // The Chidori blade.
            chidoriBladePrefab = LoadBundlePrefab("SasukeChidoriBlade");
            AddArcs(chidoriBladePrefab, Components.LightningArcs.Shape.Segment, 3, 0.25f, 0.6f, 0.03f, -1f);

            dashTrailPrefab = LoadBundlePrefab("SasukeDashTrail");
            sharinganFlashPrefab = LoadBundlePrefab("SasukeSharinganFlash");
            mangekyouFlashPrefab = LoadBundlePrefab("SasukeMangekyouFlash");
            Components.LightFade.AddTo(mangekyouFlashPrefab, 0.6f);
            susanooPrefab = LoadBundlePrefab("SasukeSusanooRibcage");
            lightningBurstEffect = LoadScaledEffect("SasukeLightningBurst", 1.5f);
            AddArcs(lightningBurstEffect, Components.LightningArcs.Shape.Sphere, 7, 0.6f, 1.15f, 0.06f, 0.28f);
            Components.LightFade.AddTo(lightningBurstEffect, 0.3f);
            // The burst already has its LightningArcs component on the root, and SoftBurst only
            // destroys named children, so both Nagashi copies keep the arcs.
            nagashiBurstEffect = SoftBurst(lightningBurstEffect, "SasukeNagashiBurst", 0.2f);
            nagashiPulseEffect = SoftBurst(lightningBurstEffect, "SasukeNagashiPulse", 0.2f);
            // SoftBurst returns null when the source burst failed to load, which is why the
            // component is only added after this check.
            if (nagashiPulseEffect) nagashiPulseEffect.AddComponent<Components.NagashiDischarge>();
            amaterasuIgniteEffect = LoadScaledEffect("SasukeAmaterasuIgnite", 1.5f);
            Components.LightFade.AddTo(amaterasuIgniteEffect, 0.5f);
            amaterasuGroundEffect = LoadScaledEffect("SasukeAmaterasuGround", 5f);
            hitSparkEffect = LoadEffect("SasukeHitSpark", 1f);
            shunshinBurstEffect = LoadEffect("SasukeShunshinBurst", 1f);
            counterFlashEffect = LoadEffect("SasukeCounterFlash", 1f);
            Components.LightFade.AddTo(counterFlashEffect, 0.4f);
            amaterasuSpreadEffect = LoadEffect("SasukeAmaterasuSpread", 1.5f);
            // The streak's own 0.3 second duration is separate from the 1.5 second DestroyOnTimer
            // lifetime that LoadEffect sets.
            if (amaterasuSpreadEffect) amaterasuSpreadEffect.AddComponent<Components.FlameStreak>().duration = 0.3f;
        }

        private static GameObject LoadBundlePrefab(string name)
        {
            // A missing name does not throw: the error is logged and null is returned, and AddArcs
            // and BodyVisual then return early.
            GameObject prefab = _assetBundle.LoadAsset<GameObject>(name);
            if (!prefab) Log.ErrorAssetBundle(name, _assetBundle.name);
            return prefab;
        }

        // Runtime prefabs live under an inactive holder that survives scene loads.
        private static GameObject RuntimePrefab(GameObject source, string name)
        {
            // The holder is inactive, so children parented to it are inactive in the hierarchy,
            // and their Awake does not run while they sit there as templates.
            if (!runtimePrefabs)
            {
                GameObject holder = new GameObject("SasukeRuntimePrefabs");
                holder.SetActive(false);
                Object.DontDestroyOnLoad(holder);
                runtimePrefabs = holder.transform;
            }

            // Instantiate with a parent places the copy under the holder directly. A bare new
            // GameObject starts at the scene root, so it is reparented without keeping its world
            // position.
            GameObject prefab = source ? Object.Instantiate(source, runtimePrefabs) : new GameObject();
            if (!source) prefab.transform.SetParent(runtimePrefabs, false);
            // This replaces the "(Clone)" suffix that Instantiate appends, and it also names the
            // empty object.
            prefab.name = name;
            return prefab;
        }

        private static Material LoadBundleMaterial(string name)
        {
            Material material = _assetBundle.LoadAsset<Material>(name);
            if (!material) Log.ErrorAssetBundle(name, _assetBundle.name);
            return material;
        }

        private static GameObject LoadEffect(string name, float lifetime)
        {
            // Relies on the loaded effect carrying DestroyOnTimer and VFXAttributes, since
            // GetComponent returns null otherwise and the assignment would throw. The lifetime
            // replaces the prefab's timer, and DoNotPool keeps spawned instances out of RoR2's
            // effect pool.
            GameObject effect = Modules.Asset.LoadEffect(_assetBundle, name, "", false);
            if (effect)
            {
                effect.GetComponent<DestroyOnTimer>().duration = lifetime;
                effect.GetComponent<VFXAttributes>().DoNotPool = true;
            }
            return effect;
        }

        // Used for area effects, so they scale with the blast radius.
        private static GameObject LoadScaledEffect(string name, float lifetime)
        {
            GameObject effect = LoadEffect(name, lifetime);
            // Needs an EffectComponent on the effect. With applyScale set, each spawned effect
            // takes its size from the scale in its EffectData.
            if (effect) effect.GetComponent<EffectComponent>().applyScale = true;
            return effect;
        }

        // Nagashi's discharge bursts: a copy of the lightning burst, stripped
        // down to a pale blue ring with dimmer lights.
        private static GameObject SoftBurst(GameObject source, string name, float light)
        {
            if (!source) return null;
            // Passing false makes a clone that is not registered for networking, and the source
            // burst itself is left unchanged.
            GameObject burst = PrefabAPI.InstantiateClone(source, name, false);
            // Strip the flash, flare, shell, rings, bolts and sparks.
            foreach (string part in new[] { "Flash", "Flare", "Shell", "Rings", "Bolts", "Sparks" })
            {
                Transform child = burst.transform.Find(part);
                // DestroyImmediate removes the child at once, so the clone is already stripped
                // when it is registered below; Destroy would wait until the end of the frame.
                // Names that are not found are skipped.
                if (child) Object.DestroyImmediate(child.gameObject);
            }

            // Soft blue ring only.
            Transform shockwave = burst.transform.Find("Shockwave");
            ParticleSystem shockwaveParticles = shockwave ? shockwave.GetComponent<ParticleSystem>() : null;
            if (shockwaveParticles)
            {
                ParticleSystem.MainModule main = shockwaveParticles.main;
                // MainModule is a struct, but its setters write through to the particle system, so
                // assigning on this copy works. An alpha of 0.5 makes the ring half transparent.
                main.startColor = new Color(0.4f, 0.62f, 0.9f, 0.5f);
            }

            // Dimmer lights too.
            foreach (Light pointlight in burst.GetComponentsInChildren<Light>(true))
                pointlight.intensity *= light;
            Modules.Content.CreateAndAddEffectDef(burst);
            return burst;
        }

        // Adds lightning arcs drawn with the arc material.
        private static void AddArcs(GameObject prefab, Components.LightningArcs.Shape shape,
            int count, float reachMin, float reachMax, float width, float lifetime)
        {
            if (!prefab) return;
            var arcs = prefab.AddComponent<Components.LightningArcs>();
            arcs.shape = shape;
            arcs.count = count;
            arcs.reachMin = reachMin;
            arcs.reachMax = reachMax;
            arcs.width = width;
            arcs.lifetime = lifetime;
            // A negative lifetime, as passed for the orb, the blade and the Chidori shock, gives a
            // 0.05 interval. A positive lifetime, such as the burst's 0.28, gives 0.04.
            arcs.interval = lifetime > 0 ? 0.04f : 0.05f;
            // Copied at call time, so if LoadMaterials had not run yet, these arcs would keep a
            // null material.
            arcs.material = arcMaterial;
        }

        // The tomoe mark, floating over every Sharingan-marked body.
        private static void CreateBodyVisuals()
        {
            tomoeMarkPrefab = BodyVisual(LoadBundlePrefab("SasukeTomoeMark"));
            if (tomoeMarkPrefab)
            {
                // The lambda reads the buff fields each time it is evaluated, so SasukeBuffs and
                // MangekyouContent only need to be set up before bodies are checked, not before
                // this registration. If genjutsuBuff is null, the mark is shown whenever the
                // Sharingan mark buff is present.
                TempVisualEffectAPI.AddTemporaryVisualEffect(tomoeMarkPrefab, body => body && body.HasBuff(SasukeBuffs.sharinganMarkBuff)
                    // Hidden while the target is under genjutsu.
                    && (!MangekyouForm.MangekyouContent.genjutsuBuff || !body.HasBuff(MangekyouForm.MangekyouContent.genjutsuBuff)), true, "");

            }

            // Amaterasu's ground flames.
            amaterasuSurfacePrefab = LoadBundlePrefab("SasukeAmaterasuSurface");

            // The burning body visual, built as a runtime prefab.
            amaterasuFlamesPrefab = BodyVisual(RuntimePrefab(null, "SasukeAmaterasuBurning"));
            // No null check is needed here, because RuntimePrefab always returns an object for a
            // null source and BodyVisual passes that object through.
            amaterasuFlamesPrefab.AddComponent<Components.AmaterasuBody>();
            TempVisualEffectAPI.AddTemporaryVisualEffect(amaterasuFlamesPrefab,
                body => body && body.HasBuff(SasukeBuffs.amaterasuBuff), true, "");

            // Chidori's current crackling around its carrier.
            chidoriShockPrefab = BodyVisual(ChidoriShock());
            // Shown while chidoriShockBuff is on the body. Like the flames visual, it is built in
            // code and is never null.
            TempVisualEffectAPI.AddTemporaryVisualEffect(chidoriShockPrefab,
                body => body && body.HasBuff(SasukeBuffs.chidoriShockBuff), true, "");
        }

        private static GameObject ChidoriShock()
        {
            // Starts as an empty runtime prefab, so it holds only what is added here: the sphere
            // arcs and one flickering point light.
            GameObject prefab = RuntimePrefab(null, "SasukeChidoriShock");
            AddArcs(prefab, Components.LightningArcs.Shape.Sphere, 3, 0.5f, 1.1f, 0.035f, -1f);

            GameObject lightObj = new GameObject("Light");
            // Not keeping the world position puts the light at the prefab's origin.
            lightObj.transform.SetParent(prefab.transform, false);
            Light pointlight = lightObj.AddComponent<Light>();
            pointlight.type = LightType.Point;
            // The same pale blue as chidoriShockBuff's color.
            pointlight.color = new Color(0.5f, 0.75f, 1f);
            pointlight.intensity = 1.5f;
            pointlight.range = 3f;
            lightObj.AddComponent<Components.LightFlicker>();
            return prefab;
        }

        // Turns a prefab into a temporary body visual whose exit component
        // is a short, initially disabled destroy timer.
        internal static GameObject BodyVisual(GameObject prefab)
        {
            if (!prefab) return null;
            var temporaryEffect = prefab.AddComponent<TemporaryVisualEffect>();
            // Using the root transform makes the whole prefab the visual.
            temporaryEffect.visualTransform = prefab.transform;
            var timer = prefab.AddComponent<DestroyOnTimer>();
            timer.duration = 0.3f;
            // Disabled so the object is not destroyed on spawn. TemporaryVisualEffect enables its
            // exit components when the effect ends, which starts the 0.3 second countdown.
            timer.enabled = false;
            temporaryEffect.enterComponents = new MonoBehaviour[0];
            temporaryEffect.exitComponents = new MonoBehaviour[] { timer };
            return prefab;
        }
    }
}

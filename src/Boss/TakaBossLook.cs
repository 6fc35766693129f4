/*
 * Drives the rival's look every frame. Start caches body, model and ChildLocator and builds two
 * ring objects sharing one mesh and one material. Update shows the rings from whether he holds the
 * read buff and is alive, flashes his eyes on the frame reading begins, and keeps his Mangekyō and
 * an aura up while awakened. The rings are not parented to him, so Update places them each frame,
 * and OnDestroy removes the rings, the aura and the material.
 */
using KizunaMod;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    // The Taka rival's look: his sharingan flashes when he starts reading a foe, two chakra
    // rings turn around him while he reads, and once awakened his Mangekyō stays lit with its aura.
    public class TakaBossLook : MonoBehaviour
    {
        private CharacterBody body;
        private Transform model;
        private ChildLocator children;
        private bool wasReading;
        private readonly Transform[] rings = new Transform[2];
        /// <summary>
        /// Fade level from 0 to 1 that drives the rings' visibility and size.
        /// </summary>
        private float lit;
        private GameObject aura;
        private Material ringMaterial;

        private void Start()
        {
            body = GetComponent<CharacterBody>();
            model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            children = model ? model.GetComponent<ChildLocator>() : null;
            // two red chakra rings, shown while he reads
            ringMaterial = BossVfx.Chakra(new Color(0.75f, 0.02f, 0.03f), 1f, false, 0.05f, 0.3f);
            // Without the material no rings are built; the slots stay null and the loops skip
            // them.
            if (!ringMaterial) return;
            ringMaterial.SetFloat("_Intensity", 1f);
            // The annulus runs from radius 1.9 to 2.1 with 72 segments, and one mesh serves both
            // rings.
            Mesh ring = BossVfx.Annulus(1.9f, 2.1f, 72, Color.white, Color.white);
            for (int i = 0; i < rings.Length; i++)
            {
                rings[i] = BossVfx.MeshObject("ReadingRing", null, ring, ringMaterial).transform;
                rings[i].gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            if (!body) return;
            bool reading = TakaBoss.readBuff && body.HasBuff(TakaBoss.readBuff)
                && body.healthComponent && body.healthComponent.alive;
            // Edge check: Flash runs only on the frame reading switches on, not every frame it
            // lasts.
            if (reading && !wasReading) Flash();
            wasReading = reading;
            // rings grow in and out with the read, spinning opposite ways and pulsing
            lit = Mathf.MoveTowards(lit, reading ? 1f : 0f, Time.deltaTime * 4f);
            for (int i = 0; i < rings.Length; i++) if (rings[i])
            {
                rings[i].gameObject.SetActive(lit > 0.01f);
                rings[i].position = body.footPosition + Vector3.up * (i == 0 ? 2.6f : 4.4f);
                // The first ring sits 2.6 m up, tilted 8° and turning at 90°/s; the second sits
                // 4.4 m up, tilted -8° and turning at -70°/s.
                rings[i].rotation = Quaternion.Euler(i == 0 ? 8f : -8f, Time.time * (i == 0 ? 90f : -70f), 0f);
                // At lit 0.5 the base scale is 0.65, pulsing ±6% at 9 rad/s; adding i puts the two
                // rings' pulses out of step.
                rings[i].localScale = Vector3.one * Mathf.Lerp(0.3f, 1f, lit) * (1f + 0.06f * Mathf.Sin(Time.time * 9f + i));
            }

            // his Mangekyō stays lit while awakened
            bool awake = TakaBoss.IsAwakened(body) && body.healthComponent && body.healthComponent.alive;
            if (awake) SharinganEyes.Mangekyou(gameObject, 0.5f);

            if (awake && !aura && MangekyouContent.auraPrefab)
            {
                Transform chest = children ? children.FindChild("Chest") : null;
                // The aura attaches to the Chest child, or to his root when the model has none.
                aura = Instantiate(MangekyouContent.auraPrefab, chest ? chest : transform);
                aura.transform.localPosition = Vector3.zero;
                aura.transform.localRotation = Quaternion.identity;
            }
            else if (!awake && aura)
            {
                // The aura stops emitting and is destroyed a second later, so live particles can
                // finish. Clearing the field lets a later awakening make a new one.
                foreach (ParticleSystem p in aura.GetComponentsInChildren<ParticleSystem>()) p.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                Destroy(aura, 1f);
                aura = null;
            }
        }

        private void Flash()
        {
            SharinganEyes.Mangekyou(gameObject, 0.8f);
            Transform eyes = children ? children.FindChild("EyePoint") : null;
            if (eyes && SasukeAssets.sharinganFlashPrefab)
            {
                GameObject flare = Instantiate(SasukeAssets.sharinganFlashPrefab, eyes.position, eyes.rotation, eyes);
                flare.transform.localScale *= 1.5f;
                Destroy(flare, 1f);
            }
            Util.PlaySound(SasukeSounds.perfectDodge, gameObject);
        }

        private void OnDestroy()
        {
            if (aura) Destroy(aura);
            foreach (Transform ring in rings)
                if (ring) Destroy(ring.gameObject);
            if (ringMaterial) Destroy(ringMaterial);
        }
    }
}

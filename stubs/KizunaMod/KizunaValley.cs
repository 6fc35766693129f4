// Stand-in for KizunaMod's valley scene: the actors registered for a pairing gather their jutsu, run at each other and clash.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UnityEngine;

namespace KizunaMod
{
    public static class KizunaValley
    {
        static readonly List<(string key, bool side, Func<KizunaValleyActor> make)> actors = new List<(string, bool, Func<KizunaValleyActor>)>();

        public static void Register(string key, bool side, Func<KizunaValleyActor> make) => actors.Add((key, side, make));

        // Plays the scene of a pairing around a core point; null when no actor is registered for it.
        public static KizunaValleyStage Play(string key, Vector3 core, float characterScale = 1f)
        {
            var cast = actors.Where(a => a.key == key).ToList();
            if (cast.Count == 0) return null;
            var stage = new GameObject("KizunaValley").AddComponent<KizunaValleyStage>();
            stage.Core = core;
            stage.CharacterScale = characterScale;
            foreach (var (_, side, make) in cast) stage.Add(make(), side);
            return stage;
        }
    }

    public class KizunaValleyStage : MonoBehaviour
    {
        public const float form = 1.5f, meet = 3f, burst = 3.5f, spread = 12f, puffEvery = 0.25f;
        public Vector3 Core;
        public float CharacterScale = 1f;
        public readonly List<KizunaValleyActor> actors = new List<KizunaValleyActor>();
        float age, nextPuff = form;
        bool formed, met, burst_;

        public void Add(KizunaValleyActor actor, bool side)
        {
            actor.stage = this;
            actor.start = Core + Vector3.right * (side ? spread : -spread) * CharacterScale;
            actor.model = actor.MakeModel();
            if (actor.model) { actor.model.transform.position = actor.start; actor.model.transform.rotation = Quaternion.LookRotation(Core - actor.start); }
            var hand = actor.model ? actor.model.GetComponent<ChildLocator>()?.FindChild(actor.handChild) : null;
            if (actor.jutsuPrefab) actor.jutsu = Instantiate(actor.jutsuPrefab, hand ? hand.position : actor.start + Vector3.up, Quaternion.identity, hand);
            actors.Add(actor);
        }

        void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            float run = Mathf.Clamp01((age - form) / (meet - form));
            foreach (var actor in actors)
            {
                if (actor.jutsu) actor.jutsu.transform.localScale = Vector3.one * actor.jutsuScale * CharacterScale * (1f + actor.jutsuGrowth * Mathf.Clamp01(age / form));
                if (actor.model) actor.model.transform.position = Vector3.Lerp(actor.start, Core + (actor.start - Core).normalized * CharacterScale, run);
            }
            if (!formed && age >= form) { formed = true; actors.ForEach(a => a.Formed()); }
            for (; formed && nextPuff < meet && age >= nextPuff; nextPuff += puffEvery)
                foreach (var actor in actors) actor.Puff(actor.model ? actor.model.transform.position : Core, CharacterScale);
            if (!met && age >= meet) { met = true; actors.ForEach(a => a.Met()); }
            if (!burst_ && age >= burst)
            {
                burst_ = true;
                foreach (var actor in actors) { actor.Burst(); if (actor.jutsu) Destroy(actor.jutsu); if (actor.model) Destroy(actor.model); }
                Destroy(gameObject);
            }
        }
    }

    // One character's part in the valley scene.
    public abstract class KizunaValleyActor
    {
        public string handChild;
        public GameObject jutsuPrefab;
        public float jutsuScale = 1f, jutsuGrowth;
        public Color glow = Color.white;
        public KizunaValleyStage stage;
        public GameObject model, jutsu;
        public Vector3 start;

        protected internal abstract GameObject MakeModel();
        protected internal virtual void Formed() { }
        protected internal virtual void Met() { }
        protected internal virtual void Burst() { }
        protected internal virtual void Puff(Vector3 at, float size) { }

        // A copy of a body prefab's model, standing on its own.
        protected GameObject ModelOf(GameObject bodyPrefab)
        {
            var locator = bodyPrefab ? bodyPrefab.GetComponent<ModelLocator>() : null;
            return locator && locator.modelTransform ? UnityEngine.Object.Instantiate(locator.modelTransform.gameObject) : null;
        }

        protected void Sound(string sound) => Util.PlaySound(sound, model ? model : stage.gameObject);

        protected void Effect(GameObject prefab, Vector3 at, float scale)
        {
            if (prefab) EffectManager.SpawnEffect(prefab, new EffectData { origin = at, scale = scale }, false);
        }
    }
}

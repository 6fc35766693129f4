// Stand-in for the game (RoR2): its resource loading (LegacyResourcesAPI). The game's art is missing, so each path gives a placeholder
// prefab out of the live world holding the components such a prefab has in the game (a base body, a master, an effect, a projectile), or a blank asset.
using System;
using System.Collections.Generic;
using EntityStates;
using KinematicCharacterController;
using RoR2.CharacterAI;
using RoR2.Projectile;
using UnityEngine;

namespace RoR2
{
    public static class LegacyResourcesAPI
    {
        static readonly Dictionary<string, UnityEngine.Object> loaded = new Dictionary<string, UnityEngine.Object>(StringComparer.OrdinalIgnoreCase);

        public static T Load<T>(string path) where T : UnityEngine.Object => Load(path, typeof(T)) as T;
        public static UnityEngine.Object Load(string path, Type type)
        {
            string key = type.Name + ":" + path;
            if (loaded.TryGetValue(key, out var o) && o) return o;
            string name = path.Substring(path.LastIndexOf('/') + 1);
            int dot = name.LastIndexOf('.');
            if (dot > 0) name = name.Substring(0, dot);
            o = type == typeof(GameObject) ? Placeholder(path, name) : AssetBundle.Placeholder(name, type);
            loaded[key] = o;
            return o;
        }

        static GameObject Placeholder(string path, string name)
        {
            string p = path.ToLowerInvariant();
            // Unlike the game, which loads whatever asset is stored at the path, this stub chooses
            // the kind of placeholder from the name and path text alone, so every name ending in
            // Body becomes the same base body and any other name ending in Master becomes a
            // monster master.
            if (name.EndsWith("Body")) return BodyPrefab(name);
            if (name == "PlayerMaster") return PlayerMasterPrefab(name);
            if (name.EndsWith("Master")) return MasterPrefab(name);
            if (p.Contains("projectile")) return ProjectilePrefab(name);
            if (p.Contains("effect") || p.Contains("tracer") || p.Contains("muzzle") || p.Contains("impact")) return EffectPrefab(name);
            return Engine.Prefab(name);
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // A base survivor body as the game's prefabs hold it: the body parts on the root, the model under ModelBase with its hurt box, child locator and animator.
        public static GameObject BodyPrefab(string name)
        {
            var root = Engine.Prefab(name);
            var modelBase = Child(root, "ModelBase");
            var model = Child(modelBase, "mdl" + (name.EndsWith("Body") ? name.Substring(0, name.Length - 4) : name));
            var aimOrigin = Child(root, "AimOrigin"); aimOrigin.transform.localPosition = new Vector3(0f, 1.5f, 0f);
            var pivot = Child(root, "CameraPivot"); pivot.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            var hurt = Child(model, "MainHurtbox"); hurt.transform.localPosition = new Vector3(0f, 0.91f, 0f);
            hurt.layer = LayerIndex.entityPrecise.intVal;

            var capsule = root.AddComponent<CapsuleCollider>(); capsule.radius = 0.5f; capsule.height = 1.82f; capsule.center = new Vector3(0f, 0.91f, 0f);
            var rb = root.AddComponent<Rigidbody>(); rb.mass = 100f; rb.isKinematic = true;
            root.AddComponent<KinematicCharacterMotor>();
            root.AddComponent<TeamComponent>();
            var body = root.AddComponent<CharacterBody>();
            body.baseNameToken = name.ToUpperInvariant() + "_NAME";
            body.aimOriginTransform = aimOrigin.transform;
            root.AddComponent<HealthComponent>();
            root.AddComponent<CharacterMotor>();
            root.AddComponent<InputBankTest>();
            root.AddComponent<SkillLocator>();
            var bodyMachine = root.AddComponent<EntityStateMachine>();
            bodyMachine.customName = "Body";
            bodyMachine.initialStateType = bodyMachine.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            var weapon = root.AddComponent<EntityStateMachine>();
            weapon.customName = "Weapon";
            weapon.initialStateType = weapon.mainStateType = new SerializableEntityStateType(typeof(Idle));
            root.AddComponent<NetworkStateMachine>().stateMachines = new[] { bodyMachine, weapon };
            var direction = root.AddComponent<CharacterDirection>();
            direction.targetTransform = modelBase.transform;
            var locator = root.AddComponent<ModelLocator>();
            locator.modelBaseTransform = modelBase.transform;
            locator.modelTransform = model.transform;
            var camera = root.AddComponent<CameraTargetParams>();
            camera.cameraPivotTransform = pivot.transform;
            camera.cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
            camera.cameraParams.data = new CharacterCameraParamsData { idealLocalCameraPos = new Vector3(0f, 0f, -10f), minPitch = -70f, maxPitch = 70f, wallCushion = 0.1f, fov = 60f };
            var death = root.AddComponent<CharacterDeathBehavior>();
            death.deathStateMachine = bodyMachine;
            death.idleStateMachine = new[] { weapon };
            var hurtState = root.AddComponent<SetStateOnHurt>();
            hurtState.targetStateMachine = bodyMachine;
            hurtState.idleStateMachine = new[] { weapon };

            var characterModel = model.AddComponent<CharacterModel>();
            characterModel.body = body;
            model.AddComponent<Animator>();
            var aim = model.AddComponent<AimAnimator>();
            aim.directionComponent = direction;
            model.AddComponent<ChildLocator>();
            var hurtCollider = hurt.AddComponent<CapsuleCollider>(); hurtCollider.radius = 0.5f; hurtCollider.height = 1.82f;
            var hurtBox = hurt.AddComponent<HurtBox>();
            hurtBox.healthComponent = root.GetComponent<HealthComponent>();
            hurtBox.isBullseye = true; hurtBox.indexInGroup = 0; hurtBox.collider = hurtCollider;
            var group = model.AddComponent<HurtBoxGroup>();
            group.hurtBoxes = new[] { hurtBox }; group.mainHurtBox = hurtBox; group.bullseyeCount = 1;
            hurtBox.hurtBoxGroup = group;
            return root;
        }

        // A monster master: the master with its inventory and a plain AI chasing its enemy.
        public static GameObject MasterPrefab(string name)
        {
            var root = Engine.Prefab(name);
            root.AddComponent<CharacterMaster>().teamIndex = TeamIndex.Monster;
            root.AddComponent<Inventory>();
            root.AddComponent<MinionOwnership>();
            root.AddComponent<BaseAI>();
            var chase = root.AddComponent<AISkillDriver>();
            chase.customName = "Chase";
            chase.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            return root;
        }

        // The player's master: no AI, the player's controller instead; its body is player-controlled.
        public static GameObject PlayerMasterPrefab(string name)
        {
            var root = Engine.Prefab(name);
            root.AddComponent<CharacterMaster>().teamIndex = TeamIndex.Player;
            root.AddComponent<Inventory>();
            root.AddComponent<MinionOwnership>();
            root.AddComponent<PlayerCharacterMasterController>();
            return root;
        }

        public static GameObject EffectPrefab(string name)
        {
            var root = Engine.Prefab(name);
            root.AddComponent<EffectComponent>();
            root.AddComponent<VFXAttributes>();
            // Every effect placeholder lives the same two seconds, whatever its path; in the game
            // each effect prefab carries its own lifetime settings.
            root.AddComponent<DestroyOnTimer>().duration = 2f;
            return root;
        }

        public static GameObject ProjectilePrefab(string name)
        {
            var root = Engine.Prefab(name);
            root.AddComponent<ProjectileController>();
            root.AddComponent<TeamFilter>();
            root.AddComponent<ProjectileDamage>();
            root.AddComponent<ProjectileSimple>();
            root.AddComponent<ProjectileImpactExplosion>();
            return root;
        }
    }
}

/*
 * Builds and rewires character prefabs: hit box groups, entity state machines, a monster master
 * and a cloned model with its CharacterModel. AddEntityStateMachine appends each new machine to
 * the NetworkStateMachine, SetStateOnHurt and CharacterDeathBehavior arrays, and
 * ClearEntityStateMachines empties those arrays. After a clear, only machines added afterwards are
 * listed, in the order they were added. AddMainEntityStateMachine also makes its machine the death
 * and hurt target. CloneModel runs each renderer entry through Part and then Renderer, so a child
 * name the ChildLocator lacks gets a new empty child and a new SkinnedMeshRenderer rather than a
 * null renderer.
 */
using System;
using System.Linq;
using EntityStates;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using SasukeMangekyouMod.Modules.Characters;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SasukeMangekyouMod.Modules
{
    public static class Prefabs
    {
        public static void SetupHitBoxGroup(GameObject model, string groupName, Transform[] hitBoxTransforms)
        {
            HitBoxGroup group = model.AddComponent<HitBoxGroup>();
            group.groupName = groupName;
            // Each transform gets a new HitBox component. The group's array keeps the input order,
            // and an empty input gives a group with no boxes.
            group.hitBoxes = Array.ConvertAll(hitBoxTransforms, t => t.gameObject.AddComponent<HitBox>());
        }

        // Takes out the base body's state machines and every reference to them.
        public static void ClearEntityStateMachines(GameObject body)
        {
            // DestroyImmediate removes the machines at once rather than at the end of the frame,
            // so later lookups on the body during setup no longer find them.
            foreach (EntityStateMachine machine in body.GetComponents<EntityStateMachine>()) Object.DestroyImmediate(machine);
            // Empty arrays are used rather than null because AddEntityStateMachine extends these
            // with Linq Append, which throws on a null source.
            body.GetComponent<NetworkStateMachine>().stateMachines = new EntityStateMachine[0];
            CharacterDeathBehavior death = body.GetComponent<CharacterDeathBehavior>();
            death.deathStateMachine = null;
            death.idleStateMachine = new EntityStateMachine[0];
            SetStateOnHurt hurt = body.GetComponent<SetStateOnHurt>();
            hurt.targetStateMachine = null;
            hurt.idleStateMachine = new EntityStateMachine[0];
        }

        // The body's own machine: it dies and is stunned through it.
        public static void AddMainEntityStateMachine(GameObject body, string name, Type main, Type initial)
        {
            // The main machine is left out of both idle lists, since it is itself the machine that
            // death and hurt switch.
            EntityStateMachine machine = AddEntityStateMachine(body, name, main, initial, false, false);
            body.GetComponent<CharacterDeathBehavior>().deathStateMachine = machine;
            body.GetComponent<SetStateOnHurt>().targetStateMachine = machine;
        }

        // A further machine; idling under hurt or death stops it while the body is stunned or dies.
        public static EntityStateMachine AddEntityStateMachine(GameObject body, string name, Type main, Type initial, bool idleOnHurt, bool idleOnDeath)
        {
            EntityStateMachine machine = body.AddComponent<EntityStateMachine>();
            machine.customName = name;
            // A null type falls back to Idle, for both the main state and the initial state.
            machine.mainStateType = new SerializableEntityStateType(main ?? typeof(Idle));
            machine.initialStateType = new SerializableEntityStateType(initial ?? typeof(Idle));
            NetworkStateMachine network = body.GetComponent<NetworkStateMachine>();
            // Append plus ToArray builds a new array on each call, so machines are listed in the
            // order they are added.
            network.stateMachines = network.stateMachines.Append(machine).ToArray();
            if (idleOnHurt)
            {
                SetStateOnHurt hurt = body.GetComponent<SetStateOnHurt>();
                hurt.idleStateMachine = hurt.idleStateMachine.Append(machine).ToArray();
            }
            if (idleOnDeath)
            {
                CharacterDeathBehavior death = body.GetComponent<CharacterDeathBehavior>();
                death.idleStateMachine = death.idleStateMachine.Append(machine).ToArray();
            }
            return machine;
        }

        // The game's monster master, driving the given body, without its AI skill drivers.
        public static GameObject CreateBlankMasterPrefab(GameObject body, string masterName)
        {
            // The last argument asks PrefabAPI to register the clone as a network prefab.
            GameObject master = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/CommandoMonsterMaster"), masterName, true);
            master.GetComponent<CharacterMaster>().bodyPrefab = body;
            // With the copied drivers gone, only drivers added to the master afterwards steer its
            // AI.
            foreach (AISkillDriver driver in master.GetComponents<AISkillDriver>()) Object.DestroyImmediate(driver);
            Content.AddMasterPrefab(master);
            return master;
        }

        // A prefab copy of a bundle model with a CharacterModel holding its renderers and their materials.
        internal static GameObject CloneModel(AssetBundle bundle, string name, CustomRendererInfo[] renderers)
        {
            GameObject source = bundle.LoadAsset<GameObject>(name);
            if (!source) Log.ErrorAssetBundle(name, bundle.name);
            GameObject model = PrefabAPI.InstantiateClone(source, name, false);
            CharacterModel characterModel = model.GetComponent<CharacterModel>();
            // An existing CharacterModel on the art is reused, and one is added only when the art
            // lacks it.
            if (!characterModel) characterModel = model.AddComponent<CharacterModel>();
            // Renderer infos keep the order of the renderers argument, and each renderer is found
            // through Part and then Renderer.
            characterModel.baseRendererInfos = Array.ConvertAll(renderers, info => new CharacterModel.RendererInfo
            {
                renderer = Renderer(Part(model, info.childName)),
                defaultMaterial = info.material
            });
            return model;
        }

        // A named part of a model from its ChildLocator; missing art lacks it, then it is made.
        internal static Transform Part(GameObject model, string name)
        {
            ChildLocator locator = model.GetComponent<ChildLocator>();
            if (!locator) locator = model.AddComponent<ChildLocator>();
            // When FindChild has no match, a new child is made at the model root with a zero local
            // offset. It is added to transformPairs so that later lookups by that name find it.
            Transform part = locator.FindChild(name);
            if (part) return part;
            part = new GameObject(name).transform;
            part.SetParent(model.transform, false);
            locator.transformPairs = locator.transformPairs.Append(new ChildLocator.NameTransformPair { name = name, transform = part }).ToArray();
            return part;
        }

        static Renderer Renderer(Transform part)
        {
            Renderer renderer = part.GetComponent<Renderer>();
            // An existing Renderer is kept. Otherwise a SkinnedMeshRenderer with no mesh is added,
            // so the renderer info never gets null.
            return renderer ? renderer : part.gameObject.AddComponent<SkinnedMeshRenderer>();
        }
    }
}

/*
 * Setup finds the types by name, indexes the model's transforms by name, and puts a capsule
 * collider on each leg segment it finds. It then adds a dynamic bone to each flap root that exists
 * and gives every bone the same collider list. Fields are all written by reflection and skipped
 * when missing or of another type, so a mismatch weakens the effect instead of throwing. Missing
 * bones are skipped, and the counts are logged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components
{
    // Finds the game's DynamicBone through reflection and hangs it on the cloak's flap bones so they
    // sway under a slight downward gravity.
    //
    // To keep the flaps from passing through the legs, each thigh and calf (and the feet) carries a
    // small DynamicBoneCollider that the flaps collide with.
    public static class CloakPhysics
    {
        /// <summary>
        /// Prefix shared by every bone name below.
        /// </summary>
        const string P = "2ssy00t0 ";
        static readonly string[] flaps =
        {
            P + "l frontcape bone1", P + "r frontcape bone1",
            P + "l sidecape bone1", P + "r sidecape bone1",
            P + "l backcape bone1", P + "r backcape bone1",
        };

        /// <summary>
        /// Each entry holds a bone that carries the capsule, the next bone down the leg that sets
        /// its length and axis, and its radius.
        /// </summary>
        static readonly (string parent, string child, float radius)[] legs =
        {
            (P + "l thigh", P + "l calf", 0.09f), (P + "r thigh", P + "r calf", 0.09f),
            (P + "l calf", P + "l foot", 0.09f), (P + "r calf", P + "r foot", 0.09f),
            (P + "l foot", P + "l toe0", 0.07f), (P + "r foot", P + "r toe0", 0.07f),
        };

        public static void Setup(GameObject model)
        {
            if (!model) return;
            Type dynamicBone = Type.GetType("DynamicBone, Assembly-CSharp");
            Type dynamicCollider = Type.GetType("DynamicBoneCollider, Assembly-CSharp");
            if (dynamicBone == null) { Log.Warning("the game's DynamicBone wasn't found: Sasuke's cloak won't sway"); return; }
            Dictionary<string, Transform> bones = new Dictionary<string, Transform>();
            // The first transform with a given name wins, and later duplicates are ignored.
            foreach (Transform transform in model.GetComponentsInChildren<Transform>(true))
                if (!bones.ContainsKey(transform.name)) bones[transform.name] = transform;
            List<Component> colliders = new List<Component>();
            // Without the collider type the flaps still sway, only without leg collision.
            if (dynamicCollider != null)
                foreach ((string parent, string child, float radius) in legs)
                {
                    if (!bones.TryGetValue(parent, out Transform parentBone) || !bones.TryGetValue(child, out Transform childBone)) continue;
                    // Child position in the parent's space: (0, -0.4, 0.02) gives axis 1, centre
                    // (0, -0.2, 0.01) and height 0.4 + 0.18 = 0.58, one radius past each end.
                    Vector3 outward = parentBone.InverseTransformPoint(childBone.position);
                    int axis = DominantAxis(outward);
                    Component collider = parentBone.gameObject.AddComponent(dynamicCollider);
                    Set(collider, "m_Center", outward * 0.5f);
                    Set(collider, "m_Radius", radius);
                    Set(collider, "m_Height", Mathf.Abs(outward[axis]) + 2f * radius);
                    // Written as the enum value at that index, matching DominantAxis's 0, 1, 2 for
                    // x, y, z.
                    SetEnum(collider, "m_Direction", axis);
                    colliders.Add(collider);
                }
            int swaying = 0;
            foreach (string name in flaps)
            {
                if (!bones.TryGetValue(name, out Transform root)) continue;
                Component dynamic = root.gameObject.AddComponent(dynamicBone);
                Set(dynamic, "m_Root", root);
                Set(dynamic, "m_UpdateRate", 60f);
                Set(dynamic, "m_Damping", 0.20f);
                Set(dynamic, "m_Elasticity", 0.08f);
                Set(dynamic, "m_Stiffness", 0.30f);
                Set(dynamic, "m_Inert", 0.30f);
                Set(dynamic, "m_Radius", 0.05f);
                Set(dynamic, "m_EndLength", 1f);
                Set(dynamic, "m_Gravity", new Vector3(0f, -0.002f, 0f));
                AddColliders(dynamic, colliders);
                swaying++;
            }
            Log.Info($"Sasuke's cloak: {swaying} flaps swaying, {colliders.Count} leg colliders");
        }

        static void AddColliders(Component dynamic, List<Component> colliders)
        {
            FieldInfo field = dynamic.GetType().GetField("m_Colliders", BindingFlags.Public | BindingFlags.Instance);
            if (field == null || colliders.Count == 0) return;
            IList list = field.GetValue(dynamic) as IList;
            // Creates and stores the list when the field is null, so colliders have somewhere to
            // go.
            if (list == null) { list = Activator.CreateInstance(field.FieldType) as IList; field.SetValue(dynamic, list); }
            if (list == null) return;
            foreach (Component collider in colliders) list.Add(collider);
        }

        static void Set(Component component, string name, object value)
        {
            FieldInfo field = component.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
            // The value must already have the field's type: a boxed float won't be written into a
            // double field.
            if (field != null && field.FieldType.IsInstanceOfType(value)) field.SetValue(component, value);
        }

        static void SetEnum(Component component, string name, int value)
        {
            FieldInfo field = component.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
            if (field != null && field.FieldType.IsEnum) field.SetValue(component, Enum.ToObject(field.FieldType, value));
        }

        static int DominantAxis(Vector3 vector)
        {
            float x = Mathf.Abs(vector.x), y = Mathf.Abs(vector.y), z = Mathf.Abs(vector.z);
            // Ties favour x, then y.
            return x >= y && x >= z ? 0 : y >= z ? 1 : 2;
        }
    }
}

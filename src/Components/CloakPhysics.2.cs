/*
 * Gives a model's cloak spring physics through the game's DynamicBone and DynamicBoneCollider
 * types, which are found and configured entirely by reflection. Setup indexes the model's
 * transforms by name and builds one capsule collider per leg segment that is present. It then adds
 * a spring to each cloak flap root it finds and hands every flap the same collider list. If
 * DynamicBone is missing, it logs a warning and changes nothing. If only the collider type is
 * missing, the flaps still sway but have no colliders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components {
    public static class CloakPhysics {
        /// <summary>
        /// Shared prefix of every bone name below; the lookups match full transform names exactly.
        /// </summary>
        private const string P = "2ssy00t0 ";

        private static readonly string[] flaps = {
            P + "l frontcape bone1", P + "r frontcape bone1",
            P + "l sidecape bone1", P + "r sidecape bone1",
            P + "l backcape bone1", P + "r backcape bone1",
        };

        /// <summary>
        /// Each entry is a bone, the child bone its capsule reaches toward, and the capsule radius.
        /// </summary>
        private static readonly (string bone, string child, float radius)[] legs = {
            (P + "l thigh", P + "l calf", 0.09f),
            (P + "r thigh", P + "r calf", 0.09f),
            (P + "l calf", P + "l foot", 0.09f),
            (P + "r calf", P + "r foot", 0.09f),
            (P + "l foot", P + "l toe0", 0.07f),
            (P + "r foot", P + "r toe0", 0.07f),
        };

        // DynamicBone, in Assembly-CSharp: the game's own bone spring simulation, set up by reflection.
        public static void Setup(GameObject model) {
            if (!model) return;
            Type spring = Type.GetType("DynamicBone, Assembly-CSharp");
            Type capsule = Type.GetType("DynamicBoneCollider, Assembly-CSharp");
            if (spring == null) { Log.Warning("the game's DynamicBone wasn't found: Sasuke's cloak won't sway"); return; }

            Dictionary<string, Transform> bones = new Dictionary<string, Transform>();
            // Inactive children are included. When several transforms share a name, the first one
            // returned keeps the entry.
            foreach (Transform transform in model.GetComponentsInChildren<Transform>(true)) if (!bones.ContainsKey(transform.name)) bones[transform.name] = transform;

            List<Component> colliders = new List<Component>();
            if (capsule != null) foreach ((string bone, string child, float radius) in legs) {
                    if (!bones.TryGetValue(bone, out Transform a) || !bones.TryGetValue(child, out Transform b)) continue;
                    // Child position in the parent bone's space. For example, (0, 0.4, 0.02) gives
                    // axis 1 (y), a center of (0, 0.2, 0.01) and a height of 0.4 + 2 × 0.09 =
                    // 0.58, so the capsule spans the segment with rounded ends.
                    Vector3 local = a.InverseTransformPoint(b.position);
                    int axis = DominantAxis(local);
                    Component collider = a.gameObject.AddComponent(capsule);
                    Set(collider, "m_Center", local * 0.5f);
                    Set(collider, "m_Radius", radius);
                    Set(collider, "m_Height", Mathf.Abs(local[axis]) + 2f * radius);
                    // The axis index is converted to the field's enum type by its numeric value.
                    SetEnum(collider, "m_Direction", axis);
                    colliders.Add(collider);
                }

            int done = 0;
            foreach (string root in flaps) {
                if (!bones.TryGetValue(root, out Transform bone)) continue;
                Component cloth = bone.gameObject.AddComponent(spring);
                Set(cloth, "m_Root", bone);
                Set(cloth, "m_UpdateRate", 60f);
                Set(cloth, "m_Damping", 0.2f);
                Set(cloth, "m_Elasticity", 0.08f);
                Set(cloth, "m_Stiffness", 0.3f);
                Set(cloth, "m_Inert", 0.3f);
                Set(cloth, "m_Radius", 0.05f);
                Set(cloth, "m_EndLength", 1f);
                Set(cloth, "m_Gravity", new Vector3(0f, -0.002f, 0f));
                // Runs after all leg capsules exist, so each flap collides with every leg segment.
                AddColliders(cloth, colliders);
                done++;
            }
            Log.Info($"Sasuke's cloak: {done} flaps swaying, {colliders.Count} leg colliders");
        }

        private static void AddColliders(Component dynamic, List<Component> colliders) {
            // If the list field is null, a new instance of its declared type is stored. If that
            // type is not an IList, nothing is added.
            FieldInfo field = dynamic.GetType().GetField("m_Colliders", BindingFlags.Instance | BindingFlags.Public);
            if (field == null || colliders.Count == 0) return;
            IList list = field.GetValue(dynamic) as IList;
            if (list == null) { list = Activator.CreateInstance(field.FieldType) as IList; field.SetValue(dynamic, list); }
            if (list == null) return;
            foreach (Component collider in colliders) list.Add(collider);
        }

        private static void Set(Component component, string name, object value) {
            FieldInfo field = component.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public);
            // A value whose type doesn't match the field, such as a float for a double field, is
            // skipped silently, as is a missing field.
            if (field != null && field.FieldType.IsInstanceOfType(value)) field.SetValue(component, value);
        }

        private static void SetEnum(Component component, string name, int value) {
            FieldInfo field = component.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public);
            if (field != null && field.FieldType.IsEnum) field.SetValue(component, Enum.ToObject(field.FieldType, value));
        }

        private static int DominantAxis(Vector3 vector) {
            float ax = Mathf.Abs(vector.x), ay = Mathf.Abs(vector.y), az = Mathf.Abs(vector.z);
            // Ties go to x, then y. For example, (0.3, 0.3, 0.1) gives 0.
            return ax >= ay && ax >= az ? 0 : ay >= az ? 1 : 2;
        }
    }
}

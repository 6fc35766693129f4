using System.Linq;
using RoR2;
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components
{
    // The death state drops the model as a ragdoll: every bone of the model that carries a rigidbody is one of its bones.
    public static class Ragdoll
    {
        public static void Setup(GameObject model)
        {
            if (!model || model.GetComponent<RagdollController>()) return;
            model.AddComponent<RagdollController>().bones = model.GetComponentsInChildren<Rigidbody>(true).Select(bone => bone.transform).ToArray();
        }
    }
}

// Stand-in for the game (RoR2): hurt boxes (what attacks hit), their groups and network references, and melee hit boxes.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class HurtBox : MonoBehaviour
    {
        public enum DamageModifier { Normal, SniperTarget, Weak, Barrier }
        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public bool isBullseye, isSniperTarget;
        public DamageModifier damageModifier;
        public short indexInGroup = -1;
        public Collider collider;
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
        public int bullseyeCount;
    }

    public struct HurtBoxReference
    {
        public GameObject rootObject;
        public byte hurtBoxIndexPlusOne;
        public static HurtBoxReference FromHurtBox(HurtBox h) => h ? new HurtBoxReference
        {
            rootObject = h.healthComponent ? h.healthComponent.gameObject : null,
            hurtBoxIndexPlusOne = (byte)(h.indexInGroup + 1)
        } : default;
        public GameObject ResolveGameObject()
        {
            if (hurtBoxIndexPlusOne == 0) return rootObject;
            var h = ResolveHurtBox(); return h ? h.gameObject : null;
        }
        public HurtBox ResolveHurtBox()
        {
            if (!rootObject || hurtBoxIndexPlusOne == 0) return null;
            var ml = rootObject.GetComponent<ModelLocator>();
            var g = ml && ml.modelTransform ? ml.modelTransform.GetComponent<HurtBoxGroup>() : null;
            return g && hurtBoxIndexPlusOne - 1 < g.hurtBoxes.Length ? g.hurtBoxes[hurtBoxIndexPlusOne - 1] : null;
        }
        public void Write(NetworkWriter writer) { writer.Write(rootObject); writer.Write(hurtBoxIndexPlusOne); }
        public void Read(NetworkReader reader) { rootObject = reader.ReadGameObject(); hurtBoxIndexPlusOne = reader.ReadByte(); }
    }

    public class HitBox : MonoBehaviour { }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes = new HitBox[0];
    }
}

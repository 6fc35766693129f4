// Stand-in for the game's orbs (RoR2.Orbs): OrbManager flies each orb to its target and calls its arrival.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.Orbs
{
    public abstract class Orb
    {
        public Vector3 origin;
        public HurtBox target;
        public float duration, age;
        public float distanceToTarget => target ? Vector3.Distance(origin, target.transform.position) : 0f;
        public virtual void Begin() { }
        public virtual void OnArrival() { }
    }

    public class LightningOrb : Orb
    {
        public GameObject attacker, inflictor;
        public float damageValue, procCoefficient = 1f, range = 20f, damageCoefficientPerBounce = 1f, speed = 100f;
        public int bouncesRemaining;
        public bool isCrit;
        public TeamIndex teamIndex = TeamIndex.None;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public override void Begin() => duration = speed > 0f ? distanceToTarget / speed : 0f;
        public override void OnArrival()
        {
            var hc = target ? target.healthComponent : null;
            if (!hc) return;
            var di = new DamageInfo { damage = damageValue, attacker = attacker, inflictor = inflictor, crit = isCrit, procCoefficient = procCoefficient,
                damageType = damageType, damageColorIndex = damageColorIndex, procChainMask = procChainMask, position = target.transform.position };
            hc.TakeDamage(di);
            GlobalEventManager.instance.OnHitEnemy(di, hc.gameObject);
            GlobalEventManager.instance.OnHitAll(di, hc.gameObject);
        }
    }

    public class OrbManager : MonoBehaviour
    {
        static OrbManager _instance;
        public static OrbManager instance { get { if (!_instance) _instance = new GameObject("OrbManager").AddComponent<OrbManager>(); return _instance; } }
        readonly List<Orb> travelling = new List<Orb>();
        public void AddOrb(Orb orb) { orb.Begin(); travelling.Add(orb); }
        void FixedUpdate()
        {
            foreach (var o in travelling.ToArray())
            {
                o.age += Time.fixedDeltaTime;
                if (o.age >= o.duration) { travelling.Remove(o); o.OnArrival(); }
            }
        }
    }
}

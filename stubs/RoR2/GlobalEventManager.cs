// Stand-in for the game (RoR2): the global event manager (damage dealt, deaths, on-hit effects of damage types).
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class GlobalEventManager : MonoBehaviour
    {
        static GlobalEventManager _instance;
        public static GlobalEventManager instance
        {
            get { if (!_instance) { var go = new GameObject("GlobalEventManager"); _instance = go.AddComponent<GlobalEventManager>(); } return _instance; }
        }
        public static event Action<DamageReport> onServerDamageDealt, onCharacterDeathGlobal;
        public static event Action<DamageInfo, GameObject> onHitEnemyServer, onHitAllServer;

        public static void ServerDamageDealt(DamageReport damageReport) => onServerDamageDealt?.Invoke(damageReport);

        public void OnCharacterDeath(DamageReport damageReport)
        {
            if (NetworkServer.active) onCharacterDeathGlobal?.Invoke(damageReport);
        }

        // The on-hit effects of the damage types themselves (no items here).
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim)
        {
            if (damageInfo == null || damageInfo.rejected || damageInfo.procCoefficient <= 0f || !victim || !NetworkServer.active) return;
            var victimBody = victim.GetComponent<CharacterBody>();
            // Only the ignite, bleed and slow flags act here. PoisonOnHit and SuperBleedOnCrit do
            // nothing in this stub, while the game inflicts poison and, on crits, super bleed.
            var t = damageInfo.damageType.damageType;
            if ((t & DamageType.IgniteOnHit) != 0) DotController.InflictDot(victim, damageInfo.attacker, DotController.DotIndex.Burn, 4f * damageInfo.procCoefficient);
            if ((t & DamageType.BleedOnHit) != 0) DotController.InflictDot(victim, damageInfo.attacker, DotController.DotIndex.Bleed, 3f * damageInfo.procCoefficient);
            if ((t & DamageType.SlowOnHit) != 0 && victimBody) victimBody.AddTimedBuff(RoR2Content.Buffs.Slow50, 2f);
            onHitEnemyServer?.Invoke(damageInfo, victim);
        }

        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject)
        {
            if (damageInfo == null || damageInfo.rejected) return;
            onHitAllServer?.Invoke(damageInfo, hitObject);
        }
    }
}

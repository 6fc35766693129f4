/*
 * Keeps, per attacker, an oldest-first list of eternal burns, capped by Limit (5, or 12 while
 * transformed) minus leaps still in flight. Ignite can deal an opening hit, then refreshes, takes
 * over or adds a burn, putting out the oldest one when asked to make room. IgniteFor adds timed
 * burns that stay outside the list and its cap. When a burning victim dies, OnCharacterDeath puts
 * the burn out and schedules up to three AmaterasuLeap ignitions on the nearest unburnt enemies,
 * carrying the intensity along. Count mirrors each list's size into a buff on the attacker. Init
 * must run for death spreading to happen.
 */
using System.Collections.Generic;
using System.Linq;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Bonds;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;

public static class AmaterasuFlames
{
    /// <summary>
    /// Keys are attackers, and each list runs from oldest to newest. Destroyed entries are pruned
    /// lazily by FlamesOf.
    /// </summary>
    static readonly Dictionary<GameObject, List<AmaterasuBurn>> flames = new();
    /// <summary>
    /// Slots held by scheduled leaps that have not arrived, so later ignitions cannot take them
    /// first.
    /// </summary>
    static readonly Dictionary<GameObject, int> leaping = new();

    public static void Init() => GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;

    public static bool IsBoss(CharacterBody body) => body && (body.isBoss || body.isChampion);

    static List<AmaterasuBurn> FlamesOf(GameObject attacker)
    {
        if (!flames.TryGetValue(attacker, out List<AmaterasuBurn> list))
        {
            // Keys of destroyed attackers are purged only when a new attacker is added.
            foreach (GameObject stale in flames.Keys.Where(key => !key).ToList())
                flames.Remove(stale);

            list = new List<AmaterasuBurn>();
            flames[attacker] = list;
        }

        // Drops burns that were destroyed without going through Forget.
        list.RemoveAll(burn => !burn);
        return list;
    }

    // more flames may burn at once while transformed
    public static int Limit(GameObject attacker) =>
        MangekyouContent.IsTransformed(attacker ? attacker.GetComponent<CharacterBody>() : null) ? 12 : 5;

    /// <summary>
    /// With limit 5, 3 lit and 1 leaping, the room is 1. It can go negative once the limit drops
    /// back from 12 to 5.
    /// </summary>
    static int Room(GameObject attacker) =>
        Limit(attacker) - FlamesOf(attacker).Count - (leaping.TryGetValue(attacker, out int inFlight) ? inFlight : 0);

    public static void Trim(GameObject attacker)
    {
        if (!NetworkServer.active || !attacker) return;

        List<AmaterasuBurn> list = FlamesOf(attacker);
        int limit = Limit(attacker);
        // When the limit falls from 12 to 5 with 12 lit, the 7 oldest burns are put out.
        while (list.Count > limit)
        {
            AmaterasuBurn oldest = list[0];
            list.RemoveAt(0);
            if (oldest) oldest.Extinguish();
        }

        // Needed because each burn was already removed from the list, so the Forget inside
        // Extinguish finds nothing and does not recount.
        Count(attacker);
    }

    static bool MakeRoom(GameObject attacker, bool putOutOldest, ICollection<HealthComponent> keep)
    {
        while (Room(attacker) <= 0)
        {
            // Room is checked again after each extinguish, because that frees a slot.
            if (!putOutOldest) return false;

            List<AmaterasuBurn> list = FlamesOf(attacker);
            // Burns on victims listed in keep are spared. If every burn is spared, the ignition
            // fails.
            AmaterasuBurn oldest = list.FirstOrDefault(burn => keep == null || !keep.Contains(burn.health));
            if (!oldest) return false;

            oldest.Extinguish();
            list.Remove(oldest);
        }

        return true;
    }

    public static bool Ignite(GameObject attacker, HealthComponent victim,
        bool crit, bool hit, bool putOutOldest,
        ICollection<HealthComponent> keep = null, float inherited = 0f)
    {
        // Returns false when no burn could be started, including off-server calls and dead or
        // bodyless victims.
        if (!NetworkServer.active || !attacker || !victim || !victim.alive || !victim.body)
            return false;
        CharacterBody attackerBody = attacker.GetComponent<CharacterBody>();
        if (!attackerBody)
            return false;
        CharacterBody body = victim.body;

        if (hit)
        {
            DamageInfo damage = new()
            {
                attacker = attacker,
                inflictor = attacker,
                damage = attackerBody.damage * 1f,
                crit = crit,
                position = body.corePosition,
                force = Vector3.zero,
                procCoefficient = 1f,
                damageType = DamageTypeCombo.GenericSpecial,
                damageColorIndex = DamageColorIndex.SuperBleed,
                inflictedHurtbox = body.mainHurtBox
            };
            victim.TakeDamage(damage);
            GlobalEventManager.instance.OnHitEnemy(damage, victim.gameObject);
            GlobalEventManager.instance.OnHitAll(damage, victim.gameObject);
            if (!victim.alive) return false; // dies in the act: starts nothing
        }

        // one burn per target: the attacker's own flame is refreshed, another's is taken over
        AmaterasuBurn onIt = body.GetComponent<AmaterasuBurn>();
        if (onIt && onIt.extinguished) onIt = null;
        // An own burn missing from the list, such as a timed IgniteFor burn, takes the else
        // branch. It is adopted into the registry and needs room like a new burn.
        if (onIt && onIt.attacker == attacker && FlamesOf(attacker).Contains(onIt))
        {
            // own flame: it becomes the newest one
            List<AmaterasuBurn> own = FlamesOf(attacker);
            own.Remove(onIt);
            own.Add(onIt);
        }
        else
        {
            if (!MakeRoom(attacker, putOutOldest, keep)) return false;

            // A burn taken from another attacker is reused: Forget recounts that attacker's buff,
            // and Light then overwrites the owner.
            if (onIt) Forget(onIt);
            else onIt = body.gameObject.AddComponent<AmaterasuBurn>();
            FlamesOf(attacker).Add(onIt);
        }

        // Marked victims take 1.2 times the tick damage through the burn's multiplier.
        float mark = TakaKizuna.Marked(body) ? 1.2f : 1f;
        // eternal: burns until put out or the target dies
        onIt.Light(attacker, attackerBody, victim, mark, true);
        // Inherit keeps the higher value, so a refresh or an arriving leap never lowers existing
        // intensity.
        onIt.Inherit(inherited);
        Count(attacker);

        EffectManager.SpawnEffect(SasukeAssets.amaterasuIgniteEffect,
            new EffectData
            {
                origin = body.corePosition,
                scale = Mathf.Clamp(body.radius, 1f, 2.5f)
            }, true);
        EffectManager.SimpleSoundEffect(SasukeAssets.amaterasuIgniteSoundEvent.index, body.corePosition, true);

        if (hit)
            ShakeEmitter.CreateSimpleShakeEmitter(body.corePosition,
                new Wave { amplitude = 1.5f, frequency = 18f, cycleOffset = 0f },
                0.25f, 15f, true);
        return true;
    }

    // timed burn outside the limit; bosses burn half as long
    public static bool IgniteFor(GameObject attacker, HealthComponent victim, float seconds)
    {
        if (!NetworkServer.active || !attacker || !victim || !victim.alive || !victim.body)
            return false;
        CharacterBody attackerBody = attacker.GetComponent<CharacterBody>();
        CharacterBody body = victim.body;
        // Refuses when any burn is already on the body, whether eternal or timed. A boss given 6
        // seconds burns for 3.
        if (!attackerBody || body.GetComponent<AmaterasuBurn>())
            return false;

        // Not added to flames, so the burn ignores Limit and is left out of the flames buff count.
        AmaterasuBurn burn = body.gameObject.AddComponent<AmaterasuBurn>();
        float mark = TakaKizuna.Marked(body) ? 1.2f : 1f;
        burn.Light(attacker, attackerBody, victim, mark, false,
            IsBoss(body) ? seconds * 0.5f : seconds);

        EffectManager.SpawnEffect(SasukeAssets.amaterasuIgniteEffect,
            new EffectData { origin = body.corePosition, scale = Mathf.Clamp(body.radius, 1f, 2.5f) }, true);
        return true;
    }

    internal static void Forget(AmaterasuBurn burn)
    {
        if (!burn || !burn.attacker) return;
        // Recounts only when the burn was actually in its attacker's list.
        if (flames.TryGetValue(burn.attacker, out List<AmaterasuBurn> list) && list.Remove(burn))
            Count(burn.attacker);
    }

    static void Count(GameObject attacker)
    {
        CharacterBody body = attacker ? attacker.GetComponent<CharacterBody>() : null;
        if (!body || !NetworkServer.active) return;
        int lit = FlamesOf(attacker).Count;
        if (body.GetBuffCount(SasukeBuffs.amaterasuFlamesBuff) != lit)
            body.SetBuffCount(SasukeBuffs.amaterasuFlamesBuff.buffIndex, lit);
    }

    // struck ground keeps burning and ignites enemies who enter it
    public static void BurnGround(GameObject attacker, Vector3 position, bool crit)
    {
        if (!NetworkServer.active || !attacker) return;

        EffectManager.SpawnEffect(SasukeAssets.amaterasuGroundEffect,
            new EffectData
            {
                origin = position,
                rotation = Quaternion.identity,
                scale = 6f
            }, true);
        EffectManager.SimpleSoundEffect(SasukeAssets.amaterasuIgniteSoundEvent.index, position, true);

        // The zone destroys itself after 4 seconds or when the attacker is gone.
        AmaterasuZone zone = new GameObject("SasukeAmaterasuZone").AddComponent<AmaterasuZone>();
        zone.transform.position = position;
        zone.attacker = attacker;
        zone.crit = crit;
    }

    internal static void Leaping(GameObject attacker, int change)
    {
        if (!attacker) return;
        leaping.TryGetValue(attacker, out int count);
        // Clamped at zero, and the entry is removed at zero, so an extra release cannot leave a
        // negative reservation.
        count = Mathf.Max(0, count + change);
        if (count == 0) leaping.Remove(attacker);
        else leaping[attacker] = count;
    }

    static void OnCharacterDeath(DamageReport report)
    {
        if (!NetworkServer.active || report == null || !report.victimBody) return;

        AmaterasuBurn burn = report.victimBody.GetComponent<AmaterasuBurn>();
        if (!burn) return;

        GameObject attacker = burn.attacker;
        // Read before Extinguish, which destroys the component.
        float intensity = burn.intensity;
        // put it out first so its slot is free for the leaps
        burn.Extinguish();

        CharacterBody attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
        if (!attackerBody) return;

        // Room already includes the slot just freed. At most three leaps are sent.
        int room = Mathf.Min(Room(attacker), 3);
        if (room <= 0) return;

        // If the attacker has no team component, the Player team is assumed.
        TeamIndex team = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player;
        Vector3 from = report.victimBody.corePosition;
        float range = 15f;

        List<CharacterBody> nearby = CharacterBody.readOnlyInstancesList
            .Where(body => body
                           && body != report.victimBody
                           && body.healthComponent && body.healthComponent.alive
                           && body.teamComponent
                           && TeamManager.IsTeamEnemy(team, body.teamComponent.teamIndex)
                           && !AmaterasuBurn.Burning(body)
                           && (body.corePosition - from).sqrMagnitude <= range * range)
            .OrderBy(body => (body.corePosition - from).sqrMagnitude)
            .Take(room)
            .ToList();

        foreach (CharacterBody target in nearby)
        {
            if (SasukeAssets.amaterasuSpreadEffect)
                EffectManager.SpawnEffect(SasukeAssets.amaterasuSpreadEffect,
                    new EffectData { origin = target.corePosition, start = from }, true);

            // Each leap reserves its slot at once through Schedule and ignites an eternal burn 0.3
            // s later, passing on the dead victim's intensity.
            AmaterasuLeap.Schedule(attacker, target.healthComponent, 0.3f, 0f, intensity);
        }

        // Counted only when there was grown intensity to pass on.
        if (intensity > 0f) AmaterasuStats.Heirs(nearby.Count);
    }
}

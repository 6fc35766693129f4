using KizunaMod.Ichiraku;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Bonds;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;

/// <summary>
/// Server-side bookkeeping of each attacker's Amaterasu burns, capped per attacker, with the
/// passing of flames when a burning enemy dies.
/// </summary>
public static class AmaterasuFlames
{
    /// <summary>
    /// Each list is kept oldest first. New burns and refreshed burns are appended, and trimming
    /// takes from the front.
    /// </summary>
    static readonly Dictionary<GameObject, List<AmaterasuBurn>> flames = new();
    static readonly Dictionary<GameObject, int> leaping = new();   // spreads heading out from the attacker

    public static void Init()
    {
        GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
    }

    public static bool IsBoss(CharacterBody body)
    {
        return body && (body.isBoss || body.isChampion);
    }

    // One attacker's own flames; entries of destroyed attackers are dropped when a new
    // attacker is added.
    static List<AmaterasuBurn> FlamesOf(GameObject attacker)
    {
        if (!flames.TryGetValue(attacker, out var own))
        {
            // Unity's null check catches destroyed attackers. The keys are copied first so the
            // dictionary isn't changed while it is being enumerated.
            foreach (var gone in flames.Keys.Where(key => !key).ToList()) flames.Remove(gone);
            own = new List<AmaterasuBurn>();
            flames[attacker] = own;
        }
        own.RemoveAll(burn => !burn);   // the destroyed, whenever they left
        return own;
    }

    // The transformed form fits more flames.
    public static int Limit(GameObject attacker)
    {
        // Twelve flames while transformed, five otherwise.
        return MangekyouForm.MangekyouContent.IsTransformed(
            attacker ? attacker.GetComponent<CharacterBody>() : null)
            ? 12
            : 5;
    }

    static int Room(GameObject attacker)
    {
        leaping.TryGetValue(attacker, out var heading);     // spreads already on their way count too
        // For example, a limit of 5 with 3 burning and 1 leaping leaves room for 1. After the
        // limit drops, the result can go negative.
        return Limit(attacker) - FlamesOf(attacker).Count - heading;
    }

    public static List<AmaterasuBurn> Own(GameObject attacker)
    {
        // A copy, so callers can't change the tracked list. A missing attacker gets an empty list.
        return attacker ? new List<AmaterasuBurn>(FlamesOf(attacker))
                        : new List<AmaterasuBurn>();
    }

    public static bool HasRoom(GameObject attacker)
    {
        return attacker && Room(attacker) > 0;
    }

    // Fitting fewer than the burns found, the oldest ones are put out (and counted away).
    public static void Trim(GameObject attacker)
    {
        if (!NetworkServer.active || !attacker) return;
        var own = FlamesOf(attacker);
        var limit = Limit(attacker);
        // For example, leaving the form with 9 burning and a limit of 5 puts out the 4 oldest.
        while (own.Count > limit)
        {
            var oldest = own[0];
            own.RemoveAt(0);
            if (oldest) oldest.Extinguish();
        }
        Count(attacker);      // keeps the buff count in step
    }

    // Room for taking one: while there isn't, the oldest flame whose victim is not in
    // keep is put out. Without putOutOldest, a full room refuses.
    static bool MakeRoom(GameObject attacker, bool putOutOldest,
        ICollection<HealthComponent> keep)
    {
        // Room also counts flames still leaping, so putting out every unkept flame may not be
        // enough. The loop then ends with false.
        while (Room(attacker) <= 0)
        {
            if (!putOutOldest) return false;
            var own = FlamesOf(attacker);
            // The oldest burn whose victim isn't in keep. A null keep protects no one.
            var candidate = own.FirstOrDefault(burn => keep == null || !keep.Contains(burn.health));
            if (!candidate) return false;
            candidate.Extinguish();
            own.Remove(candidate);
        }
        return true;
    }

    // On server. True when there's a burn; false when there's no room for it. With hit,
    // the attack lands first; keep names the victims whose burns must not be put out to
    // make room.
    public static bool Ignite(GameObject attacker, HealthComponent victim, bool crit,
        bool hit, bool putOutOldest, ICollection<HealthComponent> keep = null,
        float inherited = 0f)
    {
        if (!NetworkServer.active || !attacker || !victim || !victim.alive || !victim.body)
            return false;
        var attackerBody = attacker.GetComponent<CharacterBody>();
        if (!attackerBody) return false;
        var body = victim.body;
        if (hit)
        {
            var damage = new DamageInfo
            {
                attacker = attacker, inflictor = attacker,
                damage = attackerBody.damage * 1f, crit = crit, position = body.corePosition,
                force = Vector3.zero, procCoefficient = 1f,
                damageType = DamageTypeCombo.GenericSpecial,
                damageColorIndex = (DamageColorIndex)9,
                inflictedHurtbox = body.mainHurtBox,
            };
            // TakeDamage alone does not run on-hit item effects, so both global hit hooks are
            // called by hand.
            victim.TakeDamage(damage);
            GlobalEventManager.instance.OnHitEnemy(damage, victim.gameObject);
            GlobalEventManager.instance.OnHitAll(damage, victim.gameObject);
            // A victim killed by the opening hit gets no burn.
            if (!victim.alive) return false;
        }
        var existing = body.GetComponent<AmaterasuBurn>();
        // A burn already put out but still attached is treated as absent.
        if (existing && existing.extinguished) existing = null;    // an extinguished one doesn't count
        if (existing && existing.attacker == attacker && FlamesOf(attacker).Contains(existing))
        {
            var own = FlamesOf(attacker);
            own.Remove(existing);
            own.Add(existing);            // refreshed: now the youngest
        }
        else
        {
            // Room is taken before anything changes. A refusal leaves the other attacker's burn as
            // it was.
            if (!MakeRoom(attacker, putOutOldest, keep)) return false;
            // Forget removes the burn from the previous attacker's list and updates that
            // attacker's buff count.
            if (existing) Forget(existing);          // another's burn ends with the handoff
            else existing = body.gameObject.AddComponent<AmaterasuBurn>();
            FlamesOf(attacker).Add(existing);
        }
        // Marked bodies burn with a 1.2 multiplier; all others burn at 1.
        var multiplier = Bonds.TakaKizuna.Marked(body) ? 1.2f : 1f;
        existing.Light(attacker, attackerBody, victim, multiplier, true, -1f);
        existing.Inherit(inherited);
        Count(attacker);
        // FX
        EffectManager.SpawnEffect(SasukeAssets.amaterasuIgniteEffect,
            new EffectData { origin = body.corePosition, scale = Mathf.Clamp(body.radius, 1f, 2.5f) }, true);
        EffectManager.SimpleSoundEffect(SasukeAssets.amaterasuIgniteSoundEvent.index, body.corePosition, true);
        if (hit)
            ShakeEmitter.CreateSimpleShakeEmitter(body.corePosition,
                new Wave { amplitude = 1.5f, frequency = 18f,
                    cycleOffset = 0f }, 0.25f, 15f, true);
        TakaKizuna.AmaterasuCaught(attackerBody, body);
        return true;
    }

    // A burn for a fixed time, not counted among the attacker's own flames. True when
    // there's a burn; a body that already holds one is left alone.
    public static bool IgniteFor(GameObject attacker, HealthComponent victim, float seconds)
    {
        if (!NetworkServer.active || !attacker || !victim || !victim.alive || !victim.body)
            return false;
        var attackerBody = attacker.GetComponent<CharacterBody>();
        var body = victim.body;
        if (!attackerBody || body.GetComponent<AmaterasuBurn>()) return false;
        // This burn is never added to flames, so it takes no room and adds no buff stack.
        var burn = body.gameObject.AddComponent<AmaterasuBurn>();
        var multiplier = Bonds.TakaKizuna.Marked(body) ? 1.2f : 1f;
        burn.Light(attacker, attackerBody, victim, multiplier, false,
            // bosses burn half as long
            IsBoss(body) ? seconds * 0.5f : seconds);
        EffectManager.SpawnEffect(SasukeAssets.amaterasuIgniteEffect,
            new EffectData { origin = body.corePosition, scale = Mathf.Clamp(body.radius, 1f, 2.5f) }, true);
        TakaKizuna.AmaterasuCaught(attackerBody, body);
        return true;
    }

    internal static void Forget(AmaterasuBurn burn)
    {
        if (!burn || !burn.attacker) return;
        // The buff count is only touched when the burn was actually in the list.
        if (flames.TryGetValue(burn.attacker, out var own) && own.Remove(burn)) Count(burn.attacker);
    }

    // One visible buff stack per flame burning.
    static void Count(GameObject attacker)
    {
        var body = attacker ? attacker.GetComponent<CharacterBody>() : null;
        if (!body || !NetworkServer.active) return;
        var current = FlamesOf(attacker).Count;
        // The buff is only written on a change, so unchanged counts cause no extra update.
        if (body.GetBuffCount(SasukeBuffs.amaterasuFlamesBuff) != current)
            body.SetBuffCount(SasukeBuffs.amaterasuFlamesBuff.buffIndex, current);
    }

    // The ground burn: an effect, a sound and a burning zone at that point.
    public static void BurnGround(GameObject attacker, Vector3 position, bool crit)
    {
        if (!NetworkServer.active || !attacker) return;
        EffectManager.SpawnEffect(SasukeAssets.amaterasuGroundEffect,
            new EffectData { origin = position, rotation = Quaternion.identity, scale = 6f }, true);
        EffectManager.SimpleSoundEffect(SasukeAssets.amaterasuIgniteSoundEvent.index, position, true);
        var zone = new GameObject("SasukeAmaterasuZone").AddComponent<AmaterasuZone>();
        zone.transform.position = position;
        zone.attacker = attacker;
        zone.crit = crit;
    }

    // Spreads in progress: they count against the attacker's room until they land, so a
    // room isn't given away twice.
    internal static void Leaping(GameObject attacker, int change)
    {
        if (!attacker) return;
        leaping.TryGetValue(attacker, out var count);
        // The count never goes below zero. Reaching zero removes the attacker's entry.
        count = Mathf.Max(0, count + change);
        if (count == 0) leaping.Remove(attacker);
        else leaping[attacker] = count;
    }

    // When a burning enemy dies, their flame passes to nearby enemies.
    static void OnCharacterDeath(DamageReport report)
    {
        if (!NetworkServer.active || report == null || !report.victimBody) return;
        var burn = report.victimBody.GetComponent<AmaterasuBurn>();
        if (!burn || burn.extinguished) return;
        var attacker = burn.attacker;
        // The intensity is read before Extinguish so it can be handed to the heirs.
        var intensity = burn.intensity;
        burn.Extinguish();
        var attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
        if (!attackerBody) return;
        // At most 3 heirs per death, and fewer when the attacker's room is smaller.
        var available = Mathf.Min(Room(attacker), 3);
        if (available <= 0) return;
        // An attacker without a team component is treated as being on the player team.
        var team = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.Player;
        var from = report.victimBody.corePosition;
        // Compared squared: 16.5 × 16.5 = 272.25.
        const float range = 16.5f;
        var targets = RoR2.CharacterBody.readOnlyInstancesList
            .Where(body => body && body != report.victimBody && body.healthComponent
                           && body.healthComponent.alive && body.teamComponent
                           && TeamManager.IsTeamEnemy(team, body.teamComponent.teamIndex)
                           && !AmaterasuBurn.Burning(body)
                           && (body.corePosition - from).sqrMagnitude <= range * range)
            .OrderBy(body => (body.corePosition - from).sqrMagnitude)
            .Take(available)
            .ToList();
        foreach (var body in targets)
        {
            if (SasukeAssets.amaterasuSpreadEffect)
                EffectManager.SpawnEffect(SasukeAssets.amaterasuSpreadEffect,
                    new EffectData { origin = body.corePosition, start = from }, true);
            // The flame leaps after a short delay.
            AmaterasuLeap.Schedule(attacker, body.healthComponent,
                0.3f, 0f, intensity);
        }
        if (intensity > 0f) AmaterasuStats.Heirs(targets.Count);   // only when some pass over
    }
}

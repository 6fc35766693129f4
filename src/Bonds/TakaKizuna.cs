/*
 * Registers the Mangekyou Sasuke body with the Kizuna bond system: its parts and their entity
 * states, named checks and a burn source other members can query, shared prefabs, a valley actor
 * and the lent-Susanoo buff. It then listens to server damage and bond signals so partners' hits
 * mark, ignite or spread amaterasu, and a Six Paths volley eases his blindness. Three static
 * timestamp tables throttle mirror reads, wind spreads and sight restoration, and each is emptied
 * when a server stage begins. The public entry points read the fields set in Init, so Init must
 * run first, and most of them act only on the server.
 */
using KizunaMod;
using RoR2;
using RoR2.Orbs;
using SasukeMangekyouMod.Forms;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Bonds
{
    /// <summary>
    /// Sasuke's (Mangekyou) side of the bond: registers his parts, checks and shared effects, and
    /// answers the signals and hits of his partners.
    /// </summary>
    internal static class TakaKizuna
    {
        /// <summary>
        /// guardRange is compared as a squared distance to Sage Naruto. guardDuration is how many
        /// seconds his HiddenInvincibility and lent-Susanoo buff last.
        /// </summary>
        const float guardRange = 30, guardDuration = 2;
        // Wind fanning the flames: how many, how far, how long they burn, and how often per victim.
        const int windSpreadCount = 2;
        /// <summary>
        /// windSpreadRange is a squared-distance radius around the burning victim. windBurnDuration
        /// goes to AmaterasuLeap.Schedule. windSpreadInterval is the throttle, counted per victim
        /// HealthComponent.
        /// </summary>
        const float windSpreadRange = 10, windBurnDuration = 6, windSpreadInterval = 1;
        /// <summary>
        /// Seconds of amaterasu lit by a hit carrying the enton mark.
        /// </summary>
        const float entonBurnDuration = 10;
        /// <summary>
        /// Seconds of sharingan mark given by mirror reads and by Shippuden Sasuke's hits.
        /// </summary>
        const float uchihaMarkDuration = 6;
        public static GameObject blackFlamesPrefab;
        /// <summary>
        /// Loaded in Init with scaling applied, a 1.5 second lifetime and pooling turned off.
        /// </summary>
        public static GameObject entonCatchEffect;
        // Marks a body that holds a lent Susanoo; the ribcage visual follows it.
        public static BuffDef lentSusanooBuff;

        /// <summary>
        /// mirrorReadRange bounds both the victim-to-mirror and the mirror-to-enemy distance.
        /// mirrorReadGap is in seconds of Time.fixedTime.
        /// </summary>
        const float mirrorReadRange = 12, mirrorReadGap = 1;
        /// <summary>
        /// Keyed by exact mirror position, so a mirror at a new spot starts with no throttle.
        /// Entries leave only when the stage begins.
        /// </summary>
        static readonly Dictionary<Vector3, float> lastMirrorRead = new Dictionary<Vector3, float>();
        static readonly Dictionary<HealthComponent, float> lastWindSpread = new Dictionary<HealthComponent, float>();
        /// <summary>
        /// Keyed by the Sasuke body whose blindness was last shortened.
        /// </summary>
        static readonly Dictionary<CharacterBody, float> lastSight = new Dictionary<CharacterBody, float>();
        /// <summary>
        /// sightRange is measured from the volley's source to Sasuke. sightPerVolley is the seconds
        /// taken off each blind entry.
        /// </summary>
        const float sightRange = 30, sightPerVolley = 1, sightInterval = 1;
        /// <summary>
        /// Intensity added to a burn by each Rinnegan amaterasu hit from a partner.
        /// </summary>
        const float rinneganStoke = 0.1f;

        public static void Init(AssetBundle assetBundle)
        {
            var charge = Asset.LoadEffect(assetBundle, "KizunaChargeTaka", true);
            // The charge effect lives 1.2 seconds and stays at its spawn origin instead of
            // following the referenced transform.
            if (charge) { charge.GetComponent<DestroyOnTimer>().duration = 1.2f; charge.GetComponent<EffectComponent>().positionAtReferencedTransform = false; }
            blackFlamesPrefab = assetBundle.LoadAsset<GameObject>("KizunaBlackFlames");
            // A missing prefab is only logged. Init goes on with the field null, and that null is
            // what gets shared below.
            if (!blackFlamesPrefab) Log.ErrorAssetBundle("KizunaBlackFlames", assetBundle.name);
            entonCatchEffect = Asset.LoadEffect(assetBundle, "KizunaEntonCatch", "", false);
            if (entonCatchEffect) { var effectComponent = entonCatchEffect.GetComponent<EffectComponent>(); effectComponent.applyScale = true; entonCatchEffect.GetComponent<DestroyOnTimer>().duration = 1.5f; entonCatchEffect.GetComponent<VFXAttributes>().DoNotPool = true; }
            // The buff is hidden. The LentRibcage visual is shown while a body holds it, and both
            // lend paths give it alongside HiddenInvincibility.
            lentSusanooBuff = Content.CreateAndAddBuff("SasukeLentSusanoo", null, new Color(0.6f, 0.3f, 1f), false, false);
            lentSusanooBuff.isHidden = true;
            LentRibcage.Register();
            Kizuna.RegisterCharacter("QuaneniaSasukeMangekyouBody", FormController.Shown, charge);
            KizunaRivals.RegisterMastery("QuaneniaSasukeMangekyouBody", false, FormMastery.AddLevels);

            // Each part type registered to the bond is also added as an entity state, using the
            // same four types.
            Kizuna.RegisterPart<EntonRasenShurikenTaka>("EntonRasenShuriken", "QuaneniaSasukeMangekyouBody");
            Kizuna.RegisterPart<HawkCrossCutTaka>("HawkCrossCut", "QuaneniaSasukeMangekyouBody");
            Kizuna.RegisterPart<TeamSevenFumaTaka>("TeamSevenFuma", "QuaneniaSasukeMangekyouBody");
            Kizuna.RegisterPart<BlackKunaiTaka>("BlackKunai", "QuaneniaSasukeMangekyouBody");
            foreach (var part in new[] { typeof(EntonRasenShurikenTaka), typeof(HawkCrossCutTaka), typeof(TeamSevenFumaTaka), typeof(BlackKunaiTaka) })
                Content.AddEntityState(part);
            Kizuna.RegisterPart<EclipseTaka>("Eclipse", "QuaneniaSasukeMangekyouBody");
            Kizuna.RegisterPart<KagutsuchiBladeTaka>("KagutsuchiBlade", "QuaneniaSasukeMangekyouBody");
            Content.AddEntityState(typeof(EclipseTaka));
            Content.AddEntityState(typeof(KagutsuchiBladeTaka));

            Kizuna.RegisterPart<MirrorAmaterasuTaka>("MirrorAmaterasu", "QuaneniaSasukeMangekyouBody");
            Content.AddEntityState(typeof(MirrorAmaterasuTaka));
            Kizuna.RegisterPart<UnquenchedFlamesTaka>("UnquenchedFlames", "QuaneniaSasukeMangekyouBody");
            Content.AddEntityState(typeof(UnquenchedFlamesTaka));
            // Adds this body's actor to the valley scene under the "Sage" key.
            TakaValley.Register();

            // Named checks other bond members can query, each reading a buff on the given body.
            Kizuna.RegisterCheck("SasukeMangekyou.Marked", body => body.HasBuff(SasukeBuffs.sharinganMarkBuff));
            Kizuna.RegisterCheck("SasukeMangekyou.Burning", body => body.HasBuff(SasukeBuffs.amaterasuBuff));
            // Who started an active amaterasu burn.
            Kizuna.RegisterSource("SasukeMangekyou.Burning", body =>
            { var burn = body.GetComponent<AmaterasuBurn>(); return burn && !burn.extinguished ? burn.attacker : null; });
            Kizuna.Share("SasukeMangekyou.SharinganFlash", SasukeAssets.sharinganFlashPrefab);

            // Stage-begin handlers empty the throttle tables so stale timestamps and dead bodies
            // don't carry over.
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            Stage.onServerStageBegin += stage => lastWindSpread.Clear();
            // Rinnegan Sasuke's amaterasu hits stoke an existing burn by rinneganStoke.
            Kizuna.On("SasukeRinnegan.AmaterasuHit", signal => Stoke(signal, rinneganStoke));
            Kizuna.On("NarutoSixPaths.Volley", OnSixPathsVolley);
            Stage.onServerStageBegin += stage => lastSight.Clear();

            Kizuna.Share("SasukeMangekyou.BlackFlames", blackFlamesPrefab);
            Stage.onServerStageBegin += stage => lastMirrorRead.Clear();
        }

        /// <summary>
        /// A victim of Sasuke near one of Haku's mirrors lets the mirror read the enemies around it:
        /// each of them gets the sharingan mark, at most once per mirror per gap.
        /// </summary>
        public static void ReadThroughMirrors(CharacterBody taka, CharacterBody victim)
        {
            // Server only. Each mirror of each partnered Haku is tested on its own.
            if (!NetworkServer.active || !taka || !victim) return;
            foreach (var haku in Kizuna.Partners(taka, "HakuBody"))
                foreach (var place in Kizuna.Places("Haku.Mirrors", haku))
                {
                    // With the 12 range, a mirror 10 units from the victim passes (100 ≤ 144),
                    // while one 13 units away is skipped (169 > 144).
                    if ((place - victim.corePosition).sqrMagnitude > mirrorReadRange * mirrorReadRange) continue;
                    // A mirror read at fixed time 5.0 is skipped at 5.6 and reads again at 6.0,
                    // since 6.0 − 5.0 is not below the 1 second gap.
                    if (lastMirrorRead.TryGetValue(place, out var last) && Time.fixedTime - last < mirrorReadGap) continue;
                    lastMirrorRead[place] = Time.fixedTime;
                    // A Sasuke with no team component is treated as being on the player team.
                    var team = taka.teamComponent ? taka.teamComponent.teamIndex : TeamIndex.Player;
                    // The victim itself is left out; every other living enemy within 12 of the
                    // mirror gets, or refreshes, a 6 second mark.
                    foreach (var body in CharacterBody.readOnlyInstancesList)
                        if (body && body != victim && body.healthComponent && body.healthComponent.alive && body.teamComponent
                            && TeamManager.IsTeamEnemy(team, body.teamComponent.teamIndex)
                            && (body.corePosition - place).sqrMagnitude <= mirrorReadRange * mirrorReadRange)
                            body.AddTimedBuff(SasukeBuffs.sharinganMarkBuff, uchihaMarkDuration);
                    // The flash appears at the mirror itself at scale 2, and only when the effect
                    // asset loaded.
                    if (SasukeAssets.counterFlashEffect)
                        EffectManager.SpawnEffect(SasukeAssets.counterFlashEffect, new EffectData { origin = place, scale = 2 }, true);
                    Kizuna.Thread(haku, taka);
                }
        }

        /// <summary>
        /// Announces to the bond that Sasuke's amaterasu caught a victim.
        /// </summary>
        public static void AmaterasuCaught(CharacterBody taka, CharacterBody victim)
        {
            // Server only. The signal carries the victim as other and its core position as point.
            if (NetworkServer.active && taka && victim)
                Kizuna.Raise("SasukeMangekyou.Amaterasu", new Kizuna.Signal { source = taka, other = victim, point = victim.corePosition });
        }

        /// <summary>
        /// A partnered six-paths volley close by shortens a blinded Sasuke's blindness, at most once
        /// per interval.
        /// </summary>
        static void OnSixPathsVolley(Kizuna.Signal signal)
        {
            // Without the blind buff definition there is nothing to shorten.
            if (!signal.source || !MangekyouContent.blindBuff) return;
            // Only blind, partnered Sasukes within 30 units of the volley's source qualify.
            // Volleys at 2.0 and 2.5 shorten once; one at 3.0 shortens again.
            foreach (var taka in Kizuna.Partners(signal.source, "QuaneniaSasukeMangekyouBody"))
                if (MangekyouContent.IsBlind(taka) && (taka.corePosition - signal.source.corePosition).sqrMagnitude <= sightRange * sightRange
                    && (!lastSight.TryGetValue(taka, out var last) || Time.fixedTime - last >= sightInterval))
                {
                    // The timestamp is taken before shortening, so the throttle holds even when
                    // the buff is cleared.
                    lastSight[taka] = Time.fixedTime;
                    ShortenBlindness(taka, sightPerVolley);
                    Kizuna.Thread(signal.source, taka);
                }
        }

        // The body's own timed buff list, so a shortened entry is the one the engine counts down.
        static readonly FieldInfo timedBuffsField = typeof(CharacterBody).GetField("timedBuffs", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        /// <summary>
        /// Takes seconds off every blind entry in the body's timed buff list. The buff is cleared
        /// when no entry still has time left.
        /// </summary>
        static void ShortenBlindness(CharacterBody taka, float seconds)
        {
            var buff = MangekyouContent.blindBuff.buffIndex;
            bool anyLeft = true;
            // If the field can't be read or holds no blind entry, anyLeft stays true and the buff
            // is cleared outright.
            if (timedBuffsField?.GetValue(taka) is System.Collections.IList stacks)
                foreach (var entry in stacks)
                    if (entry is CharacterBody.TimedBuff t && t.buffIndex == buff)
                    {
                        t.timer -= seconds;
                        // With entries at 3 and 0.5 and one second taken, they become 2 and −0.5;
                        // 2 is still above zero, so nothing is cleared. A lone 0.5 entry would
                        // drop to −0.5 and be cleared.
                        if (t.timer > 0) anyLeft = false;
                    }
            if (anyLeft) taka.ClearTimedBuffs(MangekyouContent.blindBuff);
        }

        /// <summary>Amaterasu hit by a partner of the one who lit it burns hotter.</summary>
        static void Stoke(Kizuna.Signal signal, float amount)
        {
            // The signal's other body is the burning victim. Without a live, unextinguished burn
            // that has an attacker, nothing happens.
            var burn = signal.other ? signal.other.GetComponent<AmaterasuBurn>() : null;
            if (!burn || burn.extinguished || !burn.attacker || amount <= 0) return;
            var stoker = burn.attacker.GetComponent<CharacterBody>();
            // Only a partner of the body that lit the burn can raise its intensity.
            if (Kizuna.ArePartners(signal.source, stoker))
            {
                burn.intensity += amount;
                Kizuna.Thread(signal.source, stoker);
            }
        }

        /// <summary>
        /// Marked by the sharingan, or by Minato while Sasuke and Minato are paired.
        /// </summary>
        public static bool Marked(CharacterBody body) =>
            body && (body.HasBuff(SasukeBuffs.sharinganMarkBuff)
                || Kizuna.AnyPair("QuaneniaSasukeMangekyouBody", "MinatoBody") && Kizuna.Check("Minato.Marked", body));

        /// <summary>
        /// A hit carrying the sharingan-crit mark on a body with the sharingan mark always crits.
        /// </summary>
        public static void BeforeHit(HealthComponent victim, DamageInfo damageInfo)
        {
            // Both the damage mark and the victim's buff are required. This only ever sets crit
            // and never clears it.
            if (victim && victim.body && KizunaMarks.Has(damageInfo, KizunaMarks.sharinganCrit) && victim.body.HasBuff(SasukeBuffs.sharinganMarkBuff))
                damageInfo.crit = true;
        }

        /// <summary>Announces Sasuke's perfect dodge against an attacker to the bond.</summary>
        public static void PerfectDodge(CharacterBody taka, GameObject attacker)
        {
            // An attacker with no CharacterBody, or Sasuke himself, raises nothing.
            var partner = attacker ? attacker.GetComponent<CharacterBody>() : null;
            if (NetworkServer.active && taka && partner && partner != taka)
                Kizuna.Raise("SasukeMangekyou.PerfectDodge", new Kizuna.Signal { source = taka, other = partner, point = partner.corePosition });
        }

        /// <summary>
        /// Lends a ready Susanoo to a nearby Sage Naruto about to take a blow that leaves him near
        /// death: the hit is rejected and he is briefly guarded.
        /// </summary>
        public static void TryLendSusanoo(HealthComponent health, DamageInfo damageInfo)
        {
            var naruto = health ? health.body : null;
            // Only Sage Naruto is covered. Hits already rejected and zero or negative damage are
            // left alone.
            if (!Kizuna.Is(naruto, "NarutoSageBody") || damageInfo.rejected || damageInfo.damage <= 0) return;
            if ((damageInfo.damageType.damageType & DamageType.BypassBlock) != 0) return;
            // This uses the same 0.3 near-death rule as TakaGift, together with the same exclusion
            // of BypassBlock hits.
            if (health.combinedHealth - damageInfo.damage > health.fullCombinedHealth * 0.3f) return;
            // With full combined health 1000 and 500 left, a 250 hit passes the check above (250 ≤
            // 300) and a 150 hit does not. The first partnered Sasuke that qualifies lends his
            // Susanoo.
            foreach (var taka in Kizuna.Partners(naruto, "QuaneniaSasukeMangekyouBody"))
            {
                // He needs the Susanoo-ready buff and must be within 30 units of Naruto.
                if (!taka.HasBuff(SasukeBuffs.susanooReadyBuff)
                    || (taka.corePosition - naruto.corePosition).sqrMagnitude > guardRange * guardRange) continue;
                var guard = taka.GetComponent<SusanooGuard>();
                // A Sasuke without a SusanooGuard component is passed over for the next partner.
                if (!guard) continue;
                // Rejecting the hit here takes effect because this runs on the damage before it is
                // applied.
                damageInfo.rejected = true;
                guard.Lend();
                naruto.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, guardDuration);
                naruto.AddTimedBuff(lentSusanooBuff, guardDuration);
                Kizuna.Thread(taka, naruto);
                EffectManager.SimpleSoundEffect(SasukeAssets.susanooSoundEvent.index, naruto.corePosition, true);
                // One lend per hit, even if several Sasukes qualify.
                return;
            }
        }

        /// <summary>
        /// Partners' hits: Shippuden Sasuke's marks the victim for a seeing Mangekyou partner, Enton
        /// hits ignite amaterasu for the nearest Taka, and Sage Naruto's wind fans burning victims.
        /// </summary>
        static void OnServerDamageDealt(DamageReport report)
        {
            // Server only. Self-hits and reports missing a victim, attacker or damage info are
            // ignored.
            if (!NetworkServer.active || report?.damageInfo == null || !report.victimBody || !report.attackerBody || report.victimBody == report.attackerBody) return;
            var damageInfo = report.damageInfo;
            var attacker = report.attackerBody;
            var victim = report.victimBody;
            // Non-DoT hits by Shippuden Sasuke on a living enemy are marked once, provided any
            // partnered Mangekyou Sasuke can still see.
            if ((damageInfo.damageType.damageType & DamageType.DoT) == 0
                && report.victim.alive && Kizuna.Is(attacker, "SasukeShippudenBody")
                && report.attackerTeamIndex != report.victimTeamIndex)
                foreach (var taka in Kizuna.Partners(attacker, "QuaneniaSasukeMangekyouBody"))
                    if (!MangekyouContent.IsBlind(taka)) { victim.AddTimedBuff(SasukeBuffs.sharinganMarkBuff, uchihaMarkDuration); break; }

            // An enton-marked hit on a living victim ignites amaterasu credited to the Sasuke
            // TakaOf picks, or does nothing if it finds none.
            if (KizunaMarks.Has(damageInfo, KizunaMarks.enton) && report.victim.alive)
            {
                var waker = TakaOf(attacker, victim.corePosition);
                if (waker) AmaterasuFlames.IgniteFor(waker.gameObject, report.victim, entonBurnDuration);
            }
            // Sage Naruto's wind-marked hits on a victim already burning with amaterasu spread the
            // flames.
            if (KizunaMarks.Has(damageInfo, KizunaMarks.wind) && Kizuna.Is(attacker, "NarutoSageBody") && AmaterasuBurn.Burning(victim))
                FanFlames(attacker, victim);
        }

        /// <summary>
        /// The attacker itself if it is this Sasuke, else the partnered one nearest to the point.
        /// </summary>
        static CharacterBody TakaOf(CharacterBody attacker, Vector3 near)
        {
            // Returns null when the attacker is not this body and has no partnered one.
            if (Kizuna.Is(attacker, "QuaneniaSasukeMangekyouBody")) return attacker;
            CharacterBody nearest = null;
            var best = float.MaxValue;
            foreach (var body in Kizuna.Partners(attacker, "QuaneniaSasukeMangekyouBody"))
            {
                var d = (body.corePosition - near).sqrMagnitude;
                if (d < best) { best = d; nearest = body; }
            }
            return nearest;
        }

        static void FanFlames(CharacterBody sage, CharacterBody victim)
        {
            var health = victim.healthComponent;
            var now = Time.fixedTime;
            // A victim fanned at 4.0 is not fanned again until 5.0.
            if (lastWindSpread.TryGetValue(health, out var last) && now - last < windSpreadInterval) return;
            // The flames belong to the burn's own partnered attacker, else to the nearest Taka.
            var burn = victim.GetComponent<AmaterasuBurn>();
            // The burn's attacker keeps the flames only when partnered with the sage. Otherwise
            // the nearest partnered Sasuke takes them.
            var flameHost = burn && burn.attacker && Kizuna.ArePartners(sage, burn.attacker.GetComponent<CharacterBody>())
                ? burn.attacker.GetComponent<CharacterBody>() : TakaOf(sage, victim.corePosition);
            if (!flameHost) return;
            // The stamp is written only once a host is found, so a victim with no host can be
            // tried again on the very next hit.
            lastWindSpread[health] = now;
            Kizuna.Thread(sage, flameHost);

            // If the host has no team component, the player team is assumed.
            var team = flameHost.teamComponent ? flameHost.teamComponent.teamIndex : TeamIndex.Player;
            var from = victim.corePosition;
            var candidates = new List<CharacterBody>();
            // Candidates are living enemies of the host, not already burning, within 10 units of
            // the victim.
            foreach (var body in CharacterBody.readOnlyInstancesList)
                if (body && body != victim && body.healthComponent && body.healthComponent.alive && body.teamComponent
                    && TeamManager.IsTeamEnemy(team, body.teamComponent.teamIndex) && !AmaterasuBurn.Burning(body)
                    && (body.corePosition - from).sqrMagnitude <= windSpreadRange * windSpreadRange)
                    candidates.Add(body);
            // Sorted by squared distance, nearest first. With enemies at 3, 7 and 9 units, the
            // ones at 3 and 7 are chosen.
            candidates.Sort((x, y) => (x.corePosition - from).sqrMagnitude.CompareTo((y.corePosition - from).sqrMagnitude));
            for (var i = 0; i < candidates.Count && i < windSpreadCount; i++)
            {
                if (SasukeAssets.amaterasuSpreadEffect)
                    EffectManager.SpawnEffect(SasukeAssets.amaterasuSpreadEffect, new EffectData { origin = candidates[i].corePosition, start = from }, true);
                // Each chosen enemy is scheduled to catch fire after 0.3 seconds for 6 seconds,
                // carrying the source burn's intensity, or 0 when the victim has no burn
                // component.
                AmaterasuLeap.Schedule(flameHost.gameObject, candidates[i].healthComponent, 0.3f, windBurnDuration,
                    burn ? burn.intensity : 0);
            }
        }
    }
}

/*
 * On the server, each damage report whose attacker passes the predicate handed to Init, that hits
 * another body, has a positive proc coefficient and is not damage over time, freezes the victim
 * model's Animator by setting its speed to 0. A HitStop component on that Animator's object keeps
 * the speed from before the freeze and a release time. Its Update puts the speed back once that
 * time has passed. Init has to run first, because it sets the predicate and subscribes the
 * handler.
 */
using System;
using RoR2;
using UnityEngine;

namespace SasukeMangekyouMod.Modules
{
    // Whatever he hits holds still for a moment: its animation stops, longer the more the hit procs.
    public class HitStop : MonoBehaviour
    {
        const float seconds = 0.08f;
        static Func<CharacterBody, bool> isHim;

        Animator animator;
        float until;
        float speed;

        public static void Init(Func<CharacterBody, bool> who)
        {
            isHim = who;
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        static void OnServerDamageDealt(DamageReport report)
        {
            DamageInfo damageInfo = report.damageInfo;
            if (!report.attackerBody || !isHim(report.attackerBody) || !report.victimBody || report.victimBody == report.attackerBody
                || damageInfo.procCoefficient <= 0f || (damageInfo.damageType.damageType & DamageType.DoT) != 0) return;
            ModelLocator modelLocator = report.victimBody.modelLocator;
            Animator animator = modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<Animator>() : null;
            if (!animator) return;
            HitStop stop = animator.GetComponent<HitStop>();
            if (!stop) stop = animator.gameObject.AddComponent<HitStop>();
            // The hold scales with the proc coefficient: 1 gives 0.08 s and 0.5 gives 0.04 s.
            stop.Hold(animator, seconds * damageInfo.procCoefficient);
        }

        void Hold(Animator held, float time)
        {
            // Only the first hit of a freeze saves the speed. A second hit during the hold would
            // otherwise save 0 and leave the model frozen once the hold ends.
            if (!animator)
            {
                animator = held;
                speed = animator.speed;
                animator.speed = 0f;
            }
            // Max keeps the later release time. A short hit landing during a longer hold cannot
            // cut that hold short.
            until = Mathf.Max(until, Time.time + time);
        }

        void Update()
        {
            if (!animator || Time.time < until) return;
            animator.speed = speed;
            // Clearing the animator lets the next hit start a fresh freeze and save the current
            // speed again.
            animator = null;
        }
    }
}

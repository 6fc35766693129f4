using RoR2;
using RoR2.SurvivorMannequins;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components
{
    // He speaks when his armor breaks, when he dies, when one hit takes a large share of his
    // health, and when his form gauge reaches half. While transformed he uses the form lines.
    public class SasukeVoice : MonoBehaviour
    {
        CharacterBody body;
        HealthComponent health;
        /// <summary>
        /// Once false, Update stops for good, so the death line plays only once.
        /// </summary>
        bool wasAlive = true;
        float born;

        const float heavyHit = 0.15f; // the share of his pool one hit has to take for him to call out
        const float hurtCooldown = 4f;
        float lastHurt = -99f;
        float lastReady = -99f;
        float lastHealth;
        int lastGauge;
        bool wasBroken;
        const float readyCooldown = 30f;
        const float settleTime = 5f; // no ready line in the first seconds after spawning

        void Start()
        {
            body = GetComponent<CharacterBody>();
            health = GetComponent<HealthComponent>();
            born = Time.time;
            if (health) lastHealth = health.combinedHealth;
            if (body && MangekyouContent.gaugeBuff) lastGauge = body.GetBuffCount(MangekyouContent.gaugeBuff);
        }

        void Update()
        {
            if (!body || !health || !wasAlive) return;

            bool him = SusanooContent.IsHim(body);
            bool form = MangekyouContent.IsTransformed(body) || SusanooContent.IsTransformed(body);

            // He calls out when his armor breaks.
            bool broken = SusanooContent.brokenBuff && body.HasBuff(SusanooContent.brokenBuff);
            // Checked before the death test, so a break on the killing frame is still voiced.
            if (broken && !wasBroken) StormVoice.Say(gameObject, SasukeVoiceLines.SusanooBreak, 1f, true);
            wasBroken = broken;

            if (!health.alive)
            {
                wasAlive = false;
                StormVoice.Say(gameObject, form ? SasukeVoiceLines.FormDeath : SasukeVoiceLines.Death, 1f, true);
                return;
            }

            float now = Time.time;
            float current = health.combinedHealth;
            // Measured frame to frame: with 1000 full combined health, one frame has to lose 150.
            // Damage spread over frames does not add up, and healing resets the baseline.
            if (lastHealth - current >= heavyHit * health.fullCombinedHealth && now - lastHurt > hurtCooldown)
            {
                lastHurt = now;
                StormVoice.Say(gameObject, form ? SasukeVoiceLines.FormHurt : SasukeVoiceLines.Hurt, 1f, false);
            }
            lastHealth = current;

            int gauge = MangekyouContent.gaugeBuff ? body.GetBuffCount(MangekyouContent.gaugeBuff) : 0;
            float gaugeHalf = 25f;
            // Fires only on the upward crossing of 25 stacks, outside a form, after settling in,
            // at most once every 30 s.
            if (!form && now - born > settleTime && lastGauge < gaugeHalf && gauge >= gaugeHalf && now - lastReady > readyCooldown)
            {
                lastReady = now;
                StormVoice.Say(gameObject, !him ? SasukeVoiceLines.AwakenReady : EmsContent.Stage(body) == 1 ? SasukeVoiceLines.EmsReady : SasukeVoiceLines.SusanooReady, 1f, false);
            }
            // Tracked every frame, even in form, so leaving form above half does not count as a
            // crossing.
            lastGauge = gauge;
        }
    }

    // The character select screen: he says his line shortly after he is shown, once each time,
    // and goes quiet when he is hidden.
    public class SasukeLobbyVoice : MonoBehaviour
    {
        const float delay = 0.25f;
        float shownAt;
        bool said;

        /// <summary>
        /// Unscaled time, so the delay still passes if game time is paused.
        /// </summary>
        void OnEnable() { shownAt = Time.unscaledTime; said = false; }
        void OnDisable() { VoiceBox.Hush(gameObject); }

        void Update()
        {
            if (said || Time.unscaledTime - shownAt < delay) return;
            // Set before the ally check, so a skipped ally preview never retries.
            said = true;

            // The same scene shows everyone's preview, so an ally's play would otherwise talk over
            // the one the player is looking at.
            var slot = GetComponentInParent<SurvivorMannequinSlotController>();
            if (slot && slot.networkUser && !slot.networkUser.isLocalPlayer) return;

            StormVoice.Say(gameObject, SasukeVoiceLines.Lobby, 1f, true);
        }
    }
}

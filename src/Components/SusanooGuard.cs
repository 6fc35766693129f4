using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components {
    // Susanoo: while ready, a hit that would bring health to 30% of full or below is rejected, two seconds of hidden
    // invincibility follow and a 45 s cooldown starts. The buffs are set on the server; the ribcage visual is shown per client.
    public class SusanooGuard : MonoBehaviour {
        private const float growTime = 0.15f;
        private const float shrinkTime = 0.25f;
        private const float size = 1.1f;

        private CharacterBody body;
        private GameObject ribcage;
        private Light ribcageLight;
        private float lightIntensity;
        private float ribcageAge;
        private float cooldown;
        private float shrinkAge = -1f;
        private bool started;
        private float shownUntil;

        private void Awake() { body = GetComponent<CharacterBody>(); }

        public static void Show(GameObject bodyObject, float seconds) {
            SusanooGuard component = bodyObject ? bodyObject.GetComponent<SusanooGuard>() : null;
            if (component) component.shownUntil = Time.time + seconds;
        }

        public static bool TryProtect(HealthComponent health, DamageInfo damageInfo) {
            CharacterBody body = health ? health.body : null;
            // A hit that is already rejected, or that does no damage, is left alone.
            if (!body || !body.HasBuff(SasukeBuffs.susanooReadyBuff) || damageInfo.rejected || damageInfo.damage <= 0f) return false;

            // damage that bypasses blocks gets through
            if ((damageInfo.damageType.damageType & DamageType.BypassBlock) != 0) return false;
            // only a hit that leaves health at 30% of full or below is deflected
            if (health.combinedHealth - damageInfo.damage > health.fullCombinedHealth * 0.3f) return false;

            SusanooGuard component = body.GetComponent<SusanooGuard>();
            // Without the component the hit goes through, even while the ready buff is on.
            if (!component) return false;
            // The hit is rejected before Raise runs, so the guard blocks exactly this one hit.
            damageInfo.rejected = true;
            component.Raise();
            return true;
        }

        // spends the guard without raising it
        public void Lend() {
            SetStacks(SasukeBuffs.susanooReadyBuff, 0);
            cooldown = 45f;
        }

        // spends the guard and keeps it down for at least the given seconds
        public static void Lock(GameObject bodyObject, float seconds) {
            SusanooGuard component = bodyObject ? bodyObject.GetComponent<SusanooGuard>() : null;
            if (!component) return;
            component.SetStacks(SasukeBuffs.susanooReadyBuff, 0);
            component.cooldown = Mathf.Max(component.cooldown, seconds);
        }

        // takes the given seconds off a running cooldown; the next step ends it if nothing is left
        public static void Recharge(GameObject bodyObject, float seconds) {
            SusanooGuard component = bodyObject ? bodyObject.GetComponent<SusanooGuard>() : null;
            if (component && component.cooldown > 0f) component.cooldown = Mathf.Max(0.001f, component.cooldown - seconds);
        }

        private void Raise() {
            SetStacks(SasukeBuffs.susanooReadyBuff, 0);
            cooldown = 45f;
            body.AddTimedBuff(RoR2.RoR2Content.Buffs.HiddenInvincibility, 2f);
            body.AddTimedBuff(SasukeBuffs.susanooActiveBuff, 2f);
            EffectManager.SimpleSoundEffect(SasukeAssets.susanooSoundEvent.index, body.corePosition, true);
        }

        private void FixedUpdate() {
            if (!NetworkServer.active || !body) return;
            // The guard starts ready the first time the server runs this.
            if (!started) { started = true; SetStacks(SasukeBuffs.susanooReadyBuff, 1); }
            if (cooldown <= 0f) return;
            cooldown -= Time.fixedDeltaTime;
            // The cooldown buff shows whole seconds left, rounded up. For example, 44.3 s shows as
            // 45 stacks, and it falls to 0 as the cooldown ends.
            SetStacks(SasukeBuffs.susanooCooldownBuff, Mathf.CeilToInt(Mathf.Max(0f, cooldown)));
            if (cooldown <= 0f) SetStacks(SasukeBuffs.susanooReadyBuff, 1);
        }

        /// <summary>
        /// The buff count is only written when it changes, so it isn't set again every physics
        /// step.
        /// </summary>
        private void SetStacks(BuffDef buff, int stacks) { if (body.GetBuffCount(buff) != stacks) body.SetBuffCount(buff.buffIndex, stacks); }

        private void Update() {
            bool shown = body && (body.HasBuff(SasukeBuffs.susanooActiveBuff) || Time.time < shownUntil);
            if (shown && !ribcage) Grow();
            else if (shown && shrinkAge >= 0f) shrinkAge = -1f;
            else if (!shown && ribcage && shrinkAge < 0f) shrinkAge = 0f;
            if (!ribcage) return;

            ribcageAge += Time.deltaTime;
            float scale;
            if (shrinkAge >= 0f) {
                shrinkAge += Time.deltaTime;
                scale = size * Mathf.Clamp01(1f - shrinkAge / shrinkTime);
                // Once the shrink ends, the ribcage is destroyed and the next show grows a new
                // one.
                if (shrinkAge >= shrinkTime) { Destroy(ribcage); ribcage = null; return; }
            } else {
                float t = Mathf.Clamp01(ribcageAge / growTime);
                // grows slightly past the size, then settles
                scale = size * (t < 1f ? Mathf.Sin(t * Mathf.PI * 0.6f) / Mathf.Sin(Mathf.PI * 0.6f) : 1f);
            }
            ribcage.transform.localScale = Vector3.one * scale;
            // The light flickers between 70% and 100% of the prefab's own intensity.
            if (ribcageLight) ribcageLight.intensity = lightIntensity * (0.85f + 0.15f * Mathf.Sin(ribcageAge * 25f));
        }

        // the ribcage is parented to the model at its origin
        private void Grow() {
            Transform parent = body.modelLocator ? body.modelLocator.modelTransform : null;
            if (!parent || !SasukeAssets.susanooPrefab) return;
            ribcage = Object.Instantiate(SasukeAssets.susanooPrefab, parent);
            ribcage.transform.localPosition = Vector3.zero;
            ribcage.transform.localRotation = Quaternion.identity;
            ribcage.transform.localScale = Vector3.zero;
            ribcageLight = ribcage.GetComponentInChildren<Light>();
            // The prefab's light intensity is saved as the base for the flicker.
            lightIntensity = ribcageLight ? ribcageLight.intensity : 0f;
            ribcageAge = 0f;
            shrinkAge = -1f;
            Util.PlaySound(SasukeSounds.susanooBlock, gameObject);
        }

        private void OnDestroy() { if (ribcage) Destroy(ribcage); }
    }
}

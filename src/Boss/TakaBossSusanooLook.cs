using RoR2;
using SasukeMangekyouMod.Modules;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    /// <summary>
    /// Shows the rival's Susanoo for its current stage: nothing, stage one or
    /// stage two, and nothing again once it is broken. The weak point is open
    /// only at stage one.
    /// </summary>
    public class TakaBossSusanooLook : MonoBehaviour
    {
        /// <summary>
        /// Starts at -1 so that the first LateUpdate always applies a stage, zero included.
        /// </summary>
        private int shown = -1;
        /// <summary>A stage forced by <see cref="ShowNow"/> for a short time.</summary>
        private int forced = -1;
        private const float headStart = 1.5f;
        private CharacterBody body;
        private SusanooLook look;
        private SusanooArmor armor;
        private Collider weak;
        private float forcedUntil;
        private Animator animator;

        /// <summary>Put a stage on the arm at once, holding it while the swap plays out.</summary>
        public static void ShowNow(GameObject bodyObject, int stage)
        {
            TakaBossSusanooLook script = bodyObject ? bodyObject.GetComponent<TakaBossSusanooLook>() : null;
            if (!script) return;
            script.forced = stage;
            // The stage is held for 1.5 s, or until the real stage catches up, whichever comes
            // first.
            script.forcedUntil = Time.time + headStart;
        }

        /// <summary>The stage the arm is showing now, never below zero.</summary>
        public static int Shown(GameObject bodyObject)
        {
            TakaBossSusanooLook script = bodyObject ? bodyObject.GetComponent<TakaBossSusanooLook>() : null;
            if (!script) return 0;
            // -1, meaning nothing has been applied yet, reads as zero.
            return Mathf.Max(0, script.shown);
        }

        private void Start()
        {
            body = GetComponent<CharacterBody>();
            look = SusanooLook.Of(body);
            armor = GetComponent<SusanooArmor>();
            Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            if (model)
            {
                HurtBox[] boxes = model.GetComponentsInChildren<HurtBox>(true);
                for (int i = 0; i < boxes.Length; i++)
                {
                    if (boxes[i].name == "SasukeWeakPoint") weak = boxes[i].GetComponent<Collider>();
                }
            }
            if (armor) armor.SetScale(1.9f);
            if (look)
            {
                look.sizeScale = 2.5f;
                look.Solid(1.6f);
            }
            Transform modelForAnimator = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            animator = modelForAnimator ? modelForAnimator.GetComponent<Animator>() : null;
        }

        private void Update()
        {
            if (animator) animator.SetFloat("Susanoo", shown > 0 ? (float)shown : 0f);
        }

        private int Wanted()
        {
            int stage = body && body.healthComponent && body.healthComponent.alive
                ? TakaBossSusanoo.Stage(body) : 0;
            // A broken Susanoo is not shown.
            if (stage > 0 && TakaBossSusanoo.Broken(body)) stage = 0;
            if (forced >= 0)
            {
                // The forced stage wins only while its time lasts and the real stage still
                // differs. After that it is dropped.
                if (Time.time < forcedUntil && stage != forced) return forced;
                forced = -1;
            }
            return stage;
        }

        private void LateUpdate()
        {
            if (!body) return;
            int stage = Wanted();
            // Show and Set run once per change, not on every frame.
            if (stage == shown) return;
            shown = stage;
            if (look)
            {
                if (stage > 0) look.Show(true, stage - 1);
                else look.Show(false);
            }
            if (armor) armor.Set(stage > 0);
            // TakaBossArmor counts weak-point hits only while this collider is enabled, so the
            // bonus exists only while stage one is shown.
            if (weak) weak.enabled = stage == 1;
        }
    }
}

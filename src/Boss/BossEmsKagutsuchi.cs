/*
 * Plays the boss's planting move. At entry it faces the target if there is one, then calls Hold on
 * every tick. At 1.2 seconds it spawns a Kagutsuchi field 3 ahead of its feet along its facing,
 * and after kagutsuchiRest more it returns to the main state.
 */
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm;
using UnityEngine;
using UnityEngine.Networking;

// Kagutsuchi no kotsuzui, plant half: raise the blade and drive it into the
// earth. The field itself is SusanooForm.KagutsuchiField.

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss {
    public class BossEmsKagutsuchi : BossState {

        /// <summary>
        /// Keeps the planting step to a single run, even though fixedAge stays past 1.2 on later
        /// ticks.
        /// </summary>
        bool planted;

        public override void OnEnter() {
            base.OnEnter();
            CharacterBody body = TargetBody;
            if (body) {
                Face(body.footPosition);
            }
            Play("EmsPlant", 1.8f, 0.06f, "BufferEmpty");
            Say(SasukeVoiceLines.EmsJutsu, true);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            Hold();
            if (!planted && fixedAge >= 1.2f) {
                planted = true;
                Util.PlaySound(SusanooSounds.slam, gameObject);
                Vector3 way = Forward;
                Vector3 at = characterBody.footPosition + way * 3f;
                // Spawn is called on every instance running this state, and NetworkServer.active
                // tells it whether this instance is the server. The field's damage is the body's
                // damage times kagutsuchiScale, which is 1.
                KagutsuchiField.Spawn(characterBody, at, way, NetworkServer.active,
                                      characterBody.damage * TakaBossSusanooValues.kagutsuchiScale, RollCrit());
                if (NetworkServer.active) {
                    BossStrike.Shake(at, 2.5f, 0.4f, 60f);
                }
            }
            if (isAuthority && fixedAge >= 1.2f + TakaBossSusanooValues.kagutsuchiRest) {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit() {
            Release(0.2f);
            base.OnExit();
        }

        /// <summary>
        /// Interrupts at PrioritySkill or higher can replace this state.
        /// </summary>
        public override EntityStates.InterruptPriority GetMinimumInterruptPriority() {
            return EntityStates.InterruptPriority.PrioritySkill;
        }
    }
}

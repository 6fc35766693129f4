/*
 * Grows the body's main hurtbox capsule and blocks stun, hit-stun and freeze while Susanoo is out,
 * then puts both back. Set switches the state and resizes at once, and SetScale changes the size
 * used while on. The stun flags are read once in Awake and written on each server tick in
 * FixedUpdate. Because of that, turning the armour off only restores them on the next server tick,
 * through the restore flag.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
    /// <summary>
    /// Keeps Susanoo big while it is out: the main hurtbox is scaled up, and the body cannot be stunned,
    /// hit-stunned or frozen until it is put away, when the original settings come back.
    /// </summary>
    public class SusanooArmor : MonoBehaviour
    {
        public void Set(bool value)
        {
            // Repeated calls with the same value do nothing, so a size change while already on has
            // to go through SetScale.
            if (on == value) { return; }

            on = value;
            restore = !value;
            Resize(value);
        }

        public void SetScale(float scale)
        {
            bigScale = scale;
            if (on) { Resize(true); }
        }

        /// <summary>
        /// Scales the model's main hurtbox capsule, remembering its original size the first time it is found.
        /// </summary>
        private void Resize(bool big)
        {
            if (!hurtbox)
            {
                Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
                ChildLocator children = model ? model.GetComponent<ChildLocator>() : null;
                Transform hurt = children ? children.FindChild("MainHurtbox") : null;
                hurtbox = hurt ? hurt.GetComponent<CapsuleCollider>() : null;
                // No model or hurtbox yet: nothing is remembered, so the next Resize tries the
                // lookup again.
                if (!hurtbox) { return; }

                radius = hurtbox.radius;
                capsuleHeight = hurtbox.height;
                center = hurtbox.center;
            }

            // With the default 1.6, a capsule of radius 0.5, height 2 and center (0, 1, 0) becomes
            // radius 0.8, height 3.2 and center (0, 1.6, 0). The center's x and z stay as they
            // were.
            float scale = big ? bigScale : 1f;
            hurtbox.radius = radius * scale;
            hurtbox.height = capsuleHeight * scale;
            hurtbox.center = new Vector3(center.x, center.y * scale, center.z);
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active || !hurt) { return; }

            if (on)
            {
                // Written on every server tick while on, so the flags stay off even if something
                // else turns them back on.
                hurt.canBeStunned = false;
                hurt.canBeHitStunned = false;
                hurt.canBeFrozen = false;
            }
            else if (restore)
            {
                restore = false;
                hurt.canBeStunned = stunnable;
                hurt.canBeHitStunned = hitStunnable;
                hurt.canBeFrozen = freezable;
            }
        }

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            hurt = GetComponent<SetStateOnHurt>();
            if (hurt)
            {
                // These starting values are what the restore branch in FixedUpdate writes back.
                stunnable = hurt.canBeStunned;
                hitStunnable = hurt.canBeHitStunned;
                freezable = hurt.canBeFrozen;
            }
        }

        private CharacterBody body;
        private SetStateOnHurt hurt;
        private bool stunnable, hitStunnable, freezable;
        private bool on, restore;
        private CapsuleCollider hurtbox;
        private float radius, capsuleHeight;
        private Vector3 center;
        private float bigScale = 1.6f;
    }
}

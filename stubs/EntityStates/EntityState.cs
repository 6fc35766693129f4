// Stand-in for the game's entity states (EntityStates): the base states that the mod's skill states derive from.
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    [Serializable]
    public struct SerializableEntityStateType
    {
        public string typeName;
        public SerializableEntityStateType(Type stateType) { typeName = stateType?.AssemblyQualifiedName; }
        public Type stateType
        {
            get => string.IsNullOrEmpty(typeName) ? null : Type.GetType(typeName);
            set => typeName = value?.AssemblyQualifiedName;
        }
    }

    public partial class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge, age;

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() { fixedAge += Time.fixedDeltaTime; }
        public virtual void Update() { age += Time.deltaTime; }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }

        public GameObject gameObject => outer ? outer.gameObject : null;
        public Transform transform => outer ? outer.transform : null;
        protected bool isAuthority => outer && outer.hasAuthority;
        protected bool isGrounded => characterMotor && characterMotor.isGrounded;
        protected T GetComponent<T>() where T : Component => outer ? outer.GetComponent<T>() : null;

        public CharacterBody characterBody => GetComponent<CharacterBody>();
        protected CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        protected CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        protected InputBankTest inputBank => GetComponent<InputBankTest>();
        protected SkillLocator skillLocator => GetComponent<SkillLocator>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        protected ModelLocator modelLocator => GetComponent<ModelLocator>();

        protected Transform GetModelTransform() { var ml = modelLocator; return ml ? ml.modelTransform : null; }
        protected Animator GetModelAnimator() { var t = GetModelTransform(); return t ? t.GetComponent<Animator>() : null; }
        protected AimAnimator GetAimAnimator() { var t = GetModelTransform(); return t ? t.GetComponent<AimAnimator>() : null; }
        protected ChildLocator GetModelChildLocator() { var t = GetModelTransform(); return t ? t.GetComponent<ChildLocator>() : null; }
        protected Transform FindModelChild(string childName) { var cl = GetModelChildLocator(); return cl ? cl.FindChild(childName) : null; }
        protected HitBoxGroup FindHitBoxGroup(string groupName)
        {
            var t = GetModelTransform();
            if (!t) return null;
            foreach (var g in t.GetComponents<HitBoxGroup>()) if (g.groupName == groupName) return g;
            return null;
        }
        protected TeamIndex GetTeam() => TeamComponent.GetObjectTeam(gameObject);
        protected Ray GetAimRay() => inputBank ? new Ray(inputBank.aimOrigin, inputBank.aimDirection) : new Ray(transform.position, transform.forward);

        protected void StartAimMode(float duration = 2f, bool snap = false) => StartAimMode(GetAimRay(), duration, snap);
        protected void StartAimMode(Ray aimRay, float duration = 2f, bool snap = false)
        {
            var dir = characterDirection;
            if (dir && aimRay.direction != Vector3.zero)
            {
                if (snap) dir.forward = aimRay.direction;
                dir.moveVector = aimRay.direction;
            }
            if (characterBody) characterBody.SetAimTimer(duration);
        }

        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transition = 0f)
        {
            var a = GetModelAnimator();
            if (!a) return;
            a.speed = 1f;
            a.SetFloat(playbackRateParam, 1f);
            PlayAnimationOnAnimator(a, layerName, animationStateName);
            // Unlike the game, whose version reads the played state's clip length and sets the
            // rate to that length divided by duration, this stub sets the rate to 1/duration and
            // ignores the clip length. So a 0.5-second clip asked to last 1 second plays at rate 1
            // here but at 0.5 in the game. A duration of zero or less gives rate 1.
            a.SetFloat(playbackRateParam, duration > 0f ? 1f / duration : 1f);
        }
        protected static void PlayAnimationOnAnimator(Animator modelAnimator, string layerName, string animationStateName)
        {
            if (!modelAnimator) return;
            modelAnimator.Play(animationStateName, modelAnimator.GetLayerIndex(layerName), 0f);
        }
        protected void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration)
        {
            var a = GetModelAnimator();
            if (a) a.CrossFadeInFixedTime(animationStateName, crossfadeDuration, a.GetLayerIndex(layerName));
        }
        protected void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
        {
            var a = GetModelAnimator();
            if (!a) return;
            // As in PlayAnimation, the rate here is 1/duration, where the game divides the length
            // of the clip being faded to by the duration.
            a.SetFloat(playbackRateParam, duration > 0f ? 1f / duration : 1f);
            a.CrossFadeInFixedTime(animationStateName, crossfadeDuration, a.GetLayerIndex(layerName));
        }

        protected static void Destroy(UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);
        protected static void Destroy(UnityEngine.Object obj, float t) => UnityEngine.Object.Destroy(obj, t);
        protected static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) => UnityEngine.Object.Instantiate(original, position, rotation);
    }

    public partial class BaseState : EntityState
    {
        protected float attackSpeedStat = 1f, damageStat, critStat, moveSpeedStat;
        public override void OnEnter()
        {
            base.OnEnter();
            var b = characterBody;
            if (!b) return;
            attackSpeedStat = b.attackSpeed; damageStat = b.damage; critStat = b.crit; moveSpeedStat = b.moveSpeed;
        }
        protected bool RollCrit() => characterBody && Util.CheckRoll(critStat, characterBody.master);
        /// <summary>
        /// The body is empty in this stub, so no recoil is applied, unlike the game, which passes
        /// these ranges on to the camera's recoil.
        /// </summary>
        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }
        protected void SmallHop(CharacterMotor motor, float verticalVelocity)
        {
            if (!motor) return;
            motor.Motor.ForceUnground();
            var v = motor.velocity; v.y = verticalVelocity; motor.velocity = v;
        }
    }

    public interface ISkillState { GenericSkill activatorSkillSlot { get; set; } }

    public partial class BaseSkillState : BaseState, ISkillState
    {
        public GenericSkill activatorSkillSlot { get; set; }
        public bool IsKeyDownAuthority()
        {
            var bank = inputBank; var skills = skillLocator;
            if (!bank || !skills || !activatorSkillSlot) return false;
            switch (skills.FindSkillSlot(activatorSkillSlot))
            {
                case SkillSlot.Primary: return bank.skill1.down;
                case SkillSlot.Secondary: return bank.skill2.down;
                case SkillSlot.Utility: return bank.skill3.down;
                case SkillSlot.Special: return bank.skill4.down;
                default: return false;
            }
        }
    }

    // The main state of a body: reads the input bank, moves, jumps and fires the skills whose buttons are down.
    public partial class GenericCharacterMain : BaseState
    {
        protected bool hasCharacterMotor, hasCharacterDirection, hasInputBank, hasSkillLocator, hasCharacterBody;
        protected Vector3 moveVector, aimDirection, estimatedVelocity;
        protected bool jumpInputReceived, sprintInputReceived;
        protected Animator modelAnimator;
        private Vector3 lastPosition;

        public override void OnEnter()
        {
            base.OnEnter();
            hasCharacterMotor = characterMotor; hasCharacterDirection = characterDirection; hasInputBank = inputBank;
            hasSkillLocator = skillLocator; hasCharacterBody = characterBody;
            modelAnimator = GetModelAnimator();
            lastPosition = transform.position;
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            GatherInputs();
            HandleMovements();
            PerformInputs();
            var dt = Time.fixedDeltaTime;
            if (dt > 0f) estimatedVelocity = (transform.position - lastPosition) / dt;
            lastPosition = transform.position;
        }
        protected virtual void GatherInputs()
        {
            if (!hasInputBank) return;
            var bank = inputBank;
            moveVector = bank.moveVector;
            aimDirection = bank.aimDirection;
            jumpInputReceived |= bank.jump.justPressed;
            sprintInputReceived = bank.sprint.down;
        }
        protected virtual void HandleMovements()
        {
            if (hasCharacterMotor) characterMotor.moveDirection = moveVector;
            if (hasCharacterDirection)
                characterDirection.moveVector = hasCharacterBody && characterBody.shouldAim && aimDirection != Vector3.zero ? aimDirection : moveVector;
            if (hasCharacterBody) characterBody.isSprinting = sprintInputReceived && moveVector.sqrMagnitude > 0.01f;
        }
        protected virtual void PerformInputs()
        {
            if (!isAuthority) return;
            if (hasInputBank && hasSkillLocator)
            {
                var bank = inputBank; var skills = skillLocator;
                HandleSkill(skills.primary, ref bank.skill1);
                HandleSkill(skills.secondary, ref bank.skill2);
                HandleSkill(skills.utility, ref bank.skill3);
                HandleSkill(skills.special, ref bank.skill4);
            }
            ProcessJump();
        }
        private static void HandleSkill(GenericSkill skill, ref InputBankTest.ButtonState button)
        {
            if (!skill || !button.down || (skill.mustKeyPress && button.hasPressBeenClaimed)) return;
            if (skill.ExecuteIfReady()) button.hasPressBeenClaimed = true;
        }
        public virtual void ProcessJump()
        {
            if (hasCharacterMotor && hasCharacterBody && jumpInputReceived && characterMotor.jumpCount < characterBody.maxJumpCount)
            {
                var m = characterMotor;
                m.Motor.ForceUnground();
                // This jump only sets the vertical speed to jumpPower and leaves the horizontal
                // speed as it is, while the game's jump also adds horizontal speed along the move
                // direction.
                var v = m.velocity; v.y = characterBody.jumpPower; m.velocity = v;
                m.jumpCount++;
            }
            jumpInputReceived = false;
        }
    }

    public class Uninitialized : EntityState { }
    public class Idle : EntityState { }
    public class SpawnTeleporterState : BaseState
    {
        public override void FixedUpdate() { base.FixedUpdate(); if (fixedAge >= 1f && isAuthority) outer.SetNextStateToMain(); }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    // A stun: the body stands still until the time is up.
    public class StunState : BaseState
    {
        public float stunDuration = 0.35f;
        public override void OnEnter()
        {
            base.OnEnter();
            var m = characterMotor; if (m) m.moveDirection = Vector3.zero;
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= stunDuration) outer.SetNextStateToMain();
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }

    public class GenericCharacterDeath : BaseState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            var m = characterMotor; if (m) m.moveDirection = Vector3.zero;
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (NetworkServer.active && fixedAge >= 2f) Destroy(gameObject);
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}

namespace EntityStates.Commando { public class DeathState : GenericCharacterDeath { } }

namespace EntityStates.FalseSonBoss
{
    public class SkyJumpDeathState : GenericCharacterDeath
    {
        public static event Action falseSonDeathEvent;
        public override void OnEnter() { base.OnEnter(); if (NetworkServer.active) falseSonDeathEvent?.Invoke(); }
    }
}

// Stand-in for the game's monster AI (RoR2.CharacterAI): a plain driver that picks the nearest enemy and runs the first skill driver whose conditions hold.
using System.Linq;
using UnityEngine;

namespace RoR2.CharacterAI
{
    public class BaseAI : MonoBehaviour
    {
        public class Target
        {
            public GameObject gameObject;
            public HurtBox bestHurtBox;
            public CharacterBody characterBody => gameObject ? gameObject.GetComponent<CharacterBody>() : null;
            public void Reset() { gameObject = null; bestHurtBox = null; }
        }
        public bool fullVision, neverRetaliateFriendlies;
        public float aimVectorDampTime = 0.1f, aimVectorMaxSpeed = 180f, enemyAttentionDuration = 5f, enemyAttention;
        public readonly Target currentEnemy = new Target();
        public AISkillDriver[] skillDrivers => GetComponents<AISkillDriver>();
        public AISkillDriver skillDriverEvaluation { get; private set; }
        public CharacterMaster master => GetComponent<CharacterMaster>();
        public CharacterBody body => master ? master.GetBody() : null;

        void FixedUpdate()
        {
            var b = body;
            if (!b || !b.healthComponent || !b.healthComponent.alive) return;
            enemyAttention -= Time.fixedDeltaTime;
            var enemy = currentEnemy.characterBody;
            if (!enemy || !enemy.healthComponent || !enemy.healthComponent.alive || enemyAttention <= 0f)
            {
                var team = b.teamComponent ? b.teamComponent.teamIndex : TeamIndex.None;
                // This stub takes the nearest living enemy at any distance and never reads
                // fullVision; the game's AI limits its search to the body's vision range unless
                // fullVision is set.
                enemy = CharacterBody.readOnlyInstancesList.Where(o => o && o != b && o.healthComponent && o.healthComponent.alive && o.teamComponent && TeamManager.IsTeamEnemy(team, o.teamComponent.teamIndex) && o.teamComponent.teamIndex != TeamIndex.Neutral)
                    .OrderBy(o => (o.corePosition - b.corePosition).sqrMagnitude).FirstOrDefault();
                currentEnemy.gameObject = enemy ? enemy.gameObject : null;
                currentEnemy.bestHurtBox = enemy ? enemy.mainHurtBox : null;
                enemyAttention = enemyAttentionDuration;
            }
            var input = b.inputBank;
            if (!input) return;
            float dist = enemy ? Vector3.Distance(enemy.corePosition, b.corePosition) : float.PositiveInfinity;
            // This pick never reads activationRequiresTargetLoS; in the game, a driver with that
            // flag set is skipped when there is no line of sight to its target.
            skillDriverEvaluation = skillDrivers.FirstOrDefault(d => d.enabled && (d.moveTargetType != AISkillDriver.TargetType.CurrentEnemy || enemy)
                && dist >= d.minDistance && dist <= d.maxDistance && (!d.requireSkillReady || SkillReady(b, d.skillSlot)));
            var drv = skillDriverEvaluation;
            Vector3 to = enemy ? enemy.corePosition - b.corePosition : Vector3.zero;
            Vector3 flat = new Vector3(to.x, 0f, to.z);
            Vector3 move = Vector3.zero;
            if (drv && enemy)
            {
                // This stub moves in a straight, flattened line toward the enemy or away from it,
                // whereas the game's AI steers along paths through its navigation node graph.
                if (drv.movementType == AISkillDriver.MovementType.ChaseMoveTarget) move = flat.normalized;
                else if (drv.movementType == AISkillDriver.MovementType.FleeMoveTarget) move = -flat.normalized;
                else if (drv.movementType == AISkillDriver.MovementType.StrafeMovetarget) move = Vector3.Cross(Vector3.up, flat).normalized;
                move *= drv.moveInputScale;
            }
            input.moveVector = move;
            // The aim snaps straight to the enemy here; aimVectorDampTime and aimVectorMaxSpeed
            // are never read, whereas the game's AI smooths its aim toward the target using them.
            if (enemy && (!drv || drv.aimType != AISkillDriver.AimType.None)) input.aimDirection = to;
            input.skill1.PushState(drv && drv.skillSlot == SkillSlot.Primary);
            input.skill2.PushState(drv && drv.skillSlot == SkillSlot.Secondary);
            input.skill3.PushState(drv && drv.skillSlot == SkillSlot.Utility);
            input.skill4.PushState(drv && drv.skillSlot == SkillSlot.Special);
            input.sprint.PushState(drv && drv.shouldSprint);
        }
        static bool SkillReady(CharacterBody b, SkillSlot slot)
        {
            var l = b.skillLocator;
            var s = !l ? null : slot == SkillSlot.Primary ? l.primary : slot == SkillSlot.Secondary ? l.secondary : slot == SkillSlot.Utility ? l.utility : slot == SkillSlot.Special ? l.special : null;
            return slot == SkillSlot.None || (s && s.stock > 0);
        }
    }

    public class AISkillDriver : MonoBehaviour
    {
        public enum TargetType { CurrentEnemy, NearestFriendlyInSkillRange, CurrentLeader, Custom }
        public enum AimType { None, AtMoveTarget, AtCurrentEnemy, AtCurrentLeader, MoveDirection }
        public enum MovementType { Stop, ChaseMoveTarget, StrafeMovetarget, FleeMoveTarget }
        public string customName;
        public SkillSlot skillSlot = SkillSlot.None;
        public bool requireSkillReady, activationRequiresTargetLoS, shouldSprint;
        public float minDistance, maxDistance = float.PositiveInfinity, moveInputScale = 1f;
        public TargetType moveTargetType;
        public AimType aimType = AimType.AtMoveTarget;
        public MovementType movementType = MovementType.ChaseMoveTarget;
    }
}

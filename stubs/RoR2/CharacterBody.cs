// Stand-in for the game (RoR2): the character body, its buffs (timed ones expire) and its stats (base + level, then R2API's stat hooks).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum HullClassification { Human, Golem, BeetleQueen, Count }

    public partial class CharacterBody : NetworkBehaviour
    {
        [Flags] public enum BodyFlags : uint
        {
            None = 0, IgnoreFallDamage = 1, Mechanical = 2, Masterless = 4, ImmuneToGoo = 8, IsGoo = 16, ResistantToAOE = 32,
            SprintAnyDirection = 64, HasBackstabPassive = 128, HasBackstabImmunity = 256, OverheatImmune = 512, Void = 1024,
            ImmuneToExecutes = 2048, ImmuneToVoidDeath = 4096, IgnoreItemUpdates = 8192, Devotion = 16384, IgnoreKnockback = 32768, ImmuneToLava = 65536
        }
        public class TimedBuff { public BuffIndex buffIndex; public float timer, totalDuration; internal BuffDef def; }
        public class ItemBehavior : MonoBehaviour { public CharacterBody body; public int stack; }

        static readonly List<CharacterBody> instancesList = new List<CharacterBody>();
        public static readonly ReadOnlyCollection<CharacterBody> readOnlyInstancesList = new ReadOnlyCollection<CharacterBody>(instancesList);
        public static event Action<CharacterBody> onBodyStartGlobal, onBodyDestroyGlobal, onBodyInventoryChangedGlobal;

        public string baseNameToken, subtitleNameToken;
        public BodyIndex bodyIndex = BodyIndex.None;
        public uint skinIndex;
        public BodyFlags bodyFlags;
        public HullClassification hullClassification;
        public SerializableEntityStateType preferredInitialStateType;
        /// <summary>The game's first entry of a player without a drop pod: the Body machine starts in the body's preferred state.</summary>
        public void SetBodyStateToPreferredInitialState()
        {
            var machine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (machine && preferredInitialStateType.stateType != null) machine.SetState(EntityStateCatalog.InstantiateState(preferredInitialStateType.stateType));
        }
        public GameObject preferredPodPrefab, _defaultCrosshairPrefab;
        public Texture portraitIcon;
        public Color bodyColor = Color.white;
        public bool isChampion, autoCalculateLevelStats = true;
        public float sortPosition;
        public Transform aimOriginTransform, coreTransform;
        public float baseMaxHealth = 110f, levelMaxHealth = 33f, baseRegen = 1f, levelRegen = 0.2f, baseMaxShield, levelMaxShield,
            baseMoveSpeed = 7f, levelMoveSpeed, baseAcceleration = 80f, baseJumpPower = 15f, levelJumpPower, baseDamage = 12f, levelDamage = 2.4f,
            baseAttackSpeed = 1f, levelAttackSpeed, baseCrit = 1f, levelCrit, baseArmor, levelArmor, sprintingSpeedMultiplier = 1.45f;
        public int baseJumpCount = 1;

        public float maxHealth { get; set; }
        public float regen { get; set; }
        public float maxShield { get; set; }
        public float moveSpeed { get; set; }
        public float acceleration { get; set; }
        public float jumpPower { get; set; }
        public int maxJumpCount { get; set; }
        public float damage { get; set; }
        public float attackSpeed { get; set; }
        public float crit { get; set; }
        public float critMultiplier { get; set; } = 2f;
        public float armor { get; set; }
        /// <summary>
        /// The level stays wherever it is set here; the game works it out from the team's
        /// experience.
        /// </summary>
        public float level { get; set; } = 1f;
        public bool statsDirty { get; set; } = true;

        bool _sprinting;
        public bool isSprinting { get => _sprinting; set { if (_sprinting != value) { _sprinting = value; statsDirty = true; } } }
        /// <summary>
        /// This is a plain settable flag here; the game works it out from the elite buffs the body
        /// carries.
        /// </summary>
        public bool isElite { get; set; }
        public bool isBoss => teamComponent && teamComponent.teamIndex == TeamIndex.Monster && isChampion;
        public bool isPlayerControlled => master && master.playerCharacterMasterController;
        public bool outOfDanger => Time.fixedTime - lastDamaged >= 7f;
        internal float lastDamaged = float.NegativeInfinity, lastDamagedOrAttacked = float.NegativeInfinity;
        public bool shouldAim => inputBank && Time.fixedTime < aimTimer;
        float aimTimer;
        public void SetAimTimer(float d) => aimTimer = Mathf.Max(aimTimer, Time.fixedTime + d);

        public GameObject masterObject;
        public CharacterMaster master => masterObject ? masterObject.GetComponent<CharacterMaster>() : null;
        public Inventory inventory => master ? master.inventory : GetComponent<Inventory>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public HurtBoxGroup hurtBoxGroup { get { var m = modelLocator; return m && m.modelTransform ? m.modelTransform.GetComponent<HurtBoxGroup>() : null; } }
        public HurtBox mainHurtBox { get { var g = hurtBoxGroup; return g ? g.mainHurtBox : null; } }
        /// <summary>
        /// This is always true in the stub; in the game it holds only on the machine with network
        /// authority over the body.
        /// </summary>
        public bool hasEffectiveAuthority => true;

        public float radius { get { var c = GetComponent<CapsuleCollider>(); return c ? c.radius : 0.5f; } }
        public float bestFitRadius { get { var c = GetComponent<CapsuleCollider>(); return c ? Mathf.Max(c.radius, c.height * 0.5f) : 1f; } }
        public Vector3 footPosition => transform.position;
        public Vector3 corePosition => coreTransform ? coreTransform.position : transform.position + Vector3.up * Mathf.Max(radius, 1f);
        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : transform.position + Vector3.up * 1.5f;

        public event Action<GenericSkill> onSkillActivatedServer, onSkillActivatedAuthority;
        public void OnSkillActivated(GenericSkill skill)
        {
            if (NetworkServer.active) onSkillActivatedServer?.Invoke(skill);
            onSkillActivatedAuthority?.Invoke(skill);
        }

        public string GetDisplayName() => Language.GetString(baseNameToken);
        public bool RollCrit() => Util.CheckRoll(crit, master);

        // ---- buffs ----
        readonly Dictionary<BuffDef, int> buffs = new Dictionary<BuffDef, int>();
        private readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();
        public bool HasBuff(BuffDef d) => GetBuffCount(d) > 0;
        public int GetBuffCount(BuffDef d) => d != null && buffs.TryGetValue(d, out var n) ? n : 0;
        /// <summary>
        /// Buffs change here on any machine; the game's AddBuff and RemoveBuff log a warning and
        /// return when no server is active.
        /// </summary>
        public void AddBuff(BuffDef d) { if (d) SetBuffCount(d, d.canStack ? GetBuffCount(d) + 1 : 1); }
        public void RemoveBuff(BuffDef d) { if (d) SetBuffCount(d, GetBuffCount(d) - 1); }
        public void SetBuffCount(BuffIndex i, int count) => SetBuffCount(BuffDef.FromIndex(i), count);
        void SetBuffCount(BuffDef d, int count)
        {
            if (!d) return;
            count = Mathf.Max(0, count);
            int old = GetBuffCount(d);
            if (old == count) return;
            buffs[d] = count;
            statsDirty = true;
        }
        public void AddTimedBuff(BuffDef d, float duration)
        {
            if (!d) return;
            if (!d.canStack)
                foreach (var t in timedBuffs) if (t.def == d) { t.timer = Mathf.Max(t.timer, duration); t.totalDuration = Mathf.Max(t.totalDuration, duration); return; }
            timedBuffs.Add(new TimedBuff { buffIndex = d.buffIndex, def = d, timer = duration, totalDuration = duration });
            AddBuff(d);
        }
        public void ClearTimedBuffs(BuffDef d)
        {
            for (int k = timedBuffs.Count - 1; k >= 0; k--) if (timedBuffs[k].def == d) { timedBuffs.RemoveAt(k); RemoveBuff(d); }
        }
        void UpdateBuffs(float dt)
        {
            for (int k = timedBuffs.Count - 1; k >= 0; k--)
            {
                if (k >= timedBuffs.Count) continue;
                var t = timedBuffs[k];
                t.timer -= dt;
                if (t.timer <= 0f) { timedBuffs.RemoveAt(k); RemoveBuff(t.def); }
            }
        }

        // ---- items ----
        public T AddItemBehavior<T>(int stack) where T : ItemBehavior
        {
            T b = GetComponent<T>();
            if (stack > 0)
            {
                if (!b) { b = gameObject.AddComponent<T>(); b.body = this; b.stack = stack; b.enabled = true; }
                else b.stack = stack;
                return b;
            }
            if (b) Destroy(b);
            return null;
        }
        public void OnInventoryChanged() { statsDirty = true; onBodyInventoryChangedGlobal?.Invoke(this); }

        // ---- stats ----
        public void MarkAllStatsDirty() => statsDirty = true;
        /// <summary>
        /// Stats here come only from base and per-level values, the two slows, sprinting, Entangle
        /// and R2API's hook; the game also reads item counts and many other buffs.
        /// </summary>
        public void RecalculateStats()
        {
            float lm = level - 1f;
            maxHealth = baseMaxHealth + levelMaxHealth * lm;
            maxShield = baseMaxShield + levelMaxShield * lm;
            regen = baseRegen + levelRegen * lm;
            moveSpeed = baseMoveSpeed + levelMoveSpeed * lm;
            acceleration = baseAcceleration;
            jumpPower = baseJumpPower + levelJumpPower * lm;
            maxJumpCount = baseJumpCount;
            damage = baseDamage + levelDamage * lm;
            attackSpeed = baseAttackSpeed + levelAttackSpeed * lm;
            crit = baseCrit + levelCrit * lm;
            armor = baseArmor + levelArmor * lm;
            critMultiplier = 2f;
            float slow = 0f;
            if (HasBuff(RoR2Content.Buffs.Slow50)) slow += 0.5f;
            if (HasBuff(RoR2Content.Buffs.Slow60)) slow += 0.6f;
            moveSpeed /= 1f + slow;
            if (isSprinting) moveSpeed *= sprintingSpeedMultiplier;
            if (HasBuff(RoR2Content.Buffs.Entangle)) moveSpeed = 0f;
            R2API.RecalculateStatsAPI.Apply(this);
            statsDirty = false;
            var hc = healthComponent;
            if (hc) hc.OnStatsChanged();
        }

        /// <summary>
        /// This is empty here; the game's Awake gathers the body's components and sets up its
        /// state.
        /// </summary>
        void Awake() { }
        void OnEnable() { instancesList.Add(this); }
        void OnDisable() { instancesList.Remove(this); }
        void Start()
        {
            RecalculateStats();
            var hc = healthComponent;
            if (hc && hc.alive && hc.health <= 0f) { hc.health = maxHealth; hc.shield = maxShield; }
            onBodyStartGlobal?.Invoke(this);
        }
        void FixedUpdate()
        {
            UpdateBuffs(Time.fixedDeltaTime);
            if (statsDirty) RecalculateStats();
            R2API.TempVisualEffectAPI.UpdateTemporaryVisualEffects(this);
        }

        // Makes the visual when it turns active and none is shown; an inactive one is told to exit (its exit components end it).
        public void UpdateSingleTemporaryVisualEffect(ref TemporaryVisualEffect tempEffect, GameObject tempEffectPrefab, float effectRadius, bool active, string childLocatorOverride = "")
        {
            bool has = tempEffect;
            if (active == has && (!has || tempEffect.visualState == TemporaryVisualEffect.VisualState.Enter)) return;
            if (active)
            {
                if (has) { tempEffect.visualState = TemporaryVisualEffect.VisualState.Enter; return; }
                if (!tempEffectPrefab) return;
                Transform parent = transform;
                if (!string.IsNullOrEmpty(childLocatorOverride))
                {
                    var ml = modelLocator;
                    var cl = ml && ml.modelTransform ? ml.modelTransform.GetComponent<ChildLocator>() : null;
                    var c = cl ? cl.FindChild(childLocatorOverride) : null;
                    if (c) parent = c;
                }
                var go = Instantiate(tempEffectPrefab, parent.position, Quaternion.identity);
                tempEffect = go.GetComponent<TemporaryVisualEffect>();
                if (!tempEffect) return;
                tempEffect.parentTransform = parent;
                tempEffect.visualState = TemporaryVisualEffect.VisualState.Enter;
                tempEffect.healthComponent = healthComponent;
                tempEffect.radius = effectRadius;
            }
            else if (has) tempEffect.visualState = TemporaryVisualEffect.VisualState.Exit;
        }
        void OnDestroy() { instancesList.Remove(this); onBodyDestroyGlobal?.Invoke(this); }
    }

}

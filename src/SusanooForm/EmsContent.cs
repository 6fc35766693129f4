/*
 * Adds a second phase to the armed Susanoo form, reached at form mastery level 20. It registers
 * the phase's guard buff, four skill definitions and their entity states, and sets per-phase hooks
 * on the existing form definition. Init must run with the asset bundle before Icon or Wire are
 * used, and AddHooks subscribes the stat and damage hooks. While in this phase the body gains
 * armor, and while the guard buff is held, hits from the front are rejected.
 */
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using SasukeMangekyouMod.Forms;
using SasukeMangekyouMod.Modules;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
	public static class EmsContent
	{
		public static BuffDef guardBuff;
		public static SteppedSkillDef sword;
		public static SkillDef shield;
		public static SkillDef charge;
		public static SkillDef kagutsuchi;
		public static Sprite formIcon;

		public static readonly string[] EmsRenderers = { "EmsBody", "EmsEyes", "EmsFire", "EmsFlames", "EmsSword", "EmsSwordFire" };

		static AssetBundle bundle;

		/// <summary>
		/// Returns the phase index used by the definition's per-phase arrays: 0 below mastery level
		/// 20 and 1 at 20 or above.
		/// </summary>
		public static int Stage(CharacterBody body)
		{
			return FormMastery.Level(body) >= 20 ? 1 : 0;
		}

		public static bool InEms(CharacterBody body)
		{
			// Both conditions are needed: the body must be transformed and at stage 1.
			return SusanooContent.IsTransformed(body) && Stage(body) == 1;
		}

		public static void Init(AssetBundle assetBundle)
		{
			bundle = assetBundle;
			formIcon = Icon("texEmsTransformIcon", "texSusanooTransformIcon");
			guardBuff = Content.CreateAndAddBuff("SasukeEmsShield", Icon("texEmsGuardBuffIcon", "texEmsShieldIcon"), SusanooContent.violet, false, false);
			CreateSkills();
			AddStates();
			// Wire runs last because its phase skill array holds the skill defs that CreateSkills
			// has just built.
			Wire(SusanooContent.definition);
		}

		public static void AddHooks()
		{
			RecalculateStatsAPI.GetStatCoefficients += OnGetStatCoefficients;
			On.RoR2.HealthComponent.TakeDamageProcess += ShieldBlock;
		}

		static Sprite Icon(string name, string fallback)
		{
			Sprite icon = bundle.LoadAsset<Sprite>(name);
			// Tries the named sprite, then the fallback sprite; with no fallback it returns the
			// failed first lookup.
			return icon ? icon : (fallback != null ? bundle.LoadAsset<Sprite>(fallback) : icon);
		}

		static void Wire(FormDefinition definition)
		{
			if (definition == null)
			{
				Log.Error("the EMS's Susanoo: no armed Susanoo to add it to");
				return;
			}
			string t = "QUANENIA_SASUKEMANGEKYOU_";
			definition.phaseOf = Stage;
			// Each per-phase array is indexed by Stage. Index 0 is null for skills, names and
			// descriptions, and holds the definition's own icon for icons; index 1 holds the EMS
			// values.
			definition.phaseSkills = new SkillDef[][] { null, new SkillDef[] { sword, shield, charge, kagutsuchi } };
			definition.animatorValueOf = body => Stage(body) == 1 ? 2f : 1f;
			// Each tuple is a camera offset and a second float. Stage 1 moves the camera 3 units
			// further back and 0.4 units higher.
			definition.cameraOf = body => Stage(body) == 1
				? (new Vector3(0f, 1.8f, -21f), 5.2f)
				: (new Vector3(0f, 1.4f, -18f), 4.4f);
			definition.phaseIcons = new Sprite[] { definition.icon, formIcon };
			definition.phaseNameTokens = new string[] { null, t + "EMS_NAME" };
			definition.phaseDescriptionTokens = new string[] { null, t + "EMS_DESCRIPTION" };
			definition.onPhaseChanged = OnPhaseChanged;
		}

		static void OnPhaseChanged(CharacterBody body, Transform model, int phase)
		{
			if (!body) return;
			SusanooLook look = model ? model.GetComponent<SusanooLook>() : null;
			if (look) look.Show(true, phase);
			SusanooArmor armor = body.GetComponent<SusanooArmor>();
			// The armor component is scaled to 1.9 in phase 1 and 1.6 otherwise.
			if (armor) armor.SetScale(phase == 1 ? 1.9f : 1.6f);
			Util.PlaySound(SusanooSounds.rise, body.gameObject);
			// The burst effect is spawned only on the server and sent to clients through the
			// effect manager.
			if (SusanooContent.burstEffect && NetworkServer.active)
				EffectManager.SpawnEffect(SusanooContent.burstEffect, new EffectData { origin = body.footPosition, scale = 6f }, true);
			if (phase == 1) StormVoice.Say(body.gameObject, SasukeVoiceLines.EmsAwaken, 1f, true);
			// Marking stats dirty makes OnGetStatCoefficients run again, so the armor and speed
			// changes follow the new phase.
			body.MarkAllStatsDirty();
		}

		static void OnGetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
		{
			if (!sender) return;
			if (InEms(sender))
			{
				args.armorAdd += 40f;
				args.moveSpeedReductionMultAdd -= 0.050000004f;
			}
			// While the guard buff is held, 1.2 is added to the movement speed reduction
			// multiplier.
			if (guardBuff && sender.HasBuff(guardBuff)) args.moveSpeedReductionMultAdd += 1.2f;
		}

		static void ShieldBlock(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo damageInfo)
		{
			// A hit is only considered for blocking on the server, on a living body holding the
			// guard buff, when the hit is not already rejected and does not carry BypassBlock.
			if (NetworkServer.active && self && self.alive && self.body && damageInfo != null && !damageInfo.rejected && guardBuff && self.body.HasBuff(guardBuff)
				&& (damageInfo.damageType.damageType & DamageType.BypassBlock) == 0)
			{
				CharacterBody body = self.body;
				CharacterBody attacker = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
				// The direction points toward the attacker's core, or toward the hit position when
				// there is no attacker body, and is flattened to the ground plane.
				Vector3 to = (attacker ? attacker.corePosition : damageInfo.position) - body.corePosition;
				to.y = 0f;
				Vector3 facing = body.characterDirection ? body.characterDirection.forward : body.transform.forward;
				facing.y = 0f;
				bool stopped = true;
				// The hit is blocked unless its source is more than 90° away from facing. An
				// attacker straight behind (180°) gets through. A direction under 0.1 units long,
				// such as a hit at the body's own core, counts as blocked.
				if (to.sqrMagnitude >= 0.01f && Vector3.Angle(facing, to) > 90f) stopped = false;
				if (stopped)
				{
					// The blocked damage is added to the body's EmsShield tally for later
					// spending.
					EmsShield.Get(body).Stopped(damageInfo.damage);
					damageInfo.rejected = true;
					EffectManager.SimpleSoundEffect(SusanooContent.hitSoundEvent.index, damageInfo.position, true);
					if (SusanooContent.impactEffect)
						EffectManager.SpawnEffect(SusanooContent.impactEffect, new EffectData { origin = body.corePosition + facing.normalized * 2.5f + Vector3.up * 1.5f, scale = 2f }, true);
				}
			}
			// orig always runs. A blocked hit arrives with rejected set to true.
			orig(self, damageInfo);
		}

		static void CreateSkills()
		{
			string t = "QUANENIA_SASUKEMANGEKYOU_";
			sword = Skills.CreateSkillDef<SlotSteppedSkillDef>(new SkillDefInfo(
				"SasukeEmsSword", t + "EMS_PRIMARY_NAME", t + "EMS_PRIMARY_DESCRIPTION",
				Icon("texEmsSwordIcon", "texSusanooSwordIcon"),
				new EntityStates.SerializableEntityStateType(typeof(EmsPrimary)), "Weapon", true));
			// The sword cycles through four swing steps, and the combo is kept if the next press
			// comes within 0.6 s.
			sword.stepCount = 4;
			sword.stepGraceDuration = 0.6f;

			// Guard waits for a fresh key press, and its 6 s cooldown starts only when the guard
			// state ends.
			shield = Skills.CreateSkillDef(new SkillDefInfo
			{
				skillName = "SasukeEmsShield",
				skillNameToken = t + "EMS_SECONDARY_NAME",
				skillDescriptionToken = t + "EMS_SECONDARY_DESCRIPTION",
				skillIcon = Icon("texEmsShieldIcon", "texSusanooArrowIcon"),
				activationState = new EntityStates.SerializableEntityStateType(typeof(EmsGuard)),
				activationStateMachineName = "Weapon",
				interruptPriority = EntityStates.InterruptPriority.Skill,
				baseRechargeInterval = 6f,
				baseMaxStock = 1,
				isCombatSkill = true,
				mustKeyPress = true,
				beginSkillCooldownOnSkillEnd = true,
				cancelSprintingOnActivation = true,
			});

			// Charge runs on the Body state machine at PrioritySkill and keeps sprinting active.
			charge = Skills.CreateSkillDef(new SkillDefInfo
			{
				skillName = "SasukeEmsCharge",
				skillNameToken = t + "EMS_UTILITY_NAME",
				skillDescriptionToken = t + "EMS_UTILITY_DESCRIPTION",
				skillIcon = Icon("texEmsChargeIcon", "texSusanooHandIcon"),
				activationState = new EntityStates.SerializableEntityStateType(typeof(EmsCharge)),
				activationStateMachineName = "Body",
				interruptPriority = EntityStates.InterruptPriority.PrioritySkill,
				baseRechargeInterval = 7f,
				baseMaxStock = 1,
				isCombatSkill = true,
				mustKeyPress = true,
				cancelSprintingOnActivation = false,
			});

			kagutsuchi = Skills.CreateSkillDef(new SkillDefInfo
			{
				skillName = "SasukeEmsKagutsuchi",
				skillNameToken = t + "EMS_SPECIAL_NAME",
				skillDescriptionToken = t + "EMS_SPECIAL_DESCRIPTION",
				skillIcon = Icon("texEmsKagutsuchiIcon", "texSusanooVolleyIcon"),
				activationState = new EntityStates.SerializableEntityStateType(typeof(EmsKagutsuchi)),
				activationStateMachineName = "Body",
				interruptPriority = EntityStates.InterruptPriority.Skill,
				baseRechargeInterval = 10f,
				baseMaxStock = 1,
				isCombatSkill = true,
				mustKeyPress = true,
				cancelSprintingOnActivation = true,
			});
		}

		/// <summary>
		/// EmsBlow is not any skill's activation state but is entered from EmsPrimary, so it is
		/// registered alongside the activation states.
		/// </summary>
		static void AddStates()
		{
			Content.AddEntityState(typeof(EmsPrimary));
			Content.AddEntityState(typeof(EmsBlow));
			Content.AddEntityState(typeof(EmsGuard));
			Content.AddEntityState(typeof(EmsBash));
			Content.AddEntityState(typeof(EmsCharge));
			Content.AddEntityState(typeof(EmsKagutsuchi));
		}
	}
}

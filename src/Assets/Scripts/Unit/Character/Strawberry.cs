/*
 * Builds a playable or AI-driven unit whose six actions (primary, primary combo, primary charged,
 * secondary grapple, secondary combo kick and a three-way charged combo) are assembled once from
 * staged components in OnFirstTimeLoadForPlay. Several components, triggers and missile pools are
 * shared inside and between those stages, and some lambdas close over them. Each Activate override
 * aims its action with a start offset and a direction, taken either from the input's current
 * target or from the stored actionFacing. OnLoadForPlay rebuilds the AI input from AIType and
 * matches animation speeds to stage durations. The level-layer option methods map index 0 to the
 * player and the other indices to AI types, and the AI-info overrides report timings of the
 * primary attack.
 */
using System;
using UnityEngine;

public class Strawberry : Unit, ILevelLayerOptions, IGiveAIInfo
{
	/// <summary>
	/// The three carrot origins feed the charged combo's centre, 20 and -20 launches, and the same
	/// 20 and -20 values appear on the matching searches; carrotTransform alone serves the primary
	/// and primary charged launches.
	/// </summary>
	[SerializeField]
	private Transform carrotTransform;

	[SerializeField]
	private Transform carrotTransform2;

	[SerializeField]
	private Transform carrotTransform3;

	[SerializeField]
	private Transform grapplingHookTransform;

	/// <summary>
	/// Enabled when the hook launch stage starts, with its first target pointed at the hook
	/// missile's visual root, and disabled by a missile finish trigger whether the hook hits or
	/// misses.
	/// </summary>
	[SerializeField]
	private FacingTargetConstraint grappleString;

	[SerializeField]
	public Missile carrotMissileFromPrefab;

	/// <summary>
	/// Set by ApplyOption or SetAI and read by OnLoadForPlay and SetAI to build the AI input;
	/// GetCurrentOption reports it as its enum value plus one.
	/// </summary>
	private StrawberryAI.Type AIType;

	/// <summary>
	/// Stage durations and distances shared by all Strawberry instances; changing a duration also
	/// changes the matching animation speed set in OnLoadForPlay.
	/// </summary>
	public static float primaryChannelTime = 0.6f;

	private static float primaryHoldTime = 1f;

	private static float primaryLaunchMissileTime = 0.25f;

	private static float primaryCooldown = 1.25f;

	private static float primaryOffsetDist = 0.25f;

	public static float primaryRange = 7f;

	/// <summary>
	/// AI ranges add 0.75 to the real ranges: 7 + 0.75 = 7.75 here, and 10 + 0.75 = 10.75 for the
	/// charged shot.
	/// </summary>
	public static float AIPrimaryRange = Strawberry.primaryRange + 0.75f;

	private static float primaryMissileSpeed = 22f;

	public static float primaryChargedRange = 10f;

	public static float AIPrimaryChargedRange = Strawberry.primaryChargedRange + 0.75f;

	private static float primaryChargedChannelTime = 0.25f;

	private static float primaryChargedMissileSpeed = 30f;

	private static float secondaryChargedChannelTime = 0.5f;

	private static float secondaryReadyTime = 0.125f;

	private static float secondaryCooldown = 8f;

	private static float secondaryGrappleTime = 0.25f;

	public static float secondaryRange = 12.5f;

	private static float secondaryComboChannelTime = 0.1f;

	private static float secondaryComboAttackTime = 0.15f;

	private static float secondaryComboJumpTime = 0.45f;

	public static float secondaryComboAttackLength = 5.5f;

	private static float secondaryComboJumpLength = 6f;

	private static float secondaryComboOffsetDist = 0.55f;

	private static float primaryComboChannelTime = 0.025f;

	private static float primaryComboJumpTime = 0.4f;

	public static float primaryComboDistance = 5f;

	private static float primaryComboOffsetDist = 0.25f;

	private static float carrotPushAmount = 8f;

	/// <summary>
	/// Runs once per unit, so components built here persist across uses; attackAnimation, for
	/// example, is reused by both the primary and primary charged actions.
	/// </summary>
	protected override void OnFirstTimeLoadForPlay()
	{
		base.OnFirstTimeLoadForPlay();
		// Searches a 1 by 7 rectangle; primaryHolding wraps this same component so the Hold stage
		// keeps using its search rather than starting a new one.
		SearchChannelComponent searchChannelComponent = new SearchChannelComponent(this, new ObjectPool<Splat>("RectangularAttackSplat", 5), new RectangularSearchArea(1f, Strawberry.primaryRange), true, 1f, true, 0f);
		SearchHoldComponent primaryHolding = new SearchHoldComponent(searchChannelComponent, true);
		// Carrot missiles push along action facing by carrotPushAmount (8) and fly at 22 out to
		// the 7 primary range.
		LaunchMissileComponent primaryLaunch = new LaunchMissileComponent(this, new ObjectPool<Missile>("CarrotMissile", 5), new MissileComponent[] { new EffectBasedMissileComponent(new DamageEffect(new DamageEffect.Push(Strawberry.carrotPushAmount, DamageEffect.PushType.ActionFacing), 1, DamageEffect.DamageVisualType.None, false)) }, Strawberry.primaryMissileSpeed, Strawberry.primaryRange, 0f, true, true, carrotTransform, false, 0f);
		AnimationTriggerComponent channelAnimation = new AnimationTriggerComponent(this, "Channel", true);
		AnimationTriggerComponent attackAnimation = new AnimationTriggerComponent(this, "Attack", true);
		// Stages run in list order: channel 0.6, hold up to 1, launch with the attack animation
		// for 0.25, then a 1.25 cooldown.
		this.PrimaryAction = new Action(this, new ActionStage[]
		{
			new ActionStage(ActionStage.Type.Channel, Strawberry.primaryChannelTime, new ActionComponent[]
			{
				searchChannelComponent,
				channelAnimation
			}),
			new ActionStage(ActionStage.Type.Hold, Strawberry.primaryHoldTime, primaryHolding),
			new ActionStage(ActionStage.Type.Execute, Strawberry.primaryLaunchMissileTime, new ActionComponent[]
			{
				primaryLaunch,
				attackAnimation
			}),
			new ActionStage(ActionStage.Type.Cooldown, Strawberry.primaryCooldown, null)
		});
		// Speed is distance over time so the leap covers primaryComboDistance in exactly the jump
		// stage: 5 / 0.4 = 12.5 per unit of time.
		MoveComponent leapMove = new MoveComponent(this, Strawberry.primaryComboDistance / Strawberry.primaryComboJumpTime, Strawberry.primaryComboJumpTime, 0f, true, true, false);
		JumpComponent leapJump = new JumpComponent(this, 2.25f);
		AnimationTriggerComponent leapChannelAnimation = new AnimationTriggerComponent(this, "LeapChannel", true);
		AnimationTriggerComponent leapAnimation = new AnimationTriggerComponent(this, "Leap", false);
		// The first stage only plays the leap channel animation for 0.025; the movement, jump
		// height 2.25 and leap animation share the 0.4 second stage.
		this.PrimaryCombo = new Action(this, new ActionStage[]
		{
			new ActionStage(ActionStage.Type.Execute, Strawberry.primaryComboChannelTime, leapChannelAnimation),
			new ActionStage(ActionStage.Type.Execute, Strawberry.primaryComboJumpTime, new ActionComponent[]
			{
				leapMove,
				leapJump,
				leapAnimation
			})
		});
		// Uses a fixed-type search over the longer 10 range with no hold stage, so the charged
		// shot goes from a 0.25 channel straight into the launch.
		SearchExecuteComponent chargedChanneling = new SearchExecuteComponent(this, new ObjectPool<Splat>("RectangularAttackSplat", 5), new RectangularSearchArea(1f, Strawberry.primaryChargedRange), null, null, 1f, 0f, true, 3, true, SearchExecuteComponent.Type.Fixed);
		LaunchMissileComponent chargedLaunch = new LaunchMissileComponent(this, new ObjectPool<Missile>("CarrotMissile", 5), new MissileComponent[] { new EffectBasedMissileComponent(new DamageEffect(new DamageEffect.Push(Strawberry.carrotPushAmount, DamageEffect.PushType.ActionFacing), 1, DamageEffect.DamageVisualType.None, false)) }, Strawberry.primaryChargedMissileSpeed, Strawberry.primaryChargedRange, 0f, true, true, carrotTransform, false, 0f);
		this.PrimaryChargedAction = new Action(this, new ActionStage[]
		{
			new ActionStage(ActionStage.Type.Channel, Strawberry.primaryChargedChannelTime, new ActionComponent[]
			{
				chargedChanneling
			}),
			new ActionStage(ActionStage.Type.Execute, Strawberry.primaryLaunchMissileTime, new ActionComponent[]
			{
				chargedLaunch,
				attackAnimation
			})
		});
		// Built with zero speed and duration and handed to grappleHook as well as to the third
		// secondary stage, where it is the component that moves the unit.
		MoveComponent grappleMove = new MoveComponent(this, 0f, 0f, 0f, true, true, true);
		AdvanceStageTrigger grappleHitTrigger = new AdvanceStageTrigger(this, true, 1, null);
		// The miss trigger passes 2 where the hit trigger passes 1; its predicate is false when no
		// action runs and when CheckStage(Execute, 2) is true, so a hook finishing after that
		// point does not advance the action.
		AdvanceStageTrigger grappleMissTrigger = new AdvanceStageTrigger(this, true, 2, new AdvanceStageTrigger.Predicate(delegate(Unit U)
		{
			return U.CurrentAction != null && !U.CurrentAction.CheckStage(ActionStage.Type.Execute, 2);
		}));
		GrappleComponent grappleHook = new GrappleComponent(grappleMove, grappleHitTrigger, Strawberry.secondaryGrappleTime);
		// Fires the miss trigger when the hook missile finishes; on a hit the GrappleComponent
		// fires grappleHitTrigger instead.
		MissileComponent missOnFinish = new EffectBasedMissileComponent(new ActionEffect[]
		{
			new TriggerEffect(TriggerEffect.Type.Finish, grappleMissTrigger)
		});
		DelegateTrigger hideStringTrigger = new DelegateTrigger(delegate()
		{
			this.grappleString.gameObject.SetActive(false);
		});
		MissileComponent hideStringOnFinish = new EffectBasedMissileComponent(new ActionEffect[]
		{
			new TriggerEffect(TriggerEffect.Type.Finish, hideStringTrigger)
		});
		// Hook missiles fly at 40 out to the 12.5 secondary range and carry the grapple, miss and
		// hide-string behaviours together.
		LaunchMissileComponent secondaryMissileComponent = new LaunchMissileComponent(this, new ObjectPool<Missile>("GrapplingHook", 5), new MissileComponent[]
		{
			grappleHook,
			missOnFinish,
			hideStringOnFinish
		}, 40f, Strawberry.secondaryRange, 0f, true, false, grapplingHookTransform, true, 0f);
		// Recycles the hook when the grapple stage finishes; it does nothing when the launch
		// component reports no missile.
		DelegateTrigger recycleHookTrigger = new DelegateTrigger(delegate()
		{
			Missile lastMissile = secondaryMissileComponent.GetLastMissile();
			if (lastMissile != null)
			{
				lastMissile.Recycle();
			}
		});
		// Runs at the start of the launch stage and reads the last missile without a null check,
		// pointing the string at that missile's visual root.
		DelegateTrigger showStringTrigger = new DelegateTrigger(delegate()
		{
			this.grappleString.gameObject.SetActive(true);
			this.grappleString.targets[0] = secondaryMissileComponent.GetLastMissile().GetVisualRoot();
		});
		ActionComponent recycleHookOnFinish = new TriggerComponent(TriggerComponent.Type.Finish, recycleHookTrigger);
		ActionComponent showStringOnStart = new TriggerComponent(TriggerComponent.Type.Start, showStringTrigger);
		// Invulnerability lasts secondaryGrappleTime, the same 0.25 as the grapple move stage.
		ActionComponent grappleInvulnerability = new AddInvulnerabilityComponent(this, Strawberry.secondaryGrappleTime);
		AnimationTriggerComponent grappleChannelAnimation = new AnimationTriggerComponent(this, "GrappleChannel", true);
		AnimationTriggerComponent grappleAnimation = new AnimationTriggerComponent(this, "Grapple", true);
		// The 1000 duration keeps the launch stage open until a hook trigger moves the action on;
		// stage three pulls the unit, then an 8 cooldown follows.
		this.SecondaryAction = new Action(this, new ActionStage[]
		{
			new ActionStage(ActionStage.Type.Execute, Strawberry.secondaryReadyTime, grappleChannelAnimation),
			new ActionStage(ActionStage.Type.Execute, 1000f, new ActionComponent[]
			{
				secondaryMissileComponent,
				showStringOnStart
			}),
			new ActionStage(ActionStage.Type.Execute, Strawberry.secondaryGrappleTime, new ActionComponent[]
			{
				grappleMove,
				grappleInvulnerability,
				recycleHookOnFinish,
				grappleAnimation
			}),
			new ActionStage(ActionStage.Type.Cooldown, Strawberry.secondaryCooldown, null)
		});
		// A 1.5 by 5.5 search; its area length equals the kick's travel distance,
		// secondaryComboAttackLength.
		SearchChannelComponent secondaryComboChanneling = new SearchChannelComponent(this, new ObjectPool<Splat>("RectangularAttackSplat", 5), new RectangularSearchArea(1.5f, Strawberry.secondaryComboAttackLength), false, 1f, false, 0f);
		// The kick pushes by 20, against 8 for the carrots.
		ActionEffect kickPush = new DamageEffect(new DamageEffect.Push(20f, DamageEffect.PushType.ActionFacing), 1, DamageEffect.DamageVisualType.None, false);
		// On impact this trigger advances the action, ending the kick stage early once something
		// is hit.
		ActionEffect skipOnHit = new TriggerEffect(TriggerEffect.Type.Impact, new AdvanceStageTrigger(this, true, 1, null));
		SearchExecuteComponent secondaryComboExecuteComponent = new SearchExecuteComponent(secondaryComboChanneling, new ActionEffect[]
		{
			kickPush,
			skipOnHit
		}, null, 1, true, SearchExecuteComponent.Type.Regular);
		// Kick speed 5.5 / 0.15 ≈ 36.7; the jump back negates its speed, -6 / 0.45 ≈ -13.3, so it
		// travels the other way along facing.
		MoveComponent kickMove = new MoveComponent(this, Strawberry.secondaryComboAttackLength / Strawberry.secondaryComboAttackTime, Strawberry.secondaryComboAttackTime, 0f, true, true, false);
		MoveComponent jumpBackMove = new MoveComponent(this, -Strawberry.secondaryComboJumpLength / Strawberry.secondaryComboJumpTime, Strawberry.secondaryComboJumpTime, 0f, true, true, false);
		JumpComponent jumpBack = new JumpComponent(this, 3f);
		ActionComponent jumpBackInvulnerability = new AddInvulnerabilityComponent(this, Strawberry.secondaryComboJumpTime);
		// Checked when the jump-back stage starts: if the kick hit no targets it advances the
		// action, so the jump back runs only after a hit.
		ITrigger skipIfMissTrigger = new AdvanceStageTrigger(this, true, 1, new AdvanceStageTrigger.Predicate(delegate(Unit U)
		{
			return !secondaryComboExecuteComponent.HitTargets();
		}));
		ActionComponent skipIfMiss = new TriggerComponent(TriggerComponent.Type.Start, skipIfMissTrigger);
		AnimationTriggerComponent secondaryComboChannelAnimation = new AnimationTriggerComponent(this, "SecondaryComboChannel", true);
		AnimationTriggerComponent secondaryComboAttackAnimation = new AnimationTriggerComponent(this, "SecondaryComboAttack", true);
		AnimationTriggerComponent walkAnimation = new AnimationTriggerComponent(this, "Walk", false);
		// The extra argument gives the idle trigger the 0.15 kick duration.
		AnimationTriggerComponent idleAnimation = new AnimationTriggerComponent(this, "Idle", false, Strawberry.secondaryComboAttackTime);
		AnimationTriggerComponent jumpBackAnimation = new AnimationTriggerComponent(this, "SecondaryComboJump", true);
		AnimationTriggerComponent jumpBackLegsAnimation = new AnimationTriggerComponent(this, "SecondaryComboJump", false);
		// Forces Idle for both values of the boolean flag, matching the paired true and false
		// animation components used for the jump back.
		DelegateTrigger switchToIdleTrigger = new DelegateTrigger(delegate()
		{
			this.animations.SwitchTo("Idle", true, true);
			this.animations.SwitchTo("Idle", false, true);
		});
		ActionComponent switchToIdleOnFinish = new TriggerComponent(TriggerComponent.Type.Finish, switchToIdleTrigger);
		// Pivots stay disabled for the 0.45 jump-back duration.
		ActionComponent jumpBackDisablePivots = new DisablePivotsComponent(this, Strawberry.secondaryComboJumpTime);
		this.SecondaryCombo = new Action(this, new ActionStage[]
		{
			new ActionStage(ActionStage.Type.Execute, Strawberry.secondaryComboChannelTime, new ActionComponent[]
			{
				secondaryComboChanneling,
				secondaryComboChannelAnimation
			}),
			new ActionStage(ActionStage.Type.Execute, Strawberry.secondaryComboAttackTime, new ActionComponent[]
			{
				secondaryComboExecuteComponent,
				kickMove,
				secondaryComboAttackAnimation,
				walkAnimation,
				idleAnimation
			}),
			new ActionStage(ActionStage.Type.Execute, Strawberry.secondaryComboJumpTime, new ActionComponent[]
			{
				jumpBackInvulnerability,
				jumpBackMove,
				jumpBack,
				jumpBackAnimation,
				jumpBackLegsAnimation,
				jumpBackDisablePivots,
				skipIfMiss,
				switchToIdleOnFinish
			})
		});
		// Three searches and launches differ only by 0, 20 and -20 in the same argument position
		// and, for launches, by origin transform.
		SearchExecuteComponent chargedComboChanneling = new SearchExecuteComponent(this, new ObjectPool<Splat>("RectangularAttackSplat", 5), new RectangularSearchArea(1f, Strawberry.primaryChargedRange), null, null, 1f, 0f, true, 3, true, SearchExecuteComponent.Type.Fixed);
		SearchExecuteComponent chargedComboChanneling2 = new SearchExecuteComponent(this, new ObjectPool<Splat>("RectangularAttackSplat", 5), new RectangularSearchArea(1f, Strawberry.primaryChargedRange), null, null, 1f, 20f, true, 3, true, SearchExecuteComponent.Type.Fixed);
		SearchExecuteComponent chargedComboChanneling3 = new SearchExecuteComponent(this, new ObjectPool<Splat>("RectangularAttackSplat", 5), new RectangularSearchArea(1f, Strawberry.primaryChargedRange), null, null, 1f, -20f, true, 3, true, SearchExecuteComponent.Type.Fixed);
		LaunchMissileComponent chargedComboLaunch = new LaunchMissileComponent(this, new ObjectPool<Missile>("CarrotMissile", 5), new MissileComponent[] { new EffectBasedMissileComponent(new DamageEffect(new DamageEffect.Push(Strawberry.carrotPushAmount, DamageEffect.PushType.ActionFacing), 1, DamageEffect.DamageVisualType.None, false)) }, Strawberry.primaryChargedMissileSpeed, Strawberry.primaryChargedRange, 0f, true, true, carrotTransform, false, 0f);
		LaunchMissileComponent chargedComboLaunch2 = new LaunchMissileComponent(this, new ObjectPool<Missile>("CarrotMissile", 5), new MissileComponent[] { new EffectBasedMissileComponent(new DamageEffect(new DamageEffect.Push(Strawberry.carrotPushAmount, DamageEffect.PushType.ActionFacing), 1, DamageEffect.DamageVisualType.None, false)) }, Strawberry.primaryChargedMissileSpeed, Strawberry.primaryChargedRange, 0f, true, true, carrotTransform2, false, 20f);
		LaunchMissileComponent chargedComboLaunch3 = new LaunchMissileComponent(this, new ObjectPool<Missile>("CarrotMissile", 5), new MissileComponent[] { new EffectBasedMissileComponent(new DamageEffect(new DamageEffect.Push(Strawberry.carrotPushAmount, DamageEffect.PushType.ActionFacing), 1, DamageEffect.DamageVisualType.None, false)) }, Strawberry.primaryChargedMissileSpeed, Strawberry.primaryChargedRange, 0f, true, true, carrotTransform3, false, -20f);
		AnimationTriggerComponent chargedComboChannelAnimation = new AnimationTriggerComponent(this, "ChargedComboChannel", true);
		// A 0.5 channel of all three searches and the charge animation, then all three carrots
		// launched together for 0.25.
		this.SecondaryChargedCombo = new Action(this, new ActionStage[]
		{
			new ActionStage(ActionStage.Type.Execute, Strawberry.secondaryChargedChannelTime, new ActionComponent[]
			{
				chargedComboChanneling,
				chargedComboChanneling2,
				chargedComboChanneling3,
				chargedComboChannelAnimation
			}),
			new ActionStage(ActionStage.Type.Execute, Strawberry.primaryLaunchMissileTime, new ActionComponent[]
			{
				chargedComboLaunch,
				chargedComboLaunch2,
				chargedComboLaunch3
			})
		});
		// Enables the combo actions built above.
		this.usePrimaryCombo = true;
		this.useSecondaryCombo = true;
		this.useSecondaryChargedCombo = true;
	}

	protected override void OnLoadForPlay()
	{
		// Rebuilt from AIType on each load, so an option applied through ApplyOption takes effect
		// here.
		this.defaultInput = StrawberryAI.CreateAI(this, AIType);
		base.OnLoadForPlay();
		// Channel and guard animations split the 0.6 channel: with a parryDuration of 0.2 the
		// channel plays over 0.4 and the guard over 0.2.
		this.animations.SetAnimationTime("ChannelSpeed", Strawberry.primaryChannelTime - this.parryDuration, true);
		this.animations.SetAnimationTime("AttackSpeed", Strawberry.primaryLaunchMissileTime, true);
		this.animations.SetAnimationTime("GrappleChannelSpeed", Strawberry.secondaryReadyTime, true);
		this.animations.SetAnimationTime("GrappleSpeed", Strawberry.secondaryGrappleTime, true);
		this.animations.SetAnimationTime("GuardSpeed", this.parryDuration, true);
		this.animations.SetAnimationTime("SecondaryComboChannelSpeed", Strawberry.secondaryComboChannelTime, true);
		this.animations.SetAnimationTime("SecondaryComboAttackSpeed", Strawberry.secondaryComboAttackTime, true);
		this.animations.SetAnimationTime("SecondaryComboJumpSpeed", Strawberry.secondaryComboJumpTime, true);
		// Speed is set for both flag values because these animations are triggered with true and
		// with false.
		this.animations.SetAnimationTime("SecondaryComboJumpSpeed", Strawberry.secondaryComboJumpTime, false);
		this.animations.SetAnimationTime("ChargedComboChannelSpeed", Strawberry.secondaryChargedChannelTime, true);
		this.animations.SetAnimationTime("ChargedComboAttackSpeed", Strawberry.primaryLaunchMissileTime, true);
		this.animations.SetAnimationTime("LeapChannelSpeed", Strawberry.primaryComboChannelTime, true);
		this.animations.SetAnimationTime("LeapSpeed", Strawberry.primaryComboJumpTime, true);
		this.animations.SetAnimationTime("LeapSpeed", Strawberry.primaryComboJumpTime, false);
	}

	protected override void ActivatePrimaryAction()
	{
		base.ActivatePrimaryAction();
		// Direction is the target minus the unit position flattened to y 0; at (1,5,1) aiming at
		// (4,0,5) it is (0.6,0,0.8), and the offset is that times 0.25.
		Vector3 dir = (this.CurrentInput.GetActionTarget() - new Vector3(base.transform.position.x, 0f, base.transform.position.z)).normalized;
		this.PrimaryAction.Activate(dir * Strawberry.primaryOffsetDist, dir);
	}

	protected override void ActivatePrimaryCombo()
	{
		base.ActivatePrimaryCombo();
		// Combos and charged actions reuse the stored actionFacing instead of reading a fresh
		// input target.
		this.PrimaryCombo.Activate(this.actionFacing * Strawberry.primaryComboOffsetDist, this.actionFacing);
	}

	protected override void ActivatePrimaryChargedAction()
	{
		base.ActivatePrimaryChargedAction();
		this.PrimaryChargedAction.Activate(this.actionFacing * Strawberry.primaryOffsetDist, this.actionFacing);
	}

	protected override void ActivateSecondaryAction()
	{
		base.ActivateSecondaryAction();
		// Aimed like the primary from the live target, and also offset by primaryOffsetDist.
		Vector3 dir = (this.CurrentInput.GetActionTarget() - new Vector3(base.transform.position.x, 0f, base.transform.position.z)).normalized;
		this.SecondaryAction.Activate(dir * Strawberry.primaryOffsetDist, dir);
	}

	protected override void ActivateSecondaryCombo()
	{
		base.ActivateSecondaryCombo();
		// The kick starts further out, at 0.55 along facing.
		this.SecondaryCombo.Activate(this.actionFacing * Strawberry.secondaryComboOffsetDist, this.actionFacing);
	}

	protected override void ActivateSecondaryChargedCombo()
	{
		base.ActivateSecondaryChargedCombo();
		this.SecondaryChargedCombo.Activate(this.actionFacing * Strawberry.primaryOffsetDist, this.actionFacing);
	}

	/// <summary>
	/// Index 0 is "Player" and each AI enum name follows at its index plus one, so n names give n +
	/// 1 options.
	/// </summary>
	public string[] GetOptions()
	{
		string[] names = Enum.GetNames(typeof(StrawberryAI.Type));
		string[] options = new string[names.Length + 1];
		options[0] = "Player";
		for (int i = 0; i < names.Length; i++)
		{
			options[i + 1] = names[i];
		}
		return options;
	}

	/// <summary>
	/// Mirrors GetOptions only when the enum values run from 0 in declaration order; a player unit
	/// reports 0 whatever AIType holds.
	/// </summary>
	public int GetCurrentOption()
	{
		if (this.isPlayer)
		{
			return 0;
		}
		return (int)(this.AIType + 1);
	}

	/// <summary>
	/// Option 0 switches to player control and leaves AIType untouched; option 3, for example, sets
	/// AIType to the enum value 2.
	/// </summary>
	public void ApplyOption(int option)
	{
		if (option == 0)
		{
			this.isPlayer = true;
			return;
		}
		this.isPlayer = false;
		this.AIType = (StrawberryAI.Type)(option - 1);
	}

	/// <summary>
	/// During the primary channel this returns the channel time; in any other stage it returns
	/// cooldown time plus the full 0.6 channel.
	/// </summary>
	public override float TimeToDanger()
	{
		if (this.PrimaryAction.CheckStageType(ActionStage.Type.Channel))
		{
			return this.PrimaryAction.GetTime(ActionStage.Type.Channel);
		}
		return this.PrimaryAction.GetTime(ActionStage.Type.Cooldown) + this.PrimaryAction.GetMaxTime(ActionStage.Type.Channel);
	}

	public override float AdvancedTimeToDanger()
	{
		return this.TimeToDanger();
	}

	/// <summary>
	/// Always 0, whatever the action state.
	/// </summary>
	public override float FixedTimeToDanger()
	{
		return 0f;
	}

	/// <summary>
	/// True when the primary is ready, or while channelling with max minus current channel time
	/// under parryDuration: with 0.6 and 0.2, once the time exceeds 0.4.
	/// </summary>
	public override bool CanParry()
	{
		return this.PrimaryAction.Ready() || (this.PrimaryAction.CheckStageType(ActionStage.Type.Channel) && this.PrimaryAction.GetMaxTime(ActionStage.Type.Channel) - this.PrimaryAction.GetTime(ActionStage.Type.Channel) < this.parryDuration);
	}

	public override bool CanBeParried()
	{
		return true;
	}

	public override int GetAIDifficulty()
	{
		return StrawberryAI.GetDifficulty(this.AIType);
	}

	/// <summary>
	/// Unlike ApplyOption, this rebuilds the input immediately and leaves isPlayer unchanged.
	/// </summary>
	public override void SetAI(int difficulty)
	{
		this.AIType = StrawberryAI.GetAIByDifficulty(difficulty);
		this.defaultInput = StrawberryAI.CreateAI(this, this.AIType);
	}

	public override float DangerRange()
	{
		return 10000f;
	}

	public override bool CanBeRanged()
	{
		return true;
	}
}

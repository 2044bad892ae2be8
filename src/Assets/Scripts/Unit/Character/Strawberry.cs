using System;
using UnityEngine;

public class Strawberry : Unit, ILevelLayerOptions, IGiveAIInfo
{
	[SerializeField]
	private Transform carrotTransform;

	[SerializeField]
	private Transform carrotTransform2;

	[SerializeField]
	private Transform carrotTransform3;

	[SerializeField]
	private Transform grapplingHookTransform;

	[SerializeField]
	private FacingTargetConstraint grappleString;

	[SerializeField]
	public Missile carrotMissileFromPrefab;

	private StrawberryAI.Type AIType;

	public static float primaryChannelTime = 0.6f;

	private static float primaryHoldTime = 1f;

	private static float primaryLaunchMissileTime = 0.25f;

	private static float primaryCooldown = 1.25f;

	private static float primaryOffsetDist = 0.25f;

	public static float primaryRange = 7f;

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

	protected override void OnFirstTimeLoadForPlay()
	{
		base.OnFirstTimeLoadForPlay();
		SearchChannelComponent searchChannelComponent = new SearchChannelComponent(this, new ObjectPool<Splat>("RectangularAttackSplat", 5), new RectangularSearchArea(1f, Strawberry.primaryRange), true, 1f, true, 0f);
		SearchHoldComponent aComponent = new SearchHoldComponent(searchChannelComponent, true);
		LaunchMissileComponent aComponent2 = new LaunchMissileComponent(this, new ObjectPool<Missile>("CarrotMissile", 5), new MissileComponent[] { new EffectBasedMissileComponent(new DamageEffect(new DamageEffect.Push(Strawberry.carrotPushAmount, DamageEffect.PushType.ActionFacing), 1, DamageEffect.DamageVisualType.None, false)) }, Strawberry.primaryMissileSpeed, Strawberry.primaryRange, 0f, true, true, carrotTransform, false, 0f);
		AnimationTriggerComponent aComponent3 = new AnimationTriggerComponent(this, "Channel", true);
		AnimationTriggerComponent aComponent4 = new AnimationTriggerComponent(this, "Attack", true);
		this.PrimaryAction = new Action(this, new ActionStage[]
		{
			new ActionStage(ActionStage.Type.Channel, Strawberry.primaryChannelTime, new ActionComponent[]
			{
				searchChannelComponent,
				aComponent3
			}),
			new ActionStage(ActionStage.Type.Hold, Strawberry.primaryHoldTime, aComponent),
			new ActionStage(ActionStage.Type.Execute, Strawberry.primaryLaunchMissileTime, new ActionComponent[]
			{
				aComponent2,
				aComponent4
			}),
			new ActionStage(ActionStage.Type.Cooldown, Strawberry.primaryCooldown, null)
		});
		MoveComponent aComponent5 = new MoveComponent(this, Strawberry.primaryComboDistance / Strawberry.primaryComboJumpTime, Strawberry.primaryComboJumpTime, 0f, true, true, false);
		JumpComponent aComponent6 = new JumpComponent(this, 2.25f);
		AnimationTriggerComponent aComponent7 = new AnimationTriggerComponent(this, "LeapChannel", true);
		AnimationTriggerComponent aComponent8 = new AnimationTriggerComponent(this, "Leap", false);
		this.PrimaryCombo = new Action(this, new ActionStage[]
		{
			new ActionStage(ActionStage.Type.Execute, Strawberry.primaryComboChannelTime, aComponent7),
			new ActionStage(ActionStage.Type.Execute, Strawberry.primaryComboJumpTime, new ActionComponent[]
			{
				aComponent5,
				aComponent6,
				aComponent8
			})
		});
		SearchExecuteComponent aComponent9 = new SearchExecuteComponent(this, new ObjectPool<Splat>("RectangularAttackSplat", 5), new RectangularSearchArea(1f, Strawberry.primaryChargedRange), null, null, 1f, 0f, true, 3, true, SearchExecuteComponent.Type.Fixed);
		LaunchMissileComponent aComponent10 = new LaunchMissileComponent(this, new ObjectPool<Missile>("CarrotMissile", 5), new MissileComponent[] { new EffectBasedMissileComponent(new DamageEffect(new DamageEffect.Push(Strawberry.carrotPushAmount, DamageEffect.PushType.ActionFacing), 1, DamageEffect.DamageVisualType.None, false)) }, Strawberry.primaryChargedMissileSpeed, Strawberry.primaryChargedRange, 0f, true, true, carrotTransform, false, 0f);
		this.PrimaryChargedAction = new Action(this, new ActionStage[]
		{
			new ActionStage(ActionStage.Type.Channel, Strawberry.primaryChargedChannelTime, new ActionComponent[]
			{
				aComponent9
			}),
			new ActionStage(ActionStage.Type.Execute, Strawberry.primaryLaunchMissileTime, new ActionComponent[]
			{
				aComponent10,
				aComponent4
			})
		});
		MoveComponent aComponent11 = new MoveComponent(this, 0f, 0f, 0f, true, true, true);
		AdvanceStageTrigger aTrigger = new AdvanceStageTrigger(this, true, 1, null);
		AdvanceStageTrigger aTrigger2 = new AdvanceStageTrigger(this, true, 2, new AdvanceStageTrigger.Predicate(delegate(Unit U)
		{
			return U.CurrentAction != null && !U.CurrentAction.CheckStage(ActionStage.Type.Execute, 2);
		}));
		GrappleComponent aComponent12 = new GrappleComponent(aComponent11, aTrigger, Strawberry.secondaryGrappleTime);
		MissileComponent aComponent13 = new EffectBasedMissileComponent(new ActionEffect[]
		{
			new TriggerEffect(TriggerEffect.Type.Finish, aTrigger2)
		});
		DelegateTrigger aTrigger3 = new DelegateTrigger(delegate()
		{
			this.grappleString.gameObject.SetActive(false);
		});
		MissileComponent aComponent14 = new EffectBasedMissileComponent(new ActionEffect[]
		{
			new TriggerEffect(TriggerEffect.Type.Finish, aTrigger3)
		});
		LaunchMissileComponent secondaryMissileComponent = new LaunchMissileComponent(this, new ObjectPool<Missile>("GrapplingHook", 5), new MissileComponent[]
		{
			aComponent12,
			aComponent13,
			aComponent14
		}, 40f, Strawberry.secondaryRange, 0f, true, false, grapplingHookTransform, true, 0f);
		DelegateTrigger aTrigger4 = new DelegateTrigger(delegate()
		{
			Missile lastMissile = secondaryMissileComponent.GetLastMissile();
			if (lastMissile != null)
			{
				lastMissile.Recycle();
			}
		});
		DelegateTrigger aTrigger5 = new DelegateTrigger(delegate()
		{
			this.grappleString.gameObject.SetActive(true);
			this.grappleString.targets[0] = secondaryMissileComponent.GetLastMissile().GetVisualRoot();
		});
		ActionComponent aComponent15 = new TriggerComponent(TriggerComponent.Type.Finish, aTrigger4);
		ActionComponent aComponent16 = new TriggerComponent(TriggerComponent.Type.Start, aTrigger5);
		ActionComponent aComponent17 = new AddInvulnerabilityComponent(this, Strawberry.secondaryGrappleTime);
		AnimationTriggerComponent aComponent18 = new AnimationTriggerComponent(this, "GrappleChannel", true);
		AnimationTriggerComponent aComponent19 = new AnimationTriggerComponent(this, "Grapple", true);
		this.SecondaryAction = new Action(this, new ActionStage[]
		{
			new ActionStage(ActionStage.Type.Execute, Strawberry.secondaryReadyTime, aComponent18),
			new ActionStage(ActionStage.Type.Execute, 1000f, new ActionComponent[]
			{
				secondaryMissileComponent,
				aComponent16
			}),
			new ActionStage(ActionStage.Type.Execute, Strawberry.secondaryGrappleTime, new ActionComponent[]
			{
				aComponent11,
				aComponent17,
				aComponent15,
				aComponent19
			}),
			new ActionStage(ActionStage.Type.Cooldown, Strawberry.secondaryCooldown, null)
		});
		SearchChannelComponent aComponent20 = new SearchChannelComponent(this, new ObjectPool<Splat>("RectangularAttackSplat", 5), new RectangularSearchArea(1.5f, Strawberry.secondaryComboAttackLength), false, 1f, false, 0f);
		ActionEffect aEffect = new DamageEffect(new DamageEffect.Push(20f, DamageEffect.PushType.ActionFacing), 1, DamageEffect.DamageVisualType.None, false);
		ActionEffect aEffect2 = new TriggerEffect(TriggerEffect.Type.Impact, new AdvanceStageTrigger(this, true, 1, null));
		SearchExecuteComponent secondaryComboExecuteComponent = new SearchExecuteComponent(aComponent20, new ActionEffect[]
		{
			aEffect,
			aEffect2
		}, null, 1, true, SearchExecuteComponent.Type.Regular);
		MoveComponent aComponent21 = new MoveComponent(this, Strawberry.secondaryComboAttackLength / Strawberry.secondaryComboAttackTime, Strawberry.secondaryComboAttackTime, 0f, true, true, false);
		MoveComponent aComponent22 = new MoveComponent(this, -Strawberry.secondaryComboJumpLength / Strawberry.secondaryComboJumpTime, Strawberry.secondaryComboJumpTime, 0f, true, true, false);
		JumpComponent aComponent23 = new JumpComponent(this, 3f);
		ActionComponent aComponent24 = new AddInvulnerabilityComponent(this, Strawberry.secondaryComboJumpTime);
		ITrigger aTrigger6 = new AdvanceStageTrigger(this, true, 1, new AdvanceStageTrigger.Predicate(delegate(Unit U)
		{
			return !secondaryComboExecuteComponent.HitTargets();
		}));
		ActionComponent aComponent25 = new TriggerComponent(TriggerComponent.Type.Start, aTrigger6);
		AnimationTriggerComponent aComponent26 = new AnimationTriggerComponent(this, "SecondaryComboChannel", true);
		AnimationTriggerComponent aComponent27 = new AnimationTriggerComponent(this, "SecondaryComboAttack", true);
		AnimationTriggerComponent aComponent28 = new AnimationTriggerComponent(this, "Walk", false);
		AnimationTriggerComponent aComponent29 = new AnimationTriggerComponent(this, "Idle", false, Strawberry.secondaryComboAttackTime);
		AnimationTriggerComponent aComponent30 = new AnimationTriggerComponent(this, "SecondaryComboJump", true);
		AnimationTriggerComponent aComponent31 = new AnimationTriggerComponent(this, "SecondaryComboJump", false);
		DelegateTrigger aTrigger7 = new DelegateTrigger(delegate()
		{
			this.animations.SwitchTo("Idle", true, true);
			this.animations.SwitchTo("Idle", false, true);
		});
		ActionComponent aComponent32 = new TriggerComponent(TriggerComponent.Type.Finish, aTrigger7);
		ActionComponent aComponent33 = new DisablePivotsComponent(this, Strawberry.secondaryComboJumpTime);
		this.SecondaryCombo = new Action(this, new ActionStage[]
		{
			new ActionStage(ActionStage.Type.Execute, Strawberry.secondaryComboChannelTime, new ActionComponent[]
			{
				aComponent20,
				aComponent26
			}),
			new ActionStage(ActionStage.Type.Execute, Strawberry.secondaryComboAttackTime, new ActionComponent[]
			{
				secondaryComboExecuteComponent,
				aComponent21,
				aComponent27,
				aComponent28,
				aComponent29
			}),
			new ActionStage(ActionStage.Type.Execute, Strawberry.secondaryComboJumpTime, new ActionComponent[]
			{
				aComponent24,
				aComponent22,
				aComponent23,
				aComponent30,
				aComponent31,
				aComponent33,
				aComponent25,
				aComponent32
			})
		});
		SearchExecuteComponent aComponent34 = new SearchExecuteComponent(this, new ObjectPool<Splat>("RectangularAttackSplat", 5), new RectangularSearchArea(1f, Strawberry.primaryChargedRange), null, null, 1f, 0f, true, 3, true, SearchExecuteComponent.Type.Fixed);
		SearchExecuteComponent aComponent35 = new SearchExecuteComponent(this, new ObjectPool<Splat>("RectangularAttackSplat", 5), new RectangularSearchArea(1f, Strawberry.primaryChargedRange), null, null, 1f, 20f, true, 3, true, SearchExecuteComponent.Type.Fixed);
		SearchExecuteComponent aComponent36 = new SearchExecuteComponent(this, new ObjectPool<Splat>("RectangularAttackSplat", 5), new RectangularSearchArea(1f, Strawberry.primaryChargedRange), null, null, 1f, -20f, true, 3, true, SearchExecuteComponent.Type.Fixed);
		LaunchMissileComponent aComponent37 = new LaunchMissileComponent(this, new ObjectPool<Missile>("CarrotMissile", 5), new MissileComponent[] { new EffectBasedMissileComponent(new DamageEffect(new DamageEffect.Push(Strawberry.carrotPushAmount, DamageEffect.PushType.ActionFacing), 1, DamageEffect.DamageVisualType.None, false)) }, Strawberry.primaryChargedMissileSpeed, Strawberry.primaryChargedRange, 0f, true, true, carrotTransform, false, 0f);
		LaunchMissileComponent aComponent38 = new LaunchMissileComponent(this, new ObjectPool<Missile>("CarrotMissile", 5), new MissileComponent[] { new EffectBasedMissileComponent(new DamageEffect(new DamageEffect.Push(Strawberry.carrotPushAmount, DamageEffect.PushType.ActionFacing), 1, DamageEffect.DamageVisualType.None, false)) }, Strawberry.primaryChargedMissileSpeed, Strawberry.primaryChargedRange, 0f, true, true, carrotTransform2, false, 20f);
		LaunchMissileComponent aComponent39 = new LaunchMissileComponent(this, new ObjectPool<Missile>("CarrotMissile", 5), new MissileComponent[] { new EffectBasedMissileComponent(new DamageEffect(new DamageEffect.Push(Strawberry.carrotPushAmount, DamageEffect.PushType.ActionFacing), 1, DamageEffect.DamageVisualType.None, false)) }, Strawberry.primaryChargedMissileSpeed, Strawberry.primaryChargedRange, 0f, true, true, carrotTransform3, false, -20f);
		AnimationTriggerComponent aComponent40 = new AnimationTriggerComponent(this, "ChargedComboChannel", true);
		this.SecondaryChargedCombo = new Action(this, new ActionStage[]
		{
			new ActionStage(ActionStage.Type.Execute, Strawberry.secondaryChargedChannelTime, new ActionComponent[]
			{
				aComponent34,
				aComponent35,
				aComponent36,
				aComponent40
			}),
			new ActionStage(ActionStage.Type.Execute, Strawberry.primaryLaunchMissileTime, new ActionComponent[]
			{
				aComponent37,
				aComponent38,
				aComponent39
			})
		});
		this.usePrimaryCombo = true;
		this.useSecondaryCombo = true;
		this.useSecondaryChargedCombo = true;
	}

	protected override void OnLoadForPlay()
	{
		this.defaultInput = StrawberryAI.CreateAI(this, AIType);
		base.OnLoadForPlay();
		this.animations.SetAnimationTime("ChannelSpeed", Strawberry.primaryChannelTime - this.parryDuration, true);
		this.animations.SetAnimationTime("AttackSpeed", Strawberry.primaryLaunchMissileTime, true);
		this.animations.SetAnimationTime("GrappleChannelSpeed", Strawberry.secondaryReadyTime, true);
		this.animations.SetAnimationTime("GrappleSpeed", Strawberry.secondaryGrappleTime, true);
		this.animations.SetAnimationTime("GuardSpeed", this.parryDuration, true);
		this.animations.SetAnimationTime("SecondaryComboChannelSpeed", Strawberry.secondaryComboChannelTime, true);
		this.animations.SetAnimationTime("SecondaryComboAttackSpeed", Strawberry.secondaryComboAttackTime, true);
		this.animations.SetAnimationTime("SecondaryComboJumpSpeed", Strawberry.secondaryComboJumpTime, true);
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
		Vector3 normalized = (this.CurrentInput.GetActionTarget() - new Vector3(base.transform.position.x, 0f, base.transform.position.z)).normalized;
		this.PrimaryAction.Activate(normalized * Strawberry.primaryOffsetDist, normalized);
	}

	protected override void ActivatePrimaryCombo()
	{
		base.ActivatePrimaryCombo();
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
		Vector3 normalized = (this.CurrentInput.GetActionTarget() - new Vector3(base.transform.position.x, 0f, base.transform.position.z)).normalized;
		this.SecondaryAction.Activate(normalized * Strawberry.primaryOffsetDist, normalized);
	}

	protected override void ActivateSecondaryCombo()
	{
		base.ActivateSecondaryCombo();
		this.SecondaryCombo.Activate(this.actionFacing * Strawberry.secondaryComboOffsetDist, this.actionFacing);
	}

	protected override void ActivateSecondaryChargedCombo()
	{
		base.ActivateSecondaryChargedCombo();
		this.SecondaryChargedCombo.Activate(this.actionFacing * Strawberry.primaryOffsetDist, this.actionFacing);
	}

	public string[] GetOptions()
	{
		string[] names = Enum.GetNames(typeof(StrawberryAI.Type));
		string[] array = new string[names.Length + 1];
		array[0] = "Player";
		for (int i = 0; i < names.Length; i++)
		{
			array[i + 1] = names[i];
		}
		return array;
	}

	public int GetCurrentOption()
	{
		if (this.isPlayer)
		{
			return 0;
		}
		return (int)(this.AIType + 1);
	}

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

	public override float FixedTimeToDanger()
	{
		return 0f;
	}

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

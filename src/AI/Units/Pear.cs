/*
 * Builds this unit's move set as actions made of timed stages, then aims each action when the base
 * class activates it. OnFirstTimeLoadForPlay creates the components and actions once.
 * OnLoadForPlay builds the input from AIType and matches animation speeds to the stage durations.
 * AIType is shared state: ApplyOption and SetAI write it, and OnLoadForPlay reads it. The danger
 * methods report how soon the primary or leap attack can land and how far it reaches. The options
 * list puts "Player" at index 0 and each AI type one index higher.
 */
using UnityEngine;

public class Pear : Unit, ILevelLayerOptions {
	// basic attack variables
	private static float primaryOffsetDist = 0.5f;
	/// <summary>
	/// Split evenly across the two primary Execute stages (0.1 s each) and also used as the
	/// AttackSpeed animation time.
	/// </summary>
	private float primaryExecuteTime = 0.2f;
	/// <summary>
	/// Kept as a field because DangerRange reads its remaining move after the action is built.
	/// </summary>
	private MoveComponent primaryMoveComponent;

	// secondary attack variables
	private float secondaryMoveTime = 0.15f;
	/// <summary>
	/// The leap combo is placed this far along the facing, and DangerRange adds it to
	/// secondaryComboRadius (7.5 + 2.5 = 10).
	/// </summary>
	public static float secondaryComboOffsetDist = 7.5f;
	/// <summary>
	/// Length of the secondary's first stage, which only plays the missile animation before the
	/// launch stage.
	/// </summary>
	private float secondaryDelay = 0.25f;

	// primary combo variables
	private float primaryComboMoveTime = 0.33f;

	// primary charged attack variables
	private float sweepReadyTime = 0.33f;
	private float sweepAttackTime = 0.2f;
	/// <summary>
	/// Used by both sweeps, forward and backward, and by DangerRange: 0.25 + sweepRadius 4 gives a
	/// reach of 4.25.
	/// </summary>
	private static float primaryChargedOffsetDist = 0.25f;

	// secondary combo variables
	private float secondaryComboPrepareTime = 0.2f;
	private float secondaryComboJumpTime = 0.33f;
	private float secondaryComboExecuteTime = 0.1f;

	/// <summary>
	/// AIType only becomes an input through OnLoadForPlay or SetAI, so changing it alone leaves the
	/// current defaultInput in place.
	/// </summary>
	private PearAI.Type AIType = PearAI.Type.Training;
	protected override void OnFirstTimeLoadForPlay() {
		base.OnFirstTimeLoadForPlay();
		primaryMoveComponent = new MoveComponent(this, primaryTravelSpeed, primaryTravelTime, parryDuration, true, true, false);
		// The two channels share one rectangle size; the second differs in splat, flags and timing
		// value, and the two execute components share one tracker.
		SearchChannelComponent attackChannel = new SearchChannelComponent(this, new ObjectPool<Splat>("RectangularAttackSplatDark", 5), new RectangularSearchArea(attackWidth, attackLength), false, 0.2f, true, 0f);
		SearchHoldComponent attackHold = new SearchHoldComponent(attackChannel);
		TargetTracker tracker = new TargetTracker();
		SearchExecuteComponent attackExecute = new SearchExecuteComponent(attackHold, new ActionEffect[] { new DamageEffect(0, 1, DamageEffect.DamageVisualType.Squish) }, tracker);
		SearchChannelComponent attackChannel2 = new SearchChannelComponent(this, new ObjectPool<Splat>("RectangularAttackSplat", 5), new RectangularSearchArea(attackWidth, attackLength), true, 1f, true, 0f);
		SearchHoldComponent attackHold2 = new SearchHoldComponent(attackChannel2);
		ActionComponent attackExecute2 = new SearchExecuteComponent(attackHold2, new ActionEffect[] { new DamageEffect(0, 2, DamageEffect.DamageVisualType.Squish) }, tracker);
		ActionComponent pearScreenShake = new ScreenShakeComponent(new Vector3(0f, -3.5f, 0f), 0.05f);
		AnimationTriggerComponent channelAnim = new AnimationTriggerComponent(this, "Channel", true);
		AnimationTriggerComponent walkAnim = new AnimationTriggerComponent(this, "Walk", false);
		AnimationTriggerComponent idleAnim = new AnimationTriggerComponent(this, "Idle", false, primaryTravelTime);
		AnimationTriggerComponent attackAnim = new AnimationTriggerComponent(this, "Attack", true);
		// With primaryChannelTime 0.5, each channel half lasts 0.25 s. The first half moves and
		// animates, and the second adds the second splat. A 1 s Hold follows, then two 0.1 s
		// Executes for damage and screen shake, then a 0.85 s cooldown.
		PrimaryAction = new Action(this, new ActionStage[] {
			new ActionStage(ActionStage.Type.Channel, primaryChannelTime / 2f, primaryMoveComponent, attackChannel, channelAnim, walkAnim, idleAnim),
			new ActionStage(ActionStage.Type.Channel, primaryChannelTime / 2f, attackChannel2),
			new ActionStage(ActionStage.Type.Hold, 1f, attackHold, attackHold2),
			new ActionStage(ActionStage.Type.Execute, primaryExecuteTime / 2f, attackExecute, attackAnim),
			new ActionStage(ActionStage.Type.Execute, primaryExecuteTime / 2f, attackExecute2, pearScreenShake),
			new ActionStage(ActionStage.Type.Cooldown, 0.85f)});

		// secondary action
		MissileComponent[] newMissiles = new MissileComponent[] {
			new DelayedExplosionMissileComponent(new ObjectPool<AnimatedEffect>("PearSecondaryMissileImpact", 5), 0, 17, 0.05f, new CircularSearchArea(1.5f)) };
		AnimationTriggerComponent missileAnim = new AnimationTriggerComponent(this, "Missile");
		LaunchMissileComponent missileLaunch = new LaunchMissileComponent(this, new ObjectPool<Missile>("PearSecondaryMissile", 5), newMissiles, secondaryMissileSpeed, 8f);
		// Speed is -(2.5 / 0.15) ≈ -16.67 for 0.15 s, so the move covers secondaryMoveDistance
		// with its sign reversed as the missile leaves.
		ActionComponent backMove = new MoveComponent(this, -(secondaryMoveDistance / secondaryMoveTime), secondaryMoveTime, 0f, true, false, false);
		// 0.25 s of animation, then launch and back-move together for 0.15 s, then a 3 s cooldown.
		SecondaryAction = new Action(this, new ActionStage[] {
			new ActionStage(ActionStage.Type.Execute, secondaryDelay, missileAnim),
			new ActionStage(ActionStage.Type.Execute, secondaryMoveTime, missileLaunch, backMove),
			new ActionStage(ActionStage.Type.Cooldown, 3f) });

		// eat missile to heal
		EatMissileComponent missileEat = new EatMissileComponent(this, missileLaunch, 40f, new ActionEffect[] { new HealEffect(1) });
		// The eat component is handed the secondary's launcher, so this combo works with the same
		// missile pool. Its single stage lasts 1000 s alongside a component that disables falling.
		PrimaryCombo = new Action(this, new ActionStage[] {
			new ActionStage(ActionStage.Type.Execute, 1000, missileEat, new DisableFallingComponent(this)) });

		// primary charged attack
		AnimationTriggerComponent frontSweepChannelAnim = new AnimationTriggerComponent(this, "Sweep", true);
		AnimationTriggerComponent backSweepChannelAnim = new AnimationTriggerComponent(this, "ReverseSweep", true);
		// The sector spans π radians (a half circle) of radius 4. searchSweepAttack reads from
		// this search, and both charged actions reuse the pair.
		SearchExecuteComponent searchSweep = new SearchExecuteComponent(this, new ObjectPool<Splat>("PearSweepSplat", 5), new SectorSearchArea(sweepRadius, Mathf.PI), null, null, 1f, 0f, true, 0, false, SearchExecuteComponent.Type.Fixed);
		SearchExecuteComponent searchSweepAttack = new SearchExecuteComponent(searchSweep, new ActionEffect[] { new DamageEffect(20f, 1, DamageEffect.DamageVisualType.None) }, null, 1, true);
		PrimaryChargedAction = new Action(this, new ActionStage[] {
			new ActionStage(ActionStage.Type.Execute, sweepReadyTime, searchSweep, frontSweepChannelAnim),
			new ActionStage(ActionStage.Type.Execute, sweepAttackTime, searchSweepAttack) });

		// secondary charged attack (secondary combo reverse)
		SecondaryChargedCombo = new Action(this, new ActionStage[] {
			new ActionStage(ActionStage.Type.Execute, sweepReadyTime, searchSweep, backSweepChannelAnim),
			new ActionStage(ActionStage.Type.Execute, sweepAttackTime, searchSweepAttack) });

		// secondary combo action
		SearchChannelComponent comboChannel = new SearchChannelComponent(this, new ObjectPool<Splat>("PearLeapAttackSplat", 5), new CircularSearchArea(secondaryComboRadius / 2f), false, 1f, false, 0f);
		// The inner circle's radius is secondaryComboRadius / 2 = 1.25 and the outer one's is 2.5.
		// They share comboTracker across both execute components.
		SearchChannelComponent comboChannel2 = new SearchChannelComponent(this, new ObjectPool<Splat>("PearLeapAttackSplatDark", 5), new CircularSearchArea(secondaryComboRadius), false, 1f, false, 0f);
		TargetTracker comboTracker = new TargetTracker();
		ActionComponent comboExecute = new SearchExecuteComponent(comboChannel, new ActionEffect[] { new DamageEffect(0, 2, DamageEffect.DamageVisualType.Squish) }, comboTracker, 1, true, SearchExecuteComponent.Type.Fixed);
		ActionComponent comboExecute2 = new SearchExecuteComponent(comboChannel2, new ActionEffect[] { new DamageEffect(17, 1, DamageEffect.DamageVisualType.Knockup) }, comboTracker, 1, true, SearchExecuteComponent.Type.Regular);
		// Speed 4 / 0.33 ≈ 12.12 over 0.33 s carries the unit secondaryComboJumpDistance during
		// the jump stage.
		ActionComponent comboMove = new MoveComponent(this, secondaryComboJumpDistance / secondaryComboJumpTime, secondaryComboJumpTime, 0f, true, true, false);
		ActionComponent comboJump = new JumpComponent(this, 3f);
		ActionComponent comboScreenShake = new ScreenShakeComponent(new Vector3(0f, -8f, 0f), 0f);
		ActionComponent comboInvulnerability = new AddInvulnerabilityComponent(this, secondaryComboJumpTime);
		AnimationTriggerComponent jumpAnim = new AnimationTriggerComponent(this, "Jump", true);
		AnimationTriggerComponent jumpPrepareAnim = new AnimationTriggerComponent(this, "Jump", false);
		// Given 0.1 - 0.01 = 0.09, just under the final stage's length.
		AnimationTriggerComponent jumpAttackAnim = new AnimationTriggerComponent(this, "FinishJump", true, secondaryComboExecuteTime - 0.01f);
		// Prepare 0.2 s, jump 0.33 s with invulnerability and both channels, then a 0.1 s strike,
		// for 0.63 s in total.
		SecondaryCombo = new Action(this, new ActionStage[] {
			new ActionStage(ActionStage.Type.Execute, secondaryComboPrepareTime, jumpPrepareAnim, jumpAnim),
			new ActionStage(ActionStage.Type.Execute, secondaryComboJumpTime, comboMove, comboJump, comboInvulnerability, comboChannel, comboChannel2),
			new ActionStage(ActionStage.Type.Execute, secondaryComboExecuteTime, comboExecute, comboExecute2, jumpAttackAnim, comboScreenShake) });

		// primary combo
		usePrimaryCombo = true;

		// secondary combo
		useSecondaryCombo = true;

		// secondary charged combo
		useSecondaryChargedCombo = true;
	}

	protected override void OnLoadForPlay() {
		// defaultInput is assigned before the base call, from whatever AIType is current.
		defaultInput = PearAI.CreateAI(this, AIType);
		base.OnLoadForPlay();
		animations.SetAnimationTime("ChannelSpeed", primaryChannelTime, true);
		animations.SetAnimationTime("AttackSpeed", primaryExecuteTime, true);
		animations.SetAnimationTime("MissileSpeed", secondaryDelay, false);
		// JumpSpeed gets (0.33 + 0.2) / 2 = 0.265 with the true flag and 0.2 with the false flag
		// two lines below.
		animations.SetAnimationTime("JumpSpeed", (secondaryComboJumpTime + secondaryComboPrepareTime) / 2f, true);
		animations.SetAnimationTime("JumpAttackSpeed", (secondaryComboJumpTime + secondaryComboPrepareTime) / 2f, true);
		animations.SetAnimationTime("JumpSpeed", secondaryComboPrepareTime, false);
		animations.SetAnimationTime("BackRollSpeed", primaryComboMoveTime, true);
		animations.SetAnimationTime("BackRollSpeed", primaryComboMoveTime, false);
		animations.SetAnimationTime("SweepChannelSpeed", sweepReadyTime, true);
		animations.SetAnimationTime("SweepAttackSpeed", sweepAttackTime, true);
	}

	protected override void ActivatePrimaryAction() {
		base.ActivatePrimaryAction();
		// Only the unit's x and z are subtracted, and the result is normalized. The action is then
		// placed primaryOffsetDist * 5 = 2.5 units toward the target.
		Vector3 dir = (CurrentInput.GetActionTarget() - new Vector3(transform.position.x, 0f, transform.position.z)).normalized;
		PrimaryAction.Activate(dir * primaryOffsetDist * 5, dir);
	}

	protected override void ActivatePrimaryCombo() {
		base.ActivatePrimaryCombo();
		// Aimed opposite the current facing, 0.5 units behind.
		PrimaryCombo.Activate(-actionFacing * primaryOffsetDist, -actionFacing);
	}

	protected override void ActivateSecondaryAction() {
		base.ActivateSecondaryAction();
		Vector3 dir = (CurrentInput.GetActionTarget() - new Vector3(transform.position.x, 0f, transform.position.z)).normalized;
		// The missile action is placed 0.9 units toward the target.
		SecondaryAction.Activate(dir * 0.9f, dir);
	}

	protected override void ActivateSecondaryCombo() {
		base.ActivateSecondaryCombo();
		SecondaryCombo.Activate(actionFacing * secondaryComboOffsetDist, actionFacing);
	}

	protected override void ActivatePrimaryChargedAction() {
		base.ActivatePrimaryChargedAction();
		PrimaryChargedAction.Activate(actionFacing * primaryChargedOffsetDist, actionFacing);
	}

	protected override void ActivateSecondaryChargedCombo() {
		base.ActivateSecondaryChargedCombo();
		// Same sweep as the charged primary but mirrored behind the unit.
		SecondaryChargedCombo.Activate(-actionFacing * primaryChargedOffsetDist, -actionFacing);
	}

	/// <summary>
	/// For an enum with three names this returns four entries, with "Player" first, so index i + 1
	/// names enum value i.
	/// </summary>
	public string[] GetOptions() {
		string[] aiNames = System.Enum.GetNames(typeof(PearAI.Type));
		string[] options = new string[aiNames.Length + 1];
		options[0] = "Player";
		for (int i = 0; i < aiNames.Length; i++) {
			options[i + 1] = aiNames[i];
		}
		return options;
	}

	public int GetCurrentOption() {
		if (isPlayer) {
			return 0;
		}
		// Inverse of ApplyOption: enum value 0 maps to option 1.
		return (int)AIType + 1;
	}

	public void ApplyOption(int option) {
		if (option == 0) {
			isPlayer = true;
		} else {
			isPlayer = false;
			// For example, option 2 selects the enum value at 1.
			AIType = (PearAI.Type)(option - 1);
		}
	}

	/// <summary>
	/// Ready returns the full channel time. During channel or hold it returns the channel time
	/// GetTime reports. Otherwise the cooldown time is added to a full channel time.
	/// </summary>
	public override float TimeToDanger() {
		if (PrimaryAction.Ready()) {
			return PrimaryAction.GetMaxTime(ActionStage.Type.Channel);
		}
		if (PrimaryAction.ReadyOrChannel() || PrimaryAction.CheckStageType(ActionStage.Type.Hold)) {
			return PrimaryAction.GetTime(ActionStage.Type.Channel);
		}
		return PrimaryAction.GetTime(ActionStage.Type.Cooldown) + PrimaryAction.GetMaxTime(ActionStage.Type.Channel);
	}

	public override float AdvancedTimeToDanger() {
		// While the leap combo is in an Execute stage, its time less 0.2 s (floored at 0) competes
		// with TimeToDanger, so 0.5 becomes 0.3. Otherwise infinity leaves TimeToDanger alone.
		return Mathf.Min(TimeToDanger(), SecondaryCombo.CheckStageType(ActionStage.Type.Execute) ? Mathf.Max(0, SecondaryCombo.GetTime(ActionStage.Type.Execute) - 0.2f) : float.PositiveInfinity);
	}

	public override bool CanParry() {
		return false;
	}

	public override bool CanBeParried() {
		return false;
	}

	public override float FixedTimeToDanger() {
		return 0f;
	}

	public override int GetAIDifficulty() {
		return PearAI.GetDifficulty(AIType);
	}

	public override float DangerRange() {
		if (CurrentAction == PrimaryAction) {
			// Remaining move plus 0.5 + 2 gives the primary hit's reach.
			return primaryMoveComponent.GetRemainingMove() + primaryOffsetDist + attackLength;
		}
		// Also true when the secondaryCombo flag is set, before the action becomes current. The
		// primary move's remaining distance is still added here.
		if (CurrentAction == SecondaryCombo || secondaryCombo) {
			return primaryMoveComponent.GetRemainingMove() + secondaryComboOffsetDist + secondaryComboRadius;
		}
		if (CurrentAction == PrimaryChargedAction || CurrentAction == SecondaryChargedCombo) {
			return primaryChargedOffsetDist + sweepRadius;
		}
		// Falls back to 10000 when no listed action is running.
		return 10000f;
	}

	public override void SetAI(int difficulty) {
		AIType = PearAI.GetAIByDifficulty(difficulty);
		defaultInput = PearAI.CreateAI(this, AIType);
	}

	public override bool CanBeRanged() {
		return false;
	}

	private static float primaryTravelTime = 0.08866667f;
	private static float primaryTravelSpeed = 10.5f;
	/// <summary>
	/// C# runs static initializers in textual order, and both factors are declared above, so this
	/// is about 0.931.
	/// </summary>
	public static float primaryTravelDistance = primaryTravelTime * primaryTravelSpeed;
	private static float attackWidth = 1.66f;
	private static float attackLength = 2f;
	public static float primaryChannelTime = 0.5f;
	public static float secondaryMoveDistance = 2.5f;
	public static float secondaryMissileSpeed = 15f;
	public static float primaryComboMoveDistance = 3.125f;
	public static float secondaryComboJumpDistance = 4f;
	private static float sweepRadius = 4f;
	public static float secondaryComboRadius = 2.5f;
}

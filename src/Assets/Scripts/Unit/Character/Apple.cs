/*
 * A player- or AI-controlled unit that builds six attack and movement actions from reusable
 * components once, then tunes animation speeds on every load. The timing constants are shared by
 * the action stages, the animation speeds and the danger estimates, so changing one value shifts
 * all three together. Each Activate override starts its action at an offset along the facing
 * direction. The option methods map index 0 to player control and each later index to an
 * AppleAI.Type. The danger methods read the current stage and timers of the built actions so that
 * AI opponents can judge when and how far this unit threatens.
 */
using UnityEngine;

public class Apple : Unit, ILevelLayerOptions, IGiveAIInfo
{
    private float attackRadius = 3f;
    private float chargedAttackRadius = 4f;
    private float degs = 136;
    private float chargedDegs = 158.5f;

    public static float primaryChannelTime = 0.3f;
    private static float primaryOffsetDist = .25f;
    private static float primaryTravelTime = 0.0665f;
    private static float primaryTravelSpeed = 25f;
    private static float primaryReadyTime = .25f;
    private static float primaryAttackTime = 0.2f;
    /// <summary>
    /// Derived at class load from the two values above: 0.0665 s × 25 units/s ≈ 1.66 units.
    /// </summary>
    public static float primaryTravelDistance = primaryTravelTime * primaryTravelSpeed;
    public static float primaryComboAttackTime = .15f;
    private static float primaryComboFinishTime = .15f;
    private static float primaryChargedReadyTime = .3f;
    private static float primaryChargedAttackTime = .15f;
    private static float primaryChargedTravelSpeed = 25f;
    private static float primaryChargedTravelTime = .2f;

    private static int attackDamage = 1;
    private static float attackPush = 15f;

    public static float secondaryTravelDistance = 5f;
    public static float secondaryMoveTime = .2f;
    private static float secondaryComboOffsetDist = .66f;
    private static float secondaryComboExecuteSubTime = .125f;
    private static float secondaryComboWaitTime = .33f;
    private static float secondaryComboLength = 3f;
    private static float secondaryComboTravelSpeed = 35f;
    private static float secondaryComboTravelTime = .0875f;
    private static float secondaryChargedComboTime = .5f;

    private MoveComponent primaryForwardMoveComponent;
    private MoveComponent primaryBackMoveComponent;
    private ConditionalComponent primaryMoveComponent;
    private MoveComponent secondaryMoveComponent;
    private MoveComponent primaryChargedMoveComponent;
    private MoveComponent secondaryComboMoveComponent;

    private AppleAI.Type AIType = AppleAI.Type.Training;

    protected override void OnFirstTimeLoadForPlay()
    {
        base.OnFirstTimeLoadForPlay();
        // Primary Action
        primaryForwardMoveComponent = new MoveComponent(this, primaryTravelSpeed, primaryTravelTime, parryDuration, true, true);
        // Backs off at a third of the forward speed for the same time: about −8.33 units/s for
        // 0.0665 s, which is roughly 0.55 units.
        primaryBackMoveComponent = new MoveComponent(this, -primaryTravelSpeed / 3, primaryTravelTime, parryDuration, true, true);
        // Chooses between the back and forward moves with a predicate. The predicate checks for an
        // enemy within 1.75 units inside a π/3 angle in front of the caster, and
        // GetPrimaryMoveRange reads the chosen branch back later.
        primaryMoveComponent = new ConditionalComponent(this, primaryBackMoveComponent, primaryForwardMoveComponent,
            (caster) =>
            {
                
                return Main.instance.UnitHasEnemyInFront(caster, 1.75f, Mathf.PI / 3);
            });
        AnimationTriggerComponent walkAnimationComponent = new AnimationTriggerComponent(this, "Walk", false);
        AnimationTriggerComponent idleAnimationComponent = new AnimationTriggerComponent(this, "Idle", false, primaryTravelTime);
        // Sector of radius 3 with an angle of 136°, which is about 2.37 radians.
        SearchChannelComponent searchComponent = new SearchChannelComponent(this, new ObjectPool<Splat>("AppleAttackSplat", 5), new SectorSearchArea(attackRadius, Mathf.Deg2Rad * degs));
        SearchHoldComponent initialSearch = new SearchHoldComponent(searchComponent, false);
        // Each search component takes the previous one as its first argument, linking the hold,
        // ready and damage stages of the primary attack.
        SearchExecuteComponent secondarySearch = new SearchExecuteComponent(initialSearch, null, null, 1, false, SearchExecuteComponent.Type.Fixed);
        AnimationTriggerComponent readyAnimationComponent = new AnimationTriggerComponent(this, "Ready", true);
        SearchExecuteComponent searchExecuteComponent = new SearchExecuteComponent(
            secondarySearch,
            new ActionEffect[] { new DamageEffect(attackPush, attackDamage) },
            null, 1, true, SearchExecuteComponent.Type.Regular
            );
        // Stage times in order: 0.3 s channel, up to 1 s hold, 0.25 s ready, 0.2 s damaging swing
        // and 0.75 s cooldown. TimeToDanger depends on the ready stage being Execute index 0 and
        // the swing being index 1.
        PrimaryAction = new Action(this,
            new ActionStage(ActionStage.Type.Channel, primaryChannelTime, primaryMoveComponent, searchComponent, walkAnimationComponent, idleAnimationComponent),
            new ActionStage(ActionStage.Type.Hold, 1f, initialSearch),
            new ActionStage(ActionStage.Type.Execute, primaryReadyTime, secondarySearch, readyAnimationComponent),
            new ActionStage(ActionStage.Type.Execute, primaryAttackTime, searchExecuteComponent),
            new ActionStage(ActionStage.Type.Cooldown, .75f));
        SearchExecuteComponent comboSearch = new SearchExecuteComponent(this,
            new ObjectPool<Splat>("RectangularAttackSplat", 5),
            new RectangularSearchArea(.75f, 3f),
            new ActionEffect[] { new DamageEffect(0f, 1, DamageEffect.DamageVisualType.Squish) },
            null, 1f, 0f, true, 1, true);
        AnimationTriggerComponent slamAnimationComponent = new AnimationTriggerComponent(this, "Slam", true);
        AnimationTriggerComponent finishAnimationComponent = new AnimationTriggerComponent(this, "FinishSlam", true, primaryComboFinishTime);

        ScreenShakeComponent screenShakeComponent = new ScreenShakeComponent(new Vector3(0f, -3f, 0f));
        // A 0.15 s slam that applies a squish hit in a 0.75 by 3 rectangle, followed by a 0.15 s
        // finish that shakes the screen.
        PrimaryCombo = new Action(this,
            new ActionStage(ActionStage.Type.Execute, primaryComboAttackTime, comboSearch, slamAnimationComponent),
            new ActionStage(ActionStage.Type.Execute, primaryComboFinishTime, finishAnimationComponent, screenShakeComponent));

        primaryChargedMoveComponent = new MoveComponent(this, primaryChargedTravelSpeed, primaryChargedTravelTime);
        ActionComponent chargedReadyAnimationComponent = new AnimationTriggerComponent(this, "ChargedReady", true);
        // A wider 4-unit sector of 158.5°. The chained execute component then applies a knockup
        // hit to it.
        AttackComponent attackComponent = new SearchChannelComponent(this, new ObjectPool<Splat>("AppleKnockupSplat", 5),
            new SectorSearchArea(chargedAttackRadius, chargedDegs * Mathf.Deg2Rad), false, 1f, true, 10.75f);
        ActionComponent chargedAttackComponent = new SearchExecuteComponent(attackComponent,
            new ActionEffect[] { new DamageEffect(0f, 1, DamageEffect.DamageVisualType.Knockup) },
            null, 5, true, SearchExecuteComponent.Type.Regular
            );
        PrimaryChargedAction = new Action(this,
            new ActionStage(ActionStage.Type.Execute, primaryChargedReadyTime, attackComponent, chargedReadyAnimationComponent),
            new ActionStage(ActionStage.Type.Execute, primaryChargedAttackTime, chargedAttackComponent, primaryChargedMoveComponent, walkAnimationComponent, idleAnimationComponent));

        // Secondary Combos
        secondaryMoveComponent = new MoveComponent(this, secondaryTravelDistance / secondaryMoveTime, secondaryMoveTime);
        // Invulnerability lasts exactly as long as the roll movement.
        ActionComponent hitboxRemover = new AddInvulnerabilityComponent(this, secondaryMoveTime);
        DisablePivotsComponent disablePivotsComponent = new DisablePivotsComponent(this);
        AnimationTriggerComponent rollAnimationComponent = new AnimationTriggerComponent(this, "Roll", true);
        AnimationTriggerComponent exitRollAnimationComponent = new AnimationTriggerComponent(this, "Roll", false);
        SecondaryAction = new Action(this,
            new ActionStage(ActionStage.Type.Execute, secondaryMoveTime, secondaryMoveComponent, hitboxRemover, rollAnimationComponent, exitRollAnimationComponent, disablePivotsComponent),
            new ActionStage(ActionStage.Type.Cooldown, 5.5f));
        AttackComponent attackComponent1 = new SearchChannelComponent(this, new ObjectPool<Splat>("RectangularAttackSplat", 5),
            new RectangularSearchArea(.9f, secondaryComboLength), false);
        ActionEffect nextEffect = new PersistentMagnetEffect(1f, transform, transform, new Vector3(1f, 0f, 0f));
        ActionEffect damageEffect = new DamageEffect(0f, 1);
        // Push speed is 3 / 0.125 × 0.5 = 12 units/s along local +z. pushEffect1 below uses −12
        // units/s to pull back.
        ActionEffect pushEffect = new PersistentPushEffect(secondaryComboLength / secondaryComboExecuteSubTime * .5f, new Vector3(0f, 0f, 1f), transform);
        ActionEffect pushEffect1 = new PersistentPushEffect(-secondaryComboLength / secondaryComboExecuteSubTime * .5f, new Vector3(0f, 0f, 1f), transform);
        ActionEffect stunEffect = new StunOnFinish(.75f);
        // The stab combo chains three executes on one rectangle. The first pushes out and damages,
        // the second only holds the magnet, and the third pulls back, damages and stuns when it
        // finishes.
        SearchExecuteComponent attackComponent2 = new SearchExecuteComponent(attackComponent1,
            new ActionEffect[] { nextEffect, pushEffect, damageEffect },
            null, 1, false, SearchExecuteComponent.Type.Regular
            );
        SearchExecuteComponent attackComponent3 = new SearchExecuteComponent(attackComponent2,
            new ActionEffect[] { nextEffect },
            null, 0, false, SearchExecuteComponent.Type.Fixed
            );
        SearchExecuteComponent attackComponent4 = new SearchExecuteComponent(attackComponent3,
            new ActionEffect[] { nextEffect, pushEffect1, stunEffect, damageEffect },
            null, 0, true, SearchExecuteComponent.Type.Reverse
            );
        AnimationTriggerComponent exitAnimationComponent = new AnimationTriggerComponent(this, "Stab", true);
        secondaryComboMoveComponent = new MoveComponent(this, secondaryComboTravelSpeed, secondaryComboTravelTime);
        // Stage times are a 0.33 s wind-up, a 0.125 s thrust, a 0.33 s hold and a 0.125 s retract.
        // The same constants drive the Stab animation speeds in OnLoadForPlay.
        SecondaryCombo = new Action(this,
            new ActionStage(ActionStage.Type.Execute, secondaryComboWaitTime, attackComponent1, exitAnimationComponent),
            new ActionStage(ActionStage.Type.Execute, secondaryComboExecuteSubTime, attackComponent2, secondaryComboMoveComponent, walkAnimationComponent, idleAnimationComponent),
            new ActionStage(ActionStage.Type.Execute, secondaryComboWaitTime, attackComponent3),
            new ActionStage(ActionStage.Type.Execute, secondaryComboExecuteSubTime, attackComponent4));

        // A 2 by 6 rectangle that pushes along the action facing with force 23 and deals no
        // damage.
        SearchExecuteComponent windmillSearchUnit = new SearchExecuteComponent(this,
            new ObjectPool<Splat>("RectangularAttackSplat", 5),
            new RectangularSearchArea(2f, 3f * 2),
            new ActionEffect[] { new DamageEffect(new DamageEffect.Push(23f, DamageEffect.PushType.ActionFacing), 0, DamageEffect.DamageVisualType.None, false) },
            null, 1f, 0f, true, 3, true);
        AnimationTriggerComponent windmillAnimationComponent = new AnimationTriggerComponent(this, "Windmill", true);
        SecondaryChargedCombo = new Action(this,
            new ActionStage(ActionStage.Type.Execute, secondaryChargedComboTime, windmillSearchUnit, windmillAnimationComponent));

        // These flags opt this unit into the combo and charged-combo follow-ups that the base
        // class checks.
        usePrimaryCombo = true;
        useSecondaryCombo = true;
        useSecondaryChargedCombo = true;
    }

    protected override void OnLoadForPlay()
    {
        // The AI is rebuilt on every load, so an AIType changed through ApplyOption or SetAI takes
        // effect the next time play starts.
        defaultInput = AppleAI.CreateAI(this, AIType);
        base.OnLoadForPlay();
        animations.SetAnimationTime("GuardSpeed", parryDuration, true);
        // The guard animation fills the parry window and the channel animation fills the rest of
        // the 0.3 s channel, so the two together match the channel stage.
        animations.SetAnimationTime("ChannelSpeed", primaryChannelTime - parryDuration, true);
        animations.SetAnimationTime("ReadySpeed", primaryReadyTime, true);
        animations.SetAnimationTime("AttackSpeed", primaryAttackTime, true);
        animations.SetAnimationTime("RollSpeed", secondaryMoveTime, true);
        // RollSpeed is set for both variants, matching the entering and exiting Roll triggers of
        // the roll action.
        animations.SetAnimationTime("RollSpeed", secondaryMoveTime, false);
        animations.SetAnimationTime("StabChannelSpeed", secondaryComboWaitTime, true);
        animations.SetAnimationTime("StabOutSpeed", secondaryComboExecuteSubTime, true);
        animations.SetAnimationTime("StabStaySpeed", secondaryComboWaitTime, true);
        animations.SetAnimationTime("StabInSpeed", secondaryComboExecuteSubTime, true);
        animations.SetAnimationTime("SlamSpeed", primaryComboAttackTime, true);
        animations.SetAnimationTime("ChargedReadySpeed", primaryChargedReadyTime, true);
        animations.SetAnimationTime("ChargedAttackSpeed", primaryChargedAttackTime, true);
        animations.SetAnimationTime("WindmillSpeed", secondaryChargedComboTime, true);
    }

    protected override void ActivatePrimaryAction()
    {
        base.ActivatePrimaryAction();
        // The facing is the normalized vector from the unit's position, flattened to y = 0, toward
        // the input target. The attack then starts 0.25 units along it.
        Vector3 actionFacing = (CurrentInput.GetActionTarget() - new Vector3(transform.position.x, 0, transform.position.z)).normalized;
        PrimaryAction.Activate(actionFacing * primaryOffsetDist, actionFacing);
    }

    protected override void ActivatePrimaryCombo()
    {
        base.ActivatePrimaryCombo();
        // Follow-up actions reuse the facing stored by the base class instead of reading input
        // again, so a combo keeps the direction of the attack it continues.
        PrimaryCombo.Activate(this.actionFacing * primaryOffsetDist, this.actionFacing);
    }

    protected override void ActivatePrimaryChargedAction()
    {
        base.ActivatePrimaryChargedAction();
        PrimaryChargedAction.Activate(this.actionFacing * primaryOffsetDist, this.actionFacing);
    }

    protected override void ActivateSecondaryAction()
    {
        base.ActivateSecondaryAction();
        Vector3 actionFacing = (CurrentInput.GetActionTarget() - new Vector3(transform.position.x, 0, transform.position.z)).normalized;
        SecondaryAction.Activate(transform.position, actionFacing);
    }

    protected override void ActivateSecondaryCombo()
    {
        base.ActivateSecondaryCombo();
        SecondaryCombo.Activate(actionFacing * secondaryComboOffsetDist, actionFacing);
    }

    protected override void ActivateSecondaryChargedCombo()
    {
        base.ActivateSecondaryChargedCombo();
        // Starts half a unit behind the unit along its facing.
        SecondaryChargedCombo.Activate(actionFacing * -.5f, actionFacing);
    }

    public string[] GetOptions()
    {
        // Option 0 is always "Player", and enum names follow from index 1. The +1 and −1 shifts
        // below assume the AppleAI.Type values start at 0 and are consecutive in declaration
        // order.
        string[] aiTypes = System.Enum.GetNames(typeof(AppleAI.Type));
        string[] options = new string[aiTypes.Length + 1];
        options[0] = "Player";
        for (int i = 0; i < aiTypes.Length; i++)
        {
            options[i + 1] = aiTypes[i];
        }

        return options;
    }

    public int GetCurrentOption()
    {
        if (isPlayer)
        {
            return 0;
        } else
        {
            return ((int)AIType) + 1;
        }
    }

    public void ApplyOption(int option)
    {
        if (option == 0)
        {
            isPlayer = true;
        } else
        {
            isPlayer = false;
            AIType = (AppleAI.Type)(option - 1);
        }
    }

    public override float TimeToDanger()
    {
        if (PrimaryAction.ReadyOrChannel())
        {
            // During ready or channel, the estimate adds the channel timer to the 0.25 s ready
            // time.
            return PrimaryAction.GetTime(ActionStage.Type.Channel) + primaryReadyTime;
        }
        else if (PrimaryAction.CheckStageType(ActionStage.Type.Hold))
        {
            // In hold, the result is the ready time minus the difference between the hold's
            // maximum and its timer, and it is clamped so it never goes below 0.
            return Mathf.Max(0, primaryReadyTime - (PrimaryAction.GetMaxTime(ActionStage.Type.Hold) - PrimaryAction.GetTime(ActionStage.Type.Hold)));
        }
        else if (PrimaryAction.CheckStageType(ActionStage.Type.Execute))
        {
            // Execute index 0 is the ready stage. A later index means the damaging swing is
            // running, so danger is immediate.
            if (PrimaryAction.GetStageIndexWithinType() != 0)
            {
                return 0;
            } else
            {
                return PrimaryAction.GetTime(ActionStage.Type.Execute, 0);
            }
        }
        else
        {
            // In cooldown, the estimate adds the cooldown timer, the full channel length and the
            // ready time.
            return PrimaryAction.GetTime(ActionStage.Type.Cooldown) + PrimaryAction.GetMaxTime(ActionStage.Type.Channel) + primaryReadyTime;
        }
    }

    public override float AdvancedTimeToDanger()
    {
        // A pending or running primary combo overrides everything else. Otherwise the result is
        // the soonest of the basic attack, the stab combo and the charged attack, and an idle
        // action gives infinity so it never wins the minimum.
        if (primaryCombo || PrimaryCombo.CheckStageType(ActionStage.Type.Execute))
        {
            return SecondaryAction.GetTime(ActionStage.Type.Execute) + PrimaryCombo.GetTime(ActionStage.Type.Execute, 0);
        }
        return Mathf.Min(TimeToDanger(),
            SecondaryCombo.CheckStageType(ActionStage.Type.Execute) ? (SecondaryCombo.GetStageIndexWithinType() > 0 ? 0 : SecondaryCombo.GetTime(ActionStage.Type.Execute, 0)) : float.PositiveInfinity,
            PrimaryChargedAction.CheckStageType(ActionStage.Type.Execute) ? (PrimaryChargedAction.GetStageIndexWithinType() > 0 ? 0 : PrimaryChargedAction.GetTime(ActionStage.Type.Execute, 0)) : float.PositiveInfinity);
    }

    public override float FixedTimeToDanger()
    {
        return primaryReadyTime;
    }

    public override bool CanParry()
    {
        // Parry is possible while the primary is ready, or during the channel once its maximum
        // minus its timer is under parryDuration.
        return PrimaryAction.Ready() || (PrimaryAction.CheckStageType(ActionStage.Type.Channel) && PrimaryAction.GetMaxTime(ActionStage.Type.Channel) - PrimaryAction.GetTime(ActionStage.Type.Channel) < parryDuration);
    }

    public override bool CanBeParried()
    {
        return true;
    }

    public override int GetAIDifficulty()
    {
        return AppleAI.GetDifficulty(AIType);
    }

    public override void SetAI(int difficulty)
    {
        AIType = AppleAI.GetAIByDifficulty(difficulty);
        defaultInput = AppleAI.CreateAI(this, AIType);
    }

    public override float DangerRange()
    {
        if (CurrentAction == PrimaryAction)
        {
            // Reach is the remaining movement plus the start offset plus the hit radius. For
            // example, a charged attack with 1 unit of movement left gives 1 + 0.25 + 4 = 5.25.
            return GetPrimaryMoveRange() + primaryOffsetDist + attackRadius;
        }
        else if (CurrentAction == PrimaryCombo || primaryCombo)
        {
            return secondaryMoveComponent.GetRemainingMove() + primaryOffsetDist + attackRadius;
        }
        else if (CurrentAction == PrimaryChargedAction)
        {
            return primaryChargedMoveComponent.GetRemainingMove() + primaryOffsetDist + chargedAttackRadius;
        }
        else if (CurrentAction == SecondaryCombo)
        {
            return secondaryComboMoveComponent.GetRemainingMove() + secondaryComboOffsetDist + secondaryComboLength;
        }
        else
        {
            // With no tracked action running, 10000 is returned as an effectively unlimited range.
            return 10000f;
        }
    }

    private float GetPrimaryMoveRange()
    {
        // Uses whichever move the conditional component currently runs. The back move's remaining
        // distance is negated before it is returned.
        if (primaryMoveComponent.GetActiveComponent() == primaryForwardMoveComponent)
        {
            return primaryForwardMoveComponent.GetRemainingMove();
        } else
        {
            return -primaryBackMoveComponent.GetRemainingMove();
        }
    }

    public override bool CanBeRanged()
    {
        return false;
    }
}

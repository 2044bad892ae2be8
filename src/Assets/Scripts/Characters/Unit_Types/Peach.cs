/*
 * Builds the Peach unit's actions once, on its first load for play. It also wires the AI-facing
 * queries that read those actions' live stage state. The actions are a channelled asparagus
 * strike, a lunging charged version of it, a flip combo that captures whoever hits Peach and then
 * slams them, a missile combo, a shove and a sweep. Each later load for play recreates the AI
 * input and fits animation speeds to the stage durations. The Activate overrides pick a direction
 * and offset. The level menu maps index 0 to player control and each later index to one AI type.
 */
using UnityEngine;

/**
* The peach unit class
*/
public class Peach : Unit, ILevelLayerOptions, IGiveAIInfo
{
    // The time it takes for Peach to channel its primary attack
    public static float primaryChannelTime = 0.4f;
    /// <summary>
    /// Negative, so the channel step goes backwards: the hole check below tests the point one unit
    /// behind actionFacing, and the move speed is -1 / 0.075 ≈ -13.3.
    /// </summary>
    public static float primaryMoveDistance = -1f;
    private static float primaryMoveTime = 0.075f;
    // The length of the Peach's primary attack
    public static float primaryLength = 4.5f;
    private static float primaryReadyTime = 0.33f;
    private static float primaryExecuteTime = 0.125f;
    private static float primaryOffsetDist = 0.5f;
    private static float primaryCooldown = 0.8f;

    /// <summary>
    /// Static initializers run in textual order, so primaryLength must stay above this line; here
    /// 4.5 + 1.5 = 6.
    /// </summary>
    public static float AIPrimaryRange = primaryLength + 1.5f;

    private static float primaryComboReadyTime = 0.25f;
    private static float primaryComboSwingTime = 0.25f;
    private static float primaryComboSlamTime = 0.15f;
    private static float primaryComboSlamRadius = 2;
    private static float primaryComboOffsetDist = -2.66f;

    private static float secondaryComboChannelTime = 0.25f;
    private static float secondaryComboAttackTime = 0.15f;
    /// <summary>
    /// 4.5 + 2 = 6.5; it sets both the missile telegraph length and the missile's travel distance.
    /// </summary>
    private static float secondaryComboLength = primaryLength + 2;

    private static float primaryChargedMoveDistance = 3.5f;
    /// <summary>
    /// 6 + 3.5 = 9.5, the primary reach plus the charged lunge.
    /// </summary>
    public static float AIPrimaryChargedRange = AIPrimaryRange + primaryChargedMoveDistance;

    private static float secondaryAttackLength = 3.5f;
    private static float secondaryAttackWidth = 1.5f;
    private static float secondaryAttackTime = 0.1f;
    private static float secondaryCooldown = 5;

    public static float AISecondaryRange = secondaryAttackLength;

    /// <summary>
    /// 0.1 + 0.25 / 2 = 0.225.
    /// </summary>
    public static float AIPrimaryComboLeadTime = secondaryAttackTime + primaryComboReadyTime / 2;

    private static float secondaryChargedReadyTime = 0.25f;
    private static float secondaryChargedAttackTime = 0.25f;

    [SerializeField]
    private Transform asparagusMissileTransform;
    [SerializeField]
    private Transform asparagusTipTransform;

    private static float asparagusWidth = 0.625f;

    /// <summary>
    /// Set by ApplyOption or SetAI; until then it holds the enum's zero value.
    /// </summary>
    private PeachAI.Type AIType;

    /// <summary>
    /// These three are kept as fields so DangerRange can ask how much movement is left.
    /// </summary>
    private MoveComponent primaryMoveComponent;
    private ConditionalComponent primaryConditionalMoveComp;
    private MoveComponent primaryChargedMoveComponent;

    /// <summary>
    /// The base setup runs first; then every action and its components are built, some of them
    /// shared between actions.
    /// </summary>
    protected override void OnFirstTimeLoadForPlay() {
        base.OnFirstTimeLoadForPlay();

        // Setup the Peach's primary action
        primaryMoveComponent = new MoveComponent(this, primaryMoveDistance / primaryMoveTime,
                primaryMoveTime, parryDuration);
        // Each use picks the backstep when the predicate holds and the empty ActionComponent
        // otherwise; GetPrimaryMoveRange relies on this choice.
        primaryConditionalMoveComp = new ConditionalComponent(this, primaryMoveComponent,
                new ActionComponent(), (Unit caster) => {
                        // Point one unit behind the facing, tested with the collider radius so the
                        // step never goes across a hole.
                        Vector3 targetPosition = this.Get2DPosition() + actionFacing * primaryMoveDistance;
                        return Pathing.DirectPathHasNoHoles(this.Get2DPosition(), targetPosition, GetCollisionAgent().GetColliderRadius());
                    });
        // Telegraphs a 0.625-wide, 4.5-long rectangle, drawn from a pool of five splats.
        SearchChannelComponent primaryChanneling = new SearchChannelComponent(this,
                new ObjectPool<Splat>("RectangularAttackSplatFull", 5),
                new RectangularSearchArea(asparagusWidth, primaryLength));
        // Hold, ready and execute are each built on the previous search component, so all four
        // stages act on one chained search.
        SearchHoldComponent primaryHolding = new SearchHoldComponent(primaryChanneling);
        SearchExecuteComponent primaryReady = new SearchExecuteComponent(primaryHolding, null, null, 1, false,
            SearchExecuteComponent.Type.Fixed);
        // Only the last link deals damage, pushing 10 along the action facing.
        SearchExecuteComponent primaryExecuting = new SearchExecuteComponent(primaryReady,
            new ActionEffect[] { new DamageEffect(new DamageEffect.Push(10, DamageEffect.PushType.ActionFacing)) });
        AnimationTriggerComponent walkAnimation = new AnimationTriggerComponent(this,
            "Walk", false, parryDuration);
        AnimationTriggerComponent idleAnimation = new AnimationTriggerComponent(this,
            "Idle", false, primaryMoveTime + parryDuration);
        AnimationTriggerComponent readyAnimation = new AnimationTriggerComponent(this,
            "Ready");

        // Stage order matters to TimeToDanger: Channel 0.4, Hold 1, two Execute stages (ready 0.33
        // at index 0, strike 0.125 at index 1), Cooldown 0.8.
        PrimaryAction = new Action(this, new ActionStage[] {
            new ActionStage(ActionStage.Type.Channel, primaryChannelTime, primaryChanneling, primaryConditionalMoveComp,
                walkAnimation, idleAnimation),
            new ActionStage(ActionStage.Type.Hold, 1, primaryHolding),
            new ActionStage(ActionStage.Type.Execute, primaryReadyTime, primaryReady, readyAnimation),
            new ActionStage(ActionStage.Type.Execute, primaryExecuteTime, primaryExecuting),
            new ActionStage(ActionStage.Type.Cooldown, primaryCooldown)
        });

        // 3.5 / 0.125 = 28 per second over the 0.125 strike, a 3.5 lunge.
        primaryChargedMoveComponent = new MoveComponent(this,
            primaryChargedMoveDistance / primaryExecuteTime, primaryExecuteTime, 0.0f);

        // Reuses the primary's ready and strike components and animation, skipping channel, hold
        // and cooldown; the lunge runs during the strike.
        PrimaryChargedAction = new Action(this, new ActionStage[] {
            new ActionStage(ActionStage.Type.Execute, primaryReadyTime, primaryReady, readyAnimation),
            new ActionStage(ActionStage.Type.Execute, primaryExecuteTime, primaryExecuting, primaryChargedMoveComponent)
        });
        
        ActionEffect multiHit = new LerpToTransformEffect(asparagusTipTransform, 0.05f);
        ActionEffect slamHit = new DamageEffect(default(DamageEffect.Push), 2, DamageEffect.DamageVisualType.Squish, true);

        // Its targets come only from the damage response below; both effects are applied to them.
        ExecuteOnTargetsComponent primaryComboExecute = new ExecuteOnTargetsComponent(this, new ActionEffect[] { multiHit, slamHit });
        AdvanceStageTrigger primaryComboSkipStageOnResponse = new AdvanceStageTrigger(this, true, 1);
        TargetTracker slamTargetTracker = new TargetTracker();

        // Returns false for a hit that has a caster, after recording that caster as a flip target
        // and a slam target and firing the stage trigger; hits without a caster return true and
        // record nothing.
        DamageResponse primaryComboResponse = new DelegateBasedDamageResponse(
            (int damage, Action castingAction, Unit caster, IParryable parryable, Vector3 velocity, DamageEffect.DamageVisualType damageType) => {
                if (caster != null) {
                    primaryComboExecute.AddTarget(caster);
                    primaryComboSkipStageOnResponse.Trigger();
                    slamTargetTracker.AddTarget(caster);
                    return false;
                }
                return true;
            }
        );

        // Placed in the first combo stage, so only hits taken during the 0.25 ready window are
        // captured.
        ActionComponent primaryComboResponseComponent = new GainDamageResponseComponent(this, primaryComboResponse);

        // The predicate lets this trigger fire only when no target was captured.
        AdvanceStageTrigger primaryComboSkipTrigger = new AdvanceStageTrigger(this, true, 2, (Unit U) => {
            return !primaryComboExecute.HasTarget();
        });

        // Fires at the start of the swing stage, the first point at which the capture window is
        // over.
        ActionComponent primaryComboSkipOnResponse = new TriggerComponent(TriggerComponent.Type.Start, primaryComboSkipTrigger);

        SearchChannelComponent primaryComboSlamChannel = new SearchChannelComponent(this,
             new ObjectPool<Splat>("PearLeapAttackSplat", 5),
             new CircularSearchArea(primaryComboSlamRadius), false);

        // Searches the radius-2 circle but passes slamTargetTracker, which holds the captured
        // attackers; hits push 10 radially with a knockup visual.
        SearchExecuteComponent primaryComboSlam = new SearchExecuteComponent(primaryComboSlamChannel,
           new ActionEffect[] { new DamageEffect(new DamageEffect.Push(10, DamageEffect.PushType.Radial), damageType : DamageEffect.DamageVisualType.Knockup) },
           slamTargetTracker, 1, true, SearchExecuteComponent.Type.Fixed);
        
        AnimationTriggerComponent primaryComboAttackAnimation = new AnimationTriggerComponent(this, "Flip");
        AnimationTriggerComponent primaryComboSkipAnimation = new AnimationTriggerComponent(this, "FlipSkip");

        // Shakes the camera downward by 7 at the slam's start, but only when someone was caught.
        TriggerComponent shakeOnSwingIfTarget = new TriggerComponent(TriggerComponent.Type.Start,
            new DelegateTrigger(delegate
            {
                if (primaryComboExecute.HasTarget())
                {
                    CameraShake.instance.AddForce(new Vector3(0, -7, 0));
                }
            })
        );

        // On a miss, the flip animation is cut short when the swing stage starts.
        TriggerComponent stopAnimationOnSwingIfMiss = new TriggerComponent(TriggerComponent.Type.Start, 
            new DelegateTrigger(delegate {
                if (!primaryComboExecute.HasTarget()) {
                    animations.SetTrigger("EndFlipEarly");
                }
            })
        );
        
        // Stages: capture 0.25, swing 0.25, slam 0.15; the animation speeds in OnLoadForPlay use
        // the same three times.
        PrimaryCombo = new Action(this, new ActionStage[] {
            new ActionStage(ActionStage.Type.Execute, primaryComboReadyTime,
                primaryComboResponseComponent, primaryComboAttackAnimation),
            new ActionStage(ActionStage.Type.Execute, primaryComboSwingTime,
                stopAnimationOnSwingIfMiss, primaryComboSkipAnimation, primaryComboExecute, primaryComboSlamChannel, primaryComboSkipOnResponse),
            new ActionStage(ActionStage.Type.Execute, primaryComboSlamTime,
                primaryComboSlam, shakeOnSwingIfTarget)
        });

        AnimationTriggerComponent channelAnimation = new AnimationTriggerComponent(this, "ChargedChannel");

        // Telegraphs the 6.5-long lane that the missile then flies down.
        SearchExecuteComponent secondaryComboChanneling = new SearchExecuteComponent(this, 
           new ObjectPool<Splat>("RectangularAttackSplat", 5),
           new RectangularSearchArea(asparagusWidth, secondaryComboLength),
           null, null, 1f, 0f, true, 3, true, SearchExecuteComponent.Type.Fixed);

        MissileComponent missile = new EffectBasedMissileComponent(
            new DamageEffect(new DamageEffect.Push(10, DamageEffect.PushType.ActionFacing)));
        // Launches from asparagusMissileTransform at speed 25 over secondaryComboLength, matching
        // the telegraph.
        LaunchMissileComponent asparagusLaunch = new LaunchMissileComponent(this,
            new ObjectPool<Missile>("AsparagusMissile", 5), new MissileComponent[] { missile }, speed : 25,
            distance : secondaryComboLength, launchTransform : asparagusMissileTransform);

        SecondaryCombo = new Action(this, new ActionStage[] {
            new ActionStage(ActionStage.Type.Execute, secondaryComboChannelTime, 
                secondaryComboChanneling, channelAnimation),
            new ActionStage(ActionStage.Type.Execute, secondaryComboAttackTime, asparagusLaunch),
        });

        //Setup the Peach's secondary action
        ActionEffect secondaryPush = new DamageEffect(new DamageEffect.Push(14, DamageEffect.PushType.ActionFacing), 0);
        // Fires an AdvanceStageTrigger when this effect lands, so a connecting shove drives the
        // action forward.
        ActionEffect skipOnHit = new TriggerEffect(TriggerEffect.Type.Impact,
            new AdvanceStageTrigger(this, true, 1));

        // A 1.5-wide, 3.5-long area pushes 14 along the facing; the DamageEffect passes 0 as its
        // second argument.
        SearchExecuteComponent secondaryAttack = new SearchExecuteComponent(this,
            new ObjectPool<Splat>("RectangularAttackSplat", 5),
            new RectangularSearchArea(secondaryAttackWidth, secondaryAttackLength),
            new ActionEffect[] { secondaryPush, skipOnHit }, null, 1f, 0f, false, 1, true, SearchExecuteComponent.Type.Regular);
        // (3.5 - 0.5) / 0.1 = 30 per second; over 0.1 that gives 3, half a unit short of the shove
        // length.
        MoveComponent secondaryMove = new MoveComponent(this, 
		    (secondaryAttackLength - 0.5f) / secondaryAttackTime, secondaryAttackTime, 0.0f);
        AnimationTriggerComponent secondaryAnimation = new AnimationTriggerComponent(
            this, "Shove");

        // A 0.1 shove, then a 5 cooldown.
        SecondaryAction = new Action(this, new ActionStage[] {
            new ActionStage(ActionStage.Type.Execute, secondaryAttackTime,
                secondaryAttack, secondaryMove, secondaryAnimation),
            new ActionStage(ActionStage.Type.Cooldown, secondaryCooldown),
        });

        // Setup the Peach's secondary charged combo action
        SearchChannelComponent sweepChanneling = new SearchChannelComponent(this,
                new ObjectPool<Splat>("PearSweepSplat", 5),
                new SectorSearchArea(primaryLength + 0.5f, Mathf.PI));
        // Pushes 13 radially; the sweep sector has radius 5 and an angle of PI radians.
        ActionEffect sweepPush = new DamageEffect(new DamageEffect.Push(13f, DamageEffect.PushType.Radial));
        SearchExecuteComponent sweepAttack = new SearchExecuteComponent(sweepChanneling, new ActionEffect[] { sweepPush });
        AnimationTriggerComponent sweepAnimation = new AnimationTriggerComponent(this, "Sweep");

        // 0.25 ready, then a 0.25 sweep; these times also set SweepReadySpeed and SweepSpeed.
        SecondaryChargedCombo = new Action(this, new ActionStage[] {
            new ActionStage(ActionStage.Type.Execute, secondaryChargedReadyTime, sweepChanneling, sweepAnimation),
            new ActionStage(ActionStage.Type.Execute, secondaryChargedAttackTime, sweepAttack)
        });

        // All three combos are enabled here, once per unit.
        useSecondaryCombo = true;
        usePrimaryCombo = true;
        useSecondaryChargedCombo = true;
    }

    /// <summary>
    /// Runs on every load for play; the AI input is rebuilt from AIType before the base load runs.
    /// </summary>
    protected override void OnLoadForPlay() {
        defaultInput = PeachAI.CreateAI(this, AIType);
            
        base.OnLoadForPlay();

        animations.SetAnimationTime("GuardSpeed", parryDuration);
        // The guard takes parryDuration, so the channel animation gets what is left: the two
        // together equal primaryChannelTime.
        animations.SetAnimationTime("ChannelSpeed", primaryChannelTime - parryDuration);
        animations.SetAnimationTime("ReadySpeed", primaryReadyTime);
        animations.SetAnimationTime("AttackSpeed", primaryExecuteTime);
        animations.SetAnimationTime("ShoveSpeed", secondaryAttackTime);
        animations.SetAnimationTime("SweepReadySpeed", secondaryChargedReadyTime);
        animations.SetAnimationTime("SweepSpeed", secondaryChargedAttackTime);
        animations.SetAnimationTime("ChargedChannelSpeed", secondaryComboChannelTime);
        animations.SetAnimationTime("ChargedAttackSpeed", secondaryComboAttackTime);
        // The three flip speeds match the combo's three stage durations.
        animations.SetAnimationTime("StartFlipSpeed", primaryComboReadyTime);
        animations.SetAnimationTime("FlipSpeed", primaryComboSwingTime);
        animations.SetAnimationTime("FlipDownSpeed", primaryComboSlamTime);
    }

    protected override void ActivatePrimaryAction() {
        base.ActivatePrimaryAction();
        // The unit position has its y dropped before subtracting; if the target sits on the unit,
        // Unity's normalized returns a zero vector, so both the offset and the direction are zero.
        Vector3 dir =  (CurrentInput.GetActionTarget() - new Vector3(transform.position.x, 0, transform.position.z)).normalized;
        // The action is placed 0.5 ahead along the aimed direction.
        PrimaryAction.Activate(dir * primaryOffsetDist, dir);
    }

    protected override void ActivatePrimaryCombo()
    {
        base.ActivatePrimaryCombo();
        // The offset is -2.66, so the flip is placed 2.66 behind the facing.
        PrimaryCombo.Activate(actionFacing * primaryComboOffsetDist, actionFacing);
    }

    protected override void ActivatePrimaryChargedAction()
    {
        base.ActivatePrimaryChargedAction();
        PrimaryChargedAction.Activate(actionFacing * primaryOffsetDist, actionFacing);
    }

    protected override void ActivateSecondaryAction()
    {
        base.ActivateSecondaryAction();
        Vector3 dir = (CurrentInput.GetActionTarget() - new Vector3(transform.position.x, 0, transform.position.z)).normalized;
        // Aimed like the primary; it also uses the 0.5 primary offset.
        SecondaryAction.Activate(dir * primaryOffsetDist, dir);
    }

    protected override void ActivateSecondaryCombo()
    {
        base.ActivateSecondaryCombo();
        SecondaryCombo.Activate(actionFacing * primaryOffsetDist, actionFacing);
    }

    protected override void ActivateSecondaryChargedCombo() {
        base.ActivateSecondaryChargedCombo();
        // The facing is rotated -60 degrees about the vertical axis, and the sweep is placed 0.5
        // along that rotated direction.
        Vector3 dir = Quaternion.Euler(0, -60, 0) * actionFacing;
        SecondaryChargedCombo.Activate(dir * primaryOffsetDist, dir);
    }

    #region LevelLayerMenu

    public string[] GetOptions()
    {
        // Index 0 is Player and each later index is one enum name; the +1 and -1 casts below
        // depend on the enum values running 0, 1, 2 in this order.
        string[] aiNames = System.Enum.GetNames(typeof(PeachAI.Type));
        string[] options = new string[aiNames.Length + 1];
        options[0] = "Player";
        for (int i = 0; i < aiNames.Length; i++)
        {
            options[i + 1] = aiNames[i];
        }
        return options;
    }

    public int GetCurrentOption()
    {
        if (isPlayer)
        {
            return 0;
        }
        // For example, AI value 2 maps to menu index 3.
        return (int)AIType + 1;
    }

    /// <summary>
    /// isPlayer ends true only for option 0; any other option becomes AI type option - 1.
    /// </summary>
    public void ApplyOption(int option)
    {
        isPlayer = true;
        if (option == 0)
        {
            //already set it to player above
            isPlayer = true;
        }
        else
        {
            isPlayer = false;
            AIType = (PeachAI.Type)(option - 1);
        }
    }
    #endregion

    #region IGiveAIInfo

    /// <summary>
    /// Estimates how long until the primary strike lands, from the primary action's current stage.
    /// </summary>
    public override float TimeToDanger() {
        if (PrimaryAction.ReadyOrChannel()) {
            // The remaining channel time plus the 0.33 ready stage.
            return PrimaryAction.GetTime(ActionStage.Type.Channel) + primaryReadyTime;
        }
        else if (PrimaryAction.CheckStageType(ActionStage.Type.Hold))
        {
            // With hold max 1 and GetTime 0.9 this gives 0.33 - 0.1 = 0.23, and it is clamped to 0
            // once GetTime reaches 0.67.
            return Mathf.Max(0, primaryReadyTime - 
                (PrimaryAction.GetMaxTime(ActionStage.Type.Hold) - PrimaryAction.GetTime(ActionStage.Type.Hold)));
        }
        else if (PrimaryAction.CheckStageType(ActionStage.Type.Execute))
        {
            // Execute index 0 is the ready stage, so its own time is what remains; index 1 is the
            // strike itself, so danger is now.
            if (PrimaryAction.GetStageIndexWithinType() == 0) {
                return PrimaryAction.GetTime(ActionStage.Type.Execute, 0);
            }
            else
            {
                return 0;
            }
        }
        else {
            // Every other case adds the cooldown time to a full 0.4 channel and the 0.33 ready, so
            // a cooldown time of 0.5 gives 1.23.
            return PrimaryAction.GetTime(ActionStage.Type.Cooldown)
                + PrimaryAction.GetMaxTime(ActionStage.Type.Channel) + primaryReadyTime;
        }
    }

    public override float AdvancedTimeToDanger()
    {
        return TimeToDanger();
    }

    public override float FixedTimeToDanger()
    {
        // The strike always follows the ready stage by exactly primaryReadyTime.
        return primaryReadyTime;
    }

    public override bool CanParry()
    {
        // True when the primary is ready, or in its channel with max time minus current time below
        // parryDuration.
        return PrimaryAction.Ready() ||
            (PrimaryAction.CheckStageType(ActionStage.Type.Channel)
                && (PrimaryAction.GetMaxTime(ActionStage.Type.Channel) - PrimaryAction.GetTime(ActionStage.Type.Channel) < parryDuration));
    }

    public override bool CanBeParried() {
        return true;
    }

    public override int GetAIDifficulty()
    {
        return PeachAI.GetDifficulty(AIType);
    }

    public override void SetAI(int difficulty)
    {
        AIType = PeachAI.GetAIByDifficulty(difficulty);
        // The input is rebuilt at once, so the new difficulty applies without waiting for a
        // reload.
        defaultInput = PeachAI.CreateAI(this, AIType);
    }

    /// <summary>
    /// The reach of whichever action is running; any other action, or none, returns 10000.
    /// </summary>
    public override float DangerRange() {
        if (CurrentAction == this.PrimaryAction) {
            // The remaining backstep, the 0.5 offset and the 4.5 length.
            return GetPrimaryMoveRange() + primaryOffsetDist + primaryLength;
        }
        else if (CurrentAction == this.PrimaryChargedAction) {
            return primaryChargedMoveComponent.GetRemainingMove() + primaryOffsetDist + primaryLength;
        }
        else if (CurrentAction == this.SecondaryCombo) {
            // 0.5 + 6.5 = 7.
            return primaryOffsetDist + secondaryComboLength;
        }
        else if (CurrentAction == this.SecondaryChargedCombo) {
            // Uses primaryLength, not the 5 radius of the sweep sector.
            return primaryLength;
        }
        else {
            return 10000f;
        }
    }

    private float GetPrimaryMoveRange() {
        // Counts movement only when the hole check chose the backstep, and 0 when it chose the
        // empty component.
        if (primaryConditionalMoveComp.GetActiveComponent() == primaryMoveComponent) {
            return primaryMoveComponent.GetRemainingMove();
        }
        else {
            return 0;
        }
    }

    public override bool CanBeRanged()
    {
        return true;
    }
    #endregion
}

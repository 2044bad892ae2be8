using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/**
 * A unit is a moving object that is commonly controlled by human or AI inputs, though the fall mechanic is still relatively general
 * as a default. Units have health, a current state ("CurrentAction" and a stun state), and come with pivots that track a target and
 * are animated to match the unit's movements. Pivots are used as opposed to pure AI animations so that unique abilities don't need
 * their own AI animations to be spawned in.
 * 
 * Units come with two actions that serve as their primary and secondary attacks. They also come with associated combos, which are
 * indended to allow for more action variety without piling on dozens of copies of the same actions. CanCombo(), CanPrimaryCombo(),
 * CanSecondaryCombo(), and CanSecondaryChargedCombo() return the various conditions under which a unit is able to combo.
 * 
 * The main unit tags that can be applied are Primary/Secondary/PrimaryCharged/SecondaryCharged, usePrimary/SecondaryCombo, 
 * CanBeRolled, CanBeRanged, and CanParry. Primary/Secondary is pretty self-explanatory. Primary/SecondaryCharged is actually 
 * unsupported by the combo system, but are specifically for charged actions such as Derpy's flight. usePrimary/SecondaryCombo 
 * lets the unit use the combos based on their last action. CanBeRolled/Ranged are pretty self explanatory, c CanParry determines 
 * if this unit can parry, and by extension if this unit's attacks are parryable.
 */
public abstract class Unit : LevelLayerObject, IParryable, IHaveCollisionAgent, IGiveAIInfo, IGet2DPosition, IActionEffectSource
{
    private static readonly float stunDamageDuration = 0.75f;
    private static readonly float stunRecoveryDuration = 0.5f;

    [SerializeField] private int maxHealth = 1;
    [SerializeField] private float mass = 1;
    [SerializeField] private float aggroRadius = 10;
    [SerializeField] public float speed; //current speed
    private float baseSpeed; //set during initialization, records your base speed
    private float AISpeedRatio = 1;
    private int health;
    [SerializeField] private HPBar hpBar;
    private bool aggroed;
    public Action PrimaryAction { get; protected set; } //NEVER make any assumptions about these being non-null!
    public Action SecondaryAction { get; protected set; }
    private Action lastAction; //ONLY the dedicated action tags count
    public Action PrimaryCombo { get; protected set; }
    public Action SecondaryCombo { get; protected set; }
    public Action PrimaryChargedAction { get; protected set; }
    public Action SecondaryChargedCombo { get; protected set; }
    public Action CurrentAction { get; protected set; } //null when not doing anything
    protected InputSource CurrentInput { get; private set; }
    private Timer lastActionTimer = new Timer(0.2f, 0);


    protected InputSource defaultInput = new DummyInput(); //default input, ideally an AI
    private Timer stunRecoveryTimer;
    private Timer parryTimer;


    public bool isPlayer;
    [SerializeField] private bool loadForTesting; //for testing purposes!


    private bool specialCanParry;
    private float invulnerabilityTime; //used when players spawn in as invulnerable


    private ObjectPool<Splat> parrySplatPool;
    private Splat currentParry;
    public Vector3 actionFacing; //stored for extra data (teehee)
    private float primaryChargeVisualCutoff = 0.125f;
    
    /**
     * Combo stuff
     */
    [NonSerialized] public bool usePrimaryCombo; //use your own primary action as a combo fodder
    [NonSerialized] public bool useSecondaryCombo; 
    [NonSerialized] public bool useSecondaryChargedCombo; //rolly polly

    [NonSerialized] public bool primaryCombo;
    [NonSerialized] public bool secondaryCombo;
    [NonSerialized] public bool secondaryChargedCombo;

    //CauseOfDeath(Caster/Action)(Color) acts as an easy way to get the data needed for the death screen
    [NonSerialized] public string causeOfDeathCaster; 
    [NonSerialized] public string causeOfDeathAction; 
    [NonSerialized] public Color causeOfDeathCasterColor;
    [NonSerialized] public Color causeOfDeathActionColor;
    [SerializeField] private string primaryActionString;
    [SerializeField] private Color actionTextColor;
    [SerializeField] private string secondaryActionString;
    [SerializeField] private string primaryComboString;
    [SerializeField] private string secondaryComboString;
    [SerializeField] private string primaryChargedActionString;
    [SerializeField] private string secondaryChargedComboString;


    PriorityQueue<Interrupt> interrupts = new PriorityQueue<Interrupt>();

    [NonSerialized] public bool canFall = true;
    private bool falling;
    private float fallAcceleration = 25;
    private float fallSpeed;
    private float horizontalFallSpeed; //when falling on the ground, it'll approach the edge normal
    private Vector3 horizontalFallDirection = Vector3.zero;
    private float horizontalFallDistanceTraveled;
    private int playerTransferCharge;
    private int playerMaxTransferCharge = 4;
    [SerializeField] private CircularSearchArea transferSearchArea = new CircularSearchArea(4);

    private CollisionAgent collisionAgent;

    private ObjectPool<AnimatedEffect> transferBlastPool;

    [NonSerialized] public bool disabled; //when disabled, don't do anything

    public bool dead;

    public string killName;
    public Color killNameColor;

    public Quaternion pivotManagerRotation = Quaternion.identity;


    [SerializeField] public FacingPivotManager pivotManager;
    [SerializeField] public UnitAnimations animations;
    [SerializeField] public TransformAnimations transformAnimations;
    [SerializeField] public UnitMaterials materials;

    //location of all animation time variables: Animations.cs - AnimationNames, AnimationLibrary.cs - SetupAnimations, and here
    private readonly float parryAnimationTime = 0.25f; //make sure this is compliant to the animator's speed multiplier!
    [SerializeField] public float parryDuration;
    private readonly float getParriedAnimationTime = 0.5f;

    public List<DamageResponse> damageResponses = new List<DamageResponse>();

    private Timer deathTimer = new Timer(3, 0);


    public abstract void SetAI(int difficulty);
    public abstract float TimeToDanger();
    public abstract float AdvancedTimeToDanger();
    public abstract bool CanParry();
    public abstract bool CanBeParried();
    public abstract float FixedTimeToDanger();
    public abstract bool CanBeRanged();
    public abstract float DangerRange();


    private void Start()
    {
        if (loadForTesting)
        {
            LoadForPlay();
        }
    }

    public override void LoadForPlay()
    {
        base.LoadForPlay();
        LoadActionText();
    }

    protected override void OnFirstTimeLoadForPlay()
    {
        base.OnFirstTimeLoadForPlay();

        stunRecoveryTimer = new Timer(stunRecoveryDuration, 0);

        // parryTimer and parrySplatPool exist only when parryDuration > 0. Every use of them is
        // behind that check.
        if (parryDuration > 0)
        {
            parryTimer = new Timer(parryDuration, 0);
            parrySplatPool = new ObjectPool<Splat>("ParrySplat", 5);
        }

        health = maxHealth;
        hpBar = Instantiate(hpBar);
        hpBar.Setup(maxHealth);

        collisionAgent = new CollisionAgent(GetComponent<SphereCollider>(), transform, mass, GetExpectedSpeed, OnCollisionAgentMove);
        // This is read once from the serialized speed before any OnLoadForPlay overwrites it.
        // Later loads derive speed from this value.
        baseSpeed = speed;

        transferBlastPool = new ObjectPool<AnimatedEffect>("TransferBlast", 1);

        if (transformAnimations)
        {
            transformAnimations.OnFirstTimeLoadForPlay();
            transformAnimations.SetParent(this);
        }
    }

    //need to call this in both FirstTime and OnLoad!
    protected void LoadActionText()
    {
        if (PrimaryAction != null)
        {
            PrimaryAction.killText = primaryActionString;
            PrimaryAction.killTextColor = actionTextColor;
        }
        if (SecondaryAction != null)
        {
            SecondaryAction.killText = secondaryActionString;
            SecondaryAction.killTextColor = actionTextColor;
        }
        if (PrimaryCombo != null)
        {
            PrimaryCombo.killText = primaryComboString;
            PrimaryCombo.killTextColor = actionTextColor;
        }
        if (SecondaryCombo != null)
        {
            SecondaryCombo.killText = secondaryComboString;
            SecondaryCombo.killTextColor = actionTextColor;
        }
        if (PrimaryChargedAction != null)
        {
            PrimaryChargedAction.killText = primaryChargedActionString;
            PrimaryChargedAction.killTextColor = actionTextColor;
        }
        if (SecondaryChargedCombo != null)
        {
            SecondaryChargedCombo.killText = secondaryChargedComboString;
            SecondaryChargedCombo.killTextColor = actionTextColor;
        }
    }

    protected override void OnLoadForPlay()
    {
        base.OnLoadForPlay();

        disabled = false;
        aggroed = false;
        dead = false;
        // Completing the timers on load keeps stun recovery and parry windows from carrying over
        // from a previous life.
        stunRecoveryTimer.Complete();
        
        if (parryDuration > 0)
        {
            parryTimer.Complete();
        }

        CollisionManager.instance.RegisterAgent(collisionAgent);

        health = maxHealth;
        hpBar.gameObject.SetActive(true);
        hpBar.UpdateVisual(health);

        falling = false;
        fallSpeed = 0;
        horizontalFallSpeed = 0;
        horizontalFallDirection = Vector3.zero;
        horizontalFallDistanceTraveled = 0;
        collisionAgent.ClearState();

        pivotManagerRotation = Quaternion.identity;

        // The height is snapped to 0 on every load.
        transform.position = new Vector3(transform.position.x, 0, transform.position.z); //snapping to z=0 from load

        if (isPlayer) //player overrides
        {
            // Speed is rebuilt from baseSpeed on every load, so any drift from player and AI
            // switches doesn't survive a reload.
            speed = baseSpeed * 2;
            CurrentInput = PlayerInput.instance;
            Main.player = this;

            playerTransferCharge = 0;
            PlayerTransferBar.instance.UpdateVisual(playerTransferCharge);
            PlayerRing.instance.transform.position = transform.position;

            if (materials != null)
            {
                materials.SetPlayerMaterial();
            }
        }
        else
        {
            speed = baseSpeed * AISpeedRatio;
            CurrentInput = defaultInput;
            // UnloadForPlay only removes AI units from allEnemies, matching this add.
            Main.allEnemies.Add(this);

            if (materials != null)
            {
                materials.SetAIMaterial(GetAIDifficulty());
            }
        }

        if (animations != null)
        {
            animations.SetWalkSpeed(speed);
            animations.SetAnimationTime("ParrySpeed", parryAnimationTime, true);
            animations.SetAnimationTime("GetParriedSpeed", getParriedAnimationTime, true);
            animations.SetAnimationTime("GetParriedSpeed", getParriedAnimationTime, false);
        }

        if (transformAnimations)
        {
            transformAnimations.OnLoadForPlay();
        }

        if (pivotManager != null)
        {
            pivotManager.SetPivotsEnabled(true);
        }
    }

    public override void UnloadForPlay()
    {
        base.UnloadForPlay();

        CollisionManager.instance.UnregisterAgent(collisionAgent);

        // The parry splat is detached and recycled before the unit itself is recycled.
        if (currentParry != null)
        {
            currentParry.transform.SetParent(null);
            currentParry.Recycle();
        }
        Recycle();
        PrimaryAction?.Recycle(); //sweet Jesus
        SecondaryAction?.Recycle();
        PrimaryCombo?.Recycle();
        SecondaryCombo?.Recycle();
        PrimaryChargedAction?.Recycle();
        SecondaryChargedCombo?.Recycle();
        // Pending interrupts are discarded so none carry into the next load.
        interrupts = new PriorityQueue<Interrupt>();
        hpBar.HideStun();
        hpBar.gameObject.SetActive(false);
        if (!isPlayer)
        {
            Main.allEnemies.Remove(this);
        }
    }

    private void ProcessInputs()
    {
        //transferMode starter
        if (isPlayer && CanTransfer())
        {
            if (PlayerTransferTarget.instance.currentHighlight != this)
            {
                if (PlayerTransferTarget.instance.currentHighlight != null && !Main.transferMode && Input.GetKeyDown(KeyCode.Space))
                {
                    Main.instance.SwitchToTransferMode();
                }

                // Space down enters transfer mode over a highlighted unit, and Space up in
                // transfer mode starts the transfer.
                if (PlayerTransferTarget.instance.currentHighlight != null || PlayerTransferTarget.lastValidHighlight != null)
                {
                    if (Main.transferMode && Input.GetKeyUp(KeyCode.Space))
                    {
                        StartTransfer(PlayerTransferTarget.instance.currentHighlight);
                    }
                }
            }
        }

        if (CurrentAction == null) //halt your action movement when not doing anything (directional actions will manually reactivate this)
        {
            if (GetPrimaryInput() && PrimaryAction.Ready()) //don't even bother to sanity check, automatically checks Interrupted()
            {
                // The SecondaryAction null check keeps a cleared lastAction from matching a
                // missing secondary. Primary input is tested first, so it wins when both buttons
                // are down.
                if (SecondaryAction != null && lastAction == SecondaryAction)
                {
                    ActivatePrimaryCombo();
                }
                else
                {
                    ActivatePrimaryAction();
                }
            }
            else if (GetSecondaryInput() && SecondaryAction.Ready())
            {
                if (lastAction == PrimaryAction) //the things I do for animation standards...
                {
                    ActivateSecondaryCombo();
                }
                else if (lastAction != null && lastAction == PrimaryChargedAction)
                {
                    ActivateSecondaryChargedCombo();
                }
                else
                {
                    ActivateSecondaryAction();
                }
            }
            else //when you have nothing in particular to do: aka the main thing you'll be doing as a player
            {
                Vector3 controlAxes = GetControlAxes(); //always normalized
                transform.position += controlAxes * speed * (CurrentAction == null ? 1 : 0.5f) * Time.deltaTime;

                if (pivotManager != null && controlAxes.magnitude > 0) //facing prioritizes moving, not targeting
                {
                    pivotManager.SetLegTargetDirection(controlAxes);
                }

                if (animations != null)
                {
                    if (controlAxes.magnitude > 0.05f)
                    {
                        animations.SetTrigger("Walk", true);
                        animations.SetTrigger("Walk", false);
                    }
                    else
                    {
                        animations.SetTrigger("Idle", true);
                        animations.SetTrigger("Idle", false);
                    }
                }
            }
        }


        //debug
        if (isPlayer && Main.ingame)
        {
            DebugSquare.UpdateValue("MousePressed", Input.GetMouseButton(0));
            DebugSquare.UpdateValue("PrimaryInput", GetPrimaryInput());
        }
    }

    private void UpdateActions()
    {
        // lastAction is remembered only until lastActionTimer finishes. After that, combos keyed
        // on lastAction are no longer offered.
        if (!lastActionTimer.done) //supercombo smoothing
        {
            lastActionTimer.TimerUpdate(1);

            if (lastActionTimer.done)
            {
                lastAction = null;
            }
        }
        
        if (PrimaryAction != null)
        {
            PrimaryAction.Update(GetPrimaryInput());

            if (CurrentInput.GetSpecialParryInput())
            {
                specialCanParry = true;
            }

            // When the primary action reports a Charged result, it is swapped for the charged
            // action. ActivatePrimaryChargedAction cancels the primary without the true flag.
            if (CurrentAction == PrimaryAction && CurrentAction.result == Action.Result.Charged)
            {
                ActivatePrimaryChargedAction();
            }
        }

        if (SecondaryAction != null)
        {
            SecondaryAction.Update(GetSecondaryInput());
        }

        if (PrimaryCombo != null)
        {
            PrimaryCombo.Update(GetPrimaryInput());
        }

        if (SecondaryCombo != null)
        {
            SecondaryCombo.Update(GetSecondaryInput());
        }

        if (PrimaryChargedAction != null)
        {
            // Charged actions are updated with constant true input, so they don't depend on a
            // button being held.
            PrimaryChargedAction.Update(true);
        }

        if (SecondaryChargedCombo != null)
        {
            SecondaryChargedCombo.Update(true);
        }

        // A Failed result becomes a Panic interrupt lasting stunDamageDuration instead of a normal
        // completion.
        if (CurrentAction != null && CurrentAction.result == Action.Result.Failed) //abort due to utilization failure (aka fizzle)
        {
            CurrentAction.Cancel(false); //for now, no penalty
            AddInterrupt(new Interrupt("Panic", stunDamageDuration), Interrupt.panicPriority);
            ClearCurrentAction();
        }
        else if (CurrentAction != null && CurrentAction.result != Action.Result.None) //action result has been determined!
        {
            CurrentAction.Cancel(true); //when the natural cancel period arrives, cancel. Forced to be true, if it isn't. Just an additional failsafe
            CompleteAction();
        }

        // Pressing the other button during an action only sets a flag. CompleteAction consumes it
        // when the action ends, and ClearCurrentAction drops it.
        if (CurrentAction == PrimaryAction && GetSecondaryInput() && useSecondaryCombo)
        {
            secondaryCombo = true;
        }
        if (CurrentAction == SecondaryAction && GetPrimaryInput() && usePrimaryCombo)
        {
            primaryCombo = true;
        }
        if (CurrentAction == PrimaryChargedAction && GetSecondaryInput() && useSecondaryChargedCombo)
        {
            secondaryChargedCombo = true;
        }

        if (CurrentAction != null && CurrentAction.Done())
        {
            CompleteAction();
        }
    }

    private void CompleteAction()
    {
        // A buffered combo chains only when the finished action wasn't canceled and the follow-up
        // is Ready. The flag is cleared either way. On a chain, the early return skips recording
        // lastAction.
        if (CurrentAction == PrimaryAction && secondaryCombo && !CurrentAction.WasCanceled())
        {
            secondaryCombo = false;
            if (SecondaryAction.Ready())
            {
                ActivateSecondaryCombo();
                return;
            }
        }
        else if (CurrentAction == SecondaryAction && primaryCombo && !CurrentAction.WasCanceled())
        {
            primaryCombo = false;
            if (PrimaryAction.Ready())
            {
                ActivatePrimaryCombo();
                return;
            }
        }
        else if (CurrentAction == PrimaryChargedAction && secondaryChargedCombo && !CurrentAction.WasCanceled())
        {
            secondaryChargedCombo = false;
            if (SecondaryAction.Ready())
            {
                ActivateSecondaryChargedCombo();
                return;
            }
        }

        // Each combo is paired with the base action of the same button. That base action is
        // canceled when the combo finishes, and GetParried passes it to Parry.
        if (CurrentAction == PrimaryCombo)
        {
            PrimaryAction.Cancel(true);
        }
        if (CurrentAction == SecondaryCombo || CurrentAction == SecondaryChargedCombo)
        {
            SecondaryAction.Cancel(true);
        }

        // Canceled actions don't count as lastAction, so they never open a combo. Each recorded
        // action restarts the combo window.
        if (!CurrentAction.WasCanceled())
        {
            lastAction = CurrentAction;
            lastActionTimer.Activate(false);
        }

        ClearCurrentAction(); //if there's nothing to do, set to null!
    }

    private void UpdateActionVisuals()
    {
        if (isPlayer && PrimaryAction != null && SecondaryAction != null)
        {
            if (PrimaryAction.CheckStageType(ActionStage.Type.Hold))
            {
                Main.mouseTarget.SetColor(1 - PrimaryAction.GetTimeRatio(ActionStage.Type.Hold) > Action.holdChargedRatio ? new Color(1, 0.66f, 0.66f) : new Color(1, 1, 0.4f));
            }
            else if (CanCombo())
            {
                Main.mouseTarget.SetColor(new Color(0.5f, 1, 1));
            }
            else
            {
                Main.mouseTarget.SetColor(Color.white);
            }

            Main.instance.leftAbilityIcon.UpdateFill(PrimaryAction.GetTimeRatio(ActionStage.Type.Cooldown));
            Main.instance.rightAbilityIcon.UpdateFill(SecondaryAction.GetTimeRatio(ActionStage.Type.Cooldown));
        }
    }

    //when CurrentAction hasn't been declared null manually but forced-neccessarily goes null
    private void ClearCurrentAction()
    {
        CurrentAction = null;
        primaryCombo = false;
        secondaryCombo = false;
        secondaryChargedCombo = false;
    }



    //whether or not this could have revelant combos, including non-actions (aka just the first leg)
    public bool CanCombo()
    {
        return CanPrimaryCombo() || CanSecondaryCombo() || CanSecondaryChargedCombo();
    }

    public bool CanPrimaryCombo()
    {
        // A combo is open while the preceding action is in its Execute or Hold stage, or within
        // the lastAction window after it finished.
        return PrimaryAction.Ready() && usePrimaryCombo && ((CurrentAction == SecondaryAction
            && (SecondaryAction.CheckStageType(ActionStage.Type.Execute) || SecondaryAction.CheckStageType(ActionStage.Type.Hold))) || lastAction == SecondaryAction);
    }
    public bool CanSecondaryCombo()
    {
        return SecondaryAction.Ready() && useSecondaryCombo && ((CurrentAction == PrimaryAction
            && (PrimaryAction.CheckStageType(ActionStage.Type.Execute) || PrimaryAction.CheckStageType(ActionStage.Type.Hold))) || lastAction == PrimaryAction);
    }
    public bool CanSecondaryChargedCombo()
    {
        return SecondaryAction.Ready() && useSecondaryChargedCombo && ((CurrentAction == PrimaryChargedAction
            && (PrimaryChargedAction.CheckStageType(ActionStage.Type.Execute) || PrimaryChargedAction.CheckStageType(ActionStage.Type.Hold))) || lastAction == PrimaryChargedAction);
    }



    public void AddInterrupt(Interrupt newInterrupt, float priority)
    {
        // Dead units ignore new interrupts, so the death animation is not replaced.
        if (dead)
        {
            return;
        }

        // Any interrupt, including a zero-damage stun, cancels and clears the current action
        // first.
        if (CurrentAction != null)
        {
            CurrentAction.Cancel(true);
            ClearCurrentAction(); //abort this busines
        }

        interrupts.Add(newInterrupt, priority);

        // Only an interrupt that lands on top of the queue switches the animation. Lower-priority
        // interrupts wait silently. Damage only adds Knockup and Squish when transformAnimations
        // is set, and other callers must keep that true.
        if (newInterrupt == interrupts.Peek() && animations != null)
        {
            animations.SwitchTo("Base Layer." + newInterrupt.animationName, true, false);
            animations.SwitchTo("Base Layer." + newInterrupt.animationName, false, false);

            if (newInterrupt.animationName == "Knockup")
            {
                transformAnimations.Knockup(newInterrupt.duration);
            }
            if (newInterrupt.animationName == "Squish")
            {
                transformAnimations.StartSquish();
            }
        }
    }

    //1. this is weird but, I'm storing current anim string outside the predicate because I don't want it triggered on first update
    //2. This updates all timers even if interrupts are complete, specifically because I don't need an Interrupted() check for stun caps
    private void UpdateInterrupts() 
    {
        // currentAnim is taken before Remove so the callback compares against the animation that
        // was on top before this frame's removals.
        string currentAnim; //1
        
        Stunned();

        if (interrupts.Count > 0)
        {
            currentAnim = interrupts.Peek().animationName; //1

            // An interrupt whose Update returns false is removed, and the callback runs once for
            // each removed interrupt.
            interrupts.Remove(a => !a.Update(), a => {
                if (a.animationName == "Stun")
                {
                    // Damage won't apply a new stun until this recovery timer completes.
                    stunRecoveryTimer.Activate(false); //the stun cooldown runs from the end of the stun
                }
                if (interrupts.Count == 0)
                {
                    if (animations != null)
                    {
                        animations.SwitchTo("Base Layer.Idle", true, false);
                        animations.SwitchTo("Base Layer.Idle", false, false); //I know that this doesn't work at any point that isn't loop-relevant, but it prevents post-stun legspas
                    }
                }
                else if (interrupts.Peek().animationName != currentAnim && animations != null)
                {
                    if (animations != null)
                    {
                        animations.SwitchTo(interrupts.Peek().animationName, true, false);
                        animations.SwitchTo(interrupts.Peek().animationName, false, false);
                    }
                }
            });
        }

        //No need to check for stun interrupt because if stun is OVERWRITTEN, make it false, and if a stun is ADDED, make it true. It even works inside interrupt shenanigans haha!
        //checking outside of interrupts! This avoids the issue of SpecialCut multi-freeeeezing
        if (!stunRecoveryTimer.done) //this is a pregame timer, not an "until dead" timer
        {
            stunRecoveryTimer.TimerUpdate(1);

            if (stunRecoveryTimer.done)
            {
                hpBar.HideStun();
            }
        }
    }

    private void UpdateParry()
    {
        if (!parryTimer.done) //this is a pregame timer, not an "until dead" timer
        {
            parryTimer.TimerUpdate(1);

            if (parryTimer.done)
            {
                StopParrying();
            }
        }
    }

    private void UpdateInvulnerability()
    {
        if (invulnerabilityTime > 0)
        {
            invulnerabilityTime -= Time.deltaTime;
        }
    }

    private void CheckForFall()
    {
        if (falling || !canFall)
        {
            return;
        }

        // A ray starting one unit above the unit and reaching 10 down finds no terrain, so the
        // ground has run out. The falling flag makes this branch run once per fall.
        if (!Physics.Raycast(transform.position + Vector3.up, Vector3.down, 10, LayerLibrary.terrainLayer))
        {
            falling = true;
            collisionAgent.disabled = true;

            if (CurrentAction != null)
            {
                CurrentAction.Cancel(true);
                ClearCurrentAction();
            }

            if (isPlayer)
            {
                Main.instance.DisableAllEnemies(); //haha holy shit it really works!
            }

            RaycastHit[] nearbyTerrain = Physics.SphereCastAll(transform.position + Vector3.up, collisionAgent.GetColliderRadius(), Vector3.down, 10, LayerLibrary.terrainLayer);
            horizontalFallDirection = Vector3.zero;
            for (int i = 0; i < nearbyTerrain.Length; i++)
            {
                // This sums the vectors from each nearby terrain piece to the unit, pushing the
                // unit away from the ground it left. A piece at the origin with the unit at
                // (1,0,0.5) gives roughly (0.89,0,0.45) after normalizing. If nothing is hit, the
                // vector stays zero and there is no horizontal drift.
                horizontalFallDirection += transform.position - nearbyTerrain[i].transform.position;
            }
            horizontalFallDirection.y = 0;
            horizontalFallDirection.Normalize();
            horizontalFallSpeed = 2;
        }
    }

    private void UpdateFall()
    {
        fallSpeed += fallAcceleration * Time.deltaTime;
        transform.position += Vector3.down * fallSpeed * Time.deltaTime;

        if (horizontalFallDirection.magnitude > 0)
        {
            // The drift accelerates at twice fallAcceleration (50 per second squared) until it has
            // covered one collider radius. After that it decelerates at half (12.5 per second
            // squared), clamped at 0.
            if (horizontalFallDistanceTraveled <= collisionAgent.GetColliderRadius())
            {
                horizontalFallSpeed += fallAcceleration * Time.deltaTime * 2;
            }
            else
            {
                horizontalFallSpeed = Mathf.Max(0, horizontalFallSpeed - (fallAcceleration * Time.deltaTime / 2));
            }

            horizontalFallDistanceTraveled += horizontalFallSpeed * Time.deltaTime;
            transform.position += horizontalFallDirection * horizontalFallSpeed * Time.deltaTime;
        }


        // Below y = -3 the unit unloads itself. The cause-of-death strings are set first so they
        // are available after the unit is gone.
        if (transform.position.y < -3) //just a generic range of when the object goes off the amp (since it's not about to come back hopefully)
        {
            causeOfDeathCaster = "You didn't";
            causeOfDeathAction = "fall far from the tree.";
            causeOfDeathCasterColor = new Color(1, 1, 1, 1);
            causeOfDeathActionColor = new Color(1, 1, 1, 1);
            UnloadForPlay(); //Lord have mercy
        }
    }

    private void Update()
    {
        if (!LoadedForPlay || disabled)
        {
            return; //don't update!
        }

        // A dead unit only counts its deathTimer, which Die started, and then unloads.
        if (dead)
        {
            deathTimer.TimerUpdate(1);
            if (deathTimer.done)
            {
                UnloadForPlay();
            }
            return;
        }

        // AI units stay idle until the player is within aggroRadius on the ground plane or they
        // take a Damage call. This requires Main.player to be set.
        if (!isPlayer && !aggroed)
        {
            if (Vector3.Distance(Get2DPosition(), Main.player.Get2DPosition()) < aggroRadius)
            {
                aggroed = true;
            }
            else
            {
                return;
            }
        }

        // The fall check comes before input handling. While falling, actions, interrupts, parry
        // and invulnerability timers are not updated.
        CheckForFall();
        if (falling)
        {
            UpdateFall();
            return;
        }

        ProcessInputs();
        UpdateActions();
        UpdateActionVisuals();

        if (pivotManager != null && !Interrupted())
        {
            // At this point a non-player unit is always aggroed, since unaggroed AI returned
            // earlier, so AI units always face the player.
            Vector3 lookTarget = (isPlayer || !aggroed) ? CurrentInput.GetActionTarget() : Main.player.Get2DPosition(); //AI can only be aggroed when NOT attacking, thus it stares at the player the entire time
            // During an action, the facing stays at the direction captured when the action was
            // activated.
            Vector3 facingAngle = CurrentAction != null ? actionFacing : (lookTarget - Get2DPosition()).normalized;
            pivotManager.SetTargetDirection(pivotManagerRotation * facingAngle); //where you ARE facing, not where you WILL face
        }

        UpdateInterrupts();

        if (parryDuration > 0)
        {
            UpdateParry();
        }

        UpdateInvulnerability();
    }

    public void OnCollisionAgentMove()
    {
        hpBar.Follow(transform);
    }

    //invulnerability timer under any circumstances
    public void AddInvulnerability(float amount)
    {
        // This takes the larger value, so it can extend invulnerability but never shorten it.
        invulnerabilityTime = Mathf.Max(amount, invulnerabilityTime);
    }

    public void AddPlayerTransferCharge(int amount, Sprite sprite)
    {
        // The charge is clamped to playerMaxTransferCharge: 3 plus 2 gives 4. CanTransfer requires
        // the bar to be exactly full.
        playerTransferCharge = Mathf.Min(playerMaxTransferCharge, playerTransferCharge + amount);
        PlayerTransferBar.instance.SetSprite(playerTransferCharge, amount, sprite);
        PlayerTransferBar.instance.UpdateVisual(playerTransferCharge);
    }

    public bool CanTransfer()
    {
        return playerTransferCharge == playerMaxTransferCharge;
    }

    public void ResetAllAbilities()
    {
        // This assumes PrimaryAction and SecondaryAction are non-null.
        PrimaryAction.Cancel(true);
        SecondaryAction.Cancel(true);
        if (PrimaryCombo != null) { PrimaryCombo.Cancel(true); }
        if (SecondaryCombo != null) { SecondaryCombo.Cancel(true); }
        if (PrimaryChargedAction != null) { PrimaryChargedAction.Cancel(true); }
        if (SecondaryChargedCombo != null) { SecondaryChargedCombo.Cancel(true); }
        PrimaryAction.Recycle();
        SecondaryAction.Recycle();
    }

    private void StartTransfer(Unit newPlayer)
    {
        Main.instance.SwitchTimeBackToNormal();
        PlayerRing.instance.StartTransfer(newPlayer);

        PlayerTransferBar.instance.UpdateVisual(0);
        playerTransferCharge = 0;
        AddInvulnerability(1000);
    }

    //called by the PlayerRing when the transfer is truly complete
    public void FinishTransfer()
    {
        // Main.player still refers to the previous player here. SwitchToPlayer reassigns it to
        // this unit, so these three lines must run before that call.
        Main.player.SetAI(GetAIDifficulty()); //otherwise the previous player becomes aggroed when resetting their invulnerability time
        Main.player.SwitchToAI(GetAIDifficulty());
        // AddInvulnerability can only raise the timer, so the 1000 granted in StartTransfer has to
        // be cleared by direct assignment.
        Main.player.invulnerabilityTime = 0;
        SwitchToPlayer();
        playerTransferCharge = 0;

        Heal(1);
        ResetAllAbilities();

        List<Unit> nearbyUnits = transferSearchArea.GetTargets(Get2DPosition(), Vector3.zero);
        foreach (Unit U in nearbyUnits)
        {
            if (U != this)
            {
                // The caster is now the player, so the transfer charge this hit credits is
                // Min(health, 0) = 0, and the null parryable means CheckParry lets it through. The
                // velocity pushes each unit 12 units per second away from the new player.
                U.Damage(0, null, this, null, (U.Get2DPosition() - Get2DPosition()).normalized * 12); //undodgable
                transferBlastPool.Give().transform.position = Get2DPosition(); //will be automatically recycled
            }
        }
    }

    public void Heal(int healing)
    {
        // Healing may exceed maxHealth by one point. With maxHealth 3, Heal(1) at 3 health gives
        // 4, and further heals stay at 4.
        health = Mathf.Min(health + healing, maxHealth + 1);
        hpBar.UpdateVisual(health);
    }

    //given the inclusion of IParryable, this is used for the puppet master to control parrying. Returning true if there is no parry occurring
    //uniquely, parry checks for ALL interaction, so it needs to short circuit previous results (you can parry stuns and elephant power this way)
    public bool CheckParry(IParryable parryable)
    {
        // parryDuration > 0 must be tested before parryTimer.done, because parryTimer is only
        // created when parryDuration > 0. A negative dot means the incoming direction opposes the
        // facing: facing (0,0,1) against (0,0,-1) gives -1 and parries, while a perpendicular hit
        // gives 0 and does not.
        if (specialCanParry && parryDuration > 0 && !parryTimer.done && parryable != null && Vector3.Dot(actionFacing, parryable.GetParryDirection()) < 0)
        {

            StopParrying();
            PrimaryAction.Recycle(); //animator prevents animation-stuck parries
            ClearCurrentAction();
            AddInterrupt(new Interrupt("Parry", parryAnimationTime), Interrupt.parryPriority);
            parryable.GetParried(this, actionFacing);
            return false;
        }
        
        return true;
    }

    public bool Damage(int damage, Action castingAction, Unit caster, IParryable parryable, Vector3 velocity, DamageEffect.DamageVisualType damageType = DamageEffect.DamageVisualType.None)
    {

        // Any Damage call aggroes an AI, even one that is invulnerable or parries the hit.
        if (!isPlayer)
        {
            aggroed = true;
        }

        if (invulnerabilityTime > 0 || dead || (isPlayer && Main.transferMode))
        {
            // Returning true here means the hit is treated as landed even though nothing was
            // applied.
            return true; //true if the normal process goes forward, otherwise returning as far as the architecture goes
        }

        // The parry is checked before damage responses, so a parry overrides every later effect.
        if (!CheckParry(parryable)) //automatically returns true if nothing to parry
        {
            return false;
        }
            
        foreach (DamageResponse d in damageResponses)
        {
            // The first response returning false stops the hit before velocity, charge, health or
            // stun are applied.
            if (!d.OnDamage(damage, castingAction, caster, parryable, velocity, damageType))
            {
                return false; //cease mission
            }
        }

        collisionAgent.AddVelocity(velocity);
        if (caster != null && caster.isPlayer)
        {
            // This runs before health is reduced, so the charge credited is capped by the health
            // left. With health 2 and damage 3, the caster gains 2.
            caster.AddPlayerTransferCharge(Mathf.Min(health, damage), hpBar.fullSprite);
        }

        if (isPlayer)
        {
            Main.instance.ShortenLevelTime(2 * damage);
        }

        health -= damage;
        hpBar.UpdateVisual(health);

        //camera shake for player!
        if (isPlayer)
        {
            CameraShake.instance.AddForce(new Vector3(-5, 0, 0));
        }

        //animations
        if (damageType == DamageEffect.DamageVisualType.Squish && transformAnimations)
        {
            AddInterrupt(new Interrupt("Squish", stunDamageDuration), Interrupt.squishPriority); //please, move things in multiples of 0.02!!! 12/15 edit: why
        }
        else if (damageType == DamageEffect.DamageVisualType.Knockup && transformAnimations)
        {
            AddInterrupt(new Interrupt("Knockup", stunDamageDuration), Interrupt.knockupPriority);
        }
        else if (!Stunned() && stunRecoveryTimer.done) //don't reset existing stun and don't stun during stun cooldown
        {
            AddStun(stunDamageDuration);
        }

        if (health <= 0)
        {
            // When caster is non-null, castingAction must be too, because its kill text is read
            // here.
            causeOfDeathCaster = caster == null ? "" : caster.killName;
            causeOfDeathCasterColor = caster == null ? new Color(0, 0, 0) : caster.killNameColor;
            causeOfDeathAction = caster == null ? null : castingAction.killText;
            causeOfDeathActionColor = caster == null ? new Color(0, 0, 0) : castingAction.killTextColor;
            Die();
        }

        return true; //to give the parry check prior to this
    }

    public virtual void Die() //god I hope it works
    {
        dead = true; //"it works :)" - screen mode: borderless, using relative mouse coordinates
        deathTimer.Activate(false);

        if (animations != null)
        {
            animations.SwitchTo("Death", true, false);
            animations.SwitchTo("Death", false, false);
        }

        if (pivotManager != null)
        {
            SetRotation(pivotManager.GetRotation()); //keep this as is!
            pivotManager.SetLegTargetDirection(pivotManager.GetRotation() * Vector3.forward); //keep this as is too!
        }
    }

    public bool Interrupted()
    {
        return interrupts.Count > 0; //if it's at least 1 interrupt
    }


    //the reason there's a bunch of helper methods is that you don't want to give the AI information on whether or not it's interrupted,
    //or maybe even control information. Sure, some data loss happens, but it prevents you from needing a bunch of interrupts
    //checks in the AI routines, which will make your product look atrocious.
    private bool GetPrimaryInput()
    {
        // Input is suppressed while any interrupt is active, so AI routines need no interrupt
        // checks of their own.
        if (Interrupted())
        {
            return false;
        }

        return CurrentInput.GetPrimaryInput();
    }

    private bool GetSecondaryInput()
    {
        if (Interrupted())
        {
            return false;
        }

        return CurrentInput.GetSecondaryInput();
    }

    private Vector3 GetControlAxes()
    {
        if (Interrupted())
        {
            return Vector3.zero;
        }

        return CurrentInput.GetControlAxes();
    }



    //separated into different methods at this level of intricacy because these are all usually re-overwritten. Best to have each targeted concretely if you need to
    //if you don't want these as virtuals, just use Activate(Action) instead!
    protected virtual void ActivatePrimaryAction()
    {
        // specialCanParry is cleared on every primary activation. UpdateActions sets it again
        // while the special parry input is given.
        specialCanParry = false; //no special parries across all "Primary" actions, but specials can be repressed
        CurrentAction = PrimaryAction;
        actionFacing = (CurrentInput.GetActionTarget() - transform.position).normalized;
        SetRotation(Quaternion.LookRotation(actionFacing, Vector3.up));
        if (pivotManager != null)
        {
            pivotManager.SetLegTargetDirection(actionFacing);
        }
        if (parryDuration > 0)
        {
            StartParrying(); //all primary actions parry
        }
    }

    protected virtual void ActivateSecondaryAction()
    {
        CurrentAction = SecondaryAction;
        actionFacing = (CurrentInput.GetActionTarget() - transform.position).normalized;
        if (pivotManager != null)
        {
            pivotManager.SetLegTargetDirection(actionFacing);
        }
        SetRotation(Quaternion.LookRotation(actionFacing, Vector3.up));
    }

    protected virtual void ActivatePrimaryCombo()
    {
        CurrentAction = PrimaryCombo;
    }

    protected virtual void ActivateSecondaryCombo()
    {
        CurrentAction = SecondaryCombo;
    }

    protected virtual void ActivatePrimaryChargedAction() //used subclassically to empower any unit's charge
    {
        // The primary is canceled before the charged action replaces it as CurrentAction.
        PrimaryAction.Cancel(false);
        CurrentAction = PrimaryChargedAction;
    }

    protected virtual void ActivateSecondaryChargedCombo()
    {
        CurrentAction = SecondaryChargedCombo;
    }




    //method exists to move as smoothly and eloquently as possible when a target needs to snap and reset without losing information
    public void SetRotation(Quaternion newRotation) 
    {
        // Pivot rotations are saved before the transform turns and restored after, so the pivots
        // keep their world orientation through the snap.
        if (pivotManager != null)
        {
            pivotManager.SavePivotRotations();
        }
        transform.rotation = newRotation;
        if (pivotManager != null)
        {
            pivotManager.RestorePivotRotations();
        }
    }

    //transition to player
    public void SwitchToPlayer()
    {
        isPlayer = true;
        CurrentInput = PlayerInput.instance;
        Main.allEnemies.Remove(this);
        Main.player = this;

        // This pairs with SwitchToAI, which divides by the same factor, so a round trip restores
        // the speed. With baseSpeed 5 and AISpeedRatio 1, the speed goes 5 to 10 and back to 5.
        speed *= 2 / AISpeedRatio;

        if (materials != null)
        {
            materials.SetPlayerMaterial();
        }

        if (animations != null)
        {
            animations.SetWalkSpeed(speed);
        }
    }

    //transition to AI
    public void SwitchToAI(int materialsIndex = -1)
    {
        isPlayer = false;
        CurrentInput = defaultInput;
        Main.allEnemies.Add(this);
        // This undoes the factor from SwitchToPlayer. Any other change to speed made while in
        // player mode carries over into AI mode.
        speed /= 2 / AISpeedRatio;

        if (materials != null)
        {
            materials.SetAIMaterial(materialsIndex);
        }

        if (animations != null)
        {
            animations.SetWalkSpeed(speed);
        }
    }

    /// <summary>
    /// The default matches stunDamageDuration.
    /// </summary>
    public void AddStun(float stunDuration = 0.75f)
    {
        AddInterrupt(new Interrupt("Stun", stunDuration), Interrupt.stunPriority);
    }

    public void StartParrying()
    {
        parryTimer.Activate(false);
        currentParry = parrySplatPool.Give();
        // Parented so the splat follows the unit. StopParrying and UnloadForPlay unparent it
        // before recycling.
        currentParry.transform.SetParent(transform); //temporary!
        currentParry.Place(transform.position, Quaternion.LookRotation(actionFacing, Vector3.up), 1.25f);
        animations.SetTrigger("Primary", true);
    }

    private void StopParrying()
    {
        parryTimer.Complete();
        currentParry.transform.SetParent(null);
        currentParry.Recycle();
        currentParry = null; //critical to read as I forget to always do this, and None of the null checks will work
    }

    public Vector3 GetParryDirection()
    {
        return actionFacing;
    }

    public void GetParried(Unit U, Vector3 direction)
    {
        // A parried combo hands its paired base action to Parry, and the base actions pass null.
        if (CurrentAction == PrimaryCombo)
        {
            CurrentAction.Parry(PrimaryAction);
        }
        else if (CurrentAction == SecondaryCombo)
        {
            CurrentAction.Parry(SecondaryAction);
        }
        else
        {
            CurrentAction.Parry(null); //won't re-recycle their own parries!
        }
        ClearCurrentAction();
        AddInterrupt(new Interrupt("GetParried", getParriedAnimationTime), Interrupt.getParriedPriority);
        collisionAgent.AddVelocity(direction * 12);
    }

    public bool Stunned()
    {
        return interrupts.Contains(a => a.animationName == "Stun");
    }

    public bool IsInvulnerable()
    {
        return invulnerabilityTime > 0;
    }

    public float GetExpectedSpeed()
    {
        // Speed is scaled to a distance for this frame for the collision agent.
        return speed * Time.deltaTime;
    }

    public CollisionAgent GetCollisionAgent()
    {
        return collisionAgent;
    }

    public float GetReactionTime()
    {
        return 0;
    }

    //may or may not need to set a seperate mouseover "detector object"
    private void OnMouseEnter()
    {
        if (LoadedForPlay && AITracker.instance != null)
        {
            AITracker.instance.SetTarget(this);
        }
    }

    //reduces along the y axis, 2d helper method
    public Vector3 Get2DPosition()
    {
        return new Vector3(transform.position.x, 0, transform.position.z);
    }

    public InputSource GetAI()
    {
        return CurrentInput;
    }

    public Vector3 GetExpectedTravel(float timeHorizon)
    {
        // This uses CurrentInput directly, bypassing the interrupt filter in GetControlAxes.
        return CurrentInput.GetControlAxes() * speed * timeHorizon + GetCollisionAgent().ExpectedTravel(timeHorizon);
    }

    public virtual int GetAIDifficulty()
    {
        return 0;
    }

    Unit IActionEffectSource.GetCaster()
    {
        return this;
    }

    Vector3 IActionEffectSource.GetFacing()
    {
        return actionFacing;
    }

    IParryable IActionEffectSource.GetParryable()
    {
        // Returning null makes CheckParry on the target pass straight through.
        if (!CanBeParried()) //if CanParry's set, you'll need this if for your action to ever hit anything that can parry
        {
            return null;
        }
        return this;
    }

    public virtual bool CanAttack()
    {
        return !PrimaryAction.CheckStageType(ActionStage.Type.Cooldown) && !Interrupted();
    }
}

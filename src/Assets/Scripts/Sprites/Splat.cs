/*
 * A pooled ground marker with a main sprite and an optional base sprite, each stepping through its
 * own sprite list in a loop. Callers Place it, optionally following a transform, then call
 * AdvancePhase and PhaseUpdate as an attack progresses, and subclasses react through the virtual
 * hooks. StartFade ends it: Update lowers the alpha and recycles it. Flashing pulses the colour's
 * saturation between 0 and full. OnGive resets phases, fade and colours for reuse from the pool.
 */
using UnityEngine;

public class Splat : PooledObject
{
    [SerializeField]
    float fadeRate = 2;
    [SerializeField]
    float backFadeRate = 8;
    float fadeValue = 1;
    float backFadeValue = 1;

    float flashSpeed = 1;
    float flashDirection = 0;
    float flash = 0;
    [SerializeField]
    protected SpriteRenderer sr;
    [SerializeField]
    protected SpriteRenderer baseSr;
    [SerializeField]
    protected Sprite[] phaseSprites;
    protected int PhaseIndex { get; private set; }

    [SerializeField]
    protected Sprite[] basePhaseSprites;
    protected int BasePhaseIndex { get; private set; }
    ColorHSV flashColor;
    Transform follow;
    Vector3 followOffset;
    bool fade = false;

    void Update()
    {
        if (follow != null) {
            // Keeps the offset captured in Place; the followed transform's rotation is not
            // applied.
            transform.position = follow.position + followOffset;
        }
        if (flashDirection != 0) {
            // Flash bounces between 0 and 1, so with flashSpeed 2 each sweep takes half a second.
            flash = Mathf.Clamp(flash + flashDirection * flashSpeed * Time.deltaTime, 0, 1);
            if (flash == 0 || flash == 1) {
                flashDirection *= -1;
            }
            ColorHSV startColor = sr.color;
            // Hue and value come from flashColor and saturation is scaled by flash, while the
            // current alpha is kept so flashing does not undo a fade.
            sr.color = new ColorHSV(flashColor.h, flash*flashColor.s, flashColor.v, startColor.a);
        }
        if (fade) {
            fadeValue -= Time.deltaTime * fadeRate;
            sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, fadeValue);
            // With the default fadeRate of 2, this is reached half a second after StartFade.
            if (fadeValue <= 0) {
                Recycle();
            }
            backFadeValue = Mathf.Max(0, backFadeValue - Time.deltaTime * backFadeRate);
            sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, backFadeValue);
        }
    }

    public override void OnGive()
    {
        base.OnGive();
        fadeValue = 1;
        backFadeValue = 1;
        PhaseIndex = 0;
        // Both sprites restart at their first phase.
        sr.sprite = phaseSprites[PhaseIndex];
        if (baseSr) {
            BasePhaseIndex = 0;
            baseSr.sprite = basePhaseSprites[BasePhaseIndex];
        }
        fade = false;
        sr.color = new Color(1,1,1,1);
        if (baseSr) {
            baseSr.color = new Color(1,1,1,1);
        }
    }

    public void Place(Vector3 position, Quaternion rotation, float scaleFactor, Transform follow = null)
    {
        transform.position = position;
        transform.rotation = rotation;
        // The y scale stays 1, so only the ground footprint grows. For example, scaleFactor 3
        // gives (3, 1, 3).
        transform.localScale = new Vector3(scaleFactor, 1, scaleFactor);
        sr.sprite = phaseSprites[0];
        this.follow = follow;
        if (follow != null) {
            // The offset is fixed at placement time.
            followOffset = transform.position - follow.position;
        }
    }

    public void AdvancePhase()
    {
        // Wraps around, so with three sprites the index goes 0, 1, 2, 0.
        PhaseIndex = (PhaseIndex + 1) % phaseSprites.Length;
        sr.sprite = phaseSprites[PhaseIndex];
        OnAdvancePhase();
    }
    public void AdvanceBasePhase()
    {
        // Without a base renderer the base phase stays unchanged and its hook is not called.
        if (!baseSr) {
            return;
        }
        BasePhaseIndex = (BasePhaseIndex + 1) % basePhaseSprites.Length;
        baseSr.sprite = basePhaseSprites[BasePhaseIndex];
        OnAdvanceBasePhase();
    }
    public virtual void PhaseUpdate(float current, float max)
    {

    }

    protected virtual void OnAdvancePhase()
    {

    }
    protected virtual void OnAdvanceBasePhase()
    {

    }

    public void StartFade()
    {
        fade = true;
        follow = null;
        if (baseSr) {
            // The base disappears at once while the main sprite fades.
            baseSr.color = new Color(1,1,1,0);
        }
    }
    public void StartFlashing(float newFlashSpeed, Color newFlashColor)
    {
        flashSpeed = newFlashSpeed;
        flashColor = newFlashColor;
        flash = 0;
        flashDirection = 1;
    }
    
    public void ChangeFlashColor(Color newFlashColor)
    {
        flashColor = newFlashColor;
    }

    public void StopFlashing()
    {
        flash = 0;
        flashDirection = 0;
        // Resets to white but keeps the alpha, so a fade in progress continues.
        sr.color = new Color(1, 1, 1, sr.color.a);
    }
    public void SetSize(float width, float height) {
        sr.size = new Vector2(width, height);
        if (baseSr) {
            baseSr.size = new Vector2(width, height);
        }
    }
    public override void OnRecycle()
    {
        // Stops flashing so the next use from the pool starts white.
        StopFlashing();
    }
}

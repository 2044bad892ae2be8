/*
 * Shared setup for attack components that mark their area with a pooled splat. Activate turns the
 * action's offset and direction, scales the offset, fixes a standing origin and drops any old
 * splat; subclasses call CreateSplat when the area should appear.
 */
using UnityEngine;

//Base of the search components: places a splat for its search area and shares it along a chain of components
public abstract class AttackComponent : ActionComponent {
    protected Unit caster;
    protected ObjectPool<Splat> splatPool;
    protected Splat splat;
    protected ISearchArea search;
    protected Vector3 offset;
    protected float offsetFactor;
    protected bool follow;
    protected Vector3 direction;
    protected AttackComponent previousComponent;
    private float rotationAngle;
    private Vector3 fixedOrigin; //where the area stays when not following the caster

    public AttackComponent(Unit caster, ObjectPool<Splat> splatPool, ISearchArea search, float offsetFactor, bool follow, float rotationAngle) {
        this.caster = caster;
        this.splatPool = splatPool;
        this.search = search;
        this.offsetFactor = offsetFactor;
        this.follow = follow;
        this.rotationAngle = rotationAngle;
    }

    /// <summary>
    /// Copies the caster, pool, search area and settings of the previous component and keeps a link
    /// to it.
    /// </summary>
    public AttackComponent(AttackComponent previous) : this(previous.caster, previous.splatPool, previous.search, previous.offsetFactor, previous.follow, previous.rotationAngle) {
        previousComponent = previous;
    }

    public override void Activate(Vector3 offset, Vector3 direction) {
        base.Activate(offset, direction);
        // With rotationAngle 90, a forward direction (0, 0, 1) becomes (1, 0, 0); the offset is
        // turned the same way and then multiplied by offsetFactor.
        Quaternion rotation = Quaternion.Euler(0, rotationAngle, 0);
        this.offset = rotation * offset * offsetFactor;
        this.direction = rotation * direction;
        fixedOrigin = caster.transform.position + this.offset;
        splat = null;
    }

    protected void CreateSplat() {
        splat = splatPool.Give();
        // A following splat is placed at the caster's current position plus the offset and given
        // the caster's transform; otherwise it uses the origin captured in Activate.
        search.PlaceSplat(splat, follow ? caster.transform.position + offset : fixedOrigin, Quaternion.LookRotation(direction, Vector3.up), follow ? caster.transform : null);
    }

    public bool HasSplat() {
        return splat != null && splat.gameObject.activeSelf;
    }

    public Splat GetSplat() {
        return splat;
    }

    /// <summary>
    /// On cancel the splat fades out, while Recycle removes it at once; both drop the reference, so
    /// HasSplat turns false.
    /// </summary>
    public override void OnCancel() {
        base.OnCancel();
        if (HasSplat()) {
            splat.StartFade();
        }
        splat = null;
    }

    public override void Recycle() {
        base.Recycle();
        if (HasSplat()) {
            splat.Recycle();
        }
        splat = null;
    }
}

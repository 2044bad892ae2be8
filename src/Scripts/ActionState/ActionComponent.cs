/*
 * Each component belongs to the Action in CastingAction and passes that action's OnStart, OnFinish
 * and OnCancel on to its own effects. Activate, OnParry, Update and Recycle do nothing here and
 * only act in subclasses that override them.
 */
using UnityEngine;

public interface ITrigger {
    void Trigger();
}

public class ActionComponent {
    public Action CastingAction { get; set; }
    protected ActionEffect[] effects;

    public virtual void Activate(Vector3 offset, Vector3 direction) {
    }
    public virtual void OnStart() {
        // A component may have no effects array; then these calls do nothing.
        if (effects != null) {
            foreach (var effect in effects) {
                effect.OnStart();
            }
        }
    }
    public virtual void OnFinish() {
        if (effects != null) {
            foreach (var effect in effects) {
                effect.OnFinish();
            }
        }
    }
    public virtual void OnCancel() {
        if (effects != null) {
            foreach (var effect in effects) {
                effect.OnCancel();
            }
        }
    }
    public virtual void OnParry() {
    }
    public virtual void Update(float timeDelta, float currentTime, float maxTime) {
    }
    //put away anything left in the scene (splats)
    public virtual void Recycle() {
    }
}

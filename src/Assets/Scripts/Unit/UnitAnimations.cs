using System.Collections.Generic;
using UnityEngine;

public class UnitAnimations : MonoBehaviour
{
    [SerializeField]
    Animator legsAnimator;
    [SerializeField]
    Animator armsAnimator;

    List<AnimatorControllerParameter> legTriggers = new List<AnimatorControllerParameter>();
    List<AnimatorControllerParameter> armTriggers = new List<AnimatorControllerParameter>();
    // Start is called before the first frame update
    void Start()
    {
        // Triggers are cached once here. SetTrigger before Start resets nothing.
        foreach (AnimatorControllerParameter ac in armsAnimator.parameters) {
            if (ac.type == AnimatorControllerParameterType.Trigger) {
                armTriggers.Add(ac);
            }
        }
        foreach (AnimatorControllerParameter ac in legsAnimator.parameters) {
            if (ac.type == AnimatorControllerParameterType.Trigger) {
                legTriggers.Add(ac);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void ResetTriggers(bool arms = true) {
        List<AnimatorControllerParameter> triggers = arms ? armTriggers : legTriggers;
        Animator animator = arms ? armsAnimator : legsAnimator;
        for (int i = 0; i < triggers.Count; i++) {
            animator.ResetTrigger(triggers[i].name);
        }
    }
    public void SetWalkSpeed(float speed) {
        // Both animators get the same speed.
        legsAnimator.SetFloat("WalkSpeed", speed);
        armsAnimator.SetFloat("WalkSpeed", speed);
    }
    
    //When it happens the term "fade" will occur often, this is referring to the unintuitive term the AnimationControllers made by the developers
    //used for the concept of "transitioning to a different animation this frame."
    public void SetAnimationTime(string name, float time, bool arms = true) {
        (arms ? armsAnimator : legsAnimator).SetFloat(name, 1/time);
    }

    public void SetTrigger(string name, bool arms = true) {
        Animator animator = arms ? armsAnimator : legsAnimator;
        // Clears every pending trigger on that animator so only the new one fires.
        ResetTriggers(arms);
        animator.SetTrigger(name);
    }

    //Switches to an animation (non-trigger animations)
    public void SwitchTo(string name, bool arms = true, bool instant = false) {
        Animator animator = arms ? armsAnimator : legsAnimator;
        // Crossfades over 0.1 s of fixed time, or switches at once when instant.
        animator.CrossFadeInFixedTime(name, instant ? 0 : 0.1f);
    }
}

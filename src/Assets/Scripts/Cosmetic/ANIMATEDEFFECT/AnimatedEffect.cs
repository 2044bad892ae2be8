/*
 * A pooled effect that plays its starting animation each time it is handed out. It returns itself
 * to the pool once that animation has finished its first pass on layer 0 and is not in a
 * transition.
 */
using UnityEngine;

public class AnimatedEffect : PooledObject
{
    [SerializeField]
    Animator anim;
    [SerializeField]
    string startingAnimation;

    public override void OnGive() {
        anim.Play(startingAnimation);
    }
    public void Update()
    {
        //We die when we're done.
        if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 1 && !anim.IsInTransition(0)) {
            Recycle();
        }
    }
}

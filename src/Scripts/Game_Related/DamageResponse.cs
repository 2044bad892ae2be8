/*
 * Hooks that a unit's damage handling runs. Each gets the damage, the action and caster behind it,
 * what could parry it, the push velocity and the visual type, and answers whether the damage goes
 * ahead; the delegate version lets a method serve without a subclass.
 */
using UnityEngine;

//runs before a unit takes damage; returning false stops the damage
public abstract class DamageResponse
{
    public abstract bool OnDamage(int damage, Action castingAction, Unit caster, IParryable parryable, Vector3 velocity, DamageEffect.DamageVisualType damageType);
}

public class DelegateBasedDamageResponse : DamageResponse
{
    public delegate bool Response(int damage, Action castingAction, Unit caster, IParryable parryable, Vector3 velocity, DamageEffect.DamageVisualType damageType);
    private Response response;

    public DelegateBasedDamageResponse(Response response)
    {
        this.response = response;
    }

    public override bool OnDamage(int damage, Action castingAction, Unit caster, IParryable parryable, Vector3 velocity, DamageEffect.DamageVisualType damageType)
    {
        // All arguments go to the delegate unchanged, and its answer is returned as is.
        return response(damage, castingAction, caster, parryable, velocity, damageType);
    }
}

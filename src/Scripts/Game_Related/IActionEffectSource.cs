using UnityEngine;

//anything an effect can come from: a unit, or a missile it launched
public interface IActionEffectSource
{
    Unit GetCaster();
    Vector3 GetFacing();
    IParryable GetParryable(); //null when the attack can't be parried
}

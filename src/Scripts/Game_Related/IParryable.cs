/*
 * A parryable attack gives its direction and is told when parried.
 */
using UnityEngine;

public interface IParryable
{
    Vector3 GetParryDirection();
    void GetParried(Unit U, Vector3 direction);
}

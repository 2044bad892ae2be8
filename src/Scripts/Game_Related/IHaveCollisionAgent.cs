/// <summary>
/// Gives access to an object's CollisionAgent, whose collider radius search areas use.
/// </summary>
public interface IHaveCollisionAgent
{
    CollisionAgent GetCollisionAgent();
}

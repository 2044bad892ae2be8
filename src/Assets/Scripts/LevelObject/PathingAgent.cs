using UnityEngine;

public class PathingAgent
{
    private float radius;
    private CollisionAgent agent;

    public PathingAgent(float radius, CollisionAgent agent)
    {
        this.radius = radius;
        this.agent = agent;
    }

    public Vector3 GetPathingMovement(Transform target)
    {
        return GetPathingMovement(target.position);
    }

    //the direction to move in to reach the target around holes and walls (zero when there or when there is no way)
    public Vector3 GetPathingMovement(Vector3 target)
    {
        Vector3 position = agent.transform.position;
        Vector3 move = Pathing.instance.GetWaypoint(position, target, radius) - position;
        move.y = 0;
        return move.magnitude < 0.05f ? Vector3.zero : move.normalized;
    }
}

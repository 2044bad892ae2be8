/*
 * Agents register themselves and are stepped in LateUpdate, after the frame's Update calls. There
 * are three separate passes: every agent moves, then every agent detects collisions, then every
 * agent spaces itself. This way each check sees every agent's new position. Disabled agents are
 * skipped but stay registered.
 */
using System.Collections.Generic;
using UnityEngine;

//moves every registered agent by its velocity, then pushes overlapping agents apart (and out of walls)
public class CollisionManager : MonoBehaviour
{
    public static CollisionManager instance;
    private List<CollisionAgent> agents = new List<CollisionAgent>();

    private void Awake()
    {
        instance = this;
    }

    public void RegisterAgent(CollisionAgent agent)
    {
        agents.Add(agent);
    }

    public void UnregisterAgent(CollisionAgent agent)
    {
        agents.Remove(agent);
    }

    private void LateUpdate()
    {
        foreach (CollisionAgent agent in agents)
        {
            if (!agent.disabled)
            {
                agent.MoveUsingVelocity();
            }
        }
        foreach (CollisionAgent agent in agents)
        {
            if (!agent.disabled)
            {
                agent.DetectAgentCollisions();
            }
        }
        foreach (CollisionAgent agent in agents)
        {
            if (!agent.disabled)
            {
                agent.CollisionSpacing();
            }
        }
    }
}

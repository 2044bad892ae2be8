/*
 * Holds per-unit AI state: the unit, its pathing agent, its difficulty, and keyed float, vector
 * and object slots that score and command helpers use as memory across frames. Pathing agents live
 * in a static map keyed by unit, so every AIStatus built for the same unit shares one agent. The
 * keyed slots belong to each instance and persist only while that instance is reused.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIStatus {
    public Unit caster;
    public PathingAgent agent;
    public int AIDifficultyLevel;

    public Dictionary<string, float> stochasticValues = new Dictionary<string, float>();
    public Dictionary<string, Vector3> stochasticVectors = new Dictionary<string, Vector3>();
    public Dictionary<string, object> stochasticReferences = new Dictionary<string, object>();

    /// <summary>
    /// Each conversion from a Unit builds a fresh AIStatus with empty keyed slots, though it reuses
    /// the unit's pathing agent.
    /// </summary>
    public static implicit operator AIStatus(Unit U) => new AIStatus(U);

    private static Dictionary<Unit, PathingAgent> agents = new Dictionary<Unit,PathingAgent>();
  
    public AIStatus(Unit caster) {
        this.caster = caster;
        if(!agents.ContainsKey(caster)) {
            agents.Add(caster, new PathingAgent(caster.GetCollisionAgent().GetColliderRadius(), caster.GetCollisionAgent()));
        }
        agent = agents[caster];
        AIDifficultyLevel = caster.GetAIDifficulty();
    }

    public float GetReactionTime() {
        return caster.GetReactionTime();
    }


    /// <summary>
    /// The first call for a key seeds it with initialValue and applies change in the same call.
    /// With initial 0, change 0.3 and range 0..1 it returns 0.3; a later change of 0.9 then returns
    /// 1.
    /// </summary>
    public float StochasticAdd(string key, float initialValue, float change, float min, float max) {
        if(!stochasticValues.ContainsKey(key)) {
            stochasticValues[key] = initialValue;
        }
        stochasticValues[key] = Mathf.Clamp(stochasticValues[key] + change, min, max);
        return stochasticValues[key];
    }

    /// <summary>
    /// A missing key is stored with defaultValue, so later reads and direct writes find it.
    /// </summary>
    public Vector3 GetStochasticVector(string key, Vector3 defaultValue = default(Vector3)) {
        if(!stochasticVectors.ContainsKey(key)) {
            stochasticVectors[key] = defaultValue;
        }
        return stochasticVectors[key];
    }

}

/*
 * Combines several values, each clamped to 0..1, into a weighted average scaled by a clamped
 * dampening factor, giving a strategy score between 0 and 1.
 */
using UnityEngine;

public class AIScore {
    public static float Score(float dampening, params AIScoreEntry[] entries) {
        float totalWeight = 0f;
        dampening = Mathf.Clamp(dampening, 0f, 1f);
        for(int i = 0; i < entries.Length; i++) {
            totalWeight += entries[i].weight;
        }
        for(int i = 0; i < entries.Length; i++) {
            // Weights are rescaled in place to sum to 1, writing into the entries array itself.
            // Score(0.5, (0.8, 3), (0.2, 1)) gives weights 0.75 and 0.25, an average of 0.65 and a
            // result of 0.325.
            entries[i].weight /= totalWeight;
        }
        float score = 0f;
        for(int i = 0; i < entries.Length; i++) {
            score += entries[i].weight * Mathf.Clamp(entries[i].value, 0f, 1f);
        }
        score *= dampening;
        return score;
    }
}

public struct AIScoreEntry {
    public float weight;
    public float value;

    public AIScoreEntry(float value, float weight = 1f) {
        this.weight = weight;
        this.value = value;
    }
}

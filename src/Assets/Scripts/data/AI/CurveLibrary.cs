/*
 * Evaluates a straight line, intercept plus input times slope, used to map raw measurements into
 * score values.
 */
using UnityEngine;

public class CurveLibrary {
    public static float Linear(float input, float slope, float intercept = 0f) {
        return intercept + input * slope;
    }

}

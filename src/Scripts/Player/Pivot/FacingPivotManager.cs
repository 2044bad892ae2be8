/*
 * Sends a target direction to a set of facing pivots and sends a separate direction to a leg
 * pivot. It can save and restore all their rotations and turn them on and off together.
 * RestorePivotRotations needs an earlier SavePivotRotations call, because the saved list is only
 * created there.
 */
using UnityEngine;
using System.Collections.Generic;

public class FacingPivotManager : MonoBehaviour {
    [SerializeField]
    private FacingPivot[] pivots;
    [SerializeField]
    private FacingPivot legPivot;
    private List<Quaternion> savedRotations;
    private Quaternion savedLegRotation;
    private Vector3 targetDirection;

    private void Start() {
		
	}
	
	private void Update() {
		
	}

    public Quaternion GetRotation() {
        // Built from the last direction given to SetTargetDirection, with world up. The leg
        // direction does not affect it.
        return Quaternion.LookRotation(targetDirection, Vector3.up);
    }
    public void SetTargetDirection(Vector3 direction) {
        targetDirection = direction;
        for (int i = 0; i < pivots.Length; i++) {
            pivots[i].SetTargetDirection(direction);
        }
    }
    public void SetLegTargetDirection(Vector3 direction) {
        legPivot.SetTargetDirection(direction);
    }
    public void SavePivotRotations() {
        savedRotations = new List<Quaternion>();
        for(int i = 0; i < pivots.Length; i ++) {
            savedRotations.Add(pivots[i].transform.rotation);
        }
        savedLegRotation = legPivot.transform.rotation;
    }
    public void RestorePivotRotations() {
        // Restores by index, so it relies on the pivots array keeping the same order it had when
        // the rotations were saved.
        for (int i = 0; i < savedRotations.Count; i++) {
            pivots[i].transform.rotation = savedRotations[i];
        }
        legPivot.transform.rotation = savedLegRotation;
    }
    /// <summary>
    /// Turning a pivot off stops its Update, so it holds its current rotation. This lets saved or
    /// outside rotations stay in place.
    /// </summary>
    public void SetPivotsEnabled(bool enabled) {
        for(int i = 0; i < pivots.Length; i ++) {
            pivots[i].enabled = enabled;
        }
        legPivot.enabled = enabled;
    }
}

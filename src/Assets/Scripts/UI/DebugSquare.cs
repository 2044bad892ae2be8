/*
 * Registry of on-screen indicator squares keyed by an ID set in the inspector, so any code can
 * switch one between its on and off colours through the static UpdateValue without holding a
 * reference. Registration happens in Awake, and a later square with the same ID replaces the
 * earlier one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DebugSquare : MonoBehaviour
{
    static Dictionary<string, DebugSquare> instances = new Dictionary<string, DebugSquare>();
    [SerializeField]
    Image image;
    [SerializeField]
    Color offColor;
    [SerializeField]
    Color onColor;
    [SerializeField]
    string ID;

    public void Awake()
    {
        instances[ID] = this;
    }

    public void OnDestroy()
    {
        // Removes the entry only while it still points to this square, so destroying a replaced
        // duplicate does not unregister the newer one.
        if (instances.TryGetValue(ID, out DebugSquare square) && square == this) {
            instances.Remove(ID);
        }
    }

    public static void UpdateValue(string targetID, bool newValue) {
        // Unknown IDs are ignored.
        if (!instances.ContainsKey(targetID)) {
            return;
        }
        DebugSquare square = instances[targetID];
        square.image.color = newValue ? square.onColor : square.offColor;
    }
}

/*
 * Each frame, points every listed transform at the target with the same index. It sets the
 * transform's z scale to their distance times lengthFactor and its x and y scale to
 * thicknessFactor, so a z-aligned model spans from the transform to its target. The targets array
 * must be at least as long as transforms.
 */
using UnityEngine;

public class FacingTargetConstraint : MonoBehaviour
{
    [SerializeField]
    Transform[] transforms;
    [SerializeField]
    public Transform[] targets;
    [SerializeField]
    float lengthFactor = 1f;
    [SerializeField]
    float thicknessFactor = 1f;
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        for (int i = 0; i < transforms.Length; i++) {
            transforms[i].LookAt(targets[i]);
            transforms[i].localScale = new Vector3(thicknessFactor, thicknessFactor, 
                                                    Vector3.Distance(
                                                        transforms[i].position, targets[i].position)
                                                    * lengthFactor);
        }
    }
}

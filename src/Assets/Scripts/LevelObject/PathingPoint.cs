/*
 * One grid sample of Pathing, holding its position, hole flag, and hole and wall distances.
 */
using UnityEngine;

public class PathingPoint
{
    public Vector3 pos;
    public bool hole;
    public float distToHole;
    public float distToWall;
}

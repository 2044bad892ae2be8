using UnityEngine;

//links a wall to its neighbour: covers the unit from the wall's centre toward the neighbour it faces
public class WallConnector : PooledObject
{
    public void SetYRotation(float angle)
    {
        transform.rotation = Quaternion.Euler(0, angle, 0);
    }

    public Blocker GetBlocker()
    {
        Vector3 centre = transform.position + transform.rotation * Vector3.forward * 0.5f;
        return new Blocker(centre.x, centre.z, 1, 1);
    }
}

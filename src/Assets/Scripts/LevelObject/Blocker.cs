//an axis-aligned rectangle on the ground (x, z centre) that pathing can't go through
public struct Blocker
{
    public float x, z, sizeX, sizeZ;

    public Blocker(float x, float z, float sizeX, float sizeZ)
    {
        this.x = x;
        this.z = z;
        this.sizeX = sizeX;
        this.sizeZ = sizeZ;
    }
}

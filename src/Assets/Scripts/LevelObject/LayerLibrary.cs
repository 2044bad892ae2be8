/// <summary>
/// Bit masks for the terrain (8) and wall (9) layers.
/// </summary>
public static class LayerLibrary
{
    public static readonly int terrainLayer = 1 << 8;
    public static readonly int wallLayer = 1 << 9;
}

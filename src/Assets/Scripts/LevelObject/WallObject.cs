/*
 * Keeps a wall piece in a level grid joined to neighbouring walls of the same tiling group by
 * placing pooled connector objects between them. PrepareForTiling must run before Tile,
 * GetNeighbor or GetBlockers, because it stores the parent level and caches the box collider, and
 * it creates the connector pool when a connector name is set. Tile looks at the four side
 * neighbours on the parent's layer 1. It adds a connector toward each neighbour in the same group
 * and recycles connectors whose neighbour is gone or belongs to another group. OnRecycle returns
 * every connector to the pool, and GetBlockers reports the connectors and the wall body as
 * blockers.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WallObject : LevelLayerObject
{
    private Level currentParent;
    [SerializeField]
    private string connectorName;
    [SerializeField]
    private string tilingGroup;
    /// <summary>
    /// Holds at most one connector per direction. Tile and OnRecycle keep it in step with the pool:
    /// a connector leaves the pool only through AddConnector and goes back before its key is
    /// removed.
    /// </summary>
    private Dictionary<Direction8.Direction, WallConnector> connectors = new Dictionary<Direction8.Direction, WallConnector>();
    /// <summary>
    /// Only these four sides are tiled, so the diagonal offsets in VectorOffsetFromDirection are
    /// never used by Tile.
    /// </summary>
    private Direction8.Direction[] primaryDirections = new Direction8.Direction[] { Direction8.Direction.Up, Direction8.Direction.Down, Direction8.Direction.Left, Direction8.Direction.Right };
    private ObjectPool<WallConnector> connectorPool;
    private BoxCollider boxCollider;

    public void PrepareForTiling(Level parent)
    {
        currentParent = parent;

        if (boxCollider == null)
        {
            boxCollider = GetComponent<BoxCollider>();
        }

        // The pool is built once and kept across later calls. It stays null while connectorName is
        // empty.
        if (connectorPool == null && connectorName.Length > 0)
        {
            connectorPool = new ObjectPool<WallConnector>(connectorName, 5);
        }
    }

    public void Tile()
    {
        HashSet<Direction8.Direction> neighbors = new HashSet<Direction8.Direction>();

        // An empty or null group turns tiling off for this wall, and any connectors it already has
        // are left in place.
        if (tilingGroup == null || tilingGroup == "")
        {
            // no tiling!
            return;
        }

        foreach (var dir in primaryDirections)
        {
            WallObject neighbor = GetNeighbor(dir);
            // Walls join only when both tiling group strings are exactly equal.
            if (neighbor != null && neighbor.tilingGroup == tilingGroup)
            {
                neighbors.Add(dir);
                // The ContainsKey check makes repeated Tile calls idempotent, so a side that is
                // already joined does not get a second connector.
                if (!connectors.ContainsKey(dir))
                {
                    AddConnector(dir);
                }
            }
            else if (connectors.ContainsKey(dir))
            {
                connectors[dir].Recycle();
                connectors.Remove(dir);
            }
        }
    }

    public WallObject GetNeighbor(Direction8.Direction dir)
    {
        var offset = VectorOffsetFromDirection(dir);
        // Grid cells are two units apart. For example, an Up neighbour is looked up at key + (0,
        // 0, 2) in layer 1, and a missing key or a non-wall object there both give null.
        if (currentParent.layers[1].ContainsKey(key + offset))
        {
            LevelLayerObject neighborLayer = currentParent.layers[1][key + offset];
            if (neighborLayer is WallObject) {
                return (WallObject)neighborLayer;
            } else
            {
                return null;
            }
        }
        
        return null;
    }

    private Vector3Int VectorOffsetFromDirection(Direction8.Direction dir)
    {
        switch (dir)
        {
            case Direction8.Direction.Up:
                {
                    return new Vector3Int(0, 0, 2);
                }
            case Direction8.Direction.Down:
                {
                    return new Vector3Int(0, 0, -2);
                }
            case Direction8.Direction.Right:
                {
                    return new Vector3Int(2, 0, 0);
                }
            case Direction8.Direction.Left:
                {
                    return new Vector3Int(-2, 0, 0);
                }
            case Direction8.Direction.UpRight:
                {
                    return new Vector3Int(2, 0, 2);
                }
            case Direction8.Direction.UpLeft:
                {
                    return new Vector3Int(-2, 0, 2);
                }
            case Direction8.Direction.DownRight:
                {
                    return new Vector3Int(2, 0, -2);
                }
            case Direction8.Direction.DownLeft:
                {
                    return new Vector3Int(-2, 0, -2);
                }
            default:
                {
                    return Vector3Int.zero;
                }
        }
    }

    private void AddConnector(Direction8.Direction dir)
    {
        WallConnector newConnector = connectorPool.Give();
        connectors.Add(dir, newConnector);
        // The connector sits at the wall's own position and only its yaw changes: Up 0, Right 90,
        // Down 180, Left 270 degrees.
        newConnector.transform.position = transform.position;
        switch (dir)
        {
            case Direction8.Direction.Up: {
                    newConnector.SetYRotation(0);
                    break;
                }
            case Direction8.Direction.Down: {
                    newConnector.SetYRotation(180);
                    break;
                }
            case Direction8.Direction.Left: {
                    newConnector.SetYRotation(270);
                    break;
                }
            case Direction8.Direction.Right:
                {
                    newConnector.SetYRotation(90);
                    break;
                }
        }
    }

    public override void OnRecycle()
    {
        base.OnRecycle();
        foreach(var connector in connectors.Values)
        {
            connector.Recycle();
        }
        connectors.Clear();
    }

    public Blocker[] GetBlockers()
    {
        // The array has one extra slot for the wall body. For example, two connectors fill slots 0
        // and 1, and slot 2 gets the wall's own box, centred at its x and z and sized by the
        // collider's x and z extents.
        Blocker[] blockers = new Blocker[connectors.Count + 1];
        WallConnector[] connectorArray = connectors.Values.ToArray();
        for (int i = 0; i < connectorArray.Length; i++)
        {
            blockers[i] = connectorArray[i].GetBlocker();
        }
        blockers[blockers.Length - 1] = new Blocker(transform.position.x, transform.position.z, boxCollider.size.x, boxCollider.size.z);
        return blockers;
    }
}

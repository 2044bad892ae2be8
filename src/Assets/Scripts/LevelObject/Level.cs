/*
 * Turns level text into instantiated ground tiles, fixed objects and units, then builds the
 * pathing grid from them. Each line gives a prefab name or the word ground or hole, then x and z.
 * Tiles are made only after every line is read, so a hole removes its tile whether it comes before
 * or after the ground line. Every wall is handed the level before any wall is tiled, and the tiled
 * walls' blockers plus the tile keys make the new Pathing.instance. Load must run before
 * LoadForPlay, which walks every object Load made.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

//a level read from a level file: layers[0] ground tiles, layers[1] walls and other fixed objects (keyed by grid position); units only in objects
public class Level
{
    /// <summary>
    /// A later object at the same key replaces the earlier one in layers[1], but both stay in
    /// objects.
    /// </summary>
    public Dictionary<Vector3Int, LevelLayerObject>[] layers = { new Dictionary<Vector3Int, LevelLayerObject>(), new Dictionary<Vector3Int, LevelLayerObject>() };
    private List<LevelLayerObject> objects = new List<LevelLayerObject>();

    public void Load(string text)
    {
        HashSet<Vector3Int> ground = new HashSet<Vector3Int>();
        HashSet<Vector3Int> holes = new HashSet<Vector3Int>();
        foreach (string rawLine in text.Split('\n'))
        {
            int comment = rawLine.IndexOf('#');
            // Splitting on '\r' as well as spaces and tabs lets files with Windows line ends read
            // the same.
            string[] w = (comment >= 0 ? rawLine.Substring(0, comment) : rawLine).Split(new[] { ' ', '\t', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
            {
                continue;
            }
            Vector3 pos = new Vector3(float.Parse(w[1], CultureInfo.InvariantCulture), 0, float.Parse(w[2], CultureInfo.InvariantCulture));
            // The key rounds the position, while pos keeps the exact value for the transform: x
            // 3.6 keys as 4 but stands at 3.6.
            Vector3Int at = new Vector3Int(Mathf.RoundToInt(pos.x), 0, Mathf.RoundToInt(pos.z));
            if (w[0] == "ground")
            {
                // The bounds are inclusive and step by 2. For example, "ground 0 0 4 2" gives x 0,
                // 2, 4 and z 0, 2, which is six tiles.
                for (int x = at.x; x <= int.Parse(w[3]); x += 2)
                {
                    for (int z = at.z; z <= int.Parse(w[4]); z += 2)
                    {
                        ground.Add(new Vector3Int(x, 0, z));
                    }
                }
            }
            else if (w[0] == "hole")
            {
                holes.Add(at);
            }
            else
            {
                // Any other first word is loaded as a Resources prefab of that name.
                LevelLayerObject obj = Object.Instantiate(Resources.Load<LevelLayerObject>(w[0]));
                obj.key = at;
                obj.transform.position = pos;
                objects.Add(obj);
                // Units stay out of layers[1], so a unit never takes a wall's place there or joins
                // the tiling.
                if (!(obj is Unit))
                {
                    layers[1][at] = obj;
                }
                if (w.Length > 3 && obj is ILevelLayerOptions options)
                {
                    // The fourth word names an option, and a name not among the options gives
                    // index -1.
                    options.ApplyOption(System.Array.IndexOf(options.GetOptions(), w[3]));
                }
            }
        }

        foreach (Vector3Int key in ground)
        {
            if (!holes.Contains(key))
            {
                LevelLayerObject tile = Object.Instantiate(Resources.Load<LevelLayerObject>("Ground"));
                tile.key = key;
                tile.transform.position = new Vector3(key.x, -0.5f, key.z); //top of the tile at y = 0
                layers[0][key] = tile;
                objects.Add(tile);
            }
        }

        List<Blocker> blockers = new List<Blocker>();
        foreach (LevelLayerObject obj in layers[1].Values)
        {
            (obj as WallObject)?.PrepareForTiling(this);
        }
        foreach (LevelLayerObject obj in layers[1].Values)
        {
            if (obj is WallObject wall)
            {
                wall.Tile();
                blockers.AddRange(wall.GetBlockers());
            }
        }
        // The grid is built from the surviving tile keys and the wall blockers, and it replaces
        // any earlier instance.
        Pathing.instance = new Pathing(layers[0].Keys, blockers);
    }

    public void LoadForPlay()
    {
        foreach (LevelLayerObject obj in objects)
        {
            obj.LoadForPlay();
        }
    }
}

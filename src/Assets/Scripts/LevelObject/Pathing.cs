/*
 * Samples the level every half unit and answers movement questions for a unit of a given radius.
 * The constructor marks each point as a hole or not, records its distance to the nearest wall
 * blocker, and then its distance to the nearest hole; every later test reads these stored fields.
 * Straight segments are checked by sampling for holes and by slab tests for walls. GetWaypoint
 * turns to an A* search over the grid only when the straight segment fails. The static helpers go
 * through instance, so a Level must have built one first.
 */
using System.Collections.Generic;
using UnityEngine;

//a grid of points over the level (step apart) knowing where the holes are and how far each point is from holes and wall blockers
public class Pathing
{
    public static Pathing instance;
    private const float step = 0.5f;
    private const float wallTolerance = 0.1f; //units pushed against a wall can still walk along it
    private PathingPoint[,] points;
    private Vector3 origin;
    private List<Blocker> blockers;

    public Pathing(ICollection<Vector3Int> ground, List<Blocker> blockers)
    {
        this.blockers = blockers;
        int minX = int.MaxValue, minZ = int.MaxValue, maxX = int.MinValue, maxZ = int.MinValue;
        foreach (Vector3Int k in ground)
        {
            minX = Mathf.Min(minX, k.x); minZ = Mathf.Min(minZ, k.z); maxX = Mathf.Max(maxX, k.x); maxZ = Mathf.Max(maxZ, k.z);
        }
        // For ground keys with x from 0 to 10, origin.x is -2.
        origin = new Vector3(minX - 2, 0, minZ - 2); //a margin of holes around the ground
        // With minX 0 and maxX 10, (10 + 4) / 0.5 + 1 = 29 points, covering x from -2 to 12.
        points = new PathingPoint[(int)((maxX - minX + 4) / step) + 1, (int)((maxZ - minZ + 4) / step) + 1];
        List<PathingPoint> holes = new List<PathingPoint>();
        for (int i = 0; i < points.GetLength(0); i++)
        {
            for (int j = 0; j < points.GetLength(1); j++)
            {
                Vector3 pos = origin + new Vector3(i * step, 0, j * step);
                bool hole = true;
                foreach (Vector3Int k in ground)
                {
                    // Tiles are 2 wide and centred on their key, so a point is ground when it is
                    // within 1 of some key on both axes; it is a hole only when it is outside
                    // every tile.
                    hole &= Mathf.Abs(pos.x - k.x) > 1 || Mathf.Abs(pos.z - k.z) > 1;
                }
                points[i, j] = new PathingPoint { pos = pos, hole = hole, distToWall = float.MaxValue };
                if (hole)
                {
                    holes.Add(points[i, j]);
                }
                foreach (Blocker b in blockers)
                {
                    // This is the distance from the point to the rectangle, 0 inside it. A blocker
                    // at (0, 0) of size 1 with the point at (1.5, 0) gives dx = 1 and dz = 0, so
                    // 1.
                    float dx = Mathf.Max(0, Mathf.Abs(pos.x - b.x) - b.sizeX / 2), dz = Mathf.Max(0, Mathf.Abs(pos.z - b.z) - b.sizeZ / 2);
                    points[i, j].distToWall = Mathf.Min(points[i, j].distToWall, Mathf.Sqrt(dx * dx + dz * dz));
                }
            }
        }
        // This costs points times holes. A hole point measures 0 - step to itself, so it ends at
        // -0.5.
        foreach (PathingPoint p in points)
        {
            p.distToHole = p.hole ? 0 : float.MaxValue;
            foreach (PathingPoint h in holes)
            {
                p.distToHole = Mathf.Min(p.distToHole, Vector3.Distance(p.pos, h.pos) - step); //the hole's edge lies about a step before its first point
            }
        }
    }

    private PathingPoint GetPoint(Vector3 pos)
    {
        // Positions off the grid clamp to an edge point, and edge points lie in the hole margin.
        int i = Mathf.Clamp(Mathf.RoundToInt((pos.x - origin.x) / step), 0, points.GetLength(0) - 1);
        int j = Mathf.Clamp(Mathf.RoundToInt((pos.z - origin.z) / step), 0, points.GetLength(1) - 1);
        return points[i, j];
    }

    private static bool Pathable(PathingPoint p, float radius)
    {
        // A radius of 0.5 still accepts a point 0.4 from a wall.
        return !p.hole && p.distToHole >= radius && p.distToWall >= radius - wallTolerance;
    }

    public static bool IsPathable(Vector3 pos, float radius)
    {
        return Pathable(instance.GetPoint(pos), radius);
    }

    public static bool CheckConditionOnPoint(Vector3 pos, System.Func<PathingPoint, bool> condition)
    {
        return condition(instance.GetPoint(pos));
    }

    //no point along the way is a hole or closer to one than the radius (or than the start already is)
    public static bool DirectPathHasNoHoles(Vector3 from, Vector3 to, float radius)
    {
        // Capping the radius at the start's hole distance lets a unit already that close move on,
        // as long as it gets no closer.
        radius = Mathf.Min(radius, instance.GetPoint(from).distToHole);
        Vector3 delta = new Vector3(to.x - from.x, 0, to.z - from.z);
        // Samples are a quarter unit apart. A length of 3 gives ceil(12) + 1 = 13, and the loop
        // checks 14 points, both ends included.
        int samples = Mathf.CeilToInt(delta.magnitude / (step / 2)) + 1;
        for (int s = 0; s <= samples; s++)
        {
            PathingPoint p = instance.GetPoint(from + delta * s / samples);
            if (p.hole || p.distToHole < radius)
            {
                return false;
            }
        }
        return true;
    }

    //the segment misses every blocker grown by the radius
    public static bool DirectPathHasNoWalls(Vector3 from, Vector3 to, float radius)
    {
        foreach (Blocker b in instance.blockers)
        {
            float enter = 0, exit = 1;
            // The segment's 0..1 parameter range is narrowed by each axis slab of the blocker,
            // grown by radius minus tolerance. Overlap on both axes means the segment hits the
            // blocker.
            if (!Slab(from.x, to.x - from.x, b.x, b.sizeX / 2 + radius - wallTolerance, ref enter, ref exit)
                || !Slab(from.z, to.z - from.z, b.z, b.sizeZ / 2 + radius - wallTolerance, ref enter, ref exit))
            {
                continue;
            }
            return false;
        }
        return true;
    }

    private static bool Slab(float start, float delta, float centre, float half, ref float enter, ref float exit)
    {
        if (Mathf.Abs(delta) < 1e-6f)
        {
            // When the segment is parallel to this axis, it either lies inside the slab or misses
            // it; enter and exit are unchanged.
            return Mathf.Abs(start - centre) < half;
        }
        float t0 = (centre - half - start) / delta, t1 = (centre + half - start) / delta;
        enter = Mathf.Max(enter, Mathf.Min(t0, t1));
        exit = Mathf.Min(exit, Mathf.Max(t0, t1));
        return enter < exit;
    }

    private static bool DirectPath(Vector3 from, Vector3 to, float radius)
    {
        return DirectPathHasNoHoles(from, to, radius) && DirectPathHasNoWalls(from, to, radius);
    }

    public PathingPoint GetClosestPoint(Vector3 pos, float radius)
    {
        PathingPoint best = null;
        foreach (PathingPoint p in points)
        {
            // This is a linear scan for the nearest pathable point, and it gives null when no
            // point is pathable.
            if (Pathable(p, radius) && (best == null || (p.pos - pos).sqrMagnitude < (best.pos - pos).sqrMagnitude))
            {
                best = p;
            }
        }
        return best;
    }

    //the point to head for next on the way from one place to another: the target itself when the way is clear, else the furthest
    //visible point of an A* path over the grid; the start when there is no way
    public Vector3 GetWaypoint(Vector3 from, Vector3 to, float radius)
    {
        if (DirectPath(from, to, radius))
        {
            return to;
        }
        // Grid nodes are numbered i * width + j, with width being the count along z.
        int width = points.GetLength(1);
        PathingPoint startPoint = GetClosestPoint(from, radius), goalPoint = GetClosestPoint(to, radius);
        int start = Index(startPoint.pos), goal = Index(goalPoint.pos);
        Dictionary<int, int> previous = new Dictionary<int, int> { { start, start } };
        Dictionary<int, float> cost = new Dictionary<int, float> { { start, 0 } };
        System.Collections.Generic.PriorityQueue<int, float> open = new System.Collections.Generic.PriorityQueue<int, float>();
        open.Enqueue(start, 0);
        // The search stops as soon as the goal gets a predecessor, not when it is dequeued.
        while (open.Count > 0 && !previous.ContainsKey(goal))
        {
            int current = open.Dequeue();
            for (int di = -1; di <= 1; di++)
            {
                for (int dj = -1; dj <= 1; dj++)
                {
                    int i = current / width + di, j = current % width + dj;
                    if (i < 0 || j < 0 || i >= points.GetLength(0) || j >= width || !Pathable(points[i, j], radius))
                    {
                        continue;
                    }
                    int next = i * width + j;
                    // A diagonal step costs 1.414 * step. The queue priority adds the
                    // straight-line distance to the goal.
                    float nextCost = cost[current] + step * (di != 0 && dj != 0 ? 1.414f : 1);
                    // A cheaper route re-queues a node, and its older queue entry is still
                    // expanded later.
                    if (!cost.ContainsKey(next) || nextCost < cost[next])
                    {
                        cost[next] = nextCost;
                        previous[next] = current;
                        open.Enqueue(next, nextCost + Vector3.Distance(points[i, j].pos, goalPoint.pos));
                    }
                }
            }
        }
        if (!previous.ContainsKey(goal))
        {
            // Returning from makes the agent's move zero.
            return from;
        }
        List<Vector3> path = new List<Vector3>();
        // The walk goes back from the goal, so path[0] is the goal point and the last entry is the
        // start point.
        for (int n = goal; n != start; n = previous[n])
        {
            path.Add(points[n / width, n % width].pos);
        }
        path.Add(startPoint.pos);
        int w = path.Count - 1;
        // Starting at the start end, w moves toward the goal while the next point can be reached
        // directly from from, or while the current point is within a step of from. This gives the
        // furthest reachable point and never one already stood on.
        while (w > 0 && (DirectPath(from, path[w - 1], radius) || (path[w] - from).magnitude < step))
        {
            w--;
        }
        return path[w];
    }

    private int Index(Vector3 pos)
    {
        // This uses the same rounding as GetPoint but without clamping, which fits positions taken
        // from grid points.
        return Mathf.RoundToInt((pos.x - origin.x) / step) * points.GetLength(1) + Mathf.RoundToInt((pos.z - origin.z) / step);
    }
}

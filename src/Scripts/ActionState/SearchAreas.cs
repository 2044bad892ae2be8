using System;
using System.Collections.Generic;
using UnityEngine;

//An area in which units are searched for; which of them are targets is up to the caller
public interface ISearchArea {
    //ratio (0..1): how far the attack has swept
    List<Unit> GetTargets(Vector3 origin, Vector3 direction, float ratio);
    void PlaceSplat(Splat splat, Vector3 position, Quaternion rotation, Transform follow);
}

public static class SearchAreaUtility {
    //every unit in play whose body reaches into the area (position relative to the origin, the body's radius)
    public static List<Unit> FindUnits(Vector3 origin, Func<Vector3, float, bool> inside) {
        List<Unit> units = new List<Unit>();
        origin.y = 0;
        foreach (Unit U in Main.allEnemies) {
            if (inside(U.Get2DPosition() - origin, U.GetCollisionAgent().GetColliderRadius())) {
                units.Add(U);
            }
        }
        if (Main.player != null && Main.player.LoadedForPlay && inside(Main.player.Get2DPosition() - origin, Main.player.GetCollisionAgent().GetColliderRadius())) {
            units.Add(Main.player);
        }
        return units;
    }

    //angle of delta from direction around the y axis, in radians (clockwise seen from above, like Quaternion.Euler(0, a, 0))
    public static float SignedAngle(Vector3 direction, Vector3 delta) {
        return Mathf.Atan2(direction.z * delta.x - direction.x * delta.z, direction.x * delta.x + direction.z * delta.z);
    }
}

[Serializable]
public class CircularSearchArea : ISearchArea {
    [SerializeField]
    private float radius;

    public CircularSearchArea(float radius) {
        this.radius = radius;
    }
    //grows to its full radius with the ratio
    public List<Unit> GetTargets(Vector3 origin, Vector3 direction, float ratio) {
        return SearchAreaUtility.FindUnits(origin, (delta, r) => delta.magnitude <= radius * ratio + r);
    }
    public List<Unit> GetTargets(Vector3 origin, Vector3 direction) {
        return GetTargets(origin, direction, 1);
    }
    public void PlaceSplat(Splat splat, Vector3 position, Quaternion rotation, Transform follow) {
        splat.Place(position, rotation, radius, follow);
    }
}

public class SectorSearchArea : ISearchArea {
    private float radius;
    private float angle;

    public SectorSearchArea(float radius, float angle) {
        this.radius = radius;
        this.angle = angle;
    }
    //sweeps from one edge (-angle/2) across to the other with the ratio
    public List<Unit> GetTargets(Vector3 origin, Vector3 direction, float ratio) {
        return SearchAreaUtility.FindUnits(origin, (delta, r) => {
            float dist = delta.magnitude;
            if (dist <= r) {
                return true;
            }
            float margin = Mathf.Asin(Mathf.Min(1, r / dist));
            float a = SearchAreaUtility.SignedAngle(direction, delta);
            return dist <= radius + r && a >= -angle / 2 - margin && a <= -angle / 2 + angle * ratio + margin;
        });
    }
    public void PlaceSplat(Splat splat, Vector3 position, Quaternion rotation, Transform follow) {
        splat.Place(position, rotation, radius, follow);
    }
}

//from the origin along the direction
public class RectangularSearchArea : ISearchArea {
    private float width;
    private float length;

    public RectangularSearchArea(float width, float length) {
        this.width = width;
        this.length = length;
    }
    //extends to its full length with the ratio
    public List<Unit> GetTargets(Vector3 origin, Vector3 direction, float ratio) {
        Vector3 forward = new Vector3(direction.x, 0, direction.z).normalized;
        return SearchAreaUtility.FindUnits(origin, (delta, r) => {
            float along = Vector3.Dot(delta, forward);
            float across = forward.z * delta.x - forward.x * delta.z;
            return along >= -r && along <= length * ratio + r && Mathf.Abs(across) <= width / 2 + r;
        });
    }
    public void PlaceSplat(Splat splat, Vector3 position, Quaternion rotation, Transform follow) {
        splat.Place(position, rotation, 1, follow);
        splat.SetSize(width, length);
    }
}

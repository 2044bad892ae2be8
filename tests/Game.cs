// Helpers shared by the tests: a scene built by the example's host code from a level text, and lookups of its units.
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests run one at a time, as the assembly attribute sets, since each scene lives in statics such
/// as Main.player and Main.allEnemies.
/// </summary>
public static class Game
{
    //builds the scene on a level given as lines, e.g. "ground -6 -6 6 6", "Apple 0 0 Player"
    public static Main Start(params string[] levelLines)
    {
        return Scene.Build(new TextAsset(string.Join("\n", levelLines)));
    }

    public static T Unit<T>(int index = 0) where T : Unit
    {
        // The index counts only units of type T, in the order FindObjectsOfType returns them.
        return Object.FindObjectsOfType<Unit>().OfType<T>().ElementAt(index);
    }
}

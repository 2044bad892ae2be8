/*
 * Builds the shipped level through Scene.Build(null), then holds W for one second: the player must
 * advance more than 1 in z and the Pear must end closer to it.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void ShippedLevelPlays_WalkingMovesThePlayerAndTheAICloseIn()
    {
        Scene.Build(null);
        Apple player = (Apple)Main.player;
        Vector3 start = player.transform.position;
        Pear pear = Game.Unit<Pear>();
        float pearDistance = Vector3.Distance(pear.transform.position, start);
        Scene.Play("1 W");
        Assert.True(player.transform.position.z > start.z + 1);
        Assert.True(Vector3.Distance(pear.transform.position, player.transform.position) < pearDistance);
    }
}

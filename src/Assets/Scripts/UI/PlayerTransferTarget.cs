/*
 * Each frame, while play is on and the player can transfer, finds the living enemy nearest the
 * mouse's ground point and moves the marker onto it. lastValidHighlight keeps the last enemy found
 * after the highlight clears, and Awake resets it so a new scene starts with none.
 */
using UnityEngine;

//when the player can transfer, highlights the enemy nearest the mouse
public class PlayerTransferTarget : MonoBehaviour
{
    public static PlayerTransferTarget instance;
    public static Unit lastValidHighlight;
    [System.NonSerialized] public Unit currentHighlight;

    void Awake()
    {
        instance = this;
        lastValidHighlight = null;
    }

    void Update()
    {
        // The highlight is cleared each frame, so it is null whenever transfer isn't possible, and
        // the marker then stays where it was.
        currentHighlight = null;
        if (Main.ingame && Main.player.CanTransfer())
        {
            Vector3 mouse = InputLibrary.GameplayMouseGroundPosition();
            foreach (Unit enemy in Main.allEnemies)
            {
                // The comparison is strict, so on a tie the enemy earlier in allEnemies is kept.
                if (!enemy.dead && (currentHighlight == null || Vector3.Distance(enemy.Get2DPosition(), mouse) < Vector3.Distance(currentHighlight.Get2DPosition(), mouse)))
                {
                    currentHighlight = enemy;
                }
            }
        }

        if (currentHighlight != null)
        {
            lastValidHighlight = currentHighlight;
            transform.position = currentHighlight.Get2DPosition();
        }
    }
}

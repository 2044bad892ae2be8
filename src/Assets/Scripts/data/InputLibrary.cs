using UnityEngine;

public static class InputLibrary
{
    public static Vector3 gameplayMouseDirection = Vector3.forward; //third person camera: the mouse point's direction and distance from the player
    public static float gameplayMouseMagnitude = 5;

    //the mouse's point on the ground (y = 0)
    public static Vector3 GameplayMouseGroundPosition()
    {
        if (Main.instance.thirdPersonCamera)
        {
            return Main.player.Get2DPosition() + gameplayMouseDirection * gameplayMouseMagnitude;
        }

        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        Vector3 ground = ray.origin - ray.direction * (ray.origin.y / ray.direction.y);
        return new Vector3(ground.x, 0, ground.z);
    }
}

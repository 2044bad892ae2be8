using UnityEngine;

public class OffsetBasedCamera : MonoBehaviour
{
    [SerializeField] protected Vector3 offset = new Vector3(0, 10, -6); //from the player's ground position

    //places the camera at its offset from the player, looking at them
    public virtual void InitializeOffset()
    {
        transform.position = Main.player.Get2DPosition() + offset;
        transform.rotation = Quaternion.LookRotation(-offset, Vector3.up);
    }
}

using UnityEngine;

//the ring under the player; on a transfer it travels to the new unit, which then becomes the player
public class PlayerRing : MonoBehaviour
{
    public static PlayerRing instance;
    [System.NonSerialized] public Unit transferTarget; //non-null while travelling
    [SerializeField] private float transferSpeed = 20;

    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        if (transferTarget != null)
        {
            transform.position = Vector3.MoveTowards(transform.position, transferTarget.Get2DPosition(), transferSpeed * Time.deltaTime);
            if (transform.position == transferTarget.Get2DPosition())
            {
                Unit arrived = transferTarget;
                transferTarget = null;
                arrived.FinishTransfer();
            }
        }
        else if (Main.player != null)
        {
            transform.position = Main.player.Get2DPosition();
        }
    }

    public void StartTransfer(Unit newPlayer)
    {
        transferTarget = newPlayer;
    }
}

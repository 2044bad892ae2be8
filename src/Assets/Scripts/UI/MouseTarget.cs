using UnityEngine;

//marks the mouse's point on the ground; the player's unit colours it by its action state
public class MouseTarget : MonoBehaviour
{
    [SerializeField] private SpriteRenderer sr;

    void Awake()
    {
        Main.mouseTarget = this;
    }

    void Update()
    {
        if (Main.ingame)
        {
            transform.position = InputLibrary.GameplayMouseGroundPosition();
        }
    }

    public void SetColor(Color color)
    {
        sr.color = color;
    }
}

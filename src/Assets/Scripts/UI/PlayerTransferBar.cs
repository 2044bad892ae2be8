using UnityEngine;
using UnityEngine.UI;

//the player's transfer charge: one segment per charge, showing the unit it was taken from
public class PlayerTransferBar : MonoBehaviour
{
    public static PlayerTransferBar instance;
    [SerializeField] private Image[] segments; //one per charge (Unit's playerMaxTransferCharge = 4)

    void Awake()
    {
        instance = this;
    }

    public void UpdateVisual(int charge)
    {
        for (int i = 0; i < segments.Length; i++)
        {
            segments[i].fillAmount = i < charge ? 1 : 0;
        }
    }

    //the last amount segments up to charge show the sprite
    public void SetSprite(int charge, int amount, Sprite sprite)
    {
        for (int i = Mathf.Max(0, charge - amount); i < charge; i++)
        {
            segments[i].sprite = sprite;
        }
    }
}

using UnityEngine;
using UnityEngine.UI;

//a unit's health over its head (each unit instantiates its own from its prefab)
public class HPBar : MonoBehaviour
{
    public Sprite fullSprite; //also the unit's picture in the player's transfer bar
    [SerializeField] private Image fill;
    [SerializeField] private Image stun;
    [SerializeField] private Vector3 offset = new Vector3(0, 2, 0);
    private int maxHealth;

    public void Setup(int maxHealth)
    {
        this.maxHealth = maxHealth;
        fill.sprite = fullSprite;
    }

    public void UpdateVisual(int health)
    {
        fill.fillAmount = Mathf.Clamp01((float)health / maxHealth);
    }

    public void Follow(Transform target)
    {
        transform.position = target.position + offset;
    }

    public void HideStun()
    {
        stun.gameObject.SetActive(false);
    }
}

/*
 * Shows an ability's cooldown by setting a UI image's fill to the given ratio.
 */
using UnityEngine;
using UnityEngine.UI;

public class AbilityIcon : MonoBehaviour
{
    [SerializeField]
    Image cooldown;

    public void UpdateFill(float ratio) {
        cooldown.fillAmount = ratio;
    }
}

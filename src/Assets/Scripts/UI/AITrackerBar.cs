/*
 * One AITracker bar, which shows a score as two-decimal text and as image fill, with a title and a
 * colour, and sized through its RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;

public class AITrackerBar : MonoBehaviour
{
    [SerializeField]
    Image barImage;
    [SerializeField]
    Text valueText;
    [SerializeField]
    Text titleText;
    [SerializeField]
    RectTransform rt;
    public void Awake()
    {

    }

    public void UpdateValue(float value) {
        valueText.text = value.ToString("F2");
        // The text shows the raw value, while the image fill is limited to 0 to 1.
        barImage.fillAmount = value;
    }
    public void SetColor(Color color) {
        barImage.color = color;
    }
    public void SetTitleText(string text) {
        titleText.text = text;
    }
    /// <summary>
    /// The Vector3 is converted to a Vector2, so z is dropped.
    /// </summary>
    public void SetScale(Vector3 sizeDelta) {
        rt.sizeDelta = sizeDelta;
    }
}

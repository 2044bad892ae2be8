// Stand-in for the Unity engine: UnityEngine.UI placeholders (Image, Text) that keep what is set on them.
namespace UnityEngine.UI
{
    public partial class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public partial class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public partial class Text : Graphic
    {
        public string text = "";
    }
}

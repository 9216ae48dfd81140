// Stand-in for NGUI's widgets (UIWidget, UISprite, UILabel): plain state, nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;
    public int width = 100;
    public int height = 100;
}

public class UISprite : UIWidget
{
    public string spriteName;

    // No atlas: the size is kept as it is.
    public void MakePixelPerfect()
    {
    }
}

public class UILabel : UIWidget
{
    public string text = "";
}

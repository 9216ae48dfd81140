// Stand-in for NGUI's UIGrid, UITable, UIProgressBar and UISlider: plain state, no layout.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public void Reposition()
    {
    }
}

public class UITable : MonoBehaviour
{
    public void Reposition()
    {
    }
}

public class UIProgressBar : MonoBehaviour
{
    private float _Value = 1f;

    public float value
    {
        get { return _Value; }
        set { _Value = System.Math.Clamp(value, 0f, 1f); }
    }
}

public class UISlider : UIProgressBar
{
}

// Stand-in for NGUI's UIButton: clicks come from UnityEngine.Host.Click.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();
    public Color defaultColor;
    public Color hover;
    public Color pressed;
}

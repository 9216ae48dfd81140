// Stand-in for NGUI's TweenAlpha: fades from -> to over duration, then runs onFinished once.
using System.Collections.Generic;
using UnityEngine;

public class TweenAlpha : MonoBehaviour
{
    public float from = 1f;
    public float to = 1f;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    private float _Factor;
    private float _Value;

    // Also sets the alpha of a widget on the same object.
    public float value
    {
        get { return _Value; }
        set
        {
            _Value = value;
            var widget = GetComponent<UIWidget>();
            if (widget != null)
            {
                var c = widget.color;
                c.a = value;
                widget.color = c;
            }
        }
    }

    public void ResetToBeginning()
    {
        _Factor = 0f;
        value = from;
    }

    public void PlayForward()
    {
        enabled = true;
    }

    void Update()
    {
        _Factor = duration > 0f ? _Factor + Time.deltaTime / duration : 1f;
        if (_Factor < 1f)
        {
            value = from + (to - from) * _Factor;
            return;
        }
        _Factor = 1f;
        value = to;
        enabled = false;
        EventDelegate.Execute(onFinished);
    }
}

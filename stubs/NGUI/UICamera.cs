// Stand-in for NGUI's UICamera: input flags and the event state that UnityEngine.Host sets.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 pos;
        public Vector2 delta;
    }

    public static MouseOrTouch currentTouch;
    public static Camera currentCamera;
    public static GameObject fallThrough;

    internal static readonly List<UICamera> _List = new List<UICamera>();

    public bool useMouse = true;
    public bool useTouch = true;

    // Enabled UICameras, highest camera depth first (equal depths keep their order).
    public static List<UICamera> list
    {
        get
        {
            for (int i = 1; i < _List.Count; i++)
            {
                var cam = _List[i];
                int j = i - 1;
                for (; j >= 0 && _Depth(_List[j]) < _Depth(cam); j--)
                {
                    _List[j + 1] = _List[j];
                }
                _List[j + 1] = cam;
            }
            return _List;
        }
    }

    public Camera cachedCamera
    {
        // GetComponent runs on every read here, whereas NGUI caches the camera after the first
        // lookup.
        get { return GetComponent<Camera>(); }
    }

    private static float _Depth(UICamera cam)
    {
        var c = cam.cachedCamera;
        return c != null ? c.depth : 0f;
    }

    void OnEnable()
    {
        if (!_List.Contains(this))
        {
            _List.Add(this);
        }
    }

    void OnDisable()
    {
        _List.Remove(this);
    }
}

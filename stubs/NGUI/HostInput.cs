// Stand-in for NGUI's input handling: the host's part that delivers clicks, presses and drags.
namespace UnityEngine
{
    public static partial class Host
    {
        private static UICamera.MouseOrTouch _Touch = new UICamera.MouseOrTouch();

        // True when delivered: the button's UI camera takes input, the button is active and enabled
        // and its collider is present and enabled.
        public static bool Click(UIButton bt)
        {
            var cam = _FindUICamera(bt.transform);
            if (cam == null || !_TakesInput(cam) || !bt.enabled || !bt.gameObject.activeInHierarchy)
            {
                return false;
            }
            var col = bt.GetComponent<Collider>();
            if (col == null || !col.enabled)
            {
                return false;
            }
            UICamera.currentCamera = cam.cachedCamera;
            UICamera.currentTouch = _Touch;
            EventDelegate.Execute(bt.onClick);
            return true;
        }

        // A press or drag hits no widget: it goes to UICamera.fallThrough, through the first UI camera.
        public static void Press(Vector2 screenPos, bool pressed)
        {
            _Touch.delta = new Vector2(0f, 0f);
            _Touch.pos = screenPos;
            _SendToFallThrough("OnPress", pressed);
        }

        public static void Drag(Vector2 screenPos)
        {
            _Touch.delta = new Vector2(screenPos.x - _Touch.pos.x, screenPos.y - _Touch.pos.y);
            _Touch.pos = screenPos;
            _SendToFallThrough("OnDrag", _Touch.delta);
        }

        static partial void _ResetInput()
        {
            _Touch = new UICamera.MouseOrTouch();
            UICamera.currentTouch = null;
            UICamera.currentCamera = null;
            UICamera.fallThrough = null;
            UICamera._List.Clear();
            Advertisements.Advertisement.TestAnswer = Advertisements.ShowResult.Finished;
            Advertisements.Advertisement._Answer = null;
            Purchasing.Store.TestPaid = false;
            Purchasing.Store.TestPrice = null;
        }

        private static bool _TakesInput(UICamera cam)
        {
            return cam.enabled && cam.gameObject.activeInHierarchy && (cam.useMouse || cam.useTouch);
        }

        // The first ancestor (the button included) with a UICamera on itself or a direct child.
        private static UICamera _FindUICamera(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var cam = t.GetComponent<UICamera>();
                for (int i = 0; cam == null && i < t.childCount; i++)
                {
                    cam = t.GetChild(i).GetComponent<UICamera>();
                }
                if (cam != null)
                {
                    return cam;
                }
            }
            return null;
        }

        private static void _SendToFallThrough(string method, object arg)
        {
            var list = UICamera.list;
            var target = UICamera.fallThrough;
            if (list.Count == 0 || !_TakesInput(list[0]) || target == null || !target.activeInHierarchy)
            {
                return;
            }
            UICamera.currentCamera = list[0].cachedCamera;
            UICamera.currentTouch = _Touch;
            target.SendMessage(method, arg);
        }
    }
}

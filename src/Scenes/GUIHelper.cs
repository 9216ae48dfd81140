using UnityEngine;

namespace Scenes
{
    /// <summary>
    /// Finds the current scene's UI objects by path under the root that the scene script sets.
    /// </summary>
    public static class GUIHelper
    {
        private static GameObject _Root;

        public static void SetRoot(GameObject root)
        {
            _Root = root;
        }

        public static GameObject GetObj()
        {
            return _Root;
        }

        public static GameObject GetObj(string path)
        {
            Transform t = _Root.transform.Find(path);
            if (t == null)
            {
                Debug.LogWarning("GUIHelper: no object at " + _Root.name + "/" + path);
                return null;
            }
            return t.gameObject;
        }

        public static T GetObj<T>(string path) where T : Component
        {
            GameObject obj = GetObj(path);
            return obj == null ? null : obj.GetComponent<T>();
        }

        public static T GetObj<T>() where T : Component
        {
            return _Root.GetComponentInChildren<T>(true);
        }

        /// <summary>
        /// Calls target.methodName(button) on click; binding the button again replaces the old call.
        /// </summary>
        public static void AddButtonEvent(MonoBehaviour target, string methodName, UIButton button)
        {
            var d = new EventDelegate(target, methodName);
            d.parameters[0].obj = button;
            EventDelegate.Set(button.onClick, d);
        }
    }
}

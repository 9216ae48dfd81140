using UnityEngine;
using UnityEngine.SceneManagement;

namespace Scenes.Bases
{
    /// <summary>
    /// Base of the scene scripts: its object is the GUIHelper root. It stays disabled (no Update)
    /// until the scene turns it on; GameBehaviourScript does so once its cooldowns exist.
    /// </summary>
    public abstract class SceneBaseBehaviourScript : MonoBehaviour
    {
        public const float FADE_TIME = 0.5f;

        protected abstract void _InitComplete();

        protected virtual void Awake()
        {
            GUIHelper.SetRoot(gameObject);
        }

        protected virtual void Start()
        {
            GUIHelper.SetRoot(gameObject);
            enabled = false;
            _InitComplete();
        }

        protected virtual void Update()
        {
        }

        protected virtual void OnGUI()
        {
        }

        protected virtual void OnDestroy()
        {
            if (GUIHelper.GetObj() == gameObject)
            {
                GUIHelper.SetRoot(null);
            }
        }

        public void StartLoadScene(string name)
        {
            SceneManager.LoadScene(name);
        }

        protected void _AddButtonEvent(UIButton bt)
        {
            AddButtonEvent(bt, this);
        }

        public static void AddButtonEvent(UIButton bt, MonoBehaviour target)
        {
            GUIHelper.AddButtonEvent(target, "_OnClick", bt);
        }
    }
}

using UnityEngine;
using Characters.Action;

namespace MELLAZO.Effect
{
    public class EffObj : MonoBehaviour
    {
        /// <summary>
        /// Instantiates Resources "eff/key" at the sender's object and attaches it there (untracked).
        /// </summary>
        public static EffObj Create(IActionSender sender, string key)
        {
            Object prefab = Resources.Load("eff/" + key);
            if (prefab == null)
            {
                Debug.LogWarning("no effect eff/" + key);
            }
            GameObject obj = prefab != null ? (GameObject)Instantiate(prefab) : new GameObject(key);
            Transform at = sender.GetGameObject().transform;
            obj.transform.position = at.position;
            obj.transform.rotation = at.rotation;
            EffObj eff = obj.AddComponent<EffObj>();
            sender.AddEff(null, eff);
            return eff;
        }

        public void Dispose()
        {
            if (this != null)
            {
                Destroy(gameObject);
            }
        }
    }
}

using UnityEngine;
using Lib;

namespace Characters
{
    public static class RagdollHelper
    {
        /// <summary>
        /// Reads a ragdoll file (Resources TextAsset, one bone a line: name and collider radius)
        /// and gives each listed bone of the model a Rigidbody and a SphereCollider.
        /// </summary>
        public static void Read(GameObject model, string path)
        {
            TextAsset text = Resources.Load<TextAsset>(path);
            foreach (string line in text.text.Split('\n'))
            {
                string[] cells = line.Trim().Split(new char[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (cells.Length < 2 || cells[0].StartsWith("#"))
                {
                    continue;
                }
                GameObject bone = GameObjectUtils.FindChild(model, cells[0]);
                if (bone == null || bone.GetComponent<Rigidbody>() != null)
                {
                    continue;
                }
                bone.AddComponent<Rigidbody>();
                bone.AddComponent<SphereCollider>().radius = Data.DataManager.ToFloat(cells[1]);
            }
        }
    }
}

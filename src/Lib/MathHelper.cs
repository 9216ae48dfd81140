using System.Collections.Generic;
using UnityEngine;

namespace Lib
{
    /// <summary>
    /// Directions on the ground plane (degrees around y, 0 along +z) and the fan hit test.
    /// </summary>
    public static class MathHelper
    {
        public static Vector3 AddDir(Vector3 vec, float dir)
        {
            return Quaternion.AngleAxis(dir, Vector3.up) * vec;
        }

        public static float GetRotY(GameObject obj)
        {
            return GetRotY(obj.transform.forward);
        }

        public static float GetRotY(Vector3 vec)
        {
            return Mathf.Atan2(vec.x, vec.z) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Objects with a collider in layerMask within dist of pos whose direction lies within
        /// angle/2 of rotY, nearest first, at most maxCount. An object at pos itself counts.
        /// </summary>
        public static List<GameObject> HitTestFan(Vector3 pos, float dist, float rotY, float angle, int layerMask, int maxCount)
        {
            var hits = new List<GameObject>();
            foreach (Collider col in Physics.OverlapSphere(pos, dist, layerMask))
            {
                GameObject obj = col.gameObject;
                Vector3 vec = obj.transform.position - pos;
                vec.y = 0;
                if (hits.Contains(obj))
                {
                    continue;
                }
                if (vec.sqrMagnitude < 0.0001f || Mathf.Abs(Mathf.DeltaAngle(rotY, GetRotY(vec))) <= angle / 2)
                {
                    hits.Add(obj);
                }
            }
            hits.Sort((a, b) => (a.transform.position - pos).sqrMagnitude.CompareTo((b.transform.position - pos).sqrMagnitude));
            if (hits.Count > maxCount)
            {
                hits.RemoveRange(maxCount, hits.Count - maxCount);
            }
            return hits;
        }
    }
}

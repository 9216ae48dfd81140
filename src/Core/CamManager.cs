using UnityEngine;

namespace Core
{
    /// <summary>
    /// The main camera: follows a target from behind along its own view direction.
    /// </summary>
    public static class CamManager
    {
        private const float FOLLOW_DISTANCE = 12f;
        private const float DEAD_DISTANCE = 6f;

        /// <summary>
        /// The camera's yaw in radians (0 looks along +z).
        /// </summary>
        public static float RotY
        {
            get
            {
                Camera cam = Camera.main;
                return cam == null ? 0f : cam.transform.eulerAngles.y * Mathf.Deg2Rad;
            }
        }

        public static GameObject GetCameraGameObject()
        {
            Camera cam = Camera.main;
            return cam == null ? null : cam.gameObject;
        }

        /// <summary>
        /// isDead: the camera closes in on the fallen target.
        /// </summary>
        public static void SetTarget(GameObject target, bool isDead)
        {
            GameObject cam = GetCameraGameObject();
            if (cam == null)
            {
                return;
            }
            CamFollow follow = cam.GetComponent<CamFollow>();
            if (follow == null)
            {
                follow = cam.AddComponent<CamFollow>();
            }
            follow.Target = target == null ? null : target.transform;
            follow.Distance = isDead ? DEAD_DISTANCE : FOLLOW_DISTANCE;
        }

        public static void SetBackgroundColor(Color color)
        {
            Camera cam = Camera.main;
            if (cam != null)
            {
                cam.backgroundColor = color;
            }
        }
    }

    public class CamFollow : MonoBehaviour
    {
        public Transform Target;
        public float Distance;

        private void LateUpdate()
        {
            if (Target != null)
            {
                transform.position = Target.position - transform.forward * Distance;
            }
        }
    }
}

/*
 * Animates the scene fog from its current settings to new ones over a given time, using a
 * temporary GameObject that is destroyed at the end.
 */
using UnityEngine;

namespace Core
{
    /// <summary>
    /// Fades RenderSettings' fog colour and distances to the given ones, then removes itself.
    /// </summary>
    public class FogBehaviour : MonoBehaviour
    {
        private Color _FromColor;
        private Color _ToColor;
        private float _FromStart;
        private float _ToStart;
        private float _FromEnd;
        private float _ToEnd;
        private float _Time;
        private float _Elapsed;

        public static FogBehaviour Create(Color color, float start, float end, float time)
        {
            var fog = new GameObject("fog").AddComponent<FogBehaviour>();
            // The start values are whatever RenderSettings hold at creation, so a fade begun
            // during another one starts from that fade's midway values.
            fog._FromColor = RenderSettings.fogColor;
            fog._FromStart = RenderSettings.fogStartDistance;
            fog._FromEnd = RenderSettings.fogEndDistance;
            fog._ToColor = color;
            fog._ToStart = start;
            fog._ToEnd = end;
            fog._Time = time;
            return fog;
        }

        private void Update()
        {
            _Elapsed += Time.deltaTime;
            // Progress is linear: with time 2 and 0.5 s elapsed, t is 0.25. A time of 0 or less
            // jumps to the target on the first frame.
            float t = _Time <= 0 ? 1f : Mathf.Clamp01(_Elapsed / _Time);
            RenderSettings.fogColor = Color.Lerp(_FromColor, _ToColor, t);
            RenderSettings.fogStartDistance = Mathf.Lerp(_FromStart, _ToStart, t);
            RenderSettings.fogEndDistance = Mathf.Lerp(_FromEnd, _ToEnd, t);
            if (t >= 1f)
            {
                // Destroys the whole temporary object, so nothing keeps writing fog afterwards.
                Destroy(gameObject);
            }
        }
    }
}

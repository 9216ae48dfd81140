/*
 * Destroys its own GameObject on the first frame its required Animation is not playing, including
 * when none ever started.
 */
using UnityEngine;

namespace MELLAZO
{
	[RequireComponent(typeof (Animation))]
	public class DestoryAnimEndBehaviour : MonoBehaviour
	{
		private Animation _Animation;

		void Awake()
		{
			_Animation = GetComponent<Animation>();
		}

		void Update()
		{
			if (!_Animation.isPlaying) {
				Destroy(gameObject);
			}
		}

		void OnDestroy()
		{
			_Animation = null;
		}
	}
}

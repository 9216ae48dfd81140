/*
 * Adds up frame time and destroys its GameObject once the total exceeds LifeTime, which defaults
 * to 0.2 seconds.
 */
using UnityEngine;

namespace MELLAZO.Effect
{
	public class EffLifeTimer : MonoBehaviour
	{
		private float _LifeTimer;
		public float LifeTime = 0.2f;		// Life time.

		void Start()
		{
		}

		void Update()
		{
			_LifeTimer += Time.deltaTime;
			if (_LifeTimer > LifeTime) {
				_LifeTimer = 0;
				Destroy(gameObject);
			}
		}
	}
}

using UnityEngine;

namespace MELLAZO.Effect
{
	public class EffDestroyTimer : MonoBehaviour
	{
	
		/// <summary>
		/// The minimum.
		/// </summary>
		public float Min;
	
		/// <summary>
		/// The max.
		/// </summary>
		public float Max;
	
	
		// The max of the time.
		private float _TimeMax;
	
		// The timer.
		private float _Timer;
	
		// Use this for initialization
		void Start()
		{
			// Lifespan is drawn once in [Min, Max]; equal bounds give a fixed time.
			_TimeMax = Random.Range(Min, Max);
		}
	
		// Update is called once per frame
		void Update()
		{
			_Timer += Time.deltaTime;
			if (_Timer > _TimeMax) {
				Destroy(gameObject);
			}
		}
	
	}
}

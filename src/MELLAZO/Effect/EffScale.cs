using UnityEngine;

namespace MELLAZO.Effect
{
	public class EffScale : MonoBehaviour
	{

		public float Min;				// The minimum.
		public float Max;				// The max.

		// Use this for initialization
		void Start()
		{
			// A uniform factor, applied once, keeps the prefab's proportions.
			transform.localScale *= Random.Range(Min, Max);
		}
	}
}

using UnityEngine;

namespace MELLAZO.Effect
{
	public class EffForce : MonoBehaviour
	{
	
		/// <summary>
		/// The explosion position minimum.
		/// </summary>
		public Vector3 ExplosionPosMin;
	
		/// <summary>
		/// The explosion position max.
		/// </summary>
		public Vector3 ExplosionPosMax;
	
	
		// Use this for initialization
		void Start()
		{
			// One push at Start, with each axis drawn on its own; a Rigidbody is required.
			GetComponent<Rigidbody>().AddForce(new Vector3(Random.Range(ExplosionPosMin.x, ExplosionPosMax.x), Random.Range(ExplosionPosMin.y, ExplosionPosMax.y), Random.Range(ExplosionPosMin.z, ExplosionPosMax.z)));
		}
	}
}

/*
 * Picks a random orientation once at start. Each axis gets an angle in degrees between Min and
 * Max, and the three rotations are multiplied together.
 */
using UnityEngine;

namespace MELLAZO.Effect
{
	public class EffRotation : MonoBehaviour
	{
	
		public Vector3 Min;				// The minimum.
		public Vector3 Max;				// The max.
	
		void Start()
		{
			transform.rotation = Quaternion.AngleAxis(Random.Range(Min.x, Max.x), Vector3.right) * Quaternion.AngleAxis(Random.Range(Min.y, Max.y), Vector3.up) * Quaternion.AngleAxis(Random.Range(Min.z, Max.z), Vector3.forward);
		}
	}
}

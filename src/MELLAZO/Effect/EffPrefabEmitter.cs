using UnityEngine;

namespace MELLAZO.Effect
{
	public class EffPrefabEmitter : MonoBehaviour
	{
		public float EmitTime = 0.2f;						// The emit time.
		public Vector2 EmitNum = new Vector2(1, 5);			// The emit number.

		public Vector3 PosMin;								// The position minimum.
		public Vector3 PosMax;								// The position max.

		private float _EmitTimer;						// The emit timer.
		public GameObject Prefab;						// The prefab.

		void Start()
		{
		}

		void FixedUpdate()
		{
			_EmitTimer += Time.deltaTime;
			if (_EmitTimer > EmitTime) {
				_EmitTimer = 0;
				// Spawns ceil(num) copies, e.g. num 2.3 spawns 3. The timer resets to 0, so
				// leftover time is dropped.
				float num = Random.Range(EmitNum.x, EmitNum.y);
				for (int i = 0; i < num; i++) {
					Instantiate(Prefab, transform.position + new Vector3(Random.Range(PosMin.x, PosMax.x), Random.Range(PosMin.y, PosMax.y), Random.Range(PosMin.z, PosMax.z)), Quaternion.identity);
				}
			}
		}
	}
}

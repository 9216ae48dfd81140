using UnityEngine;

namespace MELLAZO.Effect
{
	/// <summary>
	/// Only the first contact point spawns, so there is one effect per collision.
	/// </summary>
	public class EffCollider : MonoBehaviour
	{
	
		/// <summary>
		/// The enter prefab.
		/// </summary>
		public GameObject EnterPrefab;
	
		/// <summary>
		/// The is enter destroy.
		/// </summary>
		public bool IsEnterDestroy;
	
		/// <summary>
		/// The destroy timer.
		/// </summary>
		public float DestroyTimer;
	
	
		// The timer.
		private float _Timer;
	
		// If destroy.
		private bool _IsDestroy;

		// Whether it was below y = 0 last frame.
		private bool _IsBelow;
	
		// Raises the collision enter event.
		void OnCollisionEnter(Collision collision)
		{
			foreach (ContactPoint contact in collision.contacts) {
				Instantiate(EnterPrefab, contact.point, Quaternion.identity);
				break;
			}
		
			if (IsEnterDestroy) {
				// Destruction comes DestroyTimer seconds after the first hit, and later hits still
				// spawn effects.
				_IsDestroy = true;
			}
		}

		// Raises the trigger enter event.
		void OnTriggerEnter(Collider other)
		{
			_TriggerEnter();
		}

		void _TriggerEnter()
		{
			Instantiate(EnterPrefab, transform.position, Quaternion.identity);
		
			if (IsEnterDestroy) {
				_IsDestroy = true;
			}
		}

		// Update is called once per frame
		void Update()
		{
			// Dropping below y = 0 counts as a trigger entry, once per drop.
			bool isBelow = transform.position.y < 0;
			if (isBelow && !_IsBelow) {
				_TriggerEnter();
			}
			_IsBelow = isBelow;

			if (!_IsDestroy)
				return;

			_Timer += Time.deltaTime;
			if (_Timer > DestroyTimer) {
				Destroy(gameObject);
			}
		}
	
	}
}

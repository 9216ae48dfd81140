using UnityEngine;

namespace XBehaviour
{
	/// <summary>
	/// Jitters an object for a while, then puts it back. The offset is re-applied on top of
	/// whatever else moves the object.
	/// </summary>
	public class Shake : MonoBehaviour
	{
		private float _Power;
		private float _Time;
		private Vector3 _Offset;

		public static void SetTarget(GameObject obj, float power, float time)
		{
			if (obj == null)
			{
				return;
			}
			Shake shake = obj.GetComponent<Shake>();
			if (shake == null)
			{
				shake = obj.AddComponent<Shake>();
			}
			shake._Power = Mathf.Max(shake._Power, power);
			shake._Time = Mathf.Max(shake._Time, time);
		}

		void LateUpdate()
		{
			transform.localPosition -= _Offset;
			_Time -= Time.deltaTime;
			if (_Time <= 0)
			{
				_Offset = Vector3.zero;
				_Power = 0;
				return;
			}
			_Offset = new Vector3(Random.Range(-_Power, _Power), Random.Range(-_Power, _Power), Random.Range(-_Power, _Power));
			transform.localPosition += _Offset;
		}
	}
}

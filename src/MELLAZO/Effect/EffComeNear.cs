using UnityEngine;

namespace MELLAZO.Effect
{
	/// <summary>
	/// Pops out along popVec (slowing down) for delay seconds, then flies faster and faster to the
	/// target and disposes the effect on arrival; a GeSoulBehaviour beside it is told first.
	/// </summary>
	public class EffComeNear : MonoBehaviour
	{
		private Transform _Target;
		private float _Delay;
		private Vector3 _Vec;
		private EffObj _Eff;
		private float _Speed;

		public void Init(Transform target, float delay, Vector3 popVec, EffObj eff)
		{
			_Target = target;
			_Delay = delay;
			_Vec = popVec;
			_Eff = eff;
			transform.parent = null;
		}

		void Update()
		{
			if (_Target == null) {
				_Eff.Dispose();
				return;
			}
			if (_Delay > 0) {
				_Delay -= Time.deltaTime;
				transform.position += _Vec * Time.deltaTime;
				_Vec *= 1 - Mathf.Min(1, 2 * Time.deltaTime);
				return;
			}
			_Speed += 30 * Time.deltaTime;
			Vector3 goal = _Target.position + Vector3.up;
			Vector3 vec = goal - transform.position;
			if (vec.magnitude <= _Speed * Time.deltaTime + 0.3f) {
				GeSoulBehaviour soul = GetComponent<GeSoulBehaviour>();
				if (soul != null) {
					soul.Arrive();
				}
				_Eff.Dispose();
				enabled = false;
				return;
			}
			transform.position += vec.normalized * _Speed * Time.deltaTime;
		}
	}
}

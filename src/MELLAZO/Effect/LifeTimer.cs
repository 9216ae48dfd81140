using UnityEngine;

namespace MELLAZO.Effect
{
	/// <summary>
	/// Dismisses a summoned character when its time is up.
	/// </summary>
	public class LifeTimer : MonoBehaviour
	{
		private Chr _Chr;
		private float _Time;

		public void Init(Chr chr, float time)
		{
			_Chr = chr;
			_Time = time;
		}

		void Update()
		{
			_Time -= Time.deltaTime;
			if (_Time <= 0) {
				enabled = false;
				_Chr.UnSummon();
			}
		}
	}
}

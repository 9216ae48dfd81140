using UnityEngine;

namespace XBehaviour
{
	/// <summary>
	/// The HP bar of the enemy last hit, kept over it; hidden without a target.
	/// </summary>
	public class EnemyHpBar : MonoBehaviour
	{
		private Chr _Target;

		public void SetTarget(Chr chr)
		{
			SetTarget(chr == null ? 0f : chr.CurrentHP, chr);
		}

		public void SetTarget(float hpBefore, Chr chr)
		{
			_Target = chr;
			gameObject.SetActive(chr != null);
			if (chr == null)
			{
				return;
			}
			float rate = chr.Status.HP > 0 ? Mathf.Clamp01(chr.CurrentHP / chr.Status.HP) : 0f;
			GetComponentInChildren<UIProgressBar>(true).value = rate;
			LateUpdate();
		}

		void LateUpdate()
		{
			if (_Target != null)
			{
				Gui3dPosBehaviour.PlaceOver(transform, _Target.transform.position + Vector3.up * 2f);
			}
		}
	}
}

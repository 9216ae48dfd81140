using UnityEngine;
using Core;
using Scenes;

namespace MELLAZO
{
	/// <summary>
	/// On the kill combo label: once a second passes with no kill, pays the combo bonus once.
	/// </summary>
	public class KillComboBehaviour : MonoBehaviour
	{
		public int ComboCount;

		void Update()
		{
			if (ComboCount > 0 && Time.realtimeSinceStartup > GameVar.LastComboTime + 1f) {
				int count = ComboCount;
				ComboCount = 0;
				GameBehaviourScript.ComboBonus(count);
			}
		}
	}
}

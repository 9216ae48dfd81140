using Core;
using Data;
using Scenes;
using Sound;

namespace MELLAZO
{
	/// <summary>
	/// A soul orb's worth: counted when EffComeNear brings the orb to the player.
	/// </summary>
	public class GeSoulBehaviour : UnityEngine.MonoBehaviour
	{
		private int _Count;
		private bool _IsBonus;

		public void Init(int count, bool isBonus)
		{
			_Count = count;
			_IsBonus = isBonus;
		}

		public void Arrive()
		{
			GameVar.GetSoulCount.Add(_Count);
			DataManager.Player.SoulCount.Add(_Count);
			GameBehaviourScript.UpdateSoul();
			SoundController.EffPlay(_IsBonus ? "soul_bonus" : "soul");
		}
	}
}

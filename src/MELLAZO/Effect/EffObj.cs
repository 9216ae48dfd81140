using UnityEngine;
using Characters.Action;

namespace MELLAZO.Effect
{
	public class EffObj : MonoBehaviour
	{
		/// <summary>
		/// Instantiates Resources "eff/key" at the sender's object and attaches it there (untracked).
		/// </summary>
		public static EffObj Create(IActionSender sender, string key)
		{
			GameObject obj = (GameObject)Instantiate(Resources.Load("eff/" + key));
			Transform at = sender.GetGameObject().transform;
			obj.transform.position = at.position;
			obj.transform.rotation = at.rotation;
			EffObj eff = obj.AddComponent<EffObj>();
			sender.AddEff(null, eff);
			return eff;
		}

		public void Dispose()
		{
			if (this != null) {
				Destroy(gameObject);
			}
		}
	}
}

using UnityEngine;

namespace MELLAZO.Text
{
	/// <summary>
	/// A text in the game view (e.g. a damage number) that rises, grows and goes after a second.
	/// </summary>
	public class TextEffect : MonoBehaviour
	{
		private const float LIFE_TIME = 1.0f;
		private float _Timer;
		private float _ScaleRate;

		public static void CreateGameView(string text, float scale, Color color, string font, Vector3 pos, float scaleRate)
		{
			SpriteText3D sprite = SpriteText3D.Create("text_effect", text.Length, 0, SpriteText3D.ALIGN_CENTER, scale, color, font, text);
			sprite.SetText(text);
			sprite.transform.position = pos + Vector3.up * 2;
			if (Camera.main != null) {
				sprite.transform.rotation = Camera.main.transform.rotation;
			}
			sprite.gameObject.AddComponent<TextEffect>()._ScaleRate = scaleRate;
		}

		void Update()
		{
			_Timer += Time.deltaTime;
			transform.position += Vector3.up * Time.deltaTime;
			transform.localScale = Vector3.one * (1 + _Timer * _ScaleRate);
			if (_Timer >= LIFE_TIME) {
				Destroy(gameObject);
			}
		}
	}
}

/*
 * Drives the title screen. _InitComplete shows the continue button only when save data exists,
 * hides the button grid, registers the buttons and switches the BGM to the title track. _OnClick
 * branches on the clicked button's name. Every click first disables input on the first UI camera
 * to block double presses. Only the touch_start and privacy_policy branches turn that input back
 * on, and _HideMsgBox re-enables the second camera. Starting a game waits for the title_start
 * animation, then creates or loads data and loads the home scene.
 */
using Scenes.Bases;
using UnityEngine;
using System.Collections;

namespace Scenes
{
	public class TitleBehaviourScript : SceneBaseBehaviourScript
	{
		protected override void _InitComplete()
		{
			//セーブデータがあればコンテニューボタンを表示
			GUIHelper.GetObj("buttons/continue_game").SetActive(Data.DataManager.IsSavePath());
			//ボタンを再配置
			GUIHelper.GetObj<UIGrid>("buttons").Reposition();
			//ボタンは非表示からスタート
			GUIHelper.GetObj("buttons").SetActive(false);

			//スタートボタンのアクション設定
			_AddButtonEvent(GUIHelper.GetObj<UIButton>("touch_start"));
			_AddButtonEvent(GUIHelper.GetObj<UIButton>("buttons/continue_game"));
			_AddButtonEvent(GUIHelper.GetObj<UIButton>("buttons/new_game"));
			_AddButtonEvent(GUIHelper.GetObj<UIButton>("privacy_policy"));

			//msgboxのアクション設定
			var popup = GameObject.Find("Popup Root");
			// The message box buttons sit under a separate Popup Root object, which is found by
			// name.
			_AddButtonEvent(popup.transform.Find("msgbox/ok_bt").GetComponent<UIButton>());
			_AddButtonEvent(popup.transform.Find("msgbox/no_bt").GetComponent<UIButton>());

			//BGM再生
			Sound.SoundController.BGMStop("home");
			Sound.SoundController.BGMPlay("title");
		}

		private void _OnClick(UIButton sender)
		{
			//二重押し防止
			UICamera.list[0].useMouse = false;
			UICamera.list[0].useTouch = false;
			Sound.SoundController.ClickSound();

			switch (sender.name)
			{
				//タイトル画面開始
				case "touch_start":
					GUIHelper.GetObj("touch_start").SetActive(false);
					GUIHelper.GetObj().GetComponent<Animation>().Play("title_show_buttons");

					//押せません表示モード解除
					GUIHelper.GetObj<UIButton>("buttons/continue_game").defaultColor = Color.white;
					GUIHelper.GetObj<UIButton>("buttons/new_game").defaultColor = Color.white;

					UICamera.list[0].useMouse = true;
					UICamera.list[0].useTouch = true;
					break;

				//コンテニュー
				case "continue_game":
					StartCoroutine(_StartGame(false));
					break;

				//ニューゲーム
				case "new_game":
					if (Data.DataManager.IsSavePath()) {
						// When save data exists, a new game needs confirmation, and ok_bt then
						// starts it.
						_ShowMsgBox(Lib.MsgLib.Get("title/confirm_newgame"));
					} else {
						StartCoroutine(_StartGame(true));
					}
					
					break;
				
				//MSGBOX OK
				case "ok_bt":
					// The coroutine runs up to its first yield before the box starts hiding, so
					// the title animation is already playing.
					StartCoroutine(_StartGame(true));
				_HideMsgBox();
				break;
				
				//MSGBOX NO
				case "no_bt":
				_HideMsgBox();
					break;
				

				case "privacy_policy":
				Application.OpenURL("http://studio.example/privacy_policy/");
				UICamera.list[0].useMouse = true;
				UICamera.list[0].useTouch = true;
				break;
			}
			
		}

		/// <summary>
		/// MSGBOX表示
		/// </summary>
		/// <param name="msg"></param>
		private void _ShowMsgBox(string msg)
		{
			var popup = GameObject.Find("Popup Root");
			popup.GetComponent<Animation>().Play("title_msgbox_show");
			popup.transform.Find("msgbox/text").GetComponent<UILabel>().text = msg;
			// The popup's own camera takes input while the box is shown, and _HideMsgBox turns it
			// off again.
			popup.transform.Find("Camera").GetComponent<UICamera>().useMouse = true;
			popup.transform.Find("Camera").GetComponent<UICamera>().useTouch = true;

		}

		/// <summary>
		/// MSGBOX非表示
		/// </summary>
		private void _HideMsgBox(){
			var popup = GameObject.Find("Popup Root");
			popup.GetComponent<Animation>().Play("title_msgbox_hide");
			popup.transform.Find("Camera").GetComponent<UICamera>().useMouse = false;
			popup.transform.Find("Camera").GetComponent<UICamera>().useTouch = false;
			
			// Re-enables input on the second UI camera after the box closes.
			UICamera.list[1].useMouse = true;
			UICamera.list[1].useTouch = true;
			Debug.Log(UICamera.list[1].name, UICamera.list[1].gameObject);
		}



		private IEnumerator _StartGame(bool isNewGame)
		{
			var anim = GUIHelper.GetObj().GetComponent<Animation>();
			anim.Play("title_start");
			// Yields each frame until title_start ends, so data loading and the scene change wait
			// for the animation.
			while (anim.IsPlaying("title_start")) {
				yield return 0;
			}

			//ゲーム再開
			if (isNewGame) {
				Data.DataManager.NewGame();
			} else {
				Data.DataManager.LoadGame();
			}
			//BGM停止
			Sound.SoundController.BGMStop("title");

			//フィールドに飛ばす
			StartLoadScene("home");
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}


	}
}

/*
 * Runs the battle result screen. Start fades in the "battle" tween and a black fog, and narrows
 * the camera's culling mask when that tween finishes. StartSoulResult and BonusCheck pause this
 * object's own animation by setting its speed to 0. They resume it at speed 1 once the level-up
 * and inventory clips, or the bonus message box, are done. GoBackHome decides whether to play a
 * rewarded video and adds bonus souls if the offer was accepted. It then advances the stage, saves
 * and loads the home scene. ShowMsgBox is invoked without a null check, so it must be assigned
 * before BonusCheck opens the bonus offer.
 */
using Characters;
using Core;
using Lib;
using Sound;
using UnityEngine;
using MELLAZO;
using System.Collections;
using Data;
using System.Collections.Generic;
using Monetize;

namespace Scenes {
	public class GameResultScript : MonoBehaviour {
		public UnityEngine.Events.UnityAction<
			string,
			UnityEngine.Events.UnityAction<string>
			> ShowMsgBox;
		//受け取ったメッセージを返信する
		public UnityEngine.Events.UnityAction<string> MsgBoxResult;

		private bool _IsEquip;
		/// <summary>
		/// _IsBonusMode is set when the bonus offer is shown and _UseBonus when the player accepts
		/// it; GoBackHome reads both.
		/// </summary>
		private bool _UseBonus;
		private bool _IsBonusMode;

		void Start ()
		{
			GUIHelper.GetObj<TweenAlpha>("battle").enabled = true;
			GUIHelper.GetObj<TweenAlpha>("battle").ResetToBeginning();
			GUIHelper.GetObj<TweenAlpha>("battle").PlayForward();
			EventDelegate.Set (GUIHelper.GetObj<TweenAlpha>("battle").onFinished, _OnFinishTweenAlpha);
			FogBehaviour.Create (Color.black, -10, 0, 0.5f);
		}
			

		private void _OnFinishTweenAlpha()
		{
			// A culling mask of 128 (1 << 7) leaves only layer 7 visible to this camera.
			CamManager.GetCameraGameObject ().GetComponent<Camera>().cullingMask = 128;
		}
	
		// Update is called once per frame
		void Update () {
		}
		public void StartSoulResult()
		{
			RenderSettings.fog = false;
			CamManager.SetBackgroundColor (Color.black);
			// Speed 0 holds the main clip at its current frame until the coroutine sets it back to
			// 1 at the end.
			GetComponent<Animation> () [GetComponent<Animation> ().clip.name].speed = 0;
			StartCoroutine (_StartSoulResult ());
		}

		IEnumerator _StartSoulResult()
		{
			transform.Find("levelup").gameObject.SetActive(true);
			var levelupAnim = transform.Find("levelup").GetComponent<Animation>();
			// Waits one frame at a time until the clip reaches its length or stops playing,
			// whichever comes first.
			while(levelupAnim[levelupAnim.clip.name].time < levelupAnim[levelupAnim.clip.name].length && levelupAnim.isPlaying)
			{
				yield return 0;
			}
			transform.Find("levelup").gameObject.SetActive(false);
			transform.Find("inventory").gameObject.SetActive(true);

			var inventoryAnim = transform.Find("inventory").GetComponent<Animation>();
			while(inventoryAnim[inventoryAnim.clip.name].time < inventoryAnim[inventoryAnim.clip.name].length && inventoryAnim.isPlaying)
			{
				yield return 0;
			}

			transform.Find("inventory").gameObject.SetActive(false);

			GetComponent<Animation> () [GetComponent<Animation> ().clip.name].speed = 1;

		}

		public void BonusCheck()
		{
			if (DataManager.GetCurrentStageAttrType () == AttributeValue.AttrType.Phy)
				return;
			
			GetComponent<Animation>()[GetComponent<Animation>().clip.name].speed = 0;
			// The integer Range returns 0 to 99, so values 61 to 99 (39 of 100) open the bonus
			// offer.
			if (UnityEngine.Random.Range (0, 100) > 60)
			{
				_IsBonusMode = true;
				// The message is filled with the result's soul count and twice that count; the
				// callback receives the pressed button's name.
				ShowMsgBox (string.Format (Lib.MsgLib.Get ("battle/result_soul_bonus"), GameVar.GetSoulCount.Get (), GameVar.GetSoulCount.Get () * 2), key => {
					GetComponent<Animation>()[GetComponent<Animation>().clip.name].speed = 1;
					// Input on the first UI camera is switched off after either answer.
					UICamera.list[0].useMouse = false;
					UICamera.list[0].useTouch = false;
					switch (key)
					{
					    case "ok_bt":
							_UseBonus = true;
							SoundController.EffPlay ("lv_up", 0, 0, 0, 1.5f);
					      	break;
						  case "no_bt":
							break;
					}
				});
			}
			else
			{
				GetComponent<Animation>()[GetComponent<Animation>().clip.name].speed = 1;
			}
		}

		public void GoBackHome()
		{
			// Phy stages never offer the bonus or the video and go straight home.
			if (DataManager.GetCurrentStageAttrType () == AttributeValue.AttrType.Phy)
			{
				_GoBackHome ();
				return;
			}
			
			// A declined offer skips the video.
			if (_IsBonusMode && !_UseBonus)
			{
				_GoBackHome ();
				return;
			}

			// A false return from Show skips the callback, and the line below moves on without a
			// video or bonus. Otherwise the callback adds the result's soul count to the player's
			// total when the bonus was accepted, then goes home.
			if (!AdvertisementHelper.Show ("rewardedVideo", result => {
				Debug.Log ("Advertisement result=" + result);
				if (_UseBonus)
				{
					DataManager.Player.SoulCount.Add (GameVar.GetSoulCount.Get ());
				}
				_GoBackHome ();
			}))
			{
				_GoBackHome ();
			}
		}

		private void _GoBackHome()
		{
			// The stage is advanced before SaveGame so that the saved data already holds the next
			// stage when home loads.
			DataManager.SetNextStage ();
			AnalyticsHelper.Send ("stageClear");
			DataManager.SaveGame ();
			GameBehaviourScript.Singleton.StartLoadScene ("home");
		}
	}
}

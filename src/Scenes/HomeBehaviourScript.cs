/*
 * Runs the home scene. After base initialisation, _InitComplete builds a display-only player,
 * fills status, stage and store-price labels, and registers the buttons through _AddButtonEvent.
 * It also starts the intro animation. _OnClick branches on the button's name. The chest,
 * back-to-title and review dialogs share one message box, and _MsgBoxState records which one is
 * open so the ok_bt branch knows what to do. Purchases, rewarded videos, chest openings and
 * colosseum entry all change DataManager.Player.SoulCount, and most of these then save and refresh
 * the soul labels and the skill and colosseum hints. Input on the first UI camera is switched off
 * when a click is handled, and each branch switches it back on when its action ends.
 */
using UnityEngine;
using System.Collections;
using Scenes.Bases;
using Core;
using System.Text;
using Data;
using Characters;
using System.Collections.Generic;
using Lib;
using Sound;
using System.Text.RegularExpressions;
using System.Linq;
using Monetize;
using UnityEngine.Purchasing;
using UnityEngine.Advertisements;

namespace Scenes {
	public class HomeBehaviourScript : SceneBaseBehaviourScript
	{
		/// <summary>
		/// While the soul bonus chance is active, soul_panel3 starts a rewarded video that grants
		/// StoreData.Souls[2] instead of a purchase.
		/// </summary>
		private const int BONUS_CHANCE_SOUL_PANEL_INDEX = 3;

		/// <summary>
		/// Selects what the shared message box's ok_bt does; None only closes the box.
		/// </summary>
		enum MsgBoxState
		{
			None,
			Chest,
			BackTitle,
			PleaseReview,
		}

		private MsgBoxState _MsgBoxState;
		private Chr _Player;


		protected override void _InitComplete ()
		{
			GameVar.Init ();
			_Player = new GameObject ("player").AddComponent<Chr>();
			_UpdateEquipText ();

			GameVar.Dispose ();

			GUIHelper.GetObj<UILabel> ("home/status_num_text").text = DataManager.Player.Status.Lv.ToString ();
			// Stage indexes are zero-based, so index 0 is shown as "1".
			GUIHelper.GetObj<UILabel> ("start_game/arena_bt/stage_num").text = (DataManager.GetCurrentStage () + 1).ToString ();
			GUIHelper.GetObj<UILabel> ("start_game/colosseum_bt/stage_num").text = (DataManager.GetColosseumStage () + 1).ToString ();
			var attrType = DataManager.GetCurrentStageAttrType ();
			GUIHelper.GetObj<UILabel> ("start_game/arena_bt/enemy_attr").text = string.Format(Lib.MsgLib.Get ("home/enemy_attr"), Lib.MsgLib.Get (attrType.ToString ()));
			// The seven attribute names follow the same order as the number columns built in
			// _UpdateEquipText, so each name lines up with its value.
			string txt = Lib.MsgLib.Get (AttributeValue.AttrType.Phy.ToString ()) + "\n"
			             + Lib.MsgLib.Get (AttributeValue.AttrType.Fire.ToString ()) + "\n"
			             + Lib.MsgLib.Get (AttributeValue.AttrType.Ice.ToString ()) + "\n"
			             + Lib.MsgLib.Get (AttributeValue.AttrType.Thunder.ToString ()) + "\n"
			             + Lib.MsgLib.Get (AttributeValue.AttrType.Poison.ToString ()) + "\n"
			             + Lib.MsgLib.Get (AttributeValue.AttrType.Holy.ToString ()) + "\n"
			             + Lib.MsgLib.Get (AttributeValue.AttrType.Dark.ToString ()) + "";
			GUIHelper.GetObj<UILabel> ("home/attack_text").text = txt;
			GUIHelper.GetObj<UILabel> ("home/defence_text").text = txt;

			// "{0:#,0}" adds thousands separators, e.g. 20000 becomes "20,000".
			GUIHelper.GetObj<UILabel> ("start_game/colosseum_bt/cond_txt").text = string.Format(Lib.MsgLib.Get ("home/colosseum_cond"),string.Format("{0:#,0}", _GetColosseumRequireSoul ()));
			_AddButtonEvent (GUIHelper.GetObj<UIButton> ("home/start_game_bt"));
			_AddButtonEvent (GUIHelper.GetObj<UIButton> ("start_game/arena_bt"));
			_AddButtonEvent (GUIHelper.GetObj<UIButton> ("start_game/colosseum_bt"));

			_AddButtonEvent (GUIHelper.GetObj<UIButton> ("home/chest_bt"));
			_AddButtonEvent (GUIHelper.GetObj<UIButton> ("home/skill_bt"));

			_AddButtonEvent (GUIHelper.GetObj<UIButton> ("home/msgbox/ok_bt"));
			_AddButtonEvent (GUIHelper.GetObj<UIButton> ("home/msgbox/no_bt"));
			_AddButtonEvent (GUIHelper.GetObj<UIButton> ("home/back_bt"));
			_AddButtonEvent (GUIHelper.GetObj<UIButton> ("start_game/back_bt"));

			GUIHelper.GetObj<UILabel> ("buy_soul/buy_soul_window/text").text =  Lib.MsgLib.Get ("home/buy_soul_title");
			_AddButtonEvent (GUIHelper.GetObj<UIButton> ("home/soul_ico/soul_plus_bt"));
			_AddButtonEvent (GUIHelper.GetObj<UIButton> ("buy_soul/buy_soul_window/buy_soul_close_bt"));
			var soulPanelContainer = GUIHelper.GetObj ("buy_soul/buy_soul_window/soul_panel_container");
			// Panels are looked up as soul_panel1, soul_panel2 and so on until the first missing
			// name, so a gap in the numbering ends the loop; panel i is tied to StoreData.Souls[i
			// - 1].
			int i = 1;
			while (true)
			{
				var soulPanelTransform = soulPanelContainer.transform.Find ("soul_panel" + i);
				if (soulPanelTransform == null)
				{
					break;
				}
				_AddButtonEvent (soulPanelTransform.GetComponent<UIButton> ());
				_SetStoreLabel (i);
				i++;
			}

			if (DataManager.IsBonusChanceChest ())
			{
				GUIHelper.GetObj ("home/skill_bt/chance_balloon").SetActive (true);
				GUIHelper.GetObj<UILabel> ("home/skill_bt/chance_balloon/text").text = MsgLib.Get ("home/bonus_chance_chest");
			}

			if (DataManager.IsBonusChanceSoul ())
			{
				GUIHelper.GetObj ("home/soul_ico/chance_balloon").SetActive (true);
				GUIHelper.GetObj<UILabel> ("home/soul_ico/chance_balloon/text").text = MsgLib.Get ("home/bonus_chance_soul");
				GUIHelper.GetObj<UILabel> ("buy_soul/buy_soul_window/soul_panel_container/soul_panel" + BONUS_CHANCE_SOUL_PANEL_INDEX + "/text").text = MsgLib.Get ("home/bonus_chance_soul_panel");
			}

			StartCoroutine (_ShowHome ());

			SoundController.BGMStop ("result", 0, 0.5f);
			SoundController.BGMPlay ("home", 0);

			_CheckPossibleSkillAndSoul ();

			AnalyticsHelper.Send ("startHome");

			SoulBonusManager.SetUI(GUIHelper.GetObj("home/soul_ico/soul_up"));

			GUIHelper.GetObj<UILabel> ("home/soul_ico/soul_up").text = MsgLib.Get ("battle/chest_soul_up").Replace ("\n", " ");
		}

		private void _SetStoreLabel(int index)
		{
			// The product id's text after the first '_' must be an integer; it becomes the
			// displayed soul amount, e.g. name_5000 shows "5,000". An id without '_' or with a
			// non-numeric part throws.
			var productId = StoreData.Souls [index - 1];
			var label = GUIHelper.GetObj<UILabel> ("buy_soul/buy_soul_window/soul_panel_container/soul_panel" + index + "/text");
			label.text = string.Format ("{0:#,0}", int.Parse (productId.Split ('_') [1])) + "\n(" + Purchaser.GetPriceString (productId) + ")";
		}

		private void _CheckPossibleSkillAndSoul()
		{
			// In each skill list, only the first skill the player has not learned is tested for
			// affordability; the inner break skips the rest of that list.
			var skills = DataManager.GetSkillTreeData ();
			bool canLearnSkill = false;
			for (int i = 0; i < skills.Count; i++)
			{
				var list = skills[i];
				for (int k = 0; k < list.Count; k++)
				{
					var data = list[k];
					if (!DataManager.Player.Skills.ContainsKey (data.Key))
					{
						if (DataManager.Player.SoulCount.Get () >= data.Point)
						{
							canLearnSkill = true;
						}
						
						break;
					}
				}
				if (canLearnSkill)
				{
					break;
				}
			}
			// The skill notice and the start-game glow are mutually exclusive: the glow shows only
			// when no skill can be learned.
			GUIHelper.GetObj ("home/skill_bt/notice_icon").SetActive (canLearnSkill);
			GUIHelper.GetObj ("home/start_game_bt/eff").SetActive (!canLearnSkill);


			// The same affordability check moves the glow from the arena button to the colosseum
			// button.
			bool isColosseumAffordable = _GetColosseumRequireSoul () <= DataManager.Player.SoulCount.Get ();

			GUIHelper.GetObj ("start_game/arena_bt/eff").SetActive (!isColosseumAffordable);
			GUIHelper.GetObj ("start_game/colosseum_bt/eff").SetActive (isColosseumAffordable);
		}

		private  int _GetColosseumRequireSoul()
		{
			// Colosseum stage 0 costs 10,000 souls and stage 2 costs 30,000.
			return (DataManager.GetColosseumStage () + 1) * 10000;
		}

		private IEnumerator _ShowHome()
		{
			UICamera.list [0].useMouse = false;
			UICamera.list [0].useTouch = false;
			var anim = GUIHelper.GetObj ().GetComponent<Animation> ();
			anim.Play ("home_show");
			// Sample applies the clip's first frame right away, before the next render.
			anim.Sample ();

			var fogColor = new Color (0.13333334F, 0.078431375F, 0.023529412F, 1.0F);
			RenderSettings.fog = true;
			RenderSettings.fogColor = fogColor;
			RenderSettings.fogMode = FogMode.Linear;
			RenderSettings.fogStartDistance = -10.0f;
			// With an end distance of 0, linear fog covers everything in the fog colour, so the
			// scene starts hidden. After one frame, FogBehaviour is created with distances 5 and
			// 10 over FADE_TIME.
			RenderSettings.fogEndDistance = 0;

			yield return 0;
			FogBehaviour.Create (fogColor, 5, 10, FADE_TIME);

			while (anim.IsPlaying ("home_show"))
			{
				yield return 0;
			}

			// The review prompt appears at stage index 5 (shown as 6) until the review flag is
			// set.
			if (DataManager.GetCurrentStage () == 5 && !DataManager.IsReviewFlag())
			{
				_ShowMsgBox (MsgLib.Get ("home/please_review"), MsgBoxState.PleaseReview);
			}
			UICamera.list [0].useMouse = true;
			UICamera.list [0].useTouch = true;
		}

		private void _UpdateEquipText()
		{
			// The player model is rebuilt from the saved status each time this method runs and
			// then disabled, so it serves only as a display.
			_Player.Init (0, 0, true, GameObject.Find ("player_pos").transform.position, Vector3.zero, DataManager.Player.Status.ToBinary ());
			_Player.transform.rotation = GameObject.Find ("player_pos").transform.rotation;
			_Player.enabled = false;
			var status = _Player.Status;
			GUIHelper.GetObj<UILabel> ("home/attack_num_text").text = 
				status.Atk.Phy + "\n"
				+ status.Atk.Fire + "\n"
				+ status.Atk.Ice + "\n"
				+ status.Atk.Thunder + "\n"
				+ status.Atk.Poison+ "\n"
				+ status.Atk.Holy + "\n"
				+ status.Atk.Dark;

			// Each defence value is shown as a reduction percentage through _GetDefText.
			GUIHelper.GetObj<UILabel> ("home/defence_num_text").text = 
				_GetDefText (status.Def.Phy) + "%\n"
				+ _GetDefText (status.Def.Fire) + "%\n"
				+ _GetDefText (status.Def.Ice) + "%\n"
				+ _GetDefText (status.Def.Thunder) + "%\n"
				+ _GetDefText (status.Def.Poison) + "%\n"
				+ _GetDefText (status.Def.Holy) + "%\n"
				+ _GetDefText (status.Def.Dark) + "%"
				;

			Debug.Log (GUIHelper.GetObj<UILabel> ("home/defence_num_text").text);
			var sb = new StringBuilder();
			var eqs = status.Equip.GetAll();
			foreach(var key in eqs.Keys)
			{
				var eq = eqs[key];
				// Empty equipment slots are skipped.
				if (eq == null)
				{
					continue;
				}
				sb.Append(eq.Name + " Lv" + eq.Lv + "   ");
			}
			GUIHelper.GetObj<UILabel>("home/equip_box/equip_text").text = sb.ToString();
			_RefreshSoul ();
		}

		private static string _GetDefText(float val)
		{
			// A multiplier of 0.75 shows 25, and 1.2 shows -20.
			return Mathf.Round (100 - val * 100).ToString ();
		}

		//更新
		protected override void Update () 
		{
			base.Update ();
		}
	
		private void _RefreshSoul()
		{
			GUIHelper.GetObj<UILabel> ("home/soul_ico/text").text = "x" + string.Format("{0:#,0}", DataManager.Player.SoulCount.Get() );
			GUIHelper.GetObj<UILabel> ("start_game/soul_ico/text").text = GUIHelper.GetObj<UILabel> ("home/soul_ico/text").text;
		}

		private int _GetUseSoulPoint()
		{
			// The chest costs 10,000 souls per stage index plus one, e.g. 30,000 at stage index 2.
			return 10000 * (DataManager.GetCurrentStage () + 1) ;
		}
		//クリックされたとき
		private void _OnClick (UIButton sender)
		{
			// Input is disabled before every branch; each branch is responsible for enabling it
			// again.
			UICamera.list [0].useMouse = false;
			UICamera.list [0].useTouch = false;
			SoundController.ClickSound ();
			switch (sender.name)
			{
				case "arena_bt":
					StartCoroutine (_StartArena ("battle", DataManager.BattleMode.Arena));
					break;

				case "colosseum_bt":
					if (DataManager.Player.SoulCount.Get () >= _GetColosseumRequireSoul ())
					{
						// The cost is deducted before the transition starts, so the souls are
						// spent even though the scene only loads after the animation.
						DataManager.Player.SoulCount.Add (_GetColosseumRequireSoul () * -1);
						StartCoroutine (_StartArena ("battle", DataManager.BattleMode.Colosseum));
					}
					else
					{
						_ShowBuySoul ();
					}
					break;

				case "start_game_bt":
					StartCoroutine (_StartGameAnimation (true));
					break;

				case "chest_bt":
					// While the bonus chance is active, the chest is opened through a video
					// instead of souls.
					if (DataManager.IsBonusChanceChest ())
					{
						_ShowChestAds ();
					}
					else if (DataManager.Player.SoulCount.Get() < _GetUseSoulPoint())
					{
						// The shortfall message still uses the Chest state, so ok_bt checks the
						// balance again and opens the soul shop.
						_ShowMsgBox (string.Format (MsgLib.Get ("home/not_enough_soul"), string.Format("{0:#,0}", _GetUseSoulPoint () - DataManager.Player.SoulCount.Get())), MsgBoxState.Chest);
					}
					else
					{
						_ShowMsgBox (string.Format (MsgLib.Get ("home/confirm_open_chest"), string.Format("{0:#,0}", _GetUseSoulPoint())), MsgBoxState.Chest);
					}
					break;

				case "skill_bt":
					GUIHelper.GetObj<HomeSkillTreeScript> ().Play (_CompleteSkillTree, _ShowBuySoul);
					break;

				case "back_bt":
					// back_bt exists both on the start_game panel and on the home panel; which one
					// is active decides whether to close the panel or ask about the title screen.
					if (GUIHelper.GetObj ("start_game").activeInHierarchy)
					{
						StartCoroutine (_StartGameAnimation (false));
					}
					else
					{
						_ShowMsgBox (MsgLib.Get ("home/confirm_back_title"), MsgBoxState.BackTitle);
					}
					break;

				case "ok_bt":
					switch (_MsgBoxState)
					{
						case MsgBoxState.Chest:
							if (DataManager.Player.SoulCount.Get () < _GetUseSoulPoint ())
							{
								_ShowBuySoul ();
							}
							else
							{
								// The cost is deducted right after the chest sequence starts,
								// independently of _ChestCallBack.
								GUIHelper.GetObj<HomeResultScript> ().Play (_ChestCallBack);
								DataManager.Player.SoulCount.Add (_GetUseSoulPoint () * -1);
							}
							break;
						case MsgBoxState.BackTitle:
							StartCoroutine (_StartArena ("title", DataManager.BattleMode.Arena));
							break;
						case MsgBoxState.PleaseReview:
							CommonLib.ShowStore ();
							_HideMsgBox (true);
							DataManager.SetReviewFlag ();
							// Confirming the review prompt grants the StoreData.Souls[1] amount
							// without a purchase.
							_PurchaseExec (StoreData.Souls [1]);
							break;
					}
					// Only the None state restores input and the culling mask here; the other
					// states leave that to the action they started.
					_HideMsgBox (_MsgBoxState == MsgBoxState.None);
					break;

				case "no_bt":
					_HideMsgBox (true);
					break;

				case "soul_plus_bt":
					_ShowBuySoul ();
					break;

				case "buy_soul_close_bt":
					UICamera.list [0].useMouse = true;
					UICamera.list [0].useTouch = true;
					_HideBuySoul ();
					break;

				default:
					if (sender.name.StartsWith ("soul_panel"))
					{
						_HideBuySoul ();
						// The first run of digits in the button name is the panel number, e.g.
						// soul_panel3 gives 3.
						int index = int.Parse (Regex.Match (sender.name, "([0-9]+)").Groups[1].Value);
						Debug.Log ("buy_soul_index=" + index);
						if (DataManager.IsBonusChanceSoul () && index == BONUS_CHANCE_SOUL_PANEL_INDEX)
						{
							_ShowAdvertisement ("video", result => {
								if (result == ShowResult.Finished)
								{
									DataManager.SetBonusChanceSoulOff ();
									GUIHelper.GetObj ("home/soul_ico/chance_balloon").SetActive (false);
									_SetStoreLabel (BONUS_CHANCE_SOUL_PANEL_INDEX);
									//大ボーナスを追加する
									_PurchaseExec (StoreData.Souls [2]);
									UICamera.list [0].useMouse = true;
									UICamera.list [0].useTouch = true;
								}
								else
								{
									_ShowMsgBox (MsgLib.Get ("home/ads_cancel"), MsgBoxState.None);
								}
							});
						}
						else
						{
							GUIHelper.GetObj ("loading").SetActive (true);
							// The 3D scene is hidden while the store purchase is pending;
							// _OnPurchase and _OnPurchaseFailed restore it.
							Camera.main.cullingMask = 0;
							Purchaser.BuyProduct (StoreData.Souls [index - 1], _OnPurchase, _OnPurchaseFailed);
						}
					}
					break;
			}
		}

		private void _ShowChestAds()
		{
			// A finished video opens the free chest and a skipped one shows the cancel message.
			// Any other result only restores input and the culling mask.
			_ShowAdvertisement ("video", result => {
				if (result == ShowResult.Finished)
				{
					GUIHelper.GetObj<HomeResultScript>().Play (_ChestCallBack);
				}
				else if (result == ShowResult.Skipped)
				{
					_ShowMsgBox (MsgLib.Get ("home/ads_cancel"), MsgBoxState.None);
				}
				else
				{
					UICamera.list[0].useMouse = true;
					UICamera.list[0].useTouch = true;
					Camera.main.cullingMask = 1;
				}
			});
		}

		private void _ShowAdvertisement(string id, System.Action<ShowResult> callback)
		{
			// When Show returns false, the ads-failed message is shown with the None state.
			if (!AdvertisementHelper.Show (id, callback))
			{
				_ShowMsgBox (MsgLib.Get ("home/ads_failed"), MsgBoxState.None);
			}
		}

		private IEnumerator _StartGameAnimation(bool isShow)
		{
			// The 3D scene is hidden while the start_game panel is shown and restored when it is
			// hidden.
			Camera.main.cullingMask = isShow ? 0 : 1;
			var anim = GUIHelper.GetObj ().GetComponent<Animation>();
			anim.Play (isShow ? "home_start_game_show" : "home_start_game_hide");
			while (anim.isPlaying)
			{
				yield return 0;
			}
			UICamera.list [0].useMouse = true;
			UICamera.list [0].useTouch = true;
		}

		private void _ChestCallBack()
		{
			if (DataManager.IsBonusChanceChest ())
			{
				// The bonus chance is used up by one chest opening.
				DataManager.SetBonusChanceChestOff ();
				GUIHelper.GetObj ("home/skill_bt/chance_balloon").SetActive (false);
			}
			DataManager.SaveGame ();
			_CheckPossibleSkillAndSoul ();
			_UpdateEquipText ();
		}

		private void _OnPurchase(string productId)
		{
			Debug.Log ("_OnPurchase(" + productId + ")");
			GUIHelper.GetObj ("loading").SetActive (false);
			// The culling mask is restored only when the home panel is visible, because other
			// panels keep the scene hidden.
			if (GUIHelper.GetObj ("home").activeInHierarchy)
			{
				Camera.main.cullingMask = 1;
			}

			_PurchaseExec (productId);

			UICamera.list[0].useMouse = true;
			UICamera.list[0].useTouch = true;
		}

		private void _PurchaseExec(string productId)
		{
			int add = int.Parse (productId.Split ('_') [1]);
			// The animation starts from the balance before the add below and counts up to the new
			// total.
			StartCoroutine (_SoulCountAnimation (DataManager.Player.SoulCount.Get (), add));
			DataManager.Player.SoulCount.Add (add);
			_CheckPossibleSkillAndSoul ();

			DataManager.SaveGame ();
		}

		private void _OnPurchaseFailed(string productId)
		{
			Debug.LogError ("_OnPurchaseFailed(" + productId + ")");
			GUIHelper.GetObj ("loading").SetActive (false);
			if (GUIHelper.GetObj ("home").activeInHierarchy)
			{
				Camera.main.cullingMask = 1;
			}
			UICamera.list[0].useMouse = true;
			UICamera.list[0].useTouch = true;
		}

		private IEnumerator _SoulCountAnimation(int soulCount, int addCount)
		{
			UILabel soulLabel;
			// The label that counts up is the one on whichever panel is currently visible.
			if (GUIHelper.GetObj ("home").activeInHierarchy)
			{
				soulLabel = GUIHelper.GetObj<UILabel> ("home/soul_ico/text");
			}
			else if (GUIHelper.GetObj ("start_game").activeInHierarchy)
			{
				soulLabel = GUIHelper.GetObj<UILabel> ("start_game/soul_ico/text");
			}
			else
			{
				soulLabel = GUIHelper.GetObj<UILabel>("skill_tree/root/soul_icon/text");
			}
			int step = 40;
			// Integer division spreads the amount over 40 frames, e.g. 5000 adds 125 per frame.
			// 1001 adds 25 per frame and reaches only 1000, so _RefreshSoul at the end shows the
			// exact balance.
			int addValue = addCount / step;
			for (int i = 0; i < step; i++)
			{
				yield return 0;
				soulCount += addValue;
				soulLabel.text = "x" + string.Format("{0:#,0}", soulCount);
			}
			yield return 0;
			_RefreshSoul();
		}

		private void _ShowBuySoul()
		{
			GUIHelper.GetObj ("buy_soul").GetComponent<Animation> ().Play ("home_buy_soul_show");
			UICamera.list[0].useMouse = true;
			UICamera.list[0].useTouch = true;
			if (GUIHelper.GetObj ("home").activeInHierarchy)
			{
				Camera.main.cullingMask = 0;
			}
		}

		private void _HideBuySoul()
		{
			GUIHelper.GetObj ("buy_soul").GetComponent<Animation> ().Play ("home_buy_soul_hide");
			if (GUIHelper.GetObj ("home").activeInHierarchy)
			{
				Camera.main.cullingMask = 1;
			}
		}

		private void _ShowMsgBox(string msg, MsgBoxState msgboxState)
		{
			// The state is stored before the box opens so that ok_bt acts on the dialog that is
			// currently shown.
			_MsgBoxState = msgboxState;
			GUIHelper.GetObj<UILabel> ("home/msgbox/text").text = msg;
			GUIHelper.GetObj ("home").GetComponent<Animation> ().Play ("home_msgbox_show");
			UICamera.list[0].useMouse = true;
			UICamera.list[0].useTouch = true;
			Camera.main.cullingMask = 0;
		}

		private void _HideMsgBox(bool isReset = true)
		{
			GUIHelper.GetObj ("home").GetComponent<Animation> ().Play ("home_msgbox_hide");
			if (isReset)
			{
				UICamera.list[0].useMouse = true;
				UICamera.list[0].useTouch = true;
				Camera.main.cullingMask = 1;
			}
		}

		private IEnumerator _StartArena(string sceneName, DataManager.BattleMode battleMode)
		{
			// Any scene other than "title" plays the battle transition.
			string animKey = sceneName == "title" ? "home_back_title" :  "home_battle";
			var anim = GUIHelper.GetObj ().GetComponent<Animation> ();
			anim.Play (animKey);
		
			FogBehaviour.Create (new Color (0.13333334F, 0.078431375F, 0.023529412F, 1.0F), -10, 0, FADE_TIME);

			while (anim.IsPlaying (animKey))
			{
				yield return 0;
			}
			// The title scene is also loaded with Arena mode set.
			DataManager.SetBattleMode (battleMode);
			StartLoadScene (sceneName);
		}

		private void _CompleteSkillTree()
		{
			Debug.Log ("_CompleteSkillTree");
			DataManager.SaveGame ();
			_CheckPossibleSkillAndSoul ();
			_RefreshSoul ();
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();
			// Clears the reference to the display player when the scene object is destroyed.
			_Player = null;
		}
	}
}

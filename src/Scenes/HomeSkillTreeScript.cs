/*
 * Builds the skill tree UI once from DataManager.GetSkillTreeData and lets the player select
 * skills, unlock them with souls after a confirm popup, and equip up to three. Play must come
 * first: it stores the callbacks, hides the main camera's layers, starts home_skilltree, runs the
 * one-time _Init and redraws the equip markers. Every registered button reports to _OnClick, which
 * switches on the button name. Any other name is treated as a skill icon and looked up by instance
 * ID. _EquipSkills holds the equipped keys in slot order, and _EquipSkill mirrors that list into
 * Player.Status.Skill1 to Skill3 and into the slot number sprites.
 */
using Data;
using Lib;
using Scenes.Bases;
using Sound;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Scenes
{
    public class HomeSkillTreeScript : MonoBehaviour
    {
        public delegate void CallBackDelegate();
        public delegate void ShowBuySoulDelegate();

        private const int _ADS_ENOUGH_SOUL_COUNT = 1000;

        private ShowBuySoulDelegate _ShowBuySoul;

        private CallBackDelegate _CallBack;

        /// <summary>
        /// Makes _Init run only once, so repeated Play calls don't register buttons twice or re-add
        /// dictionary keys. OnDestroy checks it too, because the collections are null before _Init.
        /// </summary>
        private bool _IsInited = false;

        /// <summary>
        /// Dim tints used for skills that are neither owned nor unlockable.
        /// </summary>
        private Color _DeactiveDefaultColor = new Color(0.2f, 0.2f, 0.2f);
        private Color _DeactiveHoverColor = new Color(0.3f, 0.3f, 0.3f);
        private Color _DeactivePressedColor = new Color(0.1f, 0.1f, 0.1f);       

        /// <summary>
        /// Maps a skill icon button's instance ID to its SkillData. The default branch of _OnClick
        /// uses it to find the clicked skill.
        /// </summary>
        private Dictionary<int, SkillData> _BtIdSkillMap;
        /// <summary>
        /// Maps a skill key to its item transform, the parent holding the icon, back and selected
        /// children.
        /// </summary>
        private Dictionary<string, Transform> _SkillKeyBtMap;

        private UISprite _SelectSkillIcon;
        private UILabel _SelectSkillTitle;
        private UIButton _ApplyBt;
        private UISprite _ApplySoulIcon;
        private UILabel _ApplyLabel;

        private UILabel _SoulLabel;

        // popup
        private UIButton _PopupOkBt;
        private UIButton _PopupCancelBt;
        private UILabel _PopupLabel;

        private Animation _SkillTreeAnim;

        /// <summary>
        /// Slot number markers 1 to 3. Index i marks the skill at _EquipSkills[i].
        /// </summary>
        private UISprite[] _SelectedSkillNums;

        private SkillData _SelectedSkillData;

        /// <summary>
        /// Equipped skill keys in slot order. _EquipSkill trims the list to at most three.
        /// </summary>
        private List<string> _EquipSkills;

        private void _Init()
        {
            if (_IsInited)
                return;
            _IsInited = true;

            _SkillTreeAnim = GUIHelper.GetObj("skill_tree/root").GetComponent<Animation>();

            _SoulLabel = GUIHelper.GetObj<UILabel>("skill_tree/root/soul_icon/text");

            _SelectSkillIcon = GUIHelper.GetObj<UISprite>("skill_tree/root/select_skill_icon");
            _SelectSkillTitle = GUIHelper.GetObj<UILabel>("skill_tree/root/select_skill_icon/title_label");
            _SelectSkillIcon.gameObject.SetActive(false);

            _ApplyBt = GUIHelper.GetObj<UIButton>("skill_tree/root/apply_bt");
            _ApplySoulIcon = GUIHelper.GetObj<UISprite>("skill_tree/root/apply_bt/soul_icon");
            _ApplyLabel = GUIHelper.GetObj<UILabel>("skill_tree/root/apply_bt/Label");
            _ApplyBt.gameObject.SetActive(false);

            _PopupOkBt = GUIHelper.GetObj<UIButton>("skill_tree/root/popup/container/grid/ok_bt");
            _PopupCancelBt = GUIHelper.GetObj<UIButton>("skill_tree/root/popup/container/grid/cancel_bt");
            _PopupLabel = GUIHelper.GetObj<UILabel>("skill_tree/root/popup/container/title");

            _SelectedSkillNums = new UISprite[]
            {
                GUIHelper.GetObj<UISprite>("skill_tree/root/selected_skill_1"),
                GUIHelper.GetObj<UISprite>("skill_tree/root/selected_skill_2"),
                GUIHelper.GetObj<UISprite>("skill_tree/root/selected_skill_3")
            };

            SceneBaseBehaviourScript.AddButtonEvent(GUIHelper.GetObj<UIButton>("skill_tree/root/back_bt"), this);
            SceneBaseBehaviourScript.AddButtonEvent(GUIHelper.GetObj<UIButton>("skill_tree/root/apply_bt"), this);

            SceneBaseBehaviourScript.AddButtonEvent(_PopupCancelBt, this);
            SceneBaseBehaviourScript.AddButtonEvent(_PopupOkBt, this);

            SceneBaseBehaviourScript.AddButtonEvent(GUIHelper.GetObj<UIButton>("skill_tree/root/soul_icon/soul_plus_bt"), this);

            _BtIdSkillMap = new Dictionary<int, SkillData>();
            _SkillKeyBtMap = new Dictionary<string, Transform>();
            _EquipSkills = new List<string>();
            List<List<SkillData>> treeData = DataManager.GetSkillTreeData();

            // Rows count from 1 to match the line{n} object names, so the data index is i - 1.
            for (int i = 1; i <= treeData.Count; i++)
            {
                List<SkillData> dataList = treeData[i - 1];
                UIProgressBar progressBar = GUIHelper.GetObj<UIProgressBar>(string.Format("skill_tree/root/icons/line{0}/active_line", i));
                // The bar starts at 0, and each owned skill in the row overwrites it. For example,
                // if items 1 and 2 are owned, the bar shows item 2's Progress.
                progressBar.value = 0;
                for (int j = 1; j <= dataList.Count; j++)
                {
                    SkillData data = dataList[j - 1];
                    string parentPath = string.Format("skill_tree/root/icons/line{0}/item{1}/", i, j);
                    UISprite icon = GUIHelper.GetObj<UISprite>(parentPath + "icon");
                    UISprite back = GUIHelper.GetObj<UISprite>(parentPath + "back");
                    // The same "icon" object supplies both the sprite and the button.
                    UIButton btn = GUIHelper.GetObj<UIButton>(parentPath + "icon");
                    UISprite selected = GUIHelper.GetObj<UISprite>(parentPath + "selected");

                    icon.spriteName = "skill_icon_" + data.Key;
                    selected.spriteName = "active_skill_border";
                    selected.enabled = false;

                    // A skill that is not owned is tinted and backed according to IsCanUnlock. An
                    // owned skill keeps its prefab colours, gets the border and feeds the row's
                    // progress bar.
                    if (!DataManager.Player.Skills.ContainsKey(data.Key))
                    {
                        if (data.IsCanUnlock)
                        {
                            btn.defaultColor = Color.white;
                            btn.hover = Color.white;
                            btn.pressed = Color.gray;

                            back.spriteName = "skill_icon_back";
                        }
                        else
                        {
                            btn.defaultColor = _DeactiveDefaultColor;
                            btn.hover = _DeactiveHoverColor;
                            btn.pressed = _DeactivePressedColor;

                            back.spriteName = "skill_icon_back_locked";
                        }                        
                    }
                    else
                    {
                        if (data.NextSkillData != null)
                        {
                            // Setting this only changes the next skill's colouring if that skill's
                            // own iteration comes later in this loop.
                            data.NextSkillData.IsCanUnlock = true;
                        }
                        progressBar.value = data.Progress;
                        selected.enabled = true;
                    }

                    // Matching keys are gathered in tree order, not slot order. If the tree lists
                    // the Skill2 key before the Skill1 key, the Skill2 key lands in the first
                    // slot.
                    if (data.Key == DataManager.Player.Status.Skill1 || data.Key == DataManager.Player.Status.Skill2 || data.Key == DataManager.Player.Status.Skill3)
                    {
                        _EquipSkills.Add(data.Key);
                    }

                    // Dictionary.Add throws on a duplicate, so every button and every skill key
                    // must be unique across the whole tree.
                    _BtIdSkillMap.Add(btn.GetInstanceID(), data);
                    _SkillKeyBtMap.Add(data.Key, icon.transform.parent);

                    SceneBaseBehaviourScript.AddButtonEvent(btn, this);
                }
            }

            AnalyticsHelper.Send("startSkillTree");
        }

        public void Play(CallBackDelegate callback, ShowBuySoulDelegate showBuySoul)
        {          
            _CallBack = callback;
            _ShowBuySoul = showBuySoul;

            Camera.main.cullingMask = 0;
            GetComponent<Animation>().Play("home_skilltree");
            _Init();
            // Adding 0 only refreshes the soul label from the stored count.
            _AddSoulCount(0);

            _SelectSkillIcon.gameObject.SetActive(false);
            _ApplyBt.gameObject.SetActive(false);

            // _SelectedSkillData is null on the first Play and after back_bt, so this call only
            // redraws the markers and rewrites the slots without toggling anything.
            _EquipSkill();
        }

        private void _OnClick(UIButton sender)
        {
            // Input is turned off on every click. The apply and skill-icon branches turn it back
            // on right away, and the popup branches do so when their hide or show animation ends.
            UICamera.list[0].useMouse = false;
            UICamera.list[0].useTouch = false;
            SoundController.ClickSound();
            switch (sender.name)
            {
                case "back_bt":
                    // Resumes home_skilltree, which _OnSkillTreeStop had paused at speed 0.
                    GetComponent<Animation>()["home_skilltree"].speed = 1;
                    _SelectedSkillData = null;                    
                    _CallBack.Invoke();
                    _CallBack = null;
                    _ShowBuySoul = null;
                    break;
                case "apply_bt":
                    UICamera.list[0].useMouse = true;
                    UICamera.list[0].useTouch = true;

                    // Needs a selected skill; the apply button is only shown after _SelectSkill.
                    // An owned skill toggles equip. Otherwise a popup appears: with Point 500 and
                    // 320 souls it shows the shortfall "180", and with enough souls it asks for
                    // confirmation of the cost.
                    if (DataManager.Player.Skills.ContainsKey(_SelectedSkillData.Key))
                    {
                        _EquipSkill();
                    }
                    else
                    {
                        if (DataManager.Player.SoulCount.Get() < _SelectedSkillData.Point)
                        {
                            _ShowPopup(string.Format(MsgLib.Get("skilltree/not_enough_soul"), string.Format("{0:#,0}", _SelectedSkillData.Point - DataManager.Player.SoulCount.Get(), _ADS_ENOUGH_SOUL_COUNT)));
                        }
                        else
                        {
                            _ShowPopup(string.Format(MsgLib.Get("skilltree/confirm_buy_soul"), string.Format("{0:#,0}", _SelectedSkillData.Point)));
                        }
                    }

                    _RefreshApplyBt();

                    break;
                case "ok_bt":
                    // Affordability is checked again on confirm. If the souls fall short, the
                    // popup hides and the buy-soul delegate runs instead.
                    if (DataManager.Player.SoulCount.Get() >= _SelectedSkillData.Point)
                    {
                        Transform skillBtn = _SkillKeyBtMap[_SelectedSkillData.Key];
                        // Records the unlock and spends Point souls, then restyles the item as
                        // owned.
                        DataManager.Player.Skills.Add(_SelectedSkillData.Key, true);
                        _AddSoulCount(_SelectedSkillData.Point * -1);
                        UIButton btn = skillBtn.Find("icon").GetComponent<UIButton>();
                        UISprite back = skillBtn.Find("back").GetComponent<UISprite>();
                        UISprite selected = skillBtn.Find("selected").GetComponent<UISprite>();
                        btn.defaultColor = Color.white;
                        btn.hover = Color.white;
                        btn.pressed = Color.gray;
                        back.spriteName = "skill_icon_back_selected";
                        selected.enabled = true;
                        selected.spriteName = "active_skill_border";

                        // Col + 1 converts to the 1-based line{n} names used in _Init.
                        UIProgressBar progressBar = GUIHelper.GetObj<UIProgressBar>(string.Format("skill_tree/root/icons/line{0}/active_line", _SelectedSkillData.Col + 1));
                        progressBar.value = _SelectedSkillData.Progress;

                        // Makes the next skill clickable for unlocking right away, without
                        // rebuilding the tree.
                        if (_SelectedSkillData.NextSkillData != null)
                        {
                            _SelectedSkillData.NextSkillData.IsCanUnlock = true;
                            Transform nextSkillBtn = _SkillKeyBtMap[_SelectedSkillData.NextSkillData.Key];
                            UIButton nextBtn = nextSkillBtn.Find("icon").GetComponent<UIButton>();
                            UISprite nextBack = nextSkillBtn.Find("back").GetComponent<UISprite>();
                            nextBtn.defaultColor = Color.white;
                            nextBtn.hover = Color.white;
                            nextBtn.pressed = Color.gray;
                            nextBack.spriteName = "skill_icon_back";
                        }

                        StartCoroutine(_StartAnimation("home_skilltree_popup_hide"));
                        // With the newly unlocked skill still selected, this normally toggles it
                        // into the equip list, so an unlock also equips it.
                        _EquipSkill();
                        _RefreshApplyBt();
                    }
                    else
                    {
                        StartCoroutine(_StartAnimation("home_skilltree_popup_hide"));
                        _ShowBuySoul();
                    }
                    break;
                case "cancel_bt":
                    StartCoroutine(_StartAnimation("home_skilltree_popup_hide"));
                    break;
                case "soul_plus_bt":
                    _ShowBuySoul();
                    break;

                default:
                    UICamera.list[0].useMouse = true;
                    UICamera.list[0].useTouch = true;
                    // Any button not named above is a skill icon. Indexing throws if the button
                    // was never registered in _Init.
                    _SelectSkill(_BtIdSkillMap[sender.GetInstanceID()]);
                    break;
            }
        }

        private IEnumerator _SoulCountAnimation(int soulCount, int addCount)
        {
            int step = 20;
            // Integer division drops the remainder. For addCount 1005, 20 steps of 50 display 1000
            // more, and _AddSoulCount(0) then resets the label to the stored count.
            int addValue = addCount / step;
            
            for(int i = 0; i < step; i++)
            {
                yield return 0;
                soulCount += addValue;
                _SoulLabel.text = "x" + string.Format("{0:#,0}", soulCount);
            }
            yield return 0;

            _AddSoulCount(0);
        }

        /// <summary>
        /// Plays a clip on the skill_tree/root animation, waits a frame at a time until it stops,
        /// then turns input back on through _CompleteAnim.
        /// </summary>
        private IEnumerator _StartAnimation(string key)
        {
            _SkillTreeAnim.Play(key);
            while (_SkillTreeAnim.IsPlaying(key))
                yield return 0;
            _CompleteAnim(key);
        }

        private void _CompleteAnim(string key)
        {
            UICamera.list[0].useMouse = true;
            UICamera.list[0].useTouch = true;
        }

        private void _ShowPopup(string title)
        {
            _PopupLabel.text = title;
            StartCoroutine(_StartAnimation("home_skilltree_popup_show"));
        }

        /// <summary>
        /// A negative val spends souls. The label uses group separators from the current culture;
        /// with commas, 12345 reads "x12,345".
        /// </summary>
        private void _AddSoulCount(int val)
        {
            DataManager.Player.SoulCount.Add(val);
            _SoulLabel.text = "x" + string.Format("{0:#,0}", DataManager.Player.SoulCount.Get());
        }

        /// <summary>
        /// Redraws the equip state and saves it. It first resets each equipped item to the plain
        /// border (hidden if not owned) and hides every slot number. It then toggles the selected
        /// skill, drops the oldest entry if there are more than three, marks the rest and writes
        /// the slots. For example, [A,B,C] plus a selected D becomes [B,C,D], giving Skill1 B,
        /// Skill2 C and Skill3 D.
        /// </summary>
        private void _EquipSkill()
        {
            for(int i = 0; i < _EquipSkills.Count; i++)
            {
                Debug.Log(_EquipSkills[i] + " = " + _SkillKeyBtMap.ContainsKey(_EquipSkills[i]));

                // The indexer throws if an equipped key has no item in the tree.
                UISprite selected = _SkillKeyBtMap[_EquipSkills[i]].Find("selected").GetComponent<UISprite>();
                selected.enabled = DataManager.Player.Skills.ContainsKey(_EquipSkills[i]);
                selected.spriteName = "active_skill_border";
            }

            for (int i = 0; i < _SelectedSkillNums.Length; i++)
            {
                _SelectedSkillNums[i].enabled = false;
            }

            if (_SelectedSkillData != null)
            {
                if (_EquipSkills.Contains(_SelectedSkillData.Key))
                {
                    _EquipSkills.Remove(_SelectedSkillData.Key);
                }
                else
                {
                    _EquipSkills.Add(_SelectedSkillData.Key);
                }
            }

            // At most one key is added per call, so removing a single entry keeps the count at or
            // below three. That keeps _SelectedSkillNums[i] in range below.
            if (_EquipSkills.Count > 3)
            {
                _EquipSkills.RemoveAt(0);
            }

            for (int i = 0; i < _EquipSkills.Count; i++)
            {
                Transform skillTr = _SkillKeyBtMap[_EquipSkills[i]];
                UISprite selected = skillTr.Find("selected").GetComponent<UISprite>();
                selected.enabled = true;
                selected.spriteName = "selected_skill_border";

                UISprite selectedNum = _SelectedSkillNums[i];
                selectedNum.enabled = true;
                // The marker is placed on the item in world space and then moved 75 units down in
                // local space.
                selectedNum.transform.position = skillTr.position;
                selectedNum.transform.localPosition += new Vector3(0, -75f, 0);
            }

            // Slots are cleared first, so slots past the list's length end up empty strings.
            DataManager.Player.Status.Skill1 = string.Empty;
            DataManager.Player.Status.Skill2 = string.Empty;
            DataManager.Player.Status.Skill3 = string.Empty;
            
            for(int i = 0; i < _EquipSkills.Count; i++)
            {
                switch (i)
                {
                    case 0:
                        DataManager.Player.Status.Skill1 = _EquipSkills[i];
                        break;
                    case 1:
                        DataManager.Player.Status.Skill2 = _EquipSkills[i];
                        break;
                    case 2:
                        DataManager.Player.Status.Skill3 = _EquipSkills[i];
                        break;
                }
            }
        }

        private void _SelectSkill(SkillData skillData)
        {
            _SelectedSkillData = skillData;
            _SelectSkillIcon.gameObject.SetActive(true);
            _SelectSkillIcon.spriteName = "skill_icon_" + skillData.Key;

            // Finish stops any typing still running before the text changes. ResetToBeginning then
            // types the new title from the start.
            _SelectSkillTitle.GetComponent<TypewriterEffect>().Finish();
            // [b] and [/b] are NGUI bold markup around the localized skill name.
            _SelectSkillTitle.text = "[b]" + MsgLib.Get(skillData.Key) + "[/b]";
            _SelectSkillTitle.GetComponent<TypewriterEffect>().ResetToBeginning();

            // The apply button's visibility depends on IsCanUnlock alone.
            _ApplyBt.gameObject.SetActive(_SelectedSkillData.IsCanUnlock);
            _RefreshApplyBt();
        }

        private void _RefreshApplyBt()
        {
            // An owned skill hides the soul cost and offers Equip or Unequip. A skill that is not
            // owned shows its Point cost and Unlock.
            if (DataManager.Player.Skills.ContainsKey(_SelectedSkillData.Key))
            {
                _ApplySoulIcon.gameObject.SetActive(false);
                _ApplyLabel.text = _EquipSkills.Contains(_SelectedSkillData.Key) ? "Unequip" : "  Equip";
            }
            else
            {
                _ApplySoulIcon.gameObject.SetActive(true);
                _ApplySoulIcon.transform.Find("Label").GetComponent<UILabel>().text = "x" + _SelectedSkillData.Point;
                _ApplyLabel.text = "       Unlock";
            }
        }

        private void _OnSkillTreeComplete()
        {
            // Mask 1 restores rendering of layer 0 only.
            Camera.main.cullingMask = 1;
            UICamera.list[0].useMouse = true;
            UICamera.list[0].useTouch = true;
        }

        private void _OnSkillTreeStop()
        {
            Debug.Log("Stop!");
            UICamera.list[0].useMouse = true;
            UICamera.list[0].useTouch = true;

            // Holds home_skilltree at its current frame so the tree stays open until back_bt sets
            // the speed to 1.
            GetComponent<Animation>()["home_skilltree"].speed = 0;
        }

        private void Update()
        {
        }

        private void OnDestroy()
        {
            // Before _Init the collections are null, so there is nothing to clear.
            if(_IsInited)
            {
                _BtIdSkillMap.Clear();
                _BtIdSkillMap = null;
                _SkillKeyBtMap.Clear();
                _SkillKeyBtMap = null;
                _SelectSkillIcon = null;
                _SelectSkillTitle = null;
                _ApplyBt = null;
                _ApplySoulIcon = null;
                _ApplyLabel = null;
                _SelectedSkillData = null;
                _EquipSkills.Clear();
                _EquipSkills = null;

                _PopupOkBt = null;
                _PopupCancelBt = null;
                _PopupLabel = null;
                _SkillTreeAnim = null;
            }
        }


    }
}

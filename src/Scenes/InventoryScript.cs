/*
 * Shows a newly found equipment item beside a stat comparison with the item currently worn in the
 * same type slot, then lets the player equip it or drop it. _OnInit takes the item from the home
 * chest in the "home" scene or in Colosseum mode, and from the battle result otherwise. It builds
 * one row per changed stat, cloning a template row. OnStop pauses the animation and wires the two
 * buttons. Either button resumes it, and _OnComplete destroys the clones and restores the
 * template, so _OnInit must have run before _OnComplete.
 */
using Data;
using Lib;
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace Scenes
{
    public class InventoryScript : MonoBehaviour
    {
        private Equip _FoundEquip;

        private GameObject _StatusObj;
        private List<GameObject> _CloneStatusList;

        private void _OnInit()
        {
            // Input stays off until OnStop turns it on and wires the buttons.
            UICamera.list[0].useMouse = false;
            UICamera.list[0].useTouch = false;
            
            Debug.Log("Inventory scene [" + SceneManager.GetActiveScene().name + "]");
            if (SceneManager.GetActiveScene().name == "home" || DataManager.GetBattleMode() == DataManager.BattleMode.Colosseum)
            {
                _FoundEquip = DataManager.GetHomeChestEquip();
            }
            else
            {
                _FoundEquip = DataManager.GetResultEquip();
            }

            GUIHelper.GetObj<UILabel>("result/inventory/equip_light/equip_title").text = _FoundEquip.Name;
            GUIHelper.GetObj<UISprite>("result/inventory/equip_light/equip").spriteName = _FoundEquip.IconKey;
            GUIHelper.GetObj<UISprite>("result/inventory/equip_light/equip").MakePixelPerfect();
            GUIHelper.GetObj<UISprite>("result/inventory/equip_light/equip").transform.localScale = Vector3.one * 1.5f;

            GUIHelper.GetObj("result/inventory/bottom_bar/Particle_equip").SetActive(false);
            GUIHelper.GetObj("result/inventory/bottom_bar/Particle_drop").SetActive(false);

            // With nothing worn in that slot, the "empty" equip is compared instead.
            Equip equip = DataManager.Player.Status.Equip.Get(_FoundEquip.Type);
            if (equip == null)
            {
                equip = DataManager.GetEquip("empty");
            }

            Debug.Log((equip == null ? "Null" : equip.Def + "") + "\n" + _FoundEquip.Def);
            var checkList = Equip.Diff(equip, _FoundEquip);

            _StatusObj = GUIHelper.GetObj("result/inventory/status_table/status0");
            GameObject statusNotObj = GUIHelper.GetObj("result/inventory/status_not_diff");
            GUIHelper.GetObj("result/inventory/status_not_diff/status/LabelValue").GetComponent<UILabel>().text = MsgLib.Get("equip/status_not_diff");

            _CloneStatusList = new List<GameObject>();
            
            bool isFirstStatus = false;
            bool isNotSameEquip = false;
            foreach (string key in checkList.Keys)
            {
                var arr = checkList[key];
                // arr[0] is the change, tested for zero and shown in parentheses. arr[1] is the
                // figure shown before it. Unchanged stats get no row.
                if (arr[0] == 0)
                {
                    continue;
                }
                
                GameObject cloneObj;

                // The AtkPhy row reuses the template itself instead of a clone. isFirstStatus
                // records this so the unused template can be hidden at the end.
                if (key == "AtkPhy")
                {
                    cloneObj = _StatusObj;
                    isFirstStatus = true;
                }
                else
                {
                    cloneObj = GameObject.Instantiate(_StatusObj);
                    _CloneStatusList.Add(cloneObj);
                }

                UILabel labelTitle = cloneObj.transform.Find("LabelTitle").GetComponent<UILabel>();
                UILabel labelValue = cloneObj.transform.Find("LabelValue").GetComponent<UILabel>();
                labelTitle.text = MsgLib.Get(key);

                string formatString;
                string colorString;
                string plusString;
                // For Def stats the sign is flipped, so a negative change counts as an improvement
                // and shows green.
                float reverseNum = key.StartsWith("Def") ? -1 : 1;

                if (arr[0] * reverseNum > 0)
                {
                    colorString = "00FF00";
                    plusString = "+";
                }
                else
                {
                    colorString = "FF0000";
                    // An improvement gets "+". A worse value's own minus sign supplies the sign,
                    // so no extra prefix is added.
                    plusString = arr[0] * reverseNum < 0 ? string.Empty : "-";
                }

                if (key.StartsWith("Def"))
                {
                    // Def values become percentages. For arr[1] = 0.85 and arr[0] = -0.05 the row
                    // reads "15%[00FF00] (+5%)[-]": 100 - 85 gives 15, and -5 times -1 gives 5.
                    arr[1] = (100f - (arr[1] * 100f));
                    arr[0] *= 100;
                    formatString = "{0}%[{1}] ({2}{3}%)[-]";
                }
                else
                {
                    formatString = "{0}[{1}] ({2}{3})[-]";
                }

                arr[0] = Mathf.Round(arr[0]); 
                arr[1] = Mathf.Round(arr[1]);

                // [RRGGBB] opens NGUI colour markup and [-] closes it.
                labelValue.text = string.Format(formatString, arr[1], colorString, plusString, arr[0] * reverseNum);

                // Clones go under the template's parent so the UITable lays them out. Scale is
                // reset because SetParent keeps the world transform.
                cloneObj.transform.SetParent(_StatusObj.transform.parent);
                cloneObj.transform.localScale = Vector3.one;
                isNotSameEquip = true;
            }
  
            if(!isFirstStatus) _StatusObj.SetActive(false);
            // The "no difference" message appears only when no row was filled.
            statusNotObj.SetActive(!isNotSameEquip);

            UITable table = GUIHelper.GetObj<UITable>("result/inventory/status_table");
            table.Reposition();
        }

        private void Update()
        {
        }

        public void OnStop()
        {
            UICamera.list[0].useMouse = true;
            UICamera.list[0].useTouch = true;            

            // Buttons are wired by method name here, not in _OnInit.
            GUIHelper.AddButtonEvent(this, "_OnDropClick", GUIHelper.GetObj<UIButton>("result/inventory/bottom_bar/button_drop"));
            GUIHelper.AddButtonEvent(this, "_OnEquipClick", GUIHelper.GetObj<UIButton>("result/inventory/bottom_bar/button_equip"));

            Animation anim = GetComponent<Animation>();
            // Speed 0 freezes the default clip until a button sets it back to 1.
            anim[anim.clip.name].speed = 0;
        }

        private void _OnEquipClick(UIButton sender)
        {
            _OnClickExec(true);
        }

        private void _OnDropClick(UIButton sender)
        {
            _OnClickExec(false);
        }

        private void _OnClickExec(bool isEquip)
        {
            UICamera.list[0].useMouse = false;
            UICamera.list[0].useTouch = false;

            Sound.SoundController.ClickSound();

            Animation anim = GetComponent<Animation>();
            anim[anim.clip.name].speed = 1;

            if (isEquip)    
            {
                GUIHelper.GetObj("result/inventory/bottom_bar/Particle_equip").SetActive(true);
                // Equip puts the found item in its type slot. Drop only plays its particle, and
                // the found item is not stored anywhere.
                DataManager.Player.Status.Equip.Add(_FoundEquip, _FoundEquip.Type);
            }
            else
            {
                GUIHelper.GetObj("result/inventory/bottom_bar/Particle_drop").SetActive(true);
            }
        }

        private void _OnComplete()
        {
            for (int i = 0; i < _CloneStatusList.Count; i++)
            {
                GameObject.Destroy(_CloneStatusList[i]);
            }

            _CloneStatusList.Clear();
            _CloneStatusList = null;

            // The template may have been hidden in _OnInit, so it is shown again for the next use.
            _StatusObj.SetActive(true);
            _StatusObj = null;
        }
    }
}

/*
 * Plays the home chest animation with the main camera's culling mask at 0, so that camera renders
 * no layers. It keeps the caller's callback for _OnResult, which invokes it once and clears it.
 * _OnStop pauses the chest animation, runs the inventory child's animation to its end and then
 * resumes the chest. _OnComplete restores the culling mask and UI input.
 */
using Data;
using Lib;
using Sound;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Scenes
{
    public class HomeResultScript : MonoBehaviour
    {
        public delegate void CallBackDelegate();
        CallBackDelegate _CallBack;

        public void Play(CallBackDelegate callback)
        {
            AnalyticsHelper.Send("startChest");
            _CallBack = callback;
            // Mask 0 hides every layer from the main camera until _OnComplete sets it back to 1,
            // which means layer 0 only.
            Camera.main.cullingMask = 0;
            GetComponent<Animation>().Play("home_chest");
        }

        /// <summary>
        /// Needs a prior Play, because the callback is cleared after the first call.
        /// </summary>
        void _OnResult()
        {
            _CallBack();
            _CallBack = null;
        }

        void _OnComplete()
        {
            Camera.main.cullingMask = 1;
            UICamera.list[0].useMouse = true;
            UICamera.list[0].useTouch = true;
        }

        void _OnStop()
        {
            UICamera.list[0].useMouse = true;
            UICamera.list[0].useTouch = true;

            GetComponent<Animation>()["home_chest"].speed = 0;
            StartCoroutine(_StartInventoryResult());
        }

        IEnumerator _StartInventoryResult()
        {
            transform.Find("result/inventory").gameObject.SetActive(true);
            Animation inventoryAnim = transform.Find("result/inventory").GetComponent<Animation>();

            // Waits a frame at a time until the inventory's default clip reaches its length or
            // stops playing. Only then is the child hidden and the chest resumed.
            while (inventoryAnim[inventoryAnim.clip.name].time < inventoryAnim[inventoryAnim.clip.name].length && inventoryAnim.isPlaying)
            {
                yield return 0;
            }
            transform.Find("result/inventory").gameObject.SetActive(false);

            GetComponent<Animation>()["home_chest"].speed = 1;
        }

        void Update()
        {

        }
    }
}

/*
 * Shows the player's level and experience bar, then animates the experience gained in the last
 * round (GameVar.GetExpCount). StartLevelUp pauses the main animation and adds the experience in
 * at most 20 increments. Each time the threshold is reached it raises the level and waits for the
 * level-up effect, then resumes the main animation. Start must run first, because it caches the
 * animations, labels and slider.
 */
using Data;
using System.Collections;
using UnityEngine;

namespace Scenes
{
    public class LevelUpScript : MonoBehaviour
    {
        private const int LEVEL_UP_STEP = 20;

        private Animation _Animation;

        private Animation _LvUpAnimation;

        private UILabel _Exptext;

        private UISlider _BarSlider;

        private void Start()
        {
            _Animation = GetComponent<Animation>();
            _LvUpAnimation = transform.Find("LevelUpText").GetComponent<Animation>();
            _Exptext = transform.Find("bar_back/exp_text").GetComponent<UILabel>();
            _BarSlider = transform.Find("bar_back").GetComponent<UISlider>();

            transform.Find("lv_circle/Label").GetComponent<UILabel>().text = DataManager.Player.Status.Lv.ToString();
            _UpdateExp();
        }

        public void StartLevelUp()
        {
            _Animation[_Animation.clip.name].speed = 0;
            StartCoroutine(_StartLevelUp());
        }

        private IEnumerator _StartLevelUp()
        {
            yield return new WaitForSeconds(0.5f);

            int expNum = Core.GameVar.GetExpCount.Get();
            int step;
            int stepCount;
            int remainder;

            // For expNum 47: step 2, stepCount 20, remainder 7, so 20 × 2 + 7 = 47. Below 20, each
            // point is its own step; for 0 there is no step at all.
            if (expNum >= LEVEL_UP_STEP)
            {
                step = expNum / LEVEL_UP_STEP;
                stepCount = LEVEL_UP_STEP;
                remainder = expNum % LEVEL_UP_STEP;
            }
            else
            {
                step = 1;
                stepCount = expNum;
                remainder = 0;
            }

            Debug.Log("step=" + step + ", stepCount=" + stepCount + ", remainder=" + remainder + ", expNum=" + expNum);

            for (int i = 0; i < stepCount; i++)
            {
                DataManager.Player.ExpCount.Add(step);

                // Index 19 is only reached when stepCount is 20, which is also the only case with
                // a nonzero remainder.
                if(i == 19)
                {
                    DataManager.Player.ExpCount.Add(remainder);
                }

                // The level rises each time experience reaches the requirement, so one step can
                // raise several levels.
                while (DataManager.Player.GetNextExp() <= DataManager.Player.ExpCount.Get())
                {
                    _BarSlider.value = 0;
                    // Shows a full bar text for the finished level before the overflow is carried
                    // over.
                    _Exptext.text = DataManager.Player.GetNextExp() + "/" + DataManager.Player.GetNextExp();

                    // Any experience beyond the requirement carries into the new level.
                    DataManager.Player.ExpCount.Add(DataManager.Player.GetNextExp() * -1);
                    DataManager.Player.Status.Lv++;
                    transform.Find("lv_circle/Label").GetComponent<UILabel>().text = DataManager.Player.Status.Lv.ToString();
                    _LvUpAnimation.Play("result_levelup_eff");
                    Sound.SoundController.EffPlay("lv_up");

                    // Waits for each level's effect to finish before checking the next threshold.
                    while(_LvUpAnimation.isPlaying)
                    {
                        yield return 0;
                    }
                }
                _UpdateExp();
                yield return 0;
            }

            yield return new WaitForSeconds(0.5f);

            _Animation[_Animation.clip.name].speed = 1;
        }

        private void _UpdateExp()
        {
            // The value is 1 minus the fraction earned, so 30 of 120 sets the slider to 0.75.
            _BarSlider.value = 1 - (float)DataManager.Player.ExpCount.Get() / DataManager.Player.GetNextExp();
            _Exptext.text = DataManager.Player.ExpCount.Get() + "/" + (float)DataManager.Player.GetNextExp();
        }

        private void Update()
        {
        }
    }
}

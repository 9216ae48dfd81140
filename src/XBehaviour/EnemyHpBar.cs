using UnityEngine;

namespace XBehaviour
{
    /// <summary>
    /// The HP bar of the enemy last hit, kept over it; hidden without a target.
    /// </summary>
    public class EnemyHpBar : MonoBehaviour
    {
        private Chr _Target;
        private int _SpriteWidth = -1;

        public void SetTarget(Chr chr)
        {
            SetTarget(chr == null ? 0f : chr.CurrentHP, chr);
        }

        public void SetTarget(float hpBefore, Chr chr)
        {
            _Target = chr;
            gameObject.SetActive(chr != null);
            if (chr == null)
            {
                return;
            }
            float rate = chr.Status.HP > 0 ? Mathf.Clamp01(chr.CurrentHP / chr.Status.HP) : 0f;
            UIProgressBar bar = GetComponentInChildren<UIProgressBar>(true);
            if (bar != null)
            {
                bar.value = rate;
            }
            else
            {
                UISprite sprite = GetComponentInChildren<UISprite>(true);
                if (sprite != null)
                {
                    if (_SpriteWidth < 0)
                    {
                        _SpriteWidth = sprite.width;
                    }
                    sprite.width = (int)(_SpriteWidth * rate);
                }
            }
            LateUpdate();
        }

        private void LateUpdate()
        {
            if (_Target != null)
            {
                Gui3dPosBehaviour.PlaceOver(transform, _Target.transform.position + Vector3.up * 2f);
            }
        }
    }
}

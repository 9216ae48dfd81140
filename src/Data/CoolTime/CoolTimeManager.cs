using System.Collections.Generic;
using Scenes;
using UnityEngine;

namespace Data.CoolTime
{
    // Skill cooldowns and MP costs of the battle HUD's buttons (0 = normal attack, 1..3 = skills).
    public class CoolTimeManager
    {
        private List<CoolTimeData> _List = new List<CoolTimeData>();
        private Chr _Player;

        public int Count
        {
            get { return _List.Count; }
        }

        public void Add(CoolTimeData data)
        {
            _List.Add(data);
            data.Over.enabled = false;
        }

        public void SetPlayer(Chr player)
        {
            _Player = player;
        }

        public void Set(int index, float coolTime, float mp)
        {
            _List[index].CoolTime = coolTime;
            _List[index].MP = mp;
        }

        // Ready and enough MP: spends the MP, starts the cooldown and returns true.
        public bool Exec(int index)
        {
            var data = _List[index];
            if (data.Timer > 0 || _Player == null || _Player.CurrentMP < data.MP)
            {
                return false;
            }
            data.Timer = data.CoolTime;
            if (data.MP != 0)
            {
                _Player.CurrentMP -= data.MP;
                // Redraws the MP bar, which calls Refresh.
                GameBehaviourScript.UpdateMP();
            }
            _UpdateOver(data);
            return true;
        }

        // Counts the cooldowns down; the over sprite shrinks with the time left and hides when ready.
        public void Update()
        {
            for (int i = 0; i < _List.Count; i++)
            {
                var data = _List[i];
                if (data.Timer <= 0)
                {
                    continue;
                }
                data.Timer -= Time.deltaTime;
                _UpdateOver(data);
            }
        }

        private void _UpdateOver(CoolTimeData data)
        {
            data.Over.enabled = data.Timer > 0;
            if (data.Timer > 0)
            {
                data.Over.height = (int)(data.OverHeight * data.Timer / data.CoolTime);
            }
            else
            {
                data.Over.height = data.OverHeight;
            }
        }

        // Icons are white while the player's MP pays for them, gray otherwise.
        public void Refresh()
        {
            if (_Player == null)
            {
                return;
            }
            for (int i = 0; i < _List.Count; i++)
            {
                var data = _List[i];
                data.Icon.color = _Player.CurrentMP >= data.MP ? Color.white : Color.gray;
            }
        }

        public void Dispose()
        {
            _List.Clear();
            _Player = null;
        }
    }
}

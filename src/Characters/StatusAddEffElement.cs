using Core;
using Data;
using Scenes;
using UnityEngine;

namespace Characters
{
    /// <summary>
    /// A running status effect: sets the StatusEff multipliers and queues its Start steps (speed,
    /// shader, animation keys, effects) on the character; Dispose undoes them and queues End.
    /// </summary>
    public class StatusAddEffElement
    {
        public string Key;
        public StatusAddEffInfo Info;
        float _Timer;
        bool _IsDisposed;

        public StatusAddEffElement(Chr chr, string key, StatusAddEffInfo info)
        {
            Key = key;
            Info = info;
            if (info.Atk != 1)
            {
                chr.StatusEff.Atk = info.Atk;
            }
            if (info.Def != 1)
            {
                chr.StatusEff.Def = info.Def;
            }
            chr.SetAction(info.Start);
            _UpdateHud(chr, info.Atk, info.Def, info.Time);
        }

        /// <summary>
        /// True once the effect is over (and undone).
        /// </summary>
        public bool Update(Chr chr)
        {
            _Timer += Time.deltaTime;
            if (_Timer < Info.Time)
            {
                return false;
            }
            Dispose(chr);
            return true;
        }

        public void Dispose(Chr chr)
        {
            if (_IsDisposed)
            {
                return;
            }
            _IsDisposed = true;
            if (Info.Atk != 1)
            {
                chr.StatusEff.Atk = 1;
            }
            if (Info.Def != 1)
            {
                chr.StatusEff.Def = 1;
            }
            chr.SetAction(Info.End);
            _UpdateHud(chr, 1, 1, 0);
        }

        // Only the battle's player has the status HUD.
        void _UpdateHud(Chr chr, float atk, float def, float time)
        {
            if (chr != GameVar.Player)
            {
                return;
            }
            if (Info.Atk != 1)
            {
                GameBehaviourScript.UpdateAtkStatus(atk, time);
            }
            if (Info.Def != 1)
            {
                GameBehaviourScript.UpdateDefStatus(def, time);
            }
        }
    }
}

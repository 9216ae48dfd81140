using UnityEngine;
using MELLAZO.Effect;

namespace Characters.Action
{
    /// <summary>
    /// Whoever an action queue runs for: a character or a bullet.
    /// </summary>
    public interface IActionSender
    {
        Chr GetActorChr();
        GameObject GetModel();
        GameObject GetGameObject();
        void AddEff(string key, EffObj eff);
        void RemoveEff(string key);
    }
}

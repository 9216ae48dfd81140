/*
 * Steers a non-player Chr each frame: it keeps or picks a target, walks toward it, and attacks
 * with slot 0 once in range and off cooldown.
 */
using UnityEngine;
using Core;

namespace Characters
{
    /// <summary>
    /// The AI that ChrStatus.AI names: "e1" (enemy) or "s1" (summon, which follows the player when
    /// no enemy is left). Goes for the nearest living character of another group and attacks in range.
    /// </summary>
    public class LocalCPU
    {
        const float ATTACK_RANGE = 2.0f;
        const float FOLLOW_RANGE = 3.0f;

        Chr _Chr;
        Chr _Target;
        float _Wait;

        public LocalCPU(Chr chr)
        {
            _Chr = chr;
        }

        public void Update()
        {
            if (!_Chr.IsAlive)
            {
                return;
            }
            // The cooldown runs down every frame, so time spent walking counts toward the next
            // attack. It starts at 0, so the first attack in range comes at once.
            _Wait -= Time.deltaTime;
            if (!_IsEnemy(_Target))
            {
                _Target = _FindTarget();
            }
            Chr goal = _Target;
            // With no enemy left, an s1 summon heads for the player instead, stopping at
            // FOLLOW_RANGE and never attacking.
            if (goal == null && _Chr.Status.AI == "s1")
            {
                goal = GameVar.Player;
            }
            if (goal == null)
            {
                _Chr.Move(Vector3.zero);
                return;
            }
            Vector3 vec = goal.transform.position - _Chr.transform.position;
            vec.y = 0;
            // Distance ignores height. Example: a target 2.5 away is walked toward; at 1.5 the
            // character stops and turns to face it.
            if (vec.magnitude > (goal == _Target ? ATTACK_RANGE : FOLLOW_RANGE))
            {
                _Chr.Move(vec.normalized);
                return;
            }
            if (goal != _Target || !_Chr.CanAction())
            {
                _Chr.Move(Vector3.zero);
                return;
            }
            _Chr.SetDir(vec.normalized);
            if (_Wait > 0)
            {
                _Chr.Move(Vector3.zero);
                return;
            }
            _Chr.Stop();
            _Chr.Attack(0);
            // The next attack comes 1 to 2 seconds later.
            _Wait = Random.Range(1.0f, 2.0f);
        }

        /// <summary>
        /// Answers whoever hit this character.
        /// </summary>
        public void SetTarget(Chr actor)
        {
            if (_IsEnemy(actor))
            {
                _Target = actor;
            }
        }

        /// <summary>
        /// Null, dead, inactive and same-group characters are never targets.
        /// </summary>
        bool _IsEnemy(Chr chr)
        {
            return chr != null && chr.IsAlive && chr.gameObject.activeInHierarchy && chr.GroupID != _Chr.GroupID;
        }

        Chr _FindTarget()
        {
            Chr nearest = null;
            float nearestDist = float.MaxValue;
            foreach (Chr chr in GameVar.Chrs)
            {
                if (!_IsEnemy(chr))
                {
                    continue;
                }
                // Squared distance ranks candidates the same as distance, without a square root;
                // here height does count.
                float dist = (chr.transform.position - _Chr.transform.position).sqrMagnitude;
                if (dist < nearestDist)
                {
                    nearest = chr;
                    nearestDist = dist;
                }
            }
            return nearest;
        }

        public void Dispose()
        {
            _Chr = null;
            _Target = null;
        }
    }
}

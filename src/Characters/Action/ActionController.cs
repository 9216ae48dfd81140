/*
 * Plays lists of timed action steps against one owner. AddAction appends a queue whose clock
 * starts at zero. Each Update advances every clock by frame time times speed, runs the steps that
 * have fallen due through _RunDue and _Exec, drops finished queues and raises OnComplete when the
 * last one goes. Steps can call back into the controller and clear, dispose or update it mid-run;
 * _IsUpdating and the restart check in _RunDue keep such calls from double-counting time or
 * skipping queues.
 */
using System.Collections.Generic;
using UnityEngine;
using Bullets;
using Core;
using MELLAZO.Effect;
using Scenes;
using Sound;

namespace Characters.Action
{
    /// <summary>
    /// Runs action queues on their owner (a Chr or a Bullet): each queue keeps its own clock from
    /// when it was added, and its steps run in order once their time is reached.
    /// </summary>
    public class ActionController
    {
        /// <summary>
        /// One added queue: Time is its scaled clock in seconds since it was added, and Index is
        /// the next step to run; both start at 0.
        /// </summary>
        class Entry
        {
            public List<ActionElement> Queue;
            public IActionSender Sender;
            public float Time;
            public int Index;
        }

        IActionSender _Owner;
        List<Entry> _Entries = new List<Entry>();
        /// <summary>
        /// Set only while the outer Update runs due steps, so a nested Update knows not to advance
        /// the clocks.
        /// </summary>
        bool _IsUpdating;

        public event System.Action OnComplete;

        public ActionController(IActionSender owner)
        {
            _Owner = owner;
        }

        /// <summary>
        /// True while a step is still waiting to run (a step counts as run as soon as it starts).
        /// </summary>
        public bool IsActive
        {
            get
            {
                foreach (Entry entry in _Entries)
                {
                    if (entry.Index < entry.Queue.Count)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// With clear, existing queues are dropped first, even when the new queue is null or empty.
        /// A queue added while steps run is reached later in the same pass, because _RunDue
        /// re-reads the count, so its time-0 steps run in that frame. This must not be called after
        /// Dispose, which leaves _Entries null.
        /// </summary>
        public void AddAction(List<ActionElement> queue, IActionSender sender, bool clear = false)
        {
            if (clear)
            {
                Clear();
            }
            if (queue != null && queue.Count > 0)
            {
                _Entries.Add(new Entry { Queue = queue, Sender = sender });
            }
        }

        /// <summary>
        /// Advances the clocks by deltaTime * speed and runs the steps that fall due. Called again
        /// from inside a step, it only runs what is already due.
        /// </summary>
        public void Update(float speed = 1)
        {
            if (_IsUpdating)
            {
                _RunDue();
                return;
            }
            // Taken before any step runs, so OnComplete can tell a controller that just emptied
            // from one that was already idle.
            bool wasActive = _Entries.Count > 0;
            foreach (Entry entry in _Entries)
            {
                // Example: deltaTime 0.02 and speed 0.5 add 0.01 to each clock.
                entry.Time += UnityEngine.Time.deltaTime * speed;
            }
            _IsUpdating = true;
            // The finally resets the flag even if a step throws, so later Updates still advance
            // time.
            try
            {
                _RunDue();
            }
            finally
            {
                _IsUpdating = false;
            }
            // A step may have called Dispose; then there is no list left to tidy, and OnComplete
            // is already detached.
            if (_Entries == null)
            {
                return;
            }
            // Finished queues are removed only here, after the pass, so positions stay stable
            // while steps run. OnComplete then fires if queues existed at the start and none
            // remain, including when a step called Clear.
            _Entries.RemoveAll(entry => entry.Index >= entry.Queue.Count);
            if (wasActive && _Entries.Count == 0 && OnComplete != null)
            {
                OnComplete();
            }
        }

        void _RunDue()
        {
            for (int i = 0; _Entries != null && i < _Entries.Count; i++)
            {
                Entry entry = _Entries[i];
                // One call can run several steps of a queue: with a clock at 0.35, steps at 0, 0.2
                // and 0.3 all run, while a step at 0.4 waits.
                while (entry.Index < entry.Queue.Count && entry.Queue[entry.Index].Time <= entry.Time)
                {
                    // Index moves past the step before it runs, so neither a nested Update nor a
                    // restart runs the same step twice.
                    _Exec(entry.Queue[entry.Index++], entry.Sender);
                    // A step may clear or dispose this controller: start over on what is left.
                    if (_Entries == null || i >= _Entries.Count || _Entries[i] != entry)
                    {
                        // Setting -1 makes the for loop resume at 0. Queues already handled only
                        // run steps that are now due, so nothing repeats.
                        i = -1;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Pending steps of every queue are dropped without running.
        /// </summary>
        public void Clear()
        {
            _Entries.Clear();
        }

        /// <summary>
        /// Nulling _Entries is what stops _RunDue and Update mid-pass when a step disposes the
        /// controller.
        /// </summary>
        public void Dispose()
        {
            _Entries = null;
            _Owner = null;
            OnComplete = null;
        }

        void _Exec(ActionElement step, IActionSender sender)
        {
            // Each cast yields null when the owner is the other type. Only AttackExec checks which
            // one it got, so the other Chr steps need a Chr owner, and AddTimer and Destroy need a
            // Bullet owner.
            Chr chr = _Owner as Chr;
            Bullet bullet = _Owner as Bullet;
            // Missing trailing numbers take the fill value passed to _F; for example,
            // StartAnimation given only a name passes 1 and 0. Arguments read directly as a[n]
            // must be present.
            string[] a = step.Args;
            switch (step.Type)
            {
            case "StartAnimation":
                chr.StartAnimation(a[0], _F(a, 1, 1), _F(a, 2, 0));
                break;
            case "AttackExec":
                if (chr != null)
                {
                    // The fourth and fifth arguments are themselves action-queue text, parsed each
                    // time this step runs.
                    chr.AttackExec(_F(a, 0, 0), _F(a, 1, 0), _F(a, 2, 1), ActionElement.Load(a[3]), ActionElement.Load(a[4]));
                }
                else
                {
                    bullet.AttackExec(_F(a, 0, 0), _F(a, 1, 0), _F(a, 2, 1), ActionElement.Load(a[3]), ActionElement.Load(a[4]));
                }
                break;
            case "ShotBullet":
                chr.ShotBullet(a[0], _F(a, 1, 0), _F(a, 2, 0), _F(a, 3, 0) != 0);
                break;
            case "RemoveBullet":
                chr.RemoveBullet(a[0]);
                break;
            case "Summon":
                chr.Summon(a[0], _F(a, 1, 0));
                break;
            case "PhyLocal":
                chr.PhyLocal(_F(a, 0, 0), _Vec(a, 1));
                break;
            case "PhyGlobal":
                chr.PhyGlobal(_F(a, 0, 0), _Vec(a, 1));
                break;
            case "SetShader":
                // Each colour channel defaults to 1, so a step giving only the shader name passes
                // opaque white.
                chr.SetShader(a[0], new Color(_F(a, 1, 1), _F(a, 2, 1), _F(a, 3, 1), _F(a, 4, 1)));
                break;
            case "SetAnimKey":
                chr.SetAnimKey(a[0], a[1]);
                break;
            case "SetSpeed":
                chr.SetSpeed(_F(a, 0, 1));
                break;
            case "AddStatusAddEff":
                chr.AddStatusAddEff(a[0]);
                break;
            case "SetDir":
                // Turns the owner toward the sender (e.g. the attacker) if it is still there; works
                // as the last step left.
                GameObject from = sender.GetGameObject();
                Vector3 dir = from == null ? Vector3.zero : from.transform.position - chr.transform.position;
                // Dropping the height keeps the turn horizontal. Skipping a zero direction leaves
                // the facing unchanged when the sender is gone or directly above or below.
                dir.y = 0;
                if (dir != Vector3.zero)
                {
                    chr.SetDir(dir.normalized);
                }
                break;
            case "AddEff":
                // The effect is created for and added to the sender, not the owner; "-" as the
                // first argument passes a null name.
                sender.AddEff(a[0] == "-" ? null : a[0], EffObj.Create(sender, a[1]));
                break;
            case "RemoveEff":
                sender.RemoveEff(a[0]);
                break;
            case "AddTimer":
                bullet.AddTimer(_F(a, 0, 0));
                break;
            case "Destroy":
                bullet.Destroy();
                break;
            case "Sound":
                // Uses the owner's position at the moment the step runs.
                Vector3 pos = _Owner.GetGameObject().transform.position;
                SoundController.EffPlay(a[0], pos.x, pos.y, pos.z, _F(a, 1, 1));
                break;
            case "Shake":
                XBehaviour.Shake.SetTarget(CamManager.GetCameraGameObject(), _F(a, 0, 0), _F(a, 1, 0));
                break;
            case "Ded":
                GameBehaviourScript.Ded(chr);
                break;
            default:
                // An unknown type only logs an error; its Index has already advanced, so the queue
                // goes on with the next step.
                Debug.LogError("unknown action step " + step.Type);
                break;
            }
        }

        static float _F(string[] args, int index, float fill)
        {
            // Only the length is checked: index 3 of a three-element array returns the fill value.
            return index < args.Length ? Data.DataManager.ToFloat(args[index]) : fill;
        }

        static Vector3 _Vec(string[] args, int start)
        {
            // Reads three consecutive arguments, each defaulting to 0. PhyLocal with 0.2,0,1 gives
            // 0.2 and the vector (0,1,0).
            return new Vector3(_F(args, start, 0), _F(args, start + 1, 0), _F(args, start + 2, 0));
        }
    }
}

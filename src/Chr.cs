/*
 * Drives one character in the scene as a Unity component. Awake builds the controller, a kinematic
 * body, the action queue and lookup tables, and Init must then be called with a serialized status
 * to load the model, reset HP and MP and enable the component. Each frame, Update ticks status
 * effects, the optional AI, gravity, the action queue and animation blending, while FixedUpdate
 * moves the CharacterController by the walk vector, gravity and a fading impulse. Damage subtracts
 * HP and, when HP reaches zero, _Ded starts a coroutine that turns the model into a ragdoll, plays
 * one of three death endings and deactivates the object. Equipment, a shader stack, attached
 * effects, attached bullets and one summoned character are tracked per instance and released in
 * OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Characters.Action;
using Characters;
using MELLAZO.Effect;
using MELLAZO.Text;
using Bullets;
using Scenes;
using XBehaviour;
using Core;
using Data;
using Sound;
using Lib;
using Item;

/// <summary>
/// Implements IActionSender, so the same object can be both the sender and the actor of the actions
/// it queues on itself.
/// </summary>
public class Chr : MonoBehaviour, IActionSender
{

  /// <summary>
  /// Multipliers applied at damage time: Atk scales the attacker's AttributeValue and Def scales
  /// the target's Status.Def. Awake sets both to 1, so they have no effect until changed. An Atk
  /// above 1 also enlarges the damage number.
  /// </summary>
  public struct StatusEffect
  {
    public float Atk;
    public float Def;
  }

  /// <summary>
  /// Downward acceleration, added to _GravityTmp every frame while the character is airborne.
  /// </summary>
  public const float Gravity = 40.0f;
  /// <summary>
  /// Fade time in seconds used whenever the clip switches between idle, run and a finished one-shot
  /// clip.
  /// </summary>
  const float CROSS_FADE = 0.2f;

  CharacterController _Controller;
  public bool IsAlive { get; private set; }
  public ChrStatus Status;
  public bool IsPlayer { get; private set; }
  public bool IsAI { get; private set; }
  /// <summary>
  /// Requested walk vector. FixedUpdate multiplies it by Status.Speed and _Speed, so zero means
  /// standing still.
  /// </summary>
  Vector3 _MoveVec;
  /// <summary>
  /// Facing on the XZ plane. Whenever _Speed is nonzero, Update turns the transform to Atan2(x, z)
  /// of this vector.
  /// </summary>
  Vector3 _DirVec;
  /// <summary>
  /// True from a nonzero Move until a zero Move or a stop. Chooses run or idle when a non-looping
  /// clip ends.
  /// </summary>
  bool _IsMove;

  Animation _Animation;
  /// <summary>
  /// Clip that Update cross-fades to every frame, so it must name a clip present in _Animation.
  /// </summary>
  string _CurrentAnimKey;

  ActionController _Action;
  public ChrSkill Skills;

  /// <summary>
  /// Current downward speed. It is reset to 10 while grounded and grows by Gravity per second in
  /// the air; e.g. after 0.5 s of falling from the ground it is 10 + 40 × 0.5 = 30.
  /// </summary>
  protected float _GravityTmp;

  /// <summary>
  /// Fade time for the next CrossFade. StartAnimation sets it to 0 so the switch is instant.
  /// </summary>
  float _CrossFade;
  /// <summary>
  /// Raised by one on each Attack that is accepted.
  /// </summary>
  public int AnimIndex;

  public Renderer[] Renderers;
  ChrShaderData _DefaultShader;
  /// <summary>
  /// Stack of shaders applied through SetShader. The last entry is the active one, and the name "#"
  /// pops it.
  /// </summary>
  List<ChrShaderData> _ChangeShaderHistory;

  GameObject _Model;

  GameObject _BoneRoot;

  public int GroupID;

  LocalCPU _CPU;

  /// <summary>
  /// _PhyVec is an impulse added to gravity that fades linearly to zero over _PhySec seconds,
  /// measured by _PhyTimer.
  /// </summary>
  float _PhySec;
  float _PhyTimer;
  Vector3 _PhyVec;

  /// <summary>
  /// Active status effects, kept both in order for per-frame updates and by key for lookup. Every
  /// add and removal changes both collections together.
  /// </summary>
  List<StatusAddEffElement> _StatusAddEffList;
  Dictionary<string, StatusAddEffElement> _StatusAddEffDB;

  public float CurrentHP;
  public float CurrentMP;

  /// <summary>
  /// Set to -1 in Awake until Init supplies an id. _DedCoroutine compares it with the killer's id
  /// to skip experience for self-kills.
  /// </summary>
  public int Uid;
  /// <summary>
  /// False until the first Init. Later Init calls destroy the old model instead of scaling the
  /// controller again.
  /// </summary>
  bool _Inited;

  /// <summary>
  /// Effects parented to this character, keyed so that adding a new one under an existing key
  /// disposes the old one.
  /// </summary>
  Dictionary<string, EffObj> _AttachedEff;

  float _Speed;
  /// <summary>
  /// Status.Speed / 4, applied to clips assigned through SetAnimKey; e.g. a Speed of 6 plays them
  /// at 1.5 times normal rate while _Speed is 1.
  /// </summary>
  float _AnimSpeed;

  private string _AnimKey_Idle;
  private string _AnimKey_Run;

  /// <summary>
  /// Bullets that stay attached to this character, keyed so that RemoveBullet can destroy them
  /// later.
  /// </summary>
  Dictionary<string, Bullet> _Bullets;

  /// <summary>
  /// Seconds left during which Damage refuses hits. It is reset to 0.3 by every call that gets past
  /// the timer check.
  /// </summary>
  float _DamageTimer;

  public bool _IsShowName;

  #region Summon

  /// <summary>
  /// Holds at most one summoned character. A new Summon or this character's death unsummons the
  /// previous one.
  /// </summary>
  Chr _SummonChr;

  #endregion

  #region ExpEnemy

  /// <summary>
  /// Marks an enemy that drops soul effects on death. It carries an attached effect that is
  /// destroyed when it dies.
  /// </summary>
  bool _IsExpEnemy;
  GameObject _ExpEnemyEff;

  #endregion

  public StatusEffect StatusEff;

  /// <summary>
  /// Selects the glowing death sequence that ends in MapItem.Create, unless the death was a fall.
  /// </summary>
  public bool IsLastEnemy;

  /// <summary>
  /// Builds the per-instance collections and components but leaves the component disabled, so
  /// Update and FixedUpdate don't run before Init has loaded a model and a status.
  /// </summary>
  void Awake()
  {
    this.enabled = false;
    this.gameObject.layer = 11;
    _ChangeShaderHistory = new List<ChrShaderData>();

    _StatusAddEffList = new List<StatusAddEffElement>();
    _StatusAddEffDB = new Dictionary<string, StatusAddEffElement>();
    this.Uid = -1;
    // The controller's height and radius are scaled once, in the first Init.
    _Controller = this.gameObject.AddComponent<CharacterController>();

    // A kinematic Rigidbody takes part in physics contacts without being moved by the simulation.
    // Movement goes through the CharacterController.
    this.gameObject.AddComponent<Rigidbody>().isKinematic = true;

    _AttachedEff = new Dictionary<string, EffObj>();

    _Action = new ActionController(this);
    _Action.OnComplete += _Action_OnComplete;

    this.Skills = new ChrSkill();

    _Bullets = new Dictionary<string, Bullet>();

    this._DirVec = Vector3.right;
    this._Speed = 1.0f;

    this.StatusEff = new StatusEffect() { Atk = 1.0f, Def = 1.0f };

  }

  /// <summary>
  /// Sets up or resets the character from a serialized status. It may be called again on the same
  /// object, in which case the previous model, renderers and shader stack are discarded first. With
  /// is_alive false, the character spawns posed at the end of its die1 clip.
  /// </summary>
  public void Init(int uid, int group, bool is_alive, Vector3 pos, Vector3 dir, byte[] chr_status, bool isExpEnemy = false)
  {
    _DirVec = dir;
    this.transform.position = pos;
    // Turns the root around Y to face dir, using the same Atan2(x, z) as Update; e.g. dir (1,0,0)
    // gives 90 degrees.
    this.transform.rotation = Quaternion.AngleAxis(Mathf.Atan2(_DirVec.x, _DirVec.z) * Mathf.Rad2Deg, Vector3.up);
    if (_Inited)
    {
      Destroy(_Model);
      Renderers = null;
      _Animation = null;
      _ChangeShaderHistory.Clear();
    }

    this.Uid = uid;
    this.GroupID = group;

    // Disposes the old status before replacing it, so a re-Init doesn't keep the previous one
    // alive.
    if (Status != null)
    {
      Status.Dispose();
    }
    Status = new ChrStatus(chr_status);
    this.IsAlive = is_alive;
    this.IsAI = Status.AI != string.Empty;
    
    _AnimSpeed = Status.Speed / 4.0f;

    _IsExpEnemy = isExpEnemy;

    // Scales the controller only on the first Init, so repeated calls don't compound the scale.
    if (!_Inited)
    {
      _Controller.height *= Status.Scale;
      _Controller.radius *= Status.Scale;
    }
    // Caps the radius at 0.70500004 whatever the scale; e.g. a radius of 0.5 scaled by 2 becomes
    // 1.0 and is clamped.
    if(_Controller.radius > 0.70500004f)
    {
      _Controller.radius = 0.70500004f;
    }
    #region ExpEnemy
    if (_IsExpEnemy)
    {
      // The effect sits half the controller height below the root, under this character's
      // transform.
      _ExpEnemyEff = Instantiate(Resources.Load<GameObject>("model/eff/exp_enemy_eff"));
      _ExpEnemyEff.transform.SetParent(this.transform);
      _ExpEnemyEff.transform.localPosition = new Vector3(0, _Controller.height / -2, 0);
      _ExpEnemyEff.transform.localRotation = Quaternion.identity;
    }
    #endregion
    if (IsAI)
    {
      // Disposes the previous AI before a re-Init creates a new one.
      if (_CPU != null)
      {
        _CPU.Dispose();
      }
      _CPU = new LocalCPU(this);
    }
    this.Skills.Init(Status, (IsAI == false));

    CurrentHP = Status.HP;
    CurrentMP = Status.MP;

    // IsPlayer is fixed at the first Init as the opposite of IsAI, and later calls don't change
    // it.
    if (_Inited == false)
    {
      IsPlayer = !IsAI;
      _Inited = true;
    }
    if (IsPlayer == false)
    {
      Debug.Log("Toast.Add(string.Format(MsgLib.Get(\"game/player_connected\"), this.Status.Name));");
    }
    _Controller.enabled = true;
    // Passing this character as chr makes the load add equipment attack and defense to Status and
    // register equipment status effects.
    _Model = LoadModel(gameObject, null, Status, this);
    // The death effects are parented to this bone. Find returns null when the child is missing, so
    // reading .gameObject then throws.
    _BoneRoot = _Model.transform.Find("BarbarianPelvis").gameObject;
    List<Renderer> rend = new List<Renderer>(_Model.GetComponentsInChildren<Renderer>());
    // Drops particle renderers so that SetShader and the default shader touch only mesh renderers.
    // The index steps back after RemoveAt so the next element isn't skipped.
    for (int i = 0; i < rend.Count; i++)
    {
      var r = rend[i];
      if (r is ParticleSystemRenderer)
      {
        rend.RemoveAt(i);
        i--;
      }
    }
    Renderers = rend.ToArray();
    // Records the first renderer's shader, and its color only if the material has a _Color
    // property, as the base that SetShader restores when its stack empties.
    _DefaultShader.ShaderName = Renderers[0].material.shader.name;
    if (Renderers[0].material.HasProperty("_Color"))
    {
      _DefaultShader.Color = Renderers[0].material.color;
    }

    _Animation = _Model.GetComponentInChildren<Animation>();
    // Resets the idle and run keys to the default clips, which also applies the _AnimSpeed rate to
    // them.
    this.SetAnimKey("idle", "idle");
    this.SetAnimKey("run", "run");

    if (this.IsAlive)
    {
      this.StartAnimation("idle");
    }
    else
    {
      // A dead spawn starts die1 at its length, so it shows the final pose.
      this.StartAnimation("die1", 1.0f, _Animation["die1"].length);
    }

    // Enabling comes last, so Update only ever sees a loaded model and animation.
    this.enabled = true;
  }

  /// <summary>
  /// Passing a null chr applies the equipment graphics only and leaves Status and status effects
  /// unchanged.
  /// </summary>
  public static GameObject LoadModel(GameObject parent, GameObject model, ChrStatus chrStatus, Chr chr = null)
  {
    return _LoadModel(parent, model, chrStatus, chr);
  }

  /// <summary>
  /// With a null model, instantiates the model named by ModelKey under parent, scales it by Scale
  /// and raises it by OffsetY × Scale. Otherwise it reuses model after destroying the objects
  /// tagged AttachModel. Then each equipment slot adds its attach models and material swaps, plus
  /// its stat changes and defensive status effect when chr is given.
  /// </summary>
  public static GameObject _LoadModel(GameObject parent, GameObject model, ChrStatus chrStatus, Chr chr)
  {
    if (model == null)
    {
		Debug.Log(chrStatus + " " + chrStatus.ModelKey);
      model = (GameObject)GameObject.Instantiate(UnityEngine.Resources.Load("model/chr/" + chrStatus.ModelKey));
      model.transform.parent = parent.transform;
      model.transform.localScale = Vector3.one * chrStatus.Scale;
      // e.g. OffsetY 0.5 and Scale 2 place the model 1 unit above the parent.
      model.transform.localPosition = Vector3.up * chrStatus.OffsetY * chrStatus.Scale;
      model.transform.localRotation = Quaternion.identity;
    }
    else
    {
      // Removing earlier attachments stops a reload from stacking copies of the same equipment.
      List<GameObject> children = GameObjectUtils.FindChildrenByTag(model, "AttachModel");
      for (int i = 0; i < children.Count; i++)
      {
        GameObject.Destroy(children[i]);
      }
    }

    var equips = chrStatus.Equip.GetAll();
    foreach (var key in equips.Keys)
    {
      Equip equip = equips[key];
      if (equip == null)
      {
        continue;
      }

      if (chr != null)
      {
        // Attack adds and defense multiplies; e.g. Def 10 with equipment Def values of 1.2 and 0.5
        // gives 10 × 1.2 × 0.5 = 6.
        chrStatus.Atk += equip.Atk;
        chrStatus.Def *= equip.Def;
      }

      if (equip.StatusEff_Def != null && chr != null)
      {
        chr.AddStatusAddEff(equip.StatusEff_Def);
      }

      if (equip.GraphicKey != null)
      {
        List<Data.ChrGraphic.ChrGraphicElement> equipGraphics = DataManager.GetChrGraphic(chrStatus.GraphicKey, equip.GraphicKey);
        for (int i = 0; i < equipGraphics.Count; i++)
        {
          Data.ChrGraphic.ChrGraphicElement graphic = equipGraphics[i];
          if (graphic is Data.ChrGraphic.ChrGraphicAttach)
          {
            var attachGraphic = graphic as Data.ChrGraphic.ChrGraphicAttach;
            GameObject attachModel = (GameObject)GameObject.Instantiate(UnityEngine.Resources.Load("model/equip/" + attachGraphic.ModelKey));
            GameObject boneObject = GameObjectUtils.FindChild(model, attachGraphic.Bone);
            // Keeps the prefab's own scale, zeroes it while reparenting, then sets it to that
            // scale plus OffsetScl relative to the bone.
            Vector3 scaling = attachModel.transform.localScale;
            attachModel.transform.localScale = Vector3.zero;
            attachModel.transform.parent = boneObject.transform;
            attachModel.transform.localPosition = attachGraphic.OffsetPos;
            attachModel.transform.localRotation = attachGraphic.OffsetRot;
            attachModel.transform.localScale = scaling + attachGraphic.OffsetScl;
            // The tag lets later loads and the death ragdoll find these pieces.
            attachModel.tag = "AttachModel";
          }
          else if (graphic is Data.ChrGraphic.ChrGraphicTexture)
          {
            var textureGraphic = graphic as Data.ChrGraphic.ChrGraphicTexture;
            Material attachMaterial = (Material)UnityEngine.Resources.Load("Materials/" + textureGraphic.MaterialName);
            Renderer[] attachModels;
            // Target "*" swaps the material on every renderer in the model; any other value swaps
            // it only on the one named child.
            if (textureGraphic.Target == "*")
            {
              attachModels = model.GetComponentsInChildren<Renderer>();
            }
            else
            {
              attachModels = new Renderer[] { GameObjectUtils.FindChild(model, textureGraphic.Target).GetComponent<Renderer>() };
            }
            for(int j = 0; j < attachModels.Length; j++)
            {
              Renderer modelRenderer = attachModels[j];
              // Skips renderers whose own object carries the AttachModel tag.
              if (modelRenderer.tag == "AttachModel")
              {
                continue;
              }
              modelRenderer.material = attachMaterial;
            }
          }
        }
      }//if (equip.GraphicKey != null)
    }

    return model;
  }

  /// <summary>
  /// Moves the controller by the walk vector times Status.Speed and _Speed, plus gravity and any
  /// fading impulse, all scaled by the step time.
  /// </summary>
  void FixedUpdate()
  {

    Vector3 gravity = Vector3.down * _GravityTmp;
    if (_PhyTimer < _PhySec)
    {
      // The impulse weight falls linearly from 1 to 0; e.g. with _PhySec 0.5 and 0.25 s elapsed,
      // half of _PhyVec is added.
      float timeRate = (1.0f - _PhyTimer / _PhySec);
      if (timeRate < 0)
      {
        timeRate = 0;
      }
      // Inside FixedUpdate, Unity's Time.deltaTime returns the fixed step.
      _PhyTimer += Time.deltaTime;
      gravity += _PhyVec * timeRate;
    }

    // Movement stops after death, once the coroutine disables the controller for the ragdoll.
    if (_Controller.enabled)
    {
      _Controller.Move((_MoveVec * Status.Speed * _Speed + gravity) * Time.deltaTime);
    }
  }

  public Vector3 GetDirVec()
  {
    return _DirVec;
  }

  /// <summary>
  /// Runs in a fixed order each frame: status effects, AI, facing, gravity, the action queue,
  /// animation blending, the damage timer, and last the out-of-area check.
  /// </summary>
  void Update()
  {

    // An effect's Update returns true when the effect has ended. The effect is then removed from
    // both the list and the lookup, and the index steps back so the next one isn't skipped.
    for (int i = 0; i < _StatusAddEffList.Count; i++)
    {
      var element = _StatusAddEffList[i];
      if (element.Update(this))
      {
        _StatusAddEffList.RemoveAt(i);
        _StatusAddEffDB.Remove(element.Key);
        i--;
      }
    }

    if (_CPU != null)
    {
      _CPU.Update();
    }

    // With _Speed 0 the character keeps its rotation even if _DirVec changes.
    if (_Speed != 0)
    {
      this.transform.rotation = Quaternion.AngleAxis(Mathf.Atan2(_DirVec.x, _DirVec.z) * Mathf.Rad2Deg, Vector3.up);
    }

    if (_Controller.isGrounded)
    {
      _GravityTmp = 10.0f;
    }
    else
    {
      _GravityTmp += Chr.Gravity * Time.deltaTime;
    }

    // The action queue receives the current speed scale each frame.
    _Action.Update(_Speed);


    // When a non-looping clip has played to its end on a living character, blending returns to run
    // or idle according to _IsMove. Dead characters stay on their last clip.
    if (_Animation[_CurrentAnimKey].time >= _Animation[_CurrentAnimKey].length
    && _Animation[_CurrentAnimKey].wrapMode != WrapMode.Loop
    && IsAlive)
    {
      if (_IsMove)
      {
        _CurrentAnimKey = _AnimKey_Run;
      }
      else
      {
        _CurrentAnimKey = _AnimKey_Idle;
      }
      _CrossFade = Chr.CROSS_FADE;

    }

    // CrossFade runs every frame, so any change to _CurrentAnimKey from Move, StartAnimation or
    // SetAnimKey takes effect on the next Update.
    _Animation.CrossFade(_CurrentAnimKey, _CrossFade);

    // Counts down with no floor. Damage checks only whether it is above zero.
    _DamageTimer -= Time.deltaTime;

    if (IsAlive == true)
    {
      // Falling below the map's AreaBottom kills the character with itself as the killer and
      // isFall set. That gives no experience and uses the fall death sequence.
      if (this.transform.position.y < DataManager.CurrentMapInfo.AreaBottom)
      {
        _Ded(this, this, true);
      }
    }
  }

  void _Action_OnComplete()
  {

  }

  /// <summary>
  /// Clears the walk state without touching _CurrentAnimKey, unlike a zero Move.
  /// </summary>
  public void Stop()
  {
    _MoveVec = Vector3.zero;
    _IsMove = false;
  }

  /// <summary>
  /// Ignored while dead or while an action runs. A zero vector stops the character and switches to
  /// idle; a nonzero one sets the facing and switches to run. The clip changes only on the
  /// transition, so repeated calls don't restart the fade.
  /// </summary>
  public void Move(Vector3 vec, float dir = 0)
  {
    if (IsAlive == false)
    {
      return;
    }
    if (_Action.IsActive)
    {
      return;
    }

    _MoveVec = vec;

    if (_MoveVec == Vector3.zero)
    {
      if (_IsMove)
      {
        _IsMove = false;
        _MoveEnd();
        _CurrentAnimKey = _AnimKey_Idle;
        _CrossFade = Chr.CROSS_FADE;
      }
    }
    else
    {
      // The facing comes from the move vector combined with dir through MathHelper.AddDir.
      _DirVec = MathHelper.AddDir(_MoveVec, dir);

      if (_IsMove == false)
      {
        _IsMove = true;
        _MoveStart();

        _CurrentAnimKey = _AnimKey_Run;
        _CrossFade = Chr.CROSS_FADE;
      }

    }
  }

  /// <summary>
  /// Treats vec as relative to the facing: its horizontal angle is added to the facing angle, its
  /// horizontal length is kept and y is unchanged. E.g. facing +X (90 degrees) with vec (0,0,5) at
  /// 0 degrees gives (5,0,0).
  /// </summary>
  public void PhyLocal(float sec, Vector3 vec)
  {
    // PhyGlobal resets the timer and stores vec, which the rotation below reads back from _PhyVec.
    PhyGlobal(sec, vec);
    float angle = Mathf.Atan2(_DirVec.x, _DirVec.z);
    angle += Mathf.Atan2(_PhyVec.x, _PhyVec.z);
    float speed = Mathf.Sqrt(_PhyVec.x * _PhyVec.x + _PhyVec.z * _PhyVec.z);
    vec.x = Mathf.Sin(angle) * speed;
    vec.z = Mathf.Cos(angle) * speed;
    _PhyVec = vec;
  }

  /// <summary>
  /// Starts a world-space impulse of vec that FixedUpdate fades out over sec seconds, replacing any
  /// impulse already running.
  /// </summary>
  public void PhyGlobal(float sec, Vector3 vec)
  {
    _PhySec = sec;
    _PhyVec = vec;
    _PhyTimer = 0.0f;
  }

  /// <summary>
  /// Like Move, ignored while an action runs, so actions keep their facing.
  /// </summary>
  public void SetDir(Vector3 dir)
  {
    if (_Action.IsActive)
    {
      return;
    }
    _DirVec = dir;
  }

  /// <summary>
  /// Adds the effect described by id under its info key. If an effect with the same key exists, it
  /// is disposed and replaced when the new priority is equal or higher; otherwise the new effect is
  /// dropped.
  /// </summary>
  public void AddStatusAddEff(string id)
  {

    StatusAddEffInfo info = DataManager.GetStatusAddEffInfo(id);
    if (_StatusAddEffDB.ContainsKey(info.Key))
    {
      StatusAddEffElement _info = _StatusAddEffDB[info.Key];
      if (info.Priority >= _info.Info.Priority)
      {
        _StatusAddEffList.Remove(_info);
        _StatusAddEffDB.Remove(info.Key);
        _info.Dispose(this);
        _Action.Update(_Speed);
      }
      else
      {
        return;
      }
    }
    if (_StatusAddEffDB.ContainsKey(info.Key) == false)
    {
      StatusAddEffElement element = new StatusAddEffElement(this, info.Key, info);
      _StatusAddEffList.Add(element);
      _StatusAddEffDB.Add(info.Key, element);
    }
  }

  public void SetAction(List<ActionElement> action_queue)
  {
    _Action.AddAction(action_queue, this);
  }

  public bool CanAction()
  {
    return _Action.IsActive == false;
  }

  /// <summary>
  /// Starts only when no action runs. It stops walking, advances AnimIndex and queues the skill at
  /// index.
  /// </summary>
  public void Attack(int index)
  {
    if (_Action.IsActive)
    {
      return;
    }

    AnimIndex++;

    _MoveVec = Vector3.zero;
    _IsMove = false;

    _Action.AddAction(Skills.Get(index), this, true);
  }

  #region Damage
  /// <summary>
  /// Returns true only when the hit lands. Hits are refused while the game is inactive, within 0.3
  /// s of the previous call, on a dead character, or from an actor of the same group. The timer is
  /// set before the alive and group checks, so a refused friendly hit also starts it.
  /// </summary>
  public bool Damage(IActionSender sender, Chr actor, AttributeValue val, List<ActionElement> action_queue)
  {
    if (GameVar.IsActive == false)
    {
      return false;
    }
    if (_DamageTimer > 0)
    {
      return false;
    }
    _DamageTimer = 0.3f;
    if (this.IsAlive == false)
    {
      return false;
    }
    if (actor != null && actor.GroupID == this.GroupID)
    {
      return false;
    }

    // Points the AI at whoever hit it.
    if (_CPU != null)
    {
      _CPU.SetTarget(actor);
    }

    _MoveVec = Vector3.zero;
    _IsMove = false;
    // The attacker's value, scaled by its Atk multiplier, is set against this character's Def
    // scaled by its own Def multiplier. Then 0 to 9 extra points are added, since the integer
    // Range excludes 10.
    float damage = AttributeValue.GetDamagePoint(val * actor.StatusEff.Atk, this.Status.Def * StatusEff.Def);

    damage += UnityEngine.Random.Range(0, 10);

    // A boosted attacker (Atk multiplier above 1) shows the number at 2.5 times the font size and
    // a 1.5 scale rate. The value is truncated for display, e.g. 37.8 shows as 37.
    float fontScale = actor.StatusEff.Atk > 1.0f ? 2.5f : 1.0f;
    float scaleRate = actor.StatusEff.Atk > 1.0f ? 1.5f : 1.0f;
    TextEffect.CreateGameView(((int)damage).ToString(), 1.5f * fontScale, Color.white, SpriteText3D.Font.Font1, this.transform.position, scaleRate);

    // The damage reaction is always queued. If the character can be interrupted and the attack
    // brings its own actions, the whole queue, including that reaction, is cleared and the
    // attack's actions run with the attacker as sender.
    _Action.AddAction(Skills.Damage.Actions, this);
    
    if (Status.IsDamageNoWait == false && action_queue != null)
    {
        _Action.Clear();
        _Action.AddAction(action_queue, sender);
    }

    // HP before the hit, passed to the enemy HP bar.
    float hp = CurrentHP;

    this.CurrentHP -= damage;
    // HP is clamped at 0 and death starts at once; the display updates below still run.
    if (this.CurrentHP <= 0)
    {
      this.CurrentHP = 0;
      _Ded(sender, actor, false);
    }

    // Players update the HP display and shake the camera; other characters feed the enemy HP bar
    // instead.
    if (IsPlayer == true)
    {
      GameBehaviourScript.UpdateHP(damage);
      XBehaviour.Shake.SetTarget(CamManager.GetCameraGameObject(), 0.1f, 0.1f);
    }
    else
    {
      GameVar.EnemyHpBar.SetTarget(hp, this);
    }

    return true;
  }

  /// <summary>
  /// Only sets IsAlive and reactivates the object. Living characters are left untouched.
  /// </summary>
  public void Revival()
  {
    if (this.IsAlive)
    {
      return;
    }
    IsAlive = true;
    this.gameObject.SetActive(true);
  }

  /// <summary>
  /// The IsAlive guard makes death run once. IsAlive is cleared before the coroutine starts, so
  /// later damage and fall checks ignore this character.
  /// </summary>
  void _Ded(IActionSender sender, Chr actorPlayer, bool isFall)
  {
    if (IsAlive == false)
    {
      return;
    }
    IsAlive = false;
    StartCoroutine(_DedCoroutine(sender, actorPlayer, isFall));
  }

  /// <summary>
  /// Releases the summon and the exp effect, clears movement, actions and status effects, queues
  /// the fall or normal death actions, and grants experience for kills by group 0 or by no one.
  /// Over the next frames it turns the model into a ragdoll and plays one of three endings before
  /// deactivating the object.
  /// </summary>
  IEnumerator _DedCoroutine(IActionSender sender, Chr actorPlayer, bool isFall)
  {
    if (_SummonChr != null)
    {
      _SummonChr.UnSummon();
    }

    #region ExpEnemy
    if (_ExpEnemyEff != null)
    {
      Destroy(_ExpEnemyEff);
      _ExpEnemyEff = null;
    }
    #endregion

    _MoveVec = Vector3.zero;
    _IsMove = false;

    _Action.Clear();
    // Each status effect is disposed before both collections are emptied.
    for (int i = 0; i < _StatusAddEffList.Count; i++)
    {
      var addeff = _StatusAddEffList[i];
      addeff.Dispose(this);
    }
    _StatusAddEffList.Clear();
    _StatusAddEffDB.Clear();

    _Action.AddAction(isFall ? Skills.FallDed.Actions : Skills.Ded.Actions, this);


    // Self-kills, such as falling out of the area, grant nothing.
    if (actorPlayer != null && actorPlayer.Uid == this.Uid)
    {

    }
    else if (actorPlayer == null || actorPlayer.GroupID == 0)
    {
      // Experience is the player's next-level requirement divided by 50 and scaled by SoulRate;
      // e.g. 1000 / 50 × 1.5 = 30.
      GameVar.GetExpCount.Add((int)(DataManager.Player.GetNextExp() / 50.0f * Status.SoulRate));

      #region ExpEnemy
      if (_IsExpEnemy)
      {
        // soulRate is 1, plus 1% per stage, plus SoulRate; e.g. stage 10 with SoulRate 0.2 gives
        // 1.3. The visual scale is capped at 1.5.
        float soulRate = 1 + DataManager.GetCurrentStage() * 0.01f + Status.SoulRate;
        float soulScale = soulRate;
        if (soulScale > 1.5f)
        {
          soulScale = 1.5f;
        }

        // The integer Range(3, 5) yields 3 or 4, which is scaled by the bonus and soulRate and
        // capped at 10; e.g. 4 × 2 × 1.3 = 10.4 truncates to 10.
        int soul_count = (int)(UnityEngine.Random.Range(3, 5) * SoulBonusManager.Bonus * soulRate);
        if (soul_count > 10)
        {
          soul_count = 10;
        }

        string soulEffName = SoulBonusManager.IsActive ? "soulx2" : "soul";

        for (int i = 0; i < soul_count; i++)
        {
          EffObj soul_eff = EffObj.Create(this, soulEffName);
          soul_eff.transform.localScale = Vector3.one * UnityEngine.Random.Range(0.8f, 1.2f) * soulScale;
          // Each soul gets a random size, a follower aimed at the player's transform with random
          // parameters, and a value of 3 to 9 scaled by soulRate.
          soul_eff.gameObject.AddComponent<EffComeNear>().Init(GameVar.Player.transform,
                          UnityEngine.Random.Range(0.5f, 3),
                          new Vector3(UnityEngine.Random.Range(-1.0f, 1), UnityEngine.Random.Range(3.0f, 8), UnityEngine.Random.Range(-1.0f, 1)),
                          soul_eff);
          soul_eff.gameObject.AddComponent<MELLAZO.GeSoulBehaviour>().Init((int)(UnityEngine.Random.Range(3, 10) * soulRate), SoulBonusManager.IsActive);
        }
      }
      #endregion
    }

    // Waits a frame after queuing the death actions before switching to the ragdoll.
    yield return 0;

    // Disabling the controller stops FixedUpdate movement, and disabling Animation leaves the
    // bones to physics.
    _Controller.enabled = false;
    _Animation.enabled = false;

    Characters.RagdollHelper.Read(_Model, "data/ragdoll/c001");

    // Attached equipment gets its own rigidbody, box collider and layer 12, so it is simulated on
    // its own. Attached particle systems are stopped.
    List<GameObject> attaches = GameObjectUtils.FindChildrenByTag(_Model, "AttachModel");
    for (int i = 0; i < attaches.Count; i++)
    {
      var gobj = attaches[i];
      foreach (Renderer r in gobj.GetComponentsInChildren<Renderer>())
      {
        if (r is ParticleSystemRenderer)
        {
          var particle = r as ParticleSystemRenderer;
          particle.gameObject.GetComponent<ParticleSystem>().Stop();
        }
        else
        {
          Rigidbody rigidbody = r.gameObject.AddComponent<Rigidbody>();
          r.gameObject.AddComponent<BoxCollider>();
          r.gameObject.layer = 12;
          rigidbody.mass = 10.0f;
        }
      }
    }

    // Two more frames pass before any forces are applied to the ragdoll bodies.
    yield return 0;
    yield return 0;

    // Fall deaths push every body from a point 1 unit above the root with a continuous force of
    // 400 within 50 units, then wait 3.5 s.
    if (isFall == true)
    {
      Vector3 explosionPos = this.transform.position + Vector3.up;
      Rigidbody[] rigidbodies = this._Model.GetComponentsInChildren<Rigidbody>();
      float force = 400.0f;
      for (int i = 0; i < rigidbodies.Length; i++)
      {
        Rigidbody rigidbody = rigidbodies[i];
        rigidbody.gameObject.layer = 12;
        rigidbody.AddExplosionForce(force, explosionPos, 50.0f, 0.0f, ForceMode.Force);
        rigidbody.maxAngularVelocity = 7.0f;
      }
      yield return new WaitForSeconds(3.5f);
    }
    else if(IsLastEnemy)
    {
      Rigidbody[] rigidbodies = this._Model.GetComponentsInChildren<Rigidbody>();
      for (int i = 0; i < rigidbodies.Length; i++)
      {
        Rigidbody rigidbody = rigidbodies[i];
        rigidbody.useGravity = false;
      }

      yield return new WaitForSeconds(1.0f);

      SoundController.EffPlay("Human_Male_DeathLong_03", 0, 0, 0, 0.6f);
      SoundController.EffPlay("gun19", 0, 0, 0, 0.2f);
      XBehaviour.Shake.SetTarget(CamManager.GetCameraGameObject(), 0.1f, 2);

      GameObject eff = Instantiate(Resources.Load<GameObject>("eff/last_enemy_eff"));
      eff.transform.SetParent(_BoneRoot.transform);
      eff.transform.localPosition = Vector3.zero;
      eff.transform.localScale = Vector3.one;

      Material colorMat = new Material(Shader.Find("ConstantColor"));
      foreach(Renderer r in this._Model.GetComponentsInChildren<Renderer>())
      {
        if (r is ParticleSystemRenderer)
        {
          continue;
        }
        r.material = colorMat;
      }

      var timer = 0f;
      var timeMax = 2f;
      while (true)
      {
        var val = timer / timeMax;
        timer += Time.deltaTime;
        if (val > 1f)
        {
          val = 1f;
        }
        // cVal = 1 - cos((val - 0.5)π) goes 1, then 0, then 1: it is 1 at val 0 and val 1 and 0 at
        // val 0.5, so the body goes white, then black, then white again over 2 s.
        var cVal = 1 - Mathf.Cos((val - 0.5f) * Mathf.PI);
        colorMat.color = new Color( cVal, cVal, cVal );
        // The loop exits once val reaches 1, after the final color is set and before the last
        // force step.
        if (val == 1f)
        {
          break;
        }
        for (int i = 0; i < rigidbodies.Length; i++)
        {
          Rigidbody rigidbody = rigidbodies[i];
          // The swirling forces grow with val, and each body is offset by its index, so the parts
          // move out of phase.
          rigidbody.AddForce(Mathf.Sin(val * 80f + i) * 150f * val, Mathf.Cos(val * 80f + i) * 150f * val + 0.2f * val, Mathf.Sin(-val * 80f - i) * 150f * val);
        }
        yield return 0;
      }

      // Drops the map item at the bone root once the fade ends.
      MapItem.Create(this, _BoneRoot.transform.position);

      GameObject eff_emitter = Instantiate(Resources.Load<GameObject>("eff/last_enemy_eff_dust_emmiter"));
      eff_emitter.transform.SetParent(_BoneRoot.transform);
      eff_emitter.transform.localPosition = Vector3.zero;
      // The dust emitter lives for a single frame.
      yield return 0;
      Destroy(eff_emitter);
    }
    else
    {
      // Normal deaths blow the ragdoll away from the sender's position when the sender is another
      // object with a game object, otherwise from this character's position.
      Vector3 explosionPos = this.transform.position;
      if (this != sender && sender.GetGameObject() != null)
      {
        explosionPos = sender.GetGameObject().transform.position;
      }
      Rigidbody[] rigidbodies = this._Model.GetComponentsInChildren<Rigidbody>();
      // When the draw from 0 to 99 exceeds 50 (49 of 100 values), there is no upward lift;
      // otherwise the lift is a random amount up to 1.
      float upward = UnityEngine.Random.Range(0, 100) > 50 ? 0 : UnityEngine.Random.Range(0, 1.0f);
      for (int i = 0; i < rigidbodies.Length; i++)
      {
        Rigidbody rigidbody = rigidbodies[i];
        // Each body gets two impulses, one from the explosion point and one from a random point
        // near itself, which tumbles the parts apart.
        var forcePos = rigidbody.transform.position + new Vector3(UnityEngine.Random.Range(-1, 1.0f), UnityEngine.Random.Range(-1, 1.0f), UnityEngine.Random.Range(-1, 1.0f)) * UnityEngine.Random.Range(0, 3.0f);
        rigidbody.AddExplosionForce(UnityEngine.Random.Range(2, 10.0f), explosionPos, 100.0f, upward, ForceMode.Impulse);
        rigidbody.gameObject.layer = 12;
        rigidbody.AddExplosionForce(UnityEngine.Random.Range(5, 30.0f), forcePos, 100.0f, upward, ForceMode.Impulse);
        rigidbody.maxAngularVelocity = 7.0f;
      }
      yield return new WaitForSeconds(1.5f);

      // After 1.5 s the extinction actions are queued. Mesh materials are replaced with copies of
      // the dissolve material that keep each renderer's old main texture.
      _Action.AddAction(Skills.Extinction.Actions, this);

      var dissolveMat = Resources.Load<Material>("tex/eff/Materials/dissolve");
      var renderers = this._Model.GetComponentsInChildren<Renderer>();
      for (int i = 0; i < renderers.Length; i++)
      {
        Renderer r = renderers[i];
        if (r is ParticleSystemRenderer)
        {
          continue;
        }
        var tex = r.material.mainTexture;
        r.material = Instantiate(dissolveMat);
        r.material.mainTexture = tex;
      }

      GameObject dissolve_eff = Instantiate(Resources.Load<GameObject>("eff/dissolve_eff"));
      dissolve_eff.transform.SetParent(_BoneRoot.transform);
      dissolve_eff.transform.position = _BoneRoot.transform.position;

      var timer = 0.0f;
      var timeMax = 2.0f;
      // Over 2 s, _SliceAmount rises from 0 to about 0.8 while swirling forces keep moving the
      // parts.
      while (timer < timeMax)
      {
        timer += Time.deltaTime;
        var val = timer / timeMax;
        for (int i = 0; i < renderers.Length; i++)
        {
          Renderer r = renderers[i];
          if (r is ParticleSystemRenderer)
          {
            continue;
          }
          r.material.SetFloat("_SliceAmount", val * 0.8f);
        }
        for (int i = 0; i < rigidbodies.Length; i++)
        {
          Rigidbody rigidbody = rigidbodies[i];
          rigidbody.AddForce(Mathf.Sin(val * 80f + i) * 150f, Mathf.Cos(val * 80f + i) * 150f, Mathf.Sin(-val * 80f - i) * 150f);
        }
        yield return 0;
      }

      dissolve_eff.GetComponent<ParticleSystem>().Stop();
    }
    // Every branch ends by deactivating the object, which Revival can undo.
    this.gameObject.SetActive(false);
  }
  #endregion

  /// <summary>
  /// Tests a fan of length dist and width angle in front of this character and deals Status.Atk ×
  /// pow with dmg_action to each object hit. For every landed hit, each equipment's offensive
  /// status effect is applied to the target and hit_action is queued on this character.
  /// </summary>
  public void AttackExec(float dist, float angle, float pow, List<ActionElement> dmg_action, List<ActionElement> hit_action)
  {
    List<GameObject> arHit = MathHelper.HitTestFan(transform.position, dist, MathHelper.GetRotY(this.gameObject), angle, 2048, 8);
    for (int j = 0; j < arHit.Count; j++)
    {
      GameObject obj = arHit[j];
      if (obj == this.gameObject)
      {
        continue;
      }

      Chr aEnemyPlayer = obj.GetComponent<Chr>();
      if (aEnemyPlayer.Damage(this, this, Status.Atk * pow, dmg_action))
      {
        // hit_action is queued once per landed hit, so hitting two targets queues it twice.
        var equips = Status.Equip.GetAll();
        foreach (var key in equips.Keys)
        {
          Equip equip = equips[key];
          if (equip == null)
          {
            continue;
          }
          if (equip.StatusEff_Atk != null)
          {
            aEnemyPlayer.AddStatusAddEff(equip.StatusEff_Atk);
          }
        }
        _Action.AddAction(hit_action, this, false);
      }
    }
  }

  /// <summary>
  /// These IActionSender members return this character, its model, its bone root and its object.
  /// </summary>
  public Chr GetActorChr()
  {
    return this;
  }

  public GameObject GetModel()
  {
    return _Model;
  }

  public GameObject GetBoneRoot()
  {
    return _BoneRoot;
  }

  public GameObject GetGameObject()
  {
    return this.gameObject;
  }

  /// <summary>
  /// Parents eff to this character. With a key, any effect already under that key is disposed
  /// first. A null key attaches the effect untracked, so RemoveEff can't reach it.
  /// </summary>
  public void AddEff(string key, EffObj eff)
  {

    if (key != null && _AttachedEff.ContainsKey(key))
    {
      _AttachedEff[key].Dispose();
      _AttachedEff.Remove(key);
    }

    eff.transform.parent = this.transform;
    if (key != null)
    {
      _AttachedEff.Add(key, eff);
    }
  }

  /// <summary>
  /// Missing keys are ignored.
  /// </summary>
  public void RemoveEff(string key)
  {
    if (_AttachedEff.ContainsKey(key) == false)
    {
      return;
    }
    _AttachedEff[key].Dispose();
    _AttachedEff.Remove(key);
  }

  /// <summary>
  /// Switches to the clip at once, with fade 0, at time start and at speed × _Speed. Update then
  /// plays it and, unless the clip loops, returns to idle or run when it ends.
  /// </summary>
  public void StartAnimation(string key, float speed = 1, float start = 0)
  {

    _CurrentAnimKey = key;

    var aniState = _Animation[_CurrentAnimKey];
    _CrossFade = 0.0f;
    aniState.time = start;

    aniState.speed = speed * _Speed;
  }

  /// <summary>
  /// Replaces the clip used for idle or run. Idle is swapped immediately when the current clip is
  /// the old idle clip, and run whenever the character is moving. Any other key throws. The new
  /// clip's speed becomes _Speed × _AnimSpeed.
  /// </summary>
  public void SetAnimKey(string key, string value)
  {

    switch (key)
    {
    case "idle":
      if (_CurrentAnimKey == _AnimKey_Idle)
      {
        _CurrentAnimKey = value;
      }
      _AnimKey_Idle = value;
      break;
    case "run":
      if (_IsMove)
      {
        _CurrentAnimKey = value;
      }
      _AnimKey_Run = value;
      break;
    default:
      throw new Exception(key + " = " + value);
    }
    _Animation[value].speed = _Speed * _AnimSpeed;
  }

  /// <summary>
  /// Sets the speed scale used for movement, actions, facing and StartAnimation. The idle and run
  /// clips get the plain scale here, without the _AnimSpeed factor that SetAnimKey applies.
  /// </summary>
  public void SetSpeed(float scale)
  {
    this._Speed = scale;
    this._Animation[this._AnimKey_Idle].speed = scale;
    this._Animation[this._AnimKey_Run].speed = scale;
  }

  /// <summary>
  /// A name pushes that shader and color onto the stack and applies them. "#" pops: with one entry
  /// or none it clears the stack and restores the default, otherwise it drops the top and reapplies
  /// the one beneath. E.g. push A, push B, then "#" shows A, and a second "#" shows the default.
  /// </summary>
  public void SetShader(string shaderName, Color color)
  {
    if (shaderName == "#")
    {
      if (_ChangeShaderHistory.Count <= 1)
      {
        shaderName = _DefaultShader.ShaderName;
        color = _DefaultShader.Color;
        _ChangeShaderHistory.Clear();
      }
      else
      {
        _ChangeShaderHistory.RemoveAt(_ChangeShaderHistory.Count - 1);
        var prev = _ChangeShaderHistory[_ChangeShaderHistory.Count - 1];
        shaderName = prev.ShaderName;
        color = prev.Color;
      }
    }
    else
    {
      _ChangeShaderHistory.Add(new ChrShaderData(shaderName, color));
    }

    // Renderer.material gives each renderer its own material instance, so the change doesn't reach
    // shared materials.
    Shader shader = Shader.Find(shaderName);
    for (int i = 0; i < Renderers.Length; i++)
    {
      Renderer r = Renderers[i];
      r.material.shader = shader;
      r.material.color = color;
    }
  }

  void _MoveStart()
  {
  }

  void _MoveEnd()
  {
  }

  /// <summary>
  /// With dirAuto, faces the first other character found in a 10-unit, 60-degree fan before firing.
  /// The bullet is stored by key only if its info marks it as attached.
  /// </summary>
  public void ShotBullet(string key, float dir, float dist, bool dirAuto)
  {
    if (dirAuto)
    {
      List<GameObject> arHit = MathHelper.HitTestFan(transform.position, 10.0f, MathHelper.GetRotY(this.gameObject), 60.0f, 2048, 8);
      for (int j = 0; j < arHit.Count; j++)
      {
        var aChr = arHit[j].GetComponent<Chr>();
        if (aChr == null)
        {
          continue;
        }
        if (aChr == this)
        {
          continue;
        }
        _DirVec = aChr.transform.position - this.transform.position;
        _DirVec.Normalize();
        break;
      }
    }

    Bullet bullet = Bullet.Create(this, key, dir, dist, this);
    if (bullet.Info.IsAttach)
    {
      // Dictionary.Add throws if an attached bullet already exists under this key.
      _Bullets.Add(key, bullet);
    }
  }

  /// <summary>
  /// The key must exist; the indexer throws otherwise.
  /// </summary>
  public void RemoveBullet(string key)
  {
    Bullet bullet = _Bullets[key];
    bullet.Destroy();
    _Bullets.Remove(key);
  }

  /// <summary>
  /// Replaces any existing summon. It spawns a character from the empty prefab 3 units ahead along
  /// the facing, initializes it in group 0 with status for key, and limits its life with LifeTimer.
  /// </summary>
  public void Summon(string key, float life_time)
  {
    if (_SummonChr != null)
    {
      _SummonChr.UnSummon();
    }
    var pos = transform.position + _DirVec * 3.0f;
    GameObject empty = (GameObject)GameObject.Instantiate(UnityEngine.Resources.Load("model/empty"), pos, this.transform.rotation);

    ChrStatus status = DataManager.GetChrStatus(key, "s1", 1);


    _SummonChr = empty.GetComponent<Chr>();
    // PlayerCount is post-incremented, so each summon takes the current count as its uid.
    _SummonChr.Init(GameVar.PlayerCount++, 0, true, empty.transform.position, Vector3.right, status.ToBinary());
    empty.AddComponent<LifeTimer>().Init(_SummonChr, life_time);

    EffObj birth = EffObj.Create(this, "birth");
    birth.transform.position = _SummonChr.transform.position;
  }

  /// <summary>
  /// Does nothing on a dead character. Otherwise it plays the birth effect and a sound, marks the
  /// character dead and destroys its object.
  /// </summary>
  public void UnSummon()
  {
    if (IsAlive == false)
    {
      return;
    }
    EffObj eff = EffObj.Create(this, "birth");
    eff.transform.position = this.transform.position;

    this.IsAlive = false;
    Destroy(this.gameObject);

    SoundController.EffPlay("spell_earth_mono");
  }

  /// <summary>
  /// Removes the character from GameVar before destroying its object.
  /// </summary>
  public void Destroy()
  {
    GameVar.RemoveChr(this);
    Destroy(this.gameObject);
  }

  /// <summary>
  /// Releases owned objects and collections. Status is disposed here only for characters that are
  /// not the player.
  /// </summary>
  void OnDestroy()
  {
    _Controller = null;
    if (IsPlayer == false && Status != null)
    {
      Status.Dispose();
    }
    Status = null;

    _Action.Dispose();
    _Action.OnComplete -= _Action_OnComplete;
    _Action = null;

    this.Skills.Dispose();
    this.Skills = null;

    Renderers = null;

    if (_CPU != null)
    {
      _CPU.Dispose();
    }
    _CPU = null;

    _StatusAddEffList.Clear();
    _StatusAddEffList = null;
    _StatusAddEffDB.Clear();
    _StatusAddEffDB = null;

    _AttachedEff.Clear();
    _AttachedEff = null;

    _Bullets.Clear();
    _Bullets = null;

    _ChangeShaderHistory.Clear();
    _ChangeShaderHistory = null;

    _SummonChr = null;

    #region ExpEnemy
    _ExpEnemyEff = null;
    #endregion
  }
}

/*
 * Runs one battle stage. It loads the map scene additively behind a loading bar, builds enemy
 * waves with randomly rolled equipment, turns touches into player movement and attacks, and keeps
 * the HP, MP, soul and buff displays up to date. _InitCompleteCoroutine rolls every enemy's
 * equipment into one flat queue ahead of time, then creates the player and starts the first wave.
 * Each wave is instantiated inactive into a queue, and _BornEnemy releases enemies from it until
 * three are active. Each enemy death goes through Ded, which lowers the active count and calls
 * _SetWave to release more enemies or build the next wave. When the player dies, a message box
 * offers a revive after a video ad. After the last wave, the result screen sends its own prompts
 * through the same message box.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Monetize;
using Data;
using Data.CoolTime;
using Core;
using Characters;
using Lib;
using MELLAZO;
using Sound;
using XBehaviour;
using System;
using Scenes.Bases;
using Effect = MELLAZO.Effect;

namespace Scenes
{
    /// <summary>
    /// Scene controller for a battle. The public static methods are meant to be called from
    /// character and combat code; each one forwards to the instance stored in Singleton.
    /// </summary>
    public class GameBehaviourScript : SceneBaseBehaviourScript
    {
        /// <summary>
        /// Set in _InitComplete and cleared in OnDestroy. Every static wrapper and coroutine below
        /// dereferences it, so none of them may run before init or after destroy.
        /// </summary>
        public static GameBehaviourScript Singleton { get; private set; }

        /// <summary>
        /// Records what the shared message box is currently asking, so that _OnClick can tell what
        /// the same ok_bt or no_bt press means.
        /// </summary>
        private enum MsgBoxState
        {
            None,
            ContinueGame,
            AdsCancel,
            Result
        }

        /// <summary>
        /// Written by _ShowMsgBox before the box animates in. It is read only on the dead-player
        /// path of _OnClick.
        /// </summary>
        private MsgBoxState _MsgBoxState;

        /// <summary>
        /// Holds four slots in a fixed order: 0 is the plain attack, and 1 to 3 are the skill
        /// buttons. _OnClick and _SetCoolTime address the slots by these indexes.
        /// </summary>
        private CoolTimeManager _CoolTime;
        /// <summary>
        /// The player is created with this group ID, which stays 0. ChrInit and Ded treat group 0
        /// as the player side.
        /// </summary>
        private int _ClientGroupID;

        private float _Timer;
        private bool _IsTimer;

        public static bool IsShowReviveMenu;
        private string _TimerStr;

        /// <summary>
        /// Full widths of the HP and MP bar sprites, read once at load. _UpdateHP and _UpdateMP
        /// scale these by the current/max ratio.
        /// </summary>
        private int _HpBarWidth;
        private int _MpBarWidth;

        private UISprite _AnalogIn;
        private UISprite _AnalogOut;
        /// <summary>
        /// Screen position where the stick press started. OnDrag measures both the angle and the
        /// distance from this point.
        /// </summary>
        private Vector2 _MouseDownPos;

        /// <summary>
        /// Index of the next wave to build. It advances only after a whole wave has been
        /// instantiated.
        /// </summary>
        private int _CurrentWaveIndex;
        private Vector3[] _StartPoints;
        /// <summary>
        /// Starts at 0 and is pre-incremented before each rotating pick, so the first rotating call
        /// returns the second point.
        /// </summary>
        private int _StartPointIndex;
        /// <summary>
        /// Enemies that are built but not yet activated, in spawn order. _BornEnemy takes them from
        /// the front.
        /// </summary>
        private List<Chr> _CurrentEnemies;
        /// <summary>
        /// A flat queue with exactly ChrEquipStatus.Types.Length entries per enemy, in wave and
        /// enemy order. A null entry means that slot stays empty. _SetWaveCoroutine consumes it
        /// from the front in the same order, so the two loops must walk waves identically.
        /// </summary>
        private List<Equip> _EnemyEquips;
        /// <summary>
        /// Enemies activated and not yet dead. _BornEnemy stops releasing once this reaches 3.
        /// </summary>
        private int _ActiveEnemyCount;

        /// <summary>
        /// Stays null until the final result screen opens. After that, _OnClick first offers every
        /// button press to it.
        /// </summary>
        private GameResultScript _ResultScript;

        /// <summary>
        /// Warns and then overwrites if a previous instance never cleared Singleton. It shows only
        /// the loading panel and leaves the real setup to the coroutine.
        /// </summary>
        protected override void _InitComplete()
        {
            if (Singleton != null)
            {
                Debug.LogError("GameBehaviour not singleton!");
            }
            Singleton = this;

            GUIHelper.GetObj("loading").SetActive(true);
            GUIHelper.GetObj("battle").SetActive(false);
            GUIHelper.GetObj("result").SetActive(false);

            StartCoroutine(_InitCompleteCoroutine());

            AnalyticsHelper.Send("startBattle");
        }

        /// <summary>
        /// Loads the map, prepares the enemy and player data, then switches the panels to battle.
        /// The steps run in order: start points must exist before _CreatePlayer and _SetWave use
        /// them, and _CoolTime must exist before _CreatePlayer calls _SetCoolTime.
        /// </summary>
        private IEnumerator _InitCompleteCoroutine()
        {
            DataManager.SetCurrentStage();

            _CurrentEnemies = new List<Chr>();

            // The map is added alongside this scene rather than replacing it. _SetActiveScene
            // later makes it the active scene.
            AsyncOperation sync_op = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(DataManager.CurrentMapInfo.SceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
            sync_op.allowSceneActivation = true;

            GUIHelper.GetObj<UILabel>("loading/stage_text").text = (DataManager.GetCurrentStage() + 1).ToString();

            // The displayed progress eases toward the real value by a deltaTime fraction each
            // frame. For example, at progress 0 with real progress 0.9 and deltaTime 0.016, it
            // moves to 0.0144. Because of this it lags behind the real load.
            float progress = 0f;
            while(!sync_op.isDone)
            {
                progress += (sync_op.progress - progress) * Time.deltaTime;
                // The slider is driven by 1 - progress, so its value falls as loading completes.
                GUIHelper.GetObj<UISlider>("loading/bar_back").value = 1f - progress;
                GUIHelper.GetObj<UILabel>("loading/bar_back/text").text = (100 * progress).ToString("#0.0") + "%";
                yield return 0;
            }
            // After the load finishes, the bar catches up at one unit per second and is clamped at
            // exactly 1. From 0.4, for example, this takes about 0.6 seconds.
            while (progress < 1f)
            {
                progress += Time.deltaTime;
                if (progress > 1f)
                {
                    progress = 1f;
                }
                GUIHelper.GetObj<UISlider>("loading/bar_back").value = 1f - progress;
                GUIHelper.GetObj<UILabel>("loading/bar_back/text").text = (100 * progress).ToString("#0.0") + "%";
                yield return 0;
            }

            // The level passed to GetRandomEquip is the player's level only on Phy stages; on any
            // other attribute it is uint.MaxValue.
            AttributeValue.AttrType equipAttrType = DataManager.GetCurrentStageAttrType();
            uint equipLv = DataManager.Player.Status.Lv;
            if (equipAttrType != AttributeValue.AttrType.Phy)
            {
                equipLv = uint.MaxValue;
            }

            _EnemyEquips = new List<Equip>();
            for (int i = 0; i < DataManager.CurrentMapInfo.WaveList.Count; ++i)
            {
                // Every enemy of every wave is visited here, so the equipment queue covers the
                // whole stage up front.
                foreach (var chrId in DataManager.CurrentMapInfo.WaveList[i])
                {
                    // プレイヤーと同じにする為にランダム無し
                    ChrStatus status = DataManager.GetChrStatus(chrId, "e1");
                    // 読み込み
                    Resources.Load("model/chr/" + status.ModelKey);

                    for (int j = 0; j < ChrEquipStatus.Types.Length; ++j)
                    {
                        // Random.Range with int arguments returns 0 to 99. Values 51 to 99 leave
                        // the slot empty, so each slot is empty 49% of the time and equipped 51%
                        // of the time.
                        if (UnityEngine.Random.Range(0, 100) > 50)
                        {
                            // A null is still queued so that every enemy keeps exactly one entry
                            // per equip type.
                            _EnemyEquips.Add(null);
                        }
                        else
                        {
                            ChrEquipStatus.EquipType etype = ChrEquipStatus.Types[j];
                            Equip equip = DataManager.GetRandomEquip(etype, 0, equipLv, equipAttrType);
                            _EnemyEquips.Add(equip);
                            // 武器を持たせてたら読み込む
                            var graphics = DataManager.GetChrGraphic(status.GraphicKey, equip.GraphicKey);
                            // Only attachment graphics have a separate equip model to load; other
                            // graphic kinds are skipped.
                            for (int g = 0; g < graphics.Count; ++g)
                            {
                                var gra = graphics[g];
                                if (gra is ChrGraphic.ChrGraphicAttach)
                                {
                                    var attach = gra as ChrGraphic.ChrGraphicAttach;
                                    Resources.Load("model/equip/" + attach.ModelKey);
                                }
                            }
                        }
                    }
                }
            }

            // ステージ情報の初期化
            UnityEngine.SceneManagement.Scene mapScene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(DataManager.CurrentMapInfo.SceneName);
            // The map's first root object must contain a "start_points" child, whose children are
            // named p1 to pN. They are read by name, so three children give p1, p2 and p3 in that
            // order.
            Transform start_points = mapScene.GetRootGameObjects()[0].transform.Find("start_points");
            _StartPoints = new Vector3[start_points.childCount];
            for (int i = 0; i < start_points.childCount; ++i)
            {
                _StartPoints[i] = start_points.Find("p" + (i + 1)).transform.position;
            }
            Transform bottom_point = mapScene.GetRootGameObjects()[0].transform.Find("bottom_point");
            // The map's "bottom_point" height is stored in the map info as AreaBottom.
            DataManager.CurrentMapInfo.AreaBottom = bottom_point.position.y;

            GUIHelper.GetObj("loading").SetActive(false);
            GUIHelper.GetObj("battle").SetActive(true);
            GUIHelper.GetObj("result").SetActive(false);

            // プレイヤーステータス周りの初期化
            _UpdateAtkStatus(1f);
            _UpdateDefStatus(1f);
            _UpdateSoulStatus(SoulBonusManager.IsActive);

            _HpBarWidth = GUIHelper.GetObj<UISprite>("battle/hp_bar").width;
            _MpBarWidth = GUIHelper.GetObj<UISprite>("battle/mp_bar").width;

            GameVar.Init(GUIHelper.GetObj("battle/enemy_hp").AddComponent<EnemyHpBar>());

            // Set here, but nothing in this class reads it back.
            _Timer = 100f;

            _ClientGroupID = 0;

            _CoolTime = new CoolTimeManager();
            _CoolTime.Add(new CoolTimeData(GUIHelper.GetObj<UISprite>("battle/atk_ico_over"), GUIHelper.GetObj<UISprite>("battle/atk_ico_over")));
            _CoolTime.Add(new CoolTimeData(GUIHelper.GetObj<UISprite>("battle/skill_ico1_over"), GUIHelper.GetObj<UISprite>("battle/skill_img1")));
            _CoolTime.Add(new CoolTimeData(GUIHelper.GetObj<UISprite>("battle/skill_ico2_over"), GUIHelper.GetObj<UISprite>("battle/skill_img2")));
            _CoolTime.Add(new CoolTimeData(GUIHelper.GetObj<UISprite>("battle/skill_ico3_over"), GUIHelper.GetObj<UISprite>("battle/skill_img3")));

            // Uids come from the shared GameVar.PlayerCount counter, which enemies also draw from,
            // so the player and enemies get distinct uids.
            _CreatePlayer(GameVar.PlayerCount++);

            StartCoroutine(_SetActiveScene());

            // スキルボタンのUI設定
            GUIHelper.GetObj<UISprite>("battle/skill_img1").spriteName = "skill_icon_" + DataManager.Player.Status.Skill1;
            GUIHelper.GetObj<UISprite>("battle/skill_img2").spriteName = "skill_icon_" + DataManager.Player.Status.Skill2;
            GUIHelper.GetObj<UISprite>("battle/skill_img3").spriteName = "skill_icon_" + DataManager.Player.Status.Skill3;

            _AddButtonEvent(GUIHelper.GetObj<UIButton>("battle/atk_bt"));
            _AddButtonEvent(GUIHelper.GetObj<UIButton>("msgbox/ok_bt"));
            _AddButtonEvent(GUIHelper.GetObj<UIButton>("msgbox/no_bt"));
            _SetSkillButton(DataManager.Player.Status.Skill1, 0);
            _SetSkillButton(DataManager.Player.Status.Skill2, 1);
            _SetSkillButton(DataManager.Player.Status.Skill3, 2);

            GUIHelper.GetObj<UILabel>("battle/lv_text").text = DataManager.Player.Status.Lv.ToString();

            _AnalogIn = GUIHelper.GetObj<UISprite>("battle/analog_stick");
            _AnalogOut = GUIHelper.GetObj<UISprite>("battle/analog_stick_back");
            _AnalogIn.enabled = false;
            _AnalogOut.enabled = false;

            // Touches that hit no UI widget fall through to this object, which is how OnPress and
            // OnDrag receive them.
            UICamera.fallThrough = gameObject;

            SoulBonusManager.SetUI(GUIHelper.GetObj("battle/soul_bonus"));

            // Wave開始
            _SetWave(true);

            SoundController.BGMStop("home");
            SoundController.BGMPlay("battle");
        }

        /// <summary>
        /// Buttons are named from 1, while the index argument is 0-based. A skill ID equal to the
        /// empty string gets no click handler and has its collider turned off, so that button
        /// cannot be pressed.
        /// </summary>
        private void _SetSkillButton(string skillId, int index)
        {
            index += 1;
            var bt = GUIHelper.GetObj<UIButton>("battle/skill_bt" + index);
            if(skillId == string.Empty)
            {
                // スキルがなかった場合はボタンを有効化しない
                bt.GetComponent<Collider>().enabled = false;
            }
            else
            {
                _AddButtonEvent(bt);
            }
        }

        /// <summary>
        /// A non-negative index returns that fixed point and leaves the rotation unchanged.
        /// Otherwise the index advances and wraps: with three points, calls return p2, p3, p1, p2
        /// and so on. With one point, p1 is returned each time.
        /// </summary>
        private Vector3 _GetNextStartPoint(int index = -1)
        {
            if(index >= 0)
            {
                return _StartPoints[index];
            }
            ++_StartPointIndex;
            if (_StartPointIndex >= _StartPoints.Length)
            {
                _StartPointIndex = 0;
            }
            return _StartPoints[_StartPointIndex];
        }

        /// <summary>
        /// Called once with isStart true at load and after each enemy death with false.
        /// </summary>
        private void _SetWave(bool isStart)
        {
            // Once every wave has been built, only queued enemies are released; _CurrentWaveIndex is
            // increased only after a wave is instantiated.
            if(DataManager.CurrentMapInfo.WaveList.Count <= Singleton._CurrentWaveIndex)
            {
                _BornEnemy();
                return;
            }

            // The next wave is built only when no enemy is active. Until then, queued enemies are
            // released to refill the active slots.
            if (_ActiveEnemyCount == 0)
            {
                StartCoroutine(_SetWaveCoroutine(isStart));
            }
            else
            {
                // 前の敵が倒されていなかった場合
                _BornEnemy();
            }
        }

        /// <summary>
        /// Builds one whole wave, queues its enemies inactive, and then releases the first of them.
        /// It pauses 5 seconds after the previous wave (skipped for the first), then 2 seconds,
        /// shows the wave banner, and waits 2 more seconds.
        /// </summary>
        private IEnumerator _SetWaveCoroutine(bool isStart)
        {
            if(!isStart)
            {
                yield return new WaitForSeconds(5f);
            }
            // Seeded with the stage number, so on a given stage the same enemies are picked as
            // experience enemies on every play.
            System.Random random = new System.Random(DataManager.GetCurrentStage());
            int exp_enemy_index = 0;
            yield return new WaitForSeconds(2f);
            GameVar.EnemyHpBar.SetTarget(null);
            GUIHelper.GetObj<UILabel>("battle/wave_text").text = "Wave " + (_CurrentWaveIndex + 1);
            GUIHelper.GetObj<UILabel>("battle/wave_text").GetComponent<TweenAlpha>().ResetToBeginning();
            GUIHelper.GetObj<UILabel>("battle/wave_text").GetComponent<TweenAlpha>().PlayForward();
            yield return new WaitForSeconds(2f);
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            // Adds every equipped item's attack to the player's base attack. Only the Colosseum HP
            // floor below uses this total.
            AttributeValue player_atk = DataManager.Player.Status.Atk;
            Dictionary<ChrEquipStatus.EquipType, Equip> playerEquips = DataManager.Player.Status.Equip.GetAll();
            foreach(var slot in playerEquips.Keys)
            {
                var equip = playerEquips[slot];
                if (equip == null)
                {
                    continue;
                }
                player_atk += equip.Atk;
            }

            string[] waves = DataManager.CurrentMapInfo.WaveList[_CurrentWaveIndex];
            for (int i = 0; i < waves.Length; ++i)
            {
                string chr_id = waves[i];
                GameObject gobj = Instantiate(Resources.Load("model/empty"), _GetNextStartPoint(), this.transform.rotation) as GameObject;
                ChrStatus status = DataManager.GetChrStatus(chr_id, "e1");
                if (DataManager.GetBattleMode() == DataManager.BattleMode.Colosseum)
                {
                    // In Colosseum, an enemy's HP is raised to at least one player hit times (50 +
                    // 10 × Colosseum stage). At stage 2, for example, that is 70 hits' worth. An
                    // enemy already above this floor keeps its HP.
                    float hp = AttributeValue.GetDamagePoint(player_atk, status.Def) * (50 + DataManager.GetColosseumStage() * 10);
                    if (status.HP < hp)
                    {
                        status.HP = hp;
                    }
                }
                // 装備させる
                for(int j = 0; j < ChrEquipStatus.Types.Length; ++j)
                {
                    // Always reads index 0 because each entry is removed after use. Types.Length
                    // removals per enemy keep the queue in step with the loading loop.
                    Equip equip = _EnemyEquips[0];
                    if (equip == null)
                    {
                        _EnemyEquips.RemoveAt(0);
                        continue;
                    }
                    status.Equip.Add(equip, equip.Type);
                    _EnemyEquips.RemoveAt(0);
                }
                // At the start of each group of three, one index within the group is chosen with
                // Next(0, 3), which gives 0 to 2. For example, i = 3 picks 3, 4 or 5. In a short
                // final group the pick can fall past the end of the wave, and then that group has
                // no experience enemy. In Colosseum every enemy counts as one.
                if (i % 3 == 0)
                {
                    exp_enemy_index = i + random.Next(0, 3);
                }
                bool is_exp_enemy = DataManager.GetBattleMode() == DataManager.BattleMode.Colosseum || exp_enemy_index == i;
                Chr chr = gobj.GetComponent<Chr>();
                chr.Init(GameVar.PlayerCount++, -1, true, gobj.transform.position, Vector3.right, status.ToBinary(), is_exp_enemy);
                // Enemies stay inactive until _BornEnemy releases them.
                gobj.SetActive(false);
                _CurrentEnemies.Add(chr);
            }
            // Wave数を上げる
            ++_CurrentWaveIndex;
            Debug.Log("total proc = " + sw.Elapsed.TotalSeconds + "sec");
            _BornEnemy();
        }

        /// <summary>
        /// Activates queued enemies from the front and stops once _ActiveEnemyCount reaches 3. The
        /// check runs after each release, so a non-empty queue always gives up at least one enemy.
        /// </summary>
        private void _BornEnemy()
        {
            for (int i = 0; i < _CurrentEnemies.Count; ++i)
            {
                Chr chr = _CurrentEnemies[i];
                Effect.EffObj.Create(chr, "birth");
                
                chr.gameObject.SetActive(true);
                GameVar.AddChr(chr);

                // Removing the current element and stepping i back keeps i at 0, so the next pass
                // reads the new front of the list.
                _CurrentEnemies.Remove(chr);
                --i;

                ++_ActiveEnemyCount;
                if (_ActiveEnemyCount >= 3)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// A press on the left half of the screen places the stick where the finger landed, but
        /// only while the player is alive. Any release goes to the else branch, and so does a press
        /// on the right half. Both stop the player and hide the stick.
        /// </summary>
        private void OnPress(bool pressed)
        {
            if (pressed && UICamera.currentTouch.pos.x < Screen.width / 2)
            {
                if (GameVar.Player.IsAlive)
                {
                    _MouseDownPos = UICamera.currentTouch.pos;
                    _AnalogOut.enabled = true;
                    _AnalogIn.enabled = true;
                    // 画面をクリックした位置にスティックを表示
                    var world_pos = UICamera.currentCamera.ScreenToWorldPoint(_MouseDownPos);
                    _AnalogOut.transform.position = world_pos;
                    _AnalogIn.transform.position = world_pos;
                }
            }
            else
            {
                // スティックを離したらプレイヤーもストップ
                GameVar.Player.Move(Vector3.zero);
                _AnalogIn.enabled = false;
                _AnalogOut.enabled = false;
            }
        }

        /// <summary>
        /// Does nothing unless OnPress showed the stick.
        /// </summary>
        private void OnDrag(Vector2 delta)
        {
            if (!_AnalogIn.enabled)
            {
                return;
            }
            // ドラッグ中はスティックの方向と移動量をプレイヤーが設定
            var world_mouse_down = UICamera.currentCamera.ScreenToWorldPoint(_MouseDownPos);
            var world_mouse_now = UICamera.currentCamera.ScreenToWorldPoint(UICamera.currentTouch.pos);
            // The distance is measured in world units of the UI camera and capped at 0.125, which
            // limits how far the knob can sit from the base.
            float move_length = Vector3.Distance(world_mouse_down, world_mouse_now);

            var len = 0.125f;
            if (move_length >= len)
            {
                move_length = len;
            }
            // The angle comes from the raw screen-space offset, and the knob is placed along it at
            // the capped distance.
            float rot = Mathf.Atan2(UICamera.currentTouch.pos.y - _MouseDownPos.y, UICamera.currentTouch.pos.x - _MouseDownPos.x);
            _AnalogIn.transform.position = world_mouse_down + new Vector3(Mathf.Cos(rot), Mathf.Sin(rot)) * move_length;
            // Below 0.025 world units the drag counts as a dead zone and the player stops. Past
            // it, the player gets a unit direction, so drag length only moves the knob and does
            // not change the speed.
            if (move_length >= 0.025f)
            {
                // The stick angle is offset by the camera's RotY before it becomes a direction on
                // the ground (x, z) plane.
                rot -= CamManager.RotY;
                GameVar.Player.Move(new Vector3(Mathf.Cos(rot), 0f, Mathf.Sin(rot)));
            }
            else
            {
                GameVar.Player.Move(Vector3.zero);
            }
        }

        private void _AddButtonEvent(UIButton bt)
        {
            // Every registered button routes to _OnClick by name, and _OnClick tells the buttons
            // apart by sender.name.
            GUIHelper.AddButtonEvent(this, "_OnClick", bt);
        }

        /// <summary>
        /// Waits one frame so that the map scene can be looked up by name before it is made active.
        /// If the active scene uses fog, the camera background is set to the fog colour.
        /// </summary>
        private IEnumerator _SetActiveScene()
        {
            // 読み込みに失敗してたりシーン引っぱってこれないかも
            yield return 0;
            UnityEngine.SceneManagement.SceneManager.SetActiveScene(UnityEngine.SceneManagement.SceneManager.GetSceneByName(DataManager.CurrentMapInfo.SceneName));
            if (RenderSettings.fog)
            {
                CamManager.SetBackgroundColor(RenderSettings.fogColor);
            }
        }

        protected override void Update()
        {
            base.Update();

            // Advances the four cooldown slots every frame.
            _CoolTime.Update();
        }

        /// <summary>
        /// Handles buttons in priority order: result screen prompts first, then attacks while the
        /// player can act, then the revive prompts while the player is dead. An alive player who
        /// cannot act gets no response from any button.
        /// </summary>
        private void _OnClick(UIButton sender)
        {
            // Once the result screen has set MsgBoxResult, every click closes the box and is
            // handed to that callback by button name.
            if (_ResultScript != null && _ResultScript.MsgBoxResult != null)
            {
                _HideMsgBox(false);
                _ResultScript.MsgBoxResult(sender.name);
                return;
            }

            if (GameVar.Player.IsAlive && GameVar.Player.CanAction())
            {
                switch (sender.name)
                {
                    case "atk_bt":
                        // Exec decides whether the slot may fire now; a refused press does
                        // nothing.
                        if(_CoolTime.Exec(0))
                        {
                            GameVar.Player.Attack(0);
                        }
                        break;
                    case "skill_bt1":
                        if (_CoolTime.Exec(1))
                        {
                            GameVar.Player.Attack(1);
                        }
                        break;
                    case "skill_bt2":
                        if (_CoolTime.Exec(2))
                        {
                            GameVar.Player.Attack(2);
                        }
                        break;
                    case "skill_bt3":
                        if (_CoolTime.Exec(3))
                        {
                            GameVar.Player.Attack(3);
                        }
                        break;
                    default:
                        break;
                }
            }
            else if (!GameVar.Player.IsAlive && !GUIHelper.GetObj("result").activeInHierarchy)
            {
                // Input on the first UI camera is switched off until the chosen action turns it
                // back on, which blocks repeated presses. _ShowMsgBox and _PlayerRevival are the
                // calls that restore it.
                UICamera.list[0].useMouse = false;
                UICamera.list[0].useTouch = false;
                switch (sender.name)
                {
                    case "ok_bt":
                        switch (_MsgBoxState)
                        {
                            case MsgBoxState.ContinueGame:
                                // Show returns false when no ad could be started; a failed ad says
                                // the same.
                                if (!AdvertisementHelper.Show("video", (x) =>
                                {
                                    switch (x)
                                    {
                                        case UnityEngine.Advertisements.ShowResult.Finished:
                                            // Only a fully watched ad revives the player. A
                                            // skipped or failed ad shows a notice in the AdsCancel
                                            // state instead.
                                            StartCoroutine(_PlayerRevival());
                                            break;
                                        case UnityEngine.Advertisements.ShowResult.Skipped:
                                            _ShowMsgBox(MsgLib.Get("home/ads_cancel"), MsgBoxState.AdsCancel);
                                            break;
                                        case UnityEngine.Advertisements.ShowResult.Failed:
                                            _ShowMsgBox(MsgLib.Get("home/ads_failed"), MsgBoxState.AdsCancel);
                                            break;
                                    }
                                }))
                                {
                                    _ShowMsgBox(MsgLib.Get("home/ads_failed"), MsgBoxState.AdsCancel);
                                }
                                else
                                {
                                    _HideMsgBox(false);
                                }
                                break;
                            case MsgBoxState.AdsCancel:
                                // Pressing OK on the ads notice goes back to the continue
                                // question.
                                StartCoroutine(_RetryPlayerRevival());
                                break;
                            default:
                                // An OK press in the None or Result state reaches this branch and
                                // throws.
                                throw new Exception("unknown msgbox state " + _MsgBoxState);
                        }
                        break;
                    case "no_bt":
                        switch (_MsgBoxState)
                        {
                            case MsgBoxState.ContinueGame:
                                // Declining the continue question ends the game. No on any other
                                // prompt goes back to the continue question.
                                StartCoroutine(_GameOver());
                                break;
                            default:
                                StartCoroutine(_RetryPlayerRevival());
                                break;
                        }
                        break;
                    default:
                        // The attack and skill buttons do nothing here and give input back.
                        UICamera.list[0].useMouse = true;
                        UICamera.list[0].useTouch = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Hides the box but leaves input disabled. It waits until the root animation (the hide)
        /// finishes, then asks the continue question again; _ShowMsgBox turns input back on.
        /// </summary>
        private IEnumerator _RetryPlayerRevival()
        {
            _HideMsgBox(false);
            var root_anim = GUIHelper.GetObj().GetComponent<Animation>();
            while (root_anim.isPlaying)
            {
                yield return 0;
            }
            _ShowMsgBox(MsgLib.Get("battle/continue_game"), MsgBoxState.ContinueGame);
        }

        /// <summary>
        /// Waits for the hide animation, fades to black, plays the game-over animation, and returns
        /// to the home scene one second later.
        /// </summary>
        private IEnumerator _GameOver()
        {
            _HideMsgBox(false);
            SoundController.BGMStop("battle");
            var root_anim = GUIHelper.GetObj().GetComponent<Animation>();
            while (root_anim.isPlaying)
            {
                yield return 0;
            }
            FogBehaviour.Create(Color.black, -10f, 0f, 1f);
            root_anim.Play("battle_game_over");
            
            yield return new WaitForSeconds(1f);
            StartLoadScene("home");
        }

        /// <summary>
        /// After one second, the player is reinitialized with revive set. ChrInit places it at
        /// start point p1 because its group is 0. The danger overlay is cleared, the bars are
        /// refreshed, and input is turned back on.
        /// </summary>
        private IEnumerator _PlayerRevival()
        {
            yield return new WaitForSeconds(1f);
            ChrInit(GameVar.Player, DataManager.Player.Status, true);
            Effect.EffObj.Create(GameVar.Player, "birth");
            CamManager.SetTarget(GameVar.Player.gameObject, false);
            GUIHelper.GetObj<UISprite>("battle/ded_screen").enabled = false;
            GUIHelper.GetObj<UISprite>("battle/ded_screen").GetComponent<Animation>().Stop();
            UpdateHP();
            UpdateMP();
            UICamera.list[0].useMouse = true;
            UICamera.list[0].useTouch = true;
        }

        /// <summary>
        /// Awards 10 souls per combo step; a combo of 5, for example, gives 50. The animation time
        /// is reset to 0 so that the effect restarts even if it is still playing.
        /// </summary>
        public static void ComboBonus(int comboCount)
        {
            GUIHelper.GetObj<UILabel>("battle/combo/combo_bonus/num_text").text = (comboCount * 10).ToString();
            Animation anim = GUIHelper.GetObj("battle/combo/combo_bonus").GetComponent<Animation>();
            anim["battle_combo_bonus"].time = 0;
            anim.Play("battle_combo_bonus");
            DataManager.Player.SoulCount.Add(comboCount * 10);
            UpdateSoul();
            SoundController.EffPlay("apply");
        }

        /// <summary>
        /// The player and non-zero groups are handled. A non-player character in group 0 is ignored
        /// here.
        /// </summary>
        public static void Ded(Chr chr)
        {
            if (chr.IsPlayer)
            {
                Singleton.StartCoroutine(_PlayerDed(chr));
            }
            else if (chr.GroupID != 0)
            {
                Singleton.StartCoroutine(_EnemyDed(chr));
            }
        }

        /// <summary>
        /// Two kills less than one real-time second apart extend the combo; otherwise the combo
        /// restarts at 1. Every kill moves the time anchor, so a chain continues as long as each
        /// gap is under a second.
        /// </summary>
        private static IEnumerator _EnemyDed(Chr chr)
        {
            if (Time.realtimeSinceStartup < GameVar.LastComboTime + 1f)
            {
                ++GameVar.ComboCounter;
                GameVar.LastComboTime = Time.realtimeSinceStartup;
                // The combo display and sound start at the second kill. The volume argument is
                // count / 15, so a 3-kill combo plays at 0.2.
                if (GameVar.ComboCounter > 1)
                {
                    GameObject gobj = GUIHelper.GetObj("battle/combo/kill_combo");
                    Animation anim = gobj.GetComponent<Animation>();
                    if(anim.isPlaying)
                    {
                        // Rewinding to 0.1 seconds restarts a combo animation that is already
                        // playing, without replaying its opening.
                        anim["battle_kill_combo"].time = 0.1f;
                    }
                    anim.Play("battle_kill_combo");
                    GUIHelper.GetObj<UILabel>("battle/combo/kill_combo/num_text").text = GameVar.ComboCounter.ToString();
                    gobj.GetComponent<KillComboBehaviour>().ComboCount = GameVar.ComboCounter;

                    float v = (float)GameVar.ComboCounter / 15;
                    SoundController.EffPlay("freeze10", 0f, 0f, 0, v);
                }
            }
            else
            {
                GameVar.ComboCounter = 1;
                GameVar.LastComboTime = Time.realtimeSinceStartup;
            }

            --Singleton._ActiveEnemyCount;
            if(Singleton._ActiveEnemyCount == 0)
            {
                // Marks the enemy whose death emptied the active set; more enemies may still be
                // queued or in later waves.
                chr.IsLastEnemy = true;
            }

            // Refills the active slots or schedules the next wave straight away, before the corpse
            // is removed.
            Singleton._SetWave(false);

            yield return new WaitForSeconds(5f);

            chr.Destroy();
            // The result screen opens only when GameVar.EnemyCount is zero and every wave has been
            // built, which means the stage is cleared. It opens five seconds after the final
            // corpse is destroyed.
            if (GameVar.EnemyCount == 0 && DataManager.CurrentMapInfo.WaveList.Count <= Singleton._CurrentWaveIndex)
            {
                yield return new WaitForSeconds(5f);
                GameVar.EnemyHpBar.SetTarget(null);
                GUIHelper.GetObj("result").SetActive(true);
                var game = Singleton;
                game._ResultScript = GUIHelper.GetObj("result").GetComponentInChildren<GameResultScript>();
                // Prompts from the result screen are shown in this scene's message box in the
                // Result state. The answer comes back through MsgBoxResult in _OnClick.
                game._ResultScript.ShowMsgBox = (msg, resultAction) =>
                {
                    game._ResultScript.MsgBoxResult = resultAction;
                    game._ShowMsgBox(msg, MsgBoxState.Result);
                };
                SoundController.BGMStop("battle");
                SoundController.EffPlay("result");

                // Closes a continue prompt that may still be open, and restores input as it does
                // so.
                if (GUIHelper.GetObj("msgbox").activeInHierarchy)
                {
                    Singleton._HideMsgBox(true);
                }
            }
        }

        /// <summary>
        /// The camera follows the body's bone root for five seconds. After that the continue
        /// question is asked, unless the stage has already reached its result screen.
        /// </summary>
        private static IEnumerator _PlayerDed(Chr chr)
        {
            // ゲームオーバー回数
            AnalyticsHelper.Send("playerDed");

            CamManager.SetTarget(GameVar.Player.GetBoneRoot(), true);
            yield return new WaitForSeconds(5f);

            // 終了して画面を移動してたら、返す
            if (GUIHelper.GetObj("result").activeInHierarchy)
            {
                yield break;
            }

            Singleton._ShowMsgBox(MsgLib.Get("battle/continue_game"), MsgBoxState.ContinueGame);
        }

        /// <summary>
        /// Copies each player skill slot's cooldown and MP cost into the cooldown slot with the
        /// same index; null skill slots are skipped. Skills.Slots is indexed up to _CoolTime.Count,
        /// which is four here.
        /// </summary>
        private void _SetCoolTime()
        {
            Chr chr = GameVar.Player;
            for (int i = 0; i < _CoolTime.Count; ++i)
            {
                if (chr.Skills.Slots[i] == null)
                {
                    continue;
                }
                _CoolTime.Set(i, chr.Skills.Slots[i].CoolTime, chr.Skills.Slots[i].MP);
            }

            UpdateHP();
            UpdateMP();
        }

        public static void UpdateHP(float point = 0)
        {
            Singleton._UpdateHP(point);
        }

        /// <summary>
        /// Does nothing once GameVar is inactive. The point argument is not read.
        /// </summary>
        private void _UpdateHP(float point)
        {
            if(!GameVar.IsActive)
            {
                return;
            }
            // The bar width is the full width times current/max HP. For example, a full width of
            // 200 with 30 of 120 HP gives 50.
            GUIHelper.GetObj<UISprite>("battle/hp_bar").width = (int)(_HpBarWidth * (GameVar.Player.CurrentHP / GameVar.Player.Status.HP));

            // The danger overlay turns on when HP drops below 25% and turns off when it rises
            // above 25%. At exactly 25% it keeps its current state.
            float max = GameVar.Player.Status.HP * 0.25f;
            if (GUIHelper.GetObj<UISprite>("battle/ded_screen").enabled)
            {
                if (GameVar.Player.CurrentHP > max)
                {
                    GUIHelper.GetObj<UISprite>("battle/ded_screen").enabled = false;
                }
            }
            else if (GameVar.Player.CurrentHP < max)
            {
                GUIHelper.GetObj<UISprite>("battle/ded_screen").enabled = true;
                GUIHelper.GetObj<UISprite>("battle/ded_screen").GetComponent<Animation>().Play();
            }
        }

        public static void UpdateMP()
        {
            Singleton._UpdateMP();
        }

        private void _UpdateMP()
        {
            if(!GameVar.IsActive)
            {
                return;
            }

            GUIHelper.GetObj<UISprite>("battle/mp_bar").width = (int)(_MpBarWidth * (GameVar.Player.CurrentMP / GameVar.Player.Status.MP));
            // Refreshes the cooldown display after MP changes; each slot has an MP cost set by
            // _SetCoolTime.
            _CoolTime.Refresh();
        }

        public static void UpdateSoul()
        {
            Singleton._UpdateSoul();
        }

        private void _UpdateSoul()
        {
            if (!GameVar.IsActive)
            {
                return;
            }
            GUIHelper.GetObj<UILabel>("battle/soul_text").text = "x" + DataManager.Player.SoulCount.Get().ToString();
        }

        /// <summary>
        /// value is a multiplier: 1 hides both icons, and values above or below 1 show a countdown
        /// of actionTime. The private version defaults actionTime to NaN for the reset call at
        /// load, which only hides the icons.
        /// </summary>
        public static void UpdateAtkStatus(float value, float actionTime)
        {
            Singleton._UpdateAtkStatus(value, actionTime);
        }
        private void _UpdateAtkStatus(float value, float actionTime = float.NaN)
        {
            if (value == 1f)
            {
                GUIHelper.GetObj("battle/status/atk_up").SetActive(false);
                GUIHelper.GetObj("battle/status/atk_down").SetActive(false);
            }
            else if (value > 1f)
            {
                GUIHelper.GetObj("battle/status/atk_up").SetActive(true);
                GUIHelper.GetObj<CountDownBehaviour>("battle/status/atk_up/num").Count = actionTime;
                GUIHelper.GetObj("battle/status/atk_down").SetActive(false);
            }
            else
            {
                GUIHelper.GetObj("battle/status/atk_up").SetActive(false);
                GUIHelper.GetObj("battle/status/atk_down").SetActive(true);
                GUIHelper.GetObj<CountDownBehaviour>("battle/status/atk_down/num").Count = actionTime;
            }
            // Repositions the status table so the visible icons close up after icons are switched
            // on or off.
            GUIHelper.GetObj<UITable>("battle/status").Reposition();
        }

        public static void UpdateDefStatus(float value, float actionTime)
        {
            Singleton._UpdateDefStatus(value, actionTime);
        }
        /// <summary>
        /// Works like the attack version but with the mapping reversed: a value below 1 shows
        /// def_up, and a value above 1 shows def_down.
        /// </summary>
        private void _UpdateDefStatus(float value, float actionTime = float.NaN)
        {
            if (value == 1f)
            {
                GUIHelper.GetObj("battle/status/def_up").SetActive(false);
                GUIHelper.GetObj("battle/status/def_down").SetActive(false);
            }
            else if (value < 1f)
            {
                GUIHelper.GetObj("battle/status/def_up").SetActive(true);
                GUIHelper.GetObj<CountDownBehaviour>("battle/status/def_up/num").Count = actionTime;
                GUIHelper.GetObj("battle/status/def_down").SetActive(false);
            }
            else
            {
                GUIHelper.GetObj("battle/status/def_up").SetActive(false);
                GUIHelper.GetObj("battle/status/def_down").SetActive(true);
                GUIHelper.GetObj<CountDownBehaviour>("battle/status/def_down/num").Count = actionTime;
            }
            GUIHelper.GetObj<UITable>("battle/status").Reposition();
        }

        public static void UpdateSoulStatus(bool value)
        {
            Singleton._UpdateSoulStatus(value);
        }
        /// <summary>
        /// Toggles the soul bonus icon and closes up the status table.
        /// </summary>
        private void _UpdateSoulStatus(bool value)
        {
            GUIHelper.GetObj("battle/status/soul_up").SetActive(value);
            GUIHelper.GetObj<UITable>("battle/status").Reposition();
        }

        /// <summary>
        /// Group 0, the player, always goes back to p1; other groups take the next rotating point.
        /// When revive is true, Revival runs before Init. Init then reapplies the given status
        /// while keeping the character's uid, group, alive flag and facing.
        /// </summary>
        public static void ChrInit(Chr chr, ChrStatus chr_status, bool is_revive)
        {
            chr.transform.position = Singleton._GetNextStartPoint(chr.GroupID == 0 ? 0 : -1);
            if (is_revive)
            {
                chr.Revival();
            }
            chr.Init(chr.Uid, chr.GroupID, chr.IsAlive, chr.transform.position, chr.GetDirVec(), chr_status.ToBinary());
        }

        private void _ChrInit(Chr chr)
        {
            chr.Init(chr.Uid, chr.GroupID, chr.IsAlive, chr.transform.position, chr.GetDirVec(), chr.Status.ToBinary());
        }

        protected override void OnGUI()
        {
            base.OnGUI();
        }

        /// <summary>
        /// Creates and registers the player, sets up its cooldowns, and attaches the floating
        /// status panel. This runs after _CoolTime exists, because _SetCoolTime reads it.
        /// </summary>
        private void _CreatePlayer(int player_id)
        {
            var obj = Instantiate(Resources.Load("model/empty"), _GetNextStartPoint(), this.transform.rotation) as GameObject;
            GameVar.Player = obj.GetComponent<Chr>();
            enabled = true;

            UpdateSoul();

            CamManager.SetTarget(GameVar.Player.gameObject, false);
            _IsTimer = true;

            // プレイヤー情報のセットアップ
            GameVar.Player.Init(player_id, _ClientGroupID, true, obj.transform.position, Vector3.right, DataManager.Player.Status.ToBinary());

            GameVar.AddChr(GameVar.Player);

            _CoolTime.SetPlayer(GameVar.Player);
            _SetCoolTime();

            // Reapplies the status and moves the player to p1, overriding the point taken
            // above.
            ChrInit(GameVar.Player, DataManager.Player.Status, false);

            // プレイヤーステータスの名前を持っているGUIをアタッチ
            var status_ui = GUIHelper.GetObj("battle/status").GetComponent<Gui3dPosBehaviour>();
            // Reuses a Gui3dPosBehaviour already on the status object and adds one only when none
            // is found.
            if (status_ui == null)
            {
                status_ui = GUIHelper.GetObj("battle/status").AddComponent<Gui3dPosBehaviour>();
            }
            status_ui.Attach(GameVar.Player.gameObject, Vector3.up * 2f);
        }

        /// <summary>
        /// Sets the state before the box animates in, and turns input back on so the box's buttons
        /// can be pressed.
        /// </summary>
        private void _ShowMsgBox(string msg, MsgBoxState msgboxState)
        {
            _MsgBoxState = msgboxState;
            GUIHelper.GetObj<UILabel>("msgbox/text").text = msg;
            GUIHelper.GetObj().GetComponent<Animation>().Play("battle_msgbox_show");
            UICamera.list[0].useMouse = true;
            UICamera.list[0].useTouch = true;
        }

        /// <summary>
        /// Passing false leaves input in whatever state the caller set. The revive flows use this
        /// to keep input blocked until their next step.
        /// </summary>
        private void _HideMsgBox(bool isReset = true)
        {
            GUIHelper.GetObj().GetComponent<Animation>().Play("battle_msgbox_hide");
            if (isReset)
            {
                UICamera.list[0].useMouse = true;
                UICamera.list[0].useTouch = true;
            }
        }

        /// <summary>
        /// Clearing Singleton lets the next battle instance start without the duplicate warning.
        /// The null-conditional calls on _CoolTime and _EnemyEquips cover a scene torn down before
        /// those fields were set.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            GameVar.Dispose();

            Singleton = null;

            _CoolTime?.Dispose();
            _CoolTime = null;

            // Unhooks this object from NGUI's fall-through so that later scenes do not send
            // touches to it.
            UICamera.fallThrough = null;

            _StartPoints = null;
            _EnemyEquips?.Clear();
            _EnemyEquips = null;
            _CurrentEnemies.Clear();
            _CurrentEnemies = null;
        }
    }
}

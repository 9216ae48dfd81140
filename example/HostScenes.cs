// The host's part: lays out the objects each scene script looks up (blank placeholders in the
// stand-in's layout format; "BT" is a button with its collider) and registers every scene. A
// clip's "+path@time" / "-path@time" shows or hides what the clip would in the game.
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Describes the object trees of the title, home, battle and map scenes as layout text and
/// registers a builder for each scene with SceneManager. Each layout line gives a slash-separated
/// path followed by the components to add. _Build expands the BT shorthand, hands the text to
/// Host.Build and can rename the returned root. HOME and BATTLE both end with the shared INVENTORY
/// block, so the same inventory subtree exists under ui/result in both scenes. The builders run
/// only when SceneManager invokes them, so Register itself creates no scene objects.
/// </summary>
static class HostScenes
{
    /// <summary>
    /// The title root's clips do not start on their own: title_show_buttons shows the buttons grid
    /// at time 0, and title_start has no show or hide entry.
    /// </summary>
    const string TITLE = @"
title TitleBehaviourScript Animation(playAutomatically=false,clips=title_show_buttons:0.5:+buttons@0;title_start:0.5)
title/Camera Camera(depth=0) UICamera
title/buttons UIGrid !
title/buttons/continue_game BT
title/buttons/new_game BT
title/touch_start BT
title/privacy_policy BT";

    /// <summary>
    /// The show clip reveals both the message box and this root's own camera at 0. The hide clip
    /// hides both at 0.3, the same value as the clip's second field, so the box stays visible for
    /// the whole hide clip. This camera has depth 1, against the title camera's 0.
    /// </summary>
    const string POPUP = @"
popup Animation(playAutomatically=false,clips=title_msgbox_show:0.3:+msgbox@0:+Camera@0;title_msgbox_hide:0.3:-msgbox@0.3:-Camera@0.3)
popup/msgbox !
popup/msgbox/ok_bt BT
popup/msgbox/no_bt BT
popup/msgbox/text UILabel
popup/Camera Camera(depth=1) UICamera !";

    /// <summary>
    /// Clip paths resolve from the object holding the Animation, and ../ climbs to its parent.
    /// home_skilltree on ui/skill_tree shows root at 0, hides the sibling ui/home at 0.4, shows it
    /// again at 0.5 and hides root at 1, with _OnSkillTreeStop at 0.4 and _OnSkillTreeComplete at
    /// 0.9. home_start_game_show shows start_game at 0 and hides home at 0.3, and
    /// home_start_game_hide reverses that, so after either clip only one of the two panels is
    /// shown. The bare ui/result line is the parent of the appended inventory block.
    /// </summary>
    const string HOME = @"
ui HomeBehaviourScript HomeResultScript Animation(playAutomatically=false,clips=home_show:0.5;home_start_game_show:0.3:+start_game@0:-home@0.3;home_start_game_hide:0.3:+home@0:-start_game@0.3;home_back_title:0.3;home_battle:0.3;home_chest:2:Once:_OnStop@0.5:_OnResult@1:_OnComplete@1.9)
ui/Camera Camera UICamera
ui/home Animation(playAutomatically=false,clips=home_msgbox_show:0.3:+msgbox@0;home_msgbox_hide:0.3:-msgbox@0.3)
ui/home/status_num_text UILabel
ui/home/attack_text UILabel
ui/home/defence_text UILabel
ui/home/attack_num_text UILabel
ui/home/defence_num_text UILabel
ui/home/equip_box
ui/home/equip_box/equip_text UILabel
ui/home/soul_ico
ui/home/soul_ico/text UILabel
ui/home/soul_ico/soul_plus_bt BT
ui/home/soul_ico/chance_balloon !
ui/home/soul_ico/chance_balloon/text UILabel
ui/home/soul_ico/soul_up UILabel
ui/home/start_game_bt BT
ui/home/start_game_bt/eff
ui/home/chest_bt BT
ui/home/skill_bt BT
ui/home/skill_bt/notice_icon
ui/home/skill_bt/chance_balloon !
ui/home/skill_bt/chance_balloon/text UILabel
ui/home/msgbox !
ui/home/msgbox/ok_bt BT
ui/home/msgbox/no_bt BT
ui/home/msgbox/text UILabel
ui/home/back_bt BT
ui/start_game !
ui/start_game/arena_bt BT
ui/start_game/arena_bt/stage_num UILabel
ui/start_game/arena_bt/enemy_attr UILabel
ui/start_game/arena_bt/eff
ui/start_game/colosseum_bt BT
ui/start_game/colosseum_bt/stage_num UILabel
ui/start_game/colosseum_bt/cond_txt UILabel
ui/start_game/colosseum_bt/eff
ui/start_game/back_bt BT
ui/start_game/soul_ico
ui/start_game/soul_ico/text UILabel
ui/buy_soul Animation(playAutomatically=false,clips=home_buy_soul_show:0.3:+buy_soul_window@0;home_buy_soul_hide:0.3:-buy_soul_window@0.3)
ui/buy_soul/buy_soul_window !
ui/buy_soul/buy_soul_window/text UILabel
ui/buy_soul/buy_soul_window/buy_soul_close_bt BT
ui/buy_soul/buy_soul_window/soul_panel_container
ui/buy_soul/buy_soul_window/soul_panel_container/soul_panel1 BT
ui/buy_soul/buy_soul_window/soul_panel_container/soul_panel1/text UILabel
ui/buy_soul/buy_soul_window/soul_panel_container/soul_panel2 BT
ui/buy_soul/buy_soul_window/soul_panel_container/soul_panel2/text UILabel
ui/buy_soul/buy_soul_window/soul_panel_container/soul_panel3 BT
ui/buy_soul/buy_soul_window/soul_panel_container/soul_panel3/text UILabel
ui/loading !
ui/skill_tree HomeSkillTreeScript Animation(playAutomatically=false,clips=home_skilltree:1:+root@0:-../home@0.4:_OnSkillTreeStop@0.4:+../home@0.5:_OnSkillTreeComplete@0.9:-root@1)
ui/skill_tree/root Animation(playAutomatically=false,clips=home_skilltree_popup_show:0.3:+popup@0;home_skilltree_popup_hide:0.3:-popup@0.3) !
ui/skill_tree/root/soul_icon
ui/skill_tree/root/soul_icon/text UILabel
ui/skill_tree/root/soul_icon/soul_plus_bt BT
ui/skill_tree/root/select_skill_icon UISprite
ui/skill_tree/root/select_skill_icon/title_label UILabel TypewriterEffect
ui/skill_tree/root/apply_bt BT
ui/skill_tree/root/apply_bt/soul_icon UISprite
ui/skill_tree/root/apply_bt/soul_icon/Label UILabel
ui/skill_tree/root/apply_bt/Label UILabel
ui/skill_tree/root/popup !
ui/skill_tree/root/popup/container
ui/skill_tree/root/popup/container/title UILabel
ui/skill_tree/root/popup/container/grid
ui/skill_tree/root/popup/container/grid/ok_bt BT
ui/skill_tree/root/popup/container/grid/cancel_bt BT
ui/skill_tree/root/selected_skill_1 UISprite
ui/skill_tree/root/selected_skill_2 UISprite
ui/skill_tree/root/selected_skill_3 UISprite
ui/skill_tree/root/back_bt BT
ui/skill_tree/root/icons
ui/skill_tree/root/icons/line1
ui/skill_tree/root/icons/line1/active_line UIProgressBar
ui/skill_tree/root/icons/line1/item1
ui/skill_tree/root/icons/line1/item1/icon UISprite BT
ui/skill_tree/root/icons/line1/item1/back UISprite
ui/skill_tree/root/icons/line1/item1/selected UISprite
ui/skill_tree/root/icons/line1/item2
ui/skill_tree/root/icons/line1/item2/icon UISprite BT
ui/skill_tree/root/icons/line1/item2/back UISprite
ui/skill_tree/root/icons/line1/item2/selected UISprite
ui/skill_tree/root/icons/line1/item3
ui/skill_tree/root/icons/line1/item3/icon UISprite BT
ui/skill_tree/root/icons/line1/item3/back UISprite
ui/skill_tree/root/icons/line1/item3/selected UISprite
ui/skill_tree/root/icons/line2
ui/skill_tree/root/icons/line2/active_line UIProgressBar
ui/skill_tree/root/icons/line2/item1
ui/skill_tree/root/icons/line2/item1/icon UISprite BT
ui/skill_tree/root/icons/line2/item1/back UISprite
ui/skill_tree/root/icons/line2/item1/selected UISprite
ui/skill_tree/root/icons/line2/item2
ui/skill_tree/root/icons/line2/item2/icon UISprite BT
ui/skill_tree/root/icons/line2/item2/back UISprite
ui/skill_tree/root/icons/line2/item2/selected UISprite
ui/skill_tree/root/icons/line2/item3
ui/skill_tree/root/icons/line2/item3/icon UISprite BT
ui/skill_tree/root/icons/line2/item3/back UISprite
ui/skill_tree/root/icons/line2/item3/selected UISprite
ui/result
" + INVENTORY;

    /// <summary>
    /// battle_result on ui/result has StartSoulResult, BonusCheck and GoBackHome entries at 0.5, 1
    /// and 2.9, and its child levelup has its own StartLevelUp entry at 0.2. Here ui/result carries
    /// GameResultScript, whereas in HOME it is an empty parent. As in HOME, the text ends with a
    /// line break before INVENTORY is appended. INVENTORY begins directly with its first path,
    /// which would otherwise run onto the previous line.
    /// </summary>
    const string BATTLE = @"
ui GameBehaviourScript Animation(playAutomatically=false,clips=battle_msgbox_show:0.3:+msgbox@0;battle_msgbox_hide:0.3:-msgbox@0.3;battle_game_over:1)
ui/Camera Camera UICamera
ui/loading
ui/loading/stage_text UILabel
ui/loading/bar_back UISlider
ui/loading/bar_back/text UILabel
ui/battle TweenAlpha
ui/battle/hp_bar UISprite(width=200)
ui/battle/mp_bar UISprite(width=200)
ui/battle/enemy_hp
ui/battle/enemy_hp/bar UISlider
ui/battle/status UITable
ui/battle/status/atk_up
ui/battle/status/atk_up/num UILabel CountDownBehaviour
ui/battle/status/atk_down
ui/battle/status/atk_down/num UILabel CountDownBehaviour
ui/battle/status/def_up
ui/battle/status/def_up/num UILabel CountDownBehaviour
ui/battle/status/def_down
ui/battle/status/def_down/num UILabel CountDownBehaviour
ui/battle/status/soul_up
ui/battle/atk_ico_over UISprite
ui/battle/skill_ico1_over UISprite
ui/battle/skill_ico2_over UISprite
ui/battle/skill_ico3_over UISprite
ui/battle/skill_img1 UISprite
ui/battle/skill_img2 UISprite
ui/battle/skill_img3 UISprite
ui/battle/atk_bt BT
ui/battle/skill_bt1 BT
ui/battle/skill_bt2 BT
ui/battle/skill_bt3 BT
ui/battle/lv_text UILabel
ui/battle/soul_text UILabel
ui/battle/soul_bonus
ui/battle/analog_stick UISprite
ui/battle/analog_stick_back UISprite
ui/battle/wave_text UILabel TweenAlpha
ui/battle/ded_screen UISprite Animation
ui/battle/combo
ui/battle/combo/kill_combo Animation(playAutomatically=false,clips=battle_kill_combo:1) KillComboBehaviour
ui/battle/combo/kill_combo/num_text UILabel
ui/battle/combo/combo_bonus Animation(playAutomatically=false,clips=battle_combo_bonus:1)
ui/battle/combo/combo_bonus/num_text UILabel
ui/msgbox !
ui/msgbox/ok_bt BT
ui/msgbox/no_bt BT
ui/msgbox/text UILabel
ui/result GameResultScript Animation(clips=battle_result:3:Once:StartSoulResult@0.5:BonusCheck@1:GoBackHome@2.9) !
ui/result/levelup LevelUpScript Animation(clips=levelup:1:Once:StartLevelUp@0.2) !
ui/result/levelup/LevelUpText Animation(playAutomatically=false,clips=result_levelup_eff:0.3)
ui/result/levelup/bar_back UISlider
ui/result/levelup/bar_back/exp_text UILabel
ui/result/levelup/lv_circle
ui/result/levelup/lv_circle/Label UILabel
" + INVENTORY;

    // The found item against the worn one, in home's chest and in the battle result.
    const string INVENTORY = @"ui/result/inventory InventoryScript Animation(clips=inventory:2:Once:_OnInit@0.1:OnStop@0.5:_OnComplete@1.9) !
ui/result/inventory/equip_light
ui/result/inventory/equip_light/equip_title UILabel
ui/result/inventory/equip_light/equip UISprite
ui/result/inventory/bottom_bar
ui/result/inventory/bottom_bar/Particle_equip
ui/result/inventory/bottom_bar/Particle_drop
ui/result/inventory/bottom_bar/button_drop BT
ui/result/inventory/bottom_bar/button_equip BT
ui/result/inventory/status_table UITable
ui/result/inventory/status_table/status0
ui/result/inventory/status_table/status0/LabelTitle UILabel
ui/result/inventory/status_table/status0/LabelValue UILabel
ui/result/inventory/status_not_diff
ui/result/inventory/status_not_diff/status
ui/result/inventory/status_not_diff/status/LabelValue UILabel";

    /// <summary>
    /// Every map scene gets this same tree: three start points and a bottom point, each with an @
    /// triple written in the same form as the battle camera's.
    /// </summary>
    const string MAP = @"
map
map/start_points
map/start_points/p1 @0;0;0
map/start_points/p2 @6;0;0
map/start_points/p3 @-6;0;6
map/bottom_point @0;-20;0";

    /// <summary>
    /// Every space followed by BT is replaced, so " ok_bt BT" becomes " ok_bt UIButton
    /// BoxCollider". The match is case-sensitive and needs the leading space, so lowercase _bt path
    /// names are untouched, but any component name beginning with BT would be rewritten too. When
    /// name is null, the root keeps whatever name Host.Build gave it.
    /// </summary>
    static GameObject _Build(string layout, string name = null)
    {
        GameObject go = Host.Build(layout.Replace(" BT", " UIButton BoxCollider"));
        go.name = name ?? go.name;
        return go;
    }

    // Title, home, battle and each map scene that data/map.txt names.
    public static void Register()
    {
        SceneManager.Register("title", () =>
        {
            _Build(POPUP, "Popup Root");
            _Build(TITLE);
        });
        SceneManager.Register("home", () =>
        {
            // Home and battle each build their own camera object renamed Main Camera; only the
            // battle one carries an @ triple.
            _Build("cam Camera #MainCamera", "Main Camera");
            _Build(HOME);
            // A layout can also be a plain string with \n between lines; this builds world with a
            // player_pos child and no components.
            _Build("world\nworld/player_pos");
        });
        SceneManager.Register("battle", () =>
        {
            _Build("cam Camera #MainCamera @0;10;-10", "Main Camera");
            _Build(BATTLE);
        });
        // The map table is read during registration, so it must be loadable at that point.
        // Distinct registers each SceneName once even when several rows share it, and every map
        // scene builds the identical MAP layout.
        foreach (string map in Data.DataManager.LoadTable("map").Select(row => row["SceneName"]).Distinct())
        {
            SceneManager.Register(map, () => _Build(MAP));
        }
    }
}

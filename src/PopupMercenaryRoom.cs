/*
 * Shows the mercenary room: the selected unit's avatar, level, stats and upgrade price, plus a
 * four-card list of units. The selected unit lives in Globals.instance().firstMercenaryIndex. That
 * index is 1-based, while list children are 0-based. The avatar, the stats and the upgrade all
 * read that shared value rather than a local copy. Enabling the popup waits a frame, then redraws
 * the avatar, stats and list. Picking a card changes the index and redraws only the avatar and
 * stats, while an upgrade spends gold and redraws all three.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Spine;
using Spine.Unity;
using CodeStage.AntiCheat.ObscuredTypes;

using Random = UnityEngine.Random;

public class PopupMercenaryRoom : PopupBase
{
  /// <summary>
  /// Ten entries, one per level. An upgrade at level n charges entry n, the price the room shows, so
  /// going from level 2 to 3 costs 2000.
  /// </summary>
  public static ObscuredInt[] s_needGoldPerMerLevel = new ObscuredInt[]{
    0,1500,2000,2500,2500,3000,3000,3500,3500,4000
  };

  public SkeletonGraphic m_mercenaryAvatar;
  public SkeletonGraphic m_mercenaryShadow;
  public Button m_mercenarySelect;
  public Text m_mercenarySelectText;
  public Text m_mercenaryName;
  public Text m_mercenaryDescription;
  public Text m_mercenaryLevel;
  public Text m_mercenaryHp;
  public Text m_mercenaryAttack;
  public GameObject m_mercenaryBow;
  public Text m_mercenaryAttackBow;
  public Text m_mercenaryDefence;
  public Text m_mercenaryMagicDefence;
  public Text m_mercenaryNumOfMan;
  public Text m_mercenaryDuration;

  public DynamicScrollView m_mercenaryList;
  public TextMeshProUGUI m_txtMercenaryNeedGold;

  private int m_curMercenaryIndex = 1;
  /// <summary>
  /// Names of the avatar's animations other than idle, death and revive. The list is rebuilt
  /// whenever an avatar is loaded and is drawn from at random when the avatar is tapped.
  /// </summary>
  private List<string> m_listMercenaryMotion = new List<string>();
  
  private void Awake()
  {
  }

  public void OnEnable()
  {
    StartCoroutine( co_on_enable() );
  }
  
  /// <summary>
  /// Yields one frame first, so update_ui runs on the frame after the popup is enabled.
  /// </summary>
  private IEnumerator co_on_enable()
  {
    yield return null;

    update_ui();
  }
  
  public void OnDisable()
  {
  }

  /// <summary>
  /// Upgrades the selected unit (Globals.firstMercenaryIndex). Gold is only spent after the level cap, item lookup
  /// and gold checks all pass.
  /// </summary>
  public void on_btn_upgrade_mercenary()
  {
    int mercenaryIndex = Globals.instance().firstMercenaryIndex;
    UnitUserData userData = DataManager.instance().get_unit_user_data(mercenaryIndex, "Mercenary", true);
    // Level 10 is the cap. Stopping above 9 also keeps the cost lookup below at index 9 or lower.
    if( (int)userData.gLv > 9 )
    {
      //maxLV
      return;
    }

    // The unit needs a matching item record. An id of 0 or less means none was found, and nothing
    // is charged.
    _ItemInfo info = ItemInfoLoader.instance().find_item_by_id(userData.id, "Mercenary");

    if(info.id <= 0)
    {
      return;
    }
    
    int needGold = (int)(s_needGoldPerMerLevel[(int)userData.gLv]);
    // When gold is short, a confirm popup offers the gold shop through its OK callback, and the
    // upgrade stops without charging.
    if( (int)Globals.instance().curGold < needGold )
    {
      PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_gold"),gameObject,true,"moreGold",
      ()=>{
        PopupShop.on_btn_s_go_shop_gold();
      });
      return;
    }
    
    // gExp accumulates the total gold spent on this unit, and refresh_mercenary_list shows it as
    // the card count. For example, two upgrades from level 1 raise gExp by 1500 + 2000 = 3500.
    userData.gExp += needGold;
    userData.gLv = ((int)userData.gLv + 1);
    
    DataManager.instance().m_userData.m_dirty5 = true;
    DataManager.instance().save_etc();
    
    Globals.instance().curGold -= needGold;
    
    FacebookManager.instance().ReportSpentGolds("upgrade_mercenary", needGold);
    
    // Reset to 0 here. update_mercenary right after rewrites it with the next price, or leaves 0
    // once level 10 is reached.
    m_txtMercenaryNeedGold.text = "0";

    // Redraws the avatar, the stats and the whole card list, so the new level and gExp show
    // everywhere.
    update_mercenary();
    update_mercenary_info();
    refresh_mercenary_list();
  }

  /// <summary>
  /// Plays one randomly chosen motion once, then queues a looping idle on the same track with no
  /// delay, so the avatar returns to idle when the motion ends.
  /// </summary>
  public void on_btn_mercenary_clicked()
  {
    int motionIndex = UnityEngine.Random.Range(0, m_listMercenaryMotion.Count);
    m_mercenaryAvatar.AnimationState.SetAnimation(0, m_listMercenaryMotion[motionIndex], false);
    m_mercenaryAvatar.AnimationState.AddAnimation(0, "idle", true, 0f);
  }

  /// <summary>
  /// Handles a card tap, where _index is the card's 0-based child position. It moves the
  /// Image_Select highlight from the previously selected card to this one, then selects unit
  /// m_index + 1. For example, tapping the third card (index 2) selects unit 3.
  /// </summary>
  public void on_click_mercenary_list(int _index)
  {
    //NOTE : index
    //select
    //1. mark index 2. update_ui
    Transform tr = m_mercenaryList.m_scrollContent.transform.GetChild(_index);
    if(null == tr)
    {
      return;
    }
    
    ScrollViewItem item = tr.GetComponent<ScrollViewItem>();

    //old
    Transform oldTr = m_mercenaryList.m_scrollContent.transform.GetChild(Globals.instance().firstMercenaryIndex - 1);
    if(oldTr)
    {
      Transform oldTrSelect = oldTr.Find("Image_Select");
      if(oldTrSelect)
      {
        oldTrSelect.gameObject.SetActive(false);
      }
    }
    
    //new
    Transform newTrSelect = tr.Find("Image_Select");
    if(newTrSelect)
    {
      newTrSelect.gameObject.SetActive(true);
    }

    //motion
    m_listMercenaryMotion.Clear();
    ExposedList<Spine.Animation> listAnim = m_mercenaryAvatar.SkeletonData.Animations;
    for (int i = 0; i < listAnim.Count; i++)
    {
      Spine.Animation animation = listAnim.Items[i];
      if (animation.Name == "idle" || animation.Name == "death" || animation.Name == "revive")
      {
        continue;
      }
      m_listMercenaryMotion.Add(animation.Name);
    }

    update_ui(item.m_index + 1);
  }

  public void update_ui()
  {
    update_mercenary();
    update_mercenary_info();
    refresh_mercenary_list();
  }

  /// <summary>
  /// Changes the selection and redraws the avatar and stats, but not the card list; selecting the
  /// current unit does nothing. The index is capped at m_mercenaryLimit, so with a limit of 2 a
  /// request for unit 4 selects unit 2.
  /// </summary>
  void update_ui(int _index)
  {
    if(Globals.instance().firstMercenaryIndex == _index)
    {
      return;
    }

    Globals.instance().firstMercenaryIndex = _index;
    if( Globals.instance().m_mercenaryLimit < Globals.instance().firstMercenaryIndex)
    {
      Globals.instance().firstMercenaryIndex = Globals.instance().m_mercenaryLimit;
    }
    
    update_mercenary();
    update_mercenary_info();
  }

  /// <summary>
  /// Loads the selected unit's Spine avatar, then refreshes its motion list, the select button, the
  /// shadow, the labels and the next upgrade price.
  /// </summary>
  void update_mercenary()
  {
    int mercenaryIndex = Globals.instance().firstMercenaryIndex;
    
    UnitUserData userData = DataManager.instance().get_unit_user_data(mercenaryIndex, "Mercenary", false);

    m_mercenaryLevel.text = "Lv." + userData.gLv;
    // The asset key is D plus the index padded to two digits, so unit 3 gives D03.
    string key = string.Format("D{0:D2}", mercenaryIndex);

    m_mercenaryAvatar.skeletonDataAsset = BundleManager.instance().load_resource<SkeletonDataAsset>("sp_avatar", key, "/Warrior/");
    // Initialize(true) rebuilds the skeleton from the newly assigned asset, and the SkeletonData
    // read below comes from it.
    m_mercenaryAvatar.Initialize(true);
    
    //motion
    m_listMercenaryMotion.Clear();
    ExposedList<Spine.Animation> listAnim = m_mercenaryAvatar.SkeletonData.Animations;
    for (int i = 0; i < listAnim.Count; i++)
    {
      Spine.Animation animation = listAnim.Items[i];
      if (animation.Name == "idle" || animation.Name == "death" || animation.Name == "revive")
      {
        continue;
      }
      m_listMercenaryMotion.Add(animation.Name);
    }
    
    bool isSelected = (mercenaryIndex == Globals.instance().firstMercenaryIndex);
    
    m_mercenarySelect.enabled = !isSelected;
    if(isSelected)
    {
      m_mercenarySelectText.text = LocalTextLoader.instance().get_string("hero_selected");
      m_mercenaryShadow.initialSkinName = "W";
      m_mercenaryShadow.Skeleton.SetToSetupPose();
      m_mercenaryShadow.AnimationState.SetAnimation(0, "play", true);
    }
    else
    {
      m_mercenarySelectText.text = LocalTextLoader.instance().get_string("select_hero");
      m_mercenaryShadow.initialSkinName = "B";
      m_mercenaryShadow.Skeleton.SetToSetupPose();
      m_mercenaryShadow.AnimationState.SetAnimation(0, "idle", true);
    }
    
    m_mercenaryName.text = LocalTextLoader.instance().get_string("Mercenary" + mercenaryIndex + ".name");
    m_mercenaryDescription.text = LocalTextLoader.instance().get_string("Mercenary" + mercenaryIndex + ".desc");

    // At level 10 or above there is no next price, and index 10 would fall past the ten-entry
    // table, so 0 is shown.
    if( (int)userData.gLv >= 10 )
    {
      m_txtMercenaryNeedGold.text = "0";
    }
    else
    {
      // The n0 format adds group separators and no decimals, so 1500 shows as 1,500 in cultures
      // that use a comma.
      m_txtMercenaryNeedGold.text = s_needGoldPerMerLevel[(int)userData.gLv].ToString("n0");
    }
  }
  
  /// <summary>
  /// Builds the displayed stats from fighter data keyed mer plus the index, with growth for step
  /// gLv - 1. Level 1 therefore uses step 0, and a level of 0 is also clamped to step 0.
  /// </summary>
  void update_mercenary_info()
  {
    int index = Globals.instance().firstMercenaryIndex;

    UnitUserData userData = DataManager.instance().get_unit_user_data(index, "Mercenary", false);
    int merLevel = (int)userData.gLv-1;
    if(merLevel < 0)
    {
      merLevel = 0;
    }

    string key = "mer" + index;
    _Fighter data = FighterInfoLoader.instance().get_data(key);

    _UnitStat status = data.stat;
    // add_growth_data writes the growth for merLevel into status through the ref parameter, and
    // every figure below reads from it.
    data.add_growth_data(ref status,merLevel,1.0f);
    
    //hp
    int hp = 0;
    hp += (int)(status.fHp[0]);
    m_mercenaryHp.text = hp.ToString();

    //attack
    int merLevelIndex = 0;
    // Units that have fMapMax show the fMap range as their attack, and the others show the fAp
    // range.
    if(null != status.fMapMax)
    {
      merLevelIndex = merLevel;
      // The level step is clamped to the last entry, so step 9 on a five-entry array reads entry
      // 4.
      if(merLevelIndex >= status.fMap.Length)
      {
        merLevelIndex = status.fMap.Length-1;
      }
      int minDmg = (int)(status.fMap[merLevelIndex]);
      int maxDmg = (int)(status.fMapMax[merLevelIndex]);

      m_mercenaryAttack.text = minDmg.ToString() + "~" + maxDmg.ToString();
    }
    else
    {
      merLevelIndex = merLevel;
      if(merLevelIndex >= status.fMap.Length)
      {
        merLevelIndex = status.fMap.Length-1;
      }
      int minDmg = (int)(status.fAp[merLevelIndex]);
      int maxDmg = (int)(status.fApMax[merLevelIndex]);

      m_mercenaryAttack.text = minDmg.ToString() + "~" + maxDmg.ToString();
    }
    
    //attack(bow)
    if(data.info.arrSkills.Length > 1)
    {
      _AgentSkill agentInfo = data.info.arrSkills[1];
      if( agentInfo.weapon == "Bow" && agentInfo.funcs.ContainsKey(agentInfo.bullet) )
      {
        _FuncParam funcParam = agentInfo.funcs[agentInfo.bullet];

        int merAdd = 0;
        // The growth bonus comes from the ap growth array at the level step, capped at its last
        // entry.
        if(agentInfo.growth.ContainsKey("ap"))
        {
          int apIndex = agentInfo.growth["ap"].Length - 1;
          if(apIndex > merLevel)
          {
            apIndex = merLevel;
          }
          merAdd = (int)agentInfo.growth["ap"][apIndex];
        }
        
        // The minimum prefers the aap parameter and falls back to ap, and both ends add the growth
        // bonus. With ap "10", ap_max "15" and a bonus of 4, the text reads 14~19.
        int minBowAttack = 0;
        if(funcParam.param.ContainsKey("aap"))
        {
          minBowAttack = int.Parse(funcParam.param["aap"][0]) + merAdd;
        }
        else
        {
          minBowAttack = int.Parse(funcParam.param["ap"][0]) + merAdd;
        }
        int maxBowAttack = int.Parse(funcParam.param["ap_max"][0]) + merAdd;

        m_mercenaryAttackBow.text = minBowAttack.ToString() + "~" + maxBowAttack.ToString();
        
        m_mercenaryBow.SetActive(true);
      }
      else
      {
        m_mercenaryBow.SetActive(false);
      }
    }
    else
    {
      m_mercenaryBow.SetActive(false);
    }
    
    //defence
    int defence = 0;
    // Turns the defence stat into a reduction percentage, 100 - 10000 / (100 + dp). A dp of 25
    // gives 100 - 80 = 20, shown as 20%, and a dp of 0 shows 0%.
    defence += (int)( 100f - 10000f / (100f + status.fDp[0]) );
    m_mercenaryDefence.text = defence + "%";

    //magicDefence
    defence = 0;
    defence += (int)( 100f - 10000f / (100f + status.fMdp[0]) );
    m_mercenaryMagicDefence.text = defence + "%";

    //numOfMan
    int numOfMan = 0;
    numOfMan += (int)status.fSpeed[0];
  }

  /// <summary>
  /// Rebuilds the four unit cards, where child i stands for unit i + 1. A unit without an item
  /// record keeps its m_index but gets no card data, button or count.
  /// </summary>
  void refresh_mercenary_list()
  {
    m_mercenaryList.m_noOfItems = 4;
    m_mercenaryList.initialize_list(true);

    Transform content = m_mercenaryList.m_scrollContent.transform;
    for (int i = 0; i < content.childCount; i++ )
    {
      ScrollViewItem item = content.GetChild( i ).GetComponent<ScrollViewItem>();
      if(null == item)
      {
        continue;
      }
      
      int mercenaryIndex = i+1;
      
      item.m_index = i;
      
      UnitUserData userData = DataManager.instance().get_unit_user_data(mercenaryIndex, "Mercenary", true);

      _ItemInfo info = ItemInfoLoader.instance().find_item_by_id(userData.id, "Mercenary");
      if(info.id <= 0)
      {
        continue;
      }

      // update item card
      Transform trCard = item.transform.Find("Image_Card");
      if(null != trCard)
      {
        ItemCard itemCard = trCard.GetComponent<ItemCard>();
        if(itemCard)
        {
          itemCard.init(userData);
        }

        //update btn
        Button buttonCard = trCard.GetComponent<Button>();
        if(null != buttonCard)
        {
          // i is copied into a per-iteration local so each listener keeps its own card index. The
          // for loop's i is a single variable, so a lambda capturing it would see its final value.
          int index = i;
          // Listeners are cleared first so repeated refreshes don't stack handlers on the same
          // button.
          buttonCard.onClick.RemoveAllListeners();
          buttonCard.onClick.AddListener(
              ()=>{
                on_click_mercenary_list(index);
              }
          );
        }
      }

      item.m_count = userData.gExp;
    }
  }
}

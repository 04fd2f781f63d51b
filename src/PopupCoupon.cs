/*
 * Redeems typed coupon codes and grants their item rewards. Sixteen-character codes are posted to
 * a coupon server. The part of the reply after an OK prefix is looked up in m_coupon to pick a
 * package from the Coupon category. Eight-character codes are matched locally against
 * m_eventCoupon and use the ECoupon category. Both paths add the rewards, save user data, record
 * the code under a group key and wait until the reward popup closes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.Networking;

/// <summary>
/// group becomes the suffix of the key that records a redeemed code; index is the package position
/// in the item category.
/// </summary>
public class CouponGroupM
{
    public string @group;
    public int index { get; set; }
}

public class PopupCoupon : PopupBase
{
    private static PopupCoupon s_instance = null;

    public InputField m_text;
    public GameObject m_wait;
    public GameObject m_button;

    public Transform m_root;

    bool m_inputMode = true;
    Dictionary<string, CouponGroupM> m_coupon = null;

    public Dictionary<string, CouponGroupM> m_eventCoupon;

    bool m_bLoad;

    /// <summary>
    /// Maps server reply keys to groups and package positions. Reply "OK04" gives key "04", which
    /// is group C and the package at index 2 of the Coupon items.
    /// </summary>
    public PopupCoupon()
    {
        var dic = new Dictionary<string, CouponGroupM>();
        dic.Add("01", new CouponGroupM { group = "D", index = 3 });
        dic.Add("02", new CouponGroupM { group = "A", index = 0 });
        dic.Add("03", new CouponGroupM { group = "B", index = 1 });
        dic.Add("04", new CouponGroupM { group = "C", index = 2 });
        dic.Add("11", new CouponGroupM { group = "E", index = 4 });
        dic.Add("10", new CouponGroupM { group = "F", index = 5 });

        this.m_coupon = dic;
        // Event coupons start empty here; codes are matched in uppercase.
        this.m_eventCoupon = new Dictionary<string, CouponGroupM>();
    }

    public static PopupCoupon instance()
    {
        return s_instance;
    }

    void Awake()
    {
        // The last PopupCoupon to awake becomes the instance, and OnDestroy clears it.
        s_instance = this;
    }

    // Use this for initialization
    void Start()
    {
        this.m_inputMode = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (this.m_inputMode)
        {
            // While input is enabled, the OK button shows only for 8 or 16 characters, matching
            // the two paths in on_btn_ok.
            this.m_button.SetActive(this.m_text.text.Length == 16 || this.m_text.text.Length == 8);
        }
    }

    void OnEnable()
    {
        StartCoroutine(this.co_start());
    }

    IEnumerator co_start()
    {
        this.m_text.text = string.Empty;
        this.m_inputMode = true;
        this.m_wait.SetActive(false);
        this.m_button.SetActive(true);
        yield return null;
    }

    void OnDestroy()
    {
        s_instance = null;
    }

    public void on_btn_ok()
    {
        // Eight characters go to the local event check before the 16-character rule is applied.
        if (this.m_text.text.Length == 8)
        {
            this.StartCoroutine(this.co_check_event_coupon());
            return;
        }

        // Any other length under 16 shows the code-length message. Longer text is still sent to
        // the server.
        if (m_text.text == string.Empty || m_text.text.Length < 16)
        {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("coupon_code_16")
                , this.gameObject
                , false
                , "coupon16"
                , m_root);
            return;
        }

        this.StartCoroutine(this.co_check_coupon());
    }

    IEnumerator co_check_coupon()
    {
        // Locks input and the button and shows the wait indicator. Both the error exit and the
        // normal end reverse this.
        this.m_inputMode = false;
        this.m_button.SetActive(false);
        this.m_wait.SetActive(true);

        // Lets one frame pass so the wait indicator is drawn before the request starts.
        yield return null;

        WWWForm form = new WWWForm();
        form.AddField("coupon", this.m_text.text);

        UnityWebRequest awWWW = UnityWebRequest.Post("https://coupon-server.example:33364/GameData/CouponCheck.aspx", form);
        // The timeout is in seconds; a timed-out request reports isError and takes the error
        // branch.
        awWWW.timeout = 5;
        yield return awWWW.Send();

        if (awWWW.isError == true)
        {
            Debug.Log(awWWW.error);
            awWWW.Dispose();
            this.m_inputMode = true;
            this.m_button.SetActive(true);
            this.m_wait.SetActive(false);
            yield break;
        }

        Debug.Log(awWWW.downloadHandler.text);

        {
            string result = awWWW.downloadHandler.text;
            awWWW.Dispose();
            // Rewards are granted only for an OK reply whose remainder is a known key. An OK reply
            // with an unknown key shows nothing.
            if (result.Substring(0, 2) == "OK")
            {
                string key = result.Substring(2);
                if (m_coupon.ContainsKey(key))
                {
                    CouponGroupM cgm = m_coupon[key];

                    _ItemInfo oPkg = ItemInfoLoader.instance().m_items["Coupon"][cgm.index];
                    List<ItemUserData> reward = oPkg.get_reward();

                    DataManager.instance().m_userData.add_item(reward);
                    DataManager.instance().save_etc();

                    // Records the code under Coupon_ plus the group, for example Coupon_C.
                    DataManager.instance().m_userData.m_coupon["Coupon_" + cgm.group] = this.m_text.text;
                    DataManager.instance().save_etc_data4(true);

                    string title = LocalTextLoader.instance().get_string("ui_reward");
                    string desc = string.Empty;
                    // Each reward is formatted with ui_reward_desc and followed by a comma and
                    // line break, except the last.
                    for (int i = 0; i < reward.Count; ++i)
                    {
                        int cnt = (int)reward[i].cnt;
                        string strName = LocalTextLoader.instance().get_item_name(reward[i].id.ToString(), reward[i].type);
                        if (i == reward.Count - 1)
                        {
                            desc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), strName, cnt);
                        }
                        else
                        {
                            desc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), strName, cnt) + ",\n";
                        }
                    }
                    desc = string.Format(LocalTextLoader.instance().get_string("ui_first7day_received"), desc);
                    PopupManager.instance().on_add_popup("popupItemInfo");
                    PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(title, desc, oPkg.strPicFile, m_root, false);
                    // Waits frame by frame while the reward popup is on top, so the input is
                    // cleared only after it closes.
                    while( (PopupManager.instance().curPopup && PopupManager.instance().curPopup.name == "popupItemInfo"))
                        yield return null;

                    m_text.text = string.Empty;
                }
            }
            else if (result.Substring(0, 3) == "ERR")
            {
                PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("not_match_coupon"), gameObject, false, "notMatchCoupon", m_root);
            }
        }

        this.m_inputMode = true;
        this.m_button.SetActive(true);
        this.m_wait.SetActive(false);
    }

    public void on_btn_cancel()
    {
    }

    IEnumerator co_check_event_coupon()
    {
        string inputCode = m_text.text.ToUpper();

        if (m_eventCoupon.ContainsKey(inputCode))
        {
            // A group already recorded for this user gets the not-matching message, so each event
            // group is redeemed once.
            if (DataManager.instance().m_userData.m_coupon.ContainsKey("ECoupon_" + m_eventCoupon[inputCode].group))
            {
                PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("not_match_coupon"), gameObject, false, "notMatchCoupon", m_root);
            }
            else
            {
                CouponGroupM cgm = m_eventCoupon[inputCode];

                _ItemInfo oPkg = ItemInfoLoader.instance().m_items["ECoupon"][cgm.index];
                List<ItemUserData> reward = oPkg.get_reward();

                DataManager.instance().m_userData.add_item(reward);
                DataManager.instance().save_etc();

                // The code is saved as typed, not in uppercase.
                DataManager.instance().m_userData.m_coupon["ECoupon_" + cgm.group] = this.m_text.text;
                DataManager.instance().save_etc_data4(true);

                string title = LocalTextLoader.instance().get_string("ui_reward");
                string desc = string.Empty;
                for (int i = 0; i < reward.Count; ++i)
                {
                    int cnt = (int)reward[i].cnt;
                    string strName = LocalTextLoader.instance().get_item_name(reward[i].id.ToString(), reward[i].type);
                    if (i == reward.Count - 1)
                    {
                        desc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), strName, cnt);
                    }
                    else
                    {
                        desc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), strName, cnt) + ",\n";
                    }
                }
                desc = string.Format(LocalTextLoader.instance().get_string("ui_first7day_received"), desc);
                PopupManager.instance().on_add_popup("popupItemInfo");
                PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(title, desc, oPkg.strPicFile, m_root, false);
                while ((PopupManager.instance().curPopup && PopupManager.instance().curPopup.name == "popupItemInfo"))
                    yield return null;
            }
        }
        else
        {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("not_match_coupon"), gameObject, false, "notMatchCoupon", m_root);
        }

        yield return null;

        // The input is cleared after every outcome of the event check.
        m_text.text = string.Empty;
    }
}

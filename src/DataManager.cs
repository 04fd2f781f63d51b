/*
 * Keeps a player's save data in memory, writes it as encrypted files under the app's persistent
 * data folder, and copies it to and from a cloud store. Start either seeds a new install or loads
 * the existing files. A plain userData.dat holds the secure record, and its secureKey is mixed
 * into the passphrase of every other local file, so that record must be read first and written
 * whenever the key changes. Each other file has two slots, chosen by PlayerPrefs flags that are
 * flipped on each checked save. The cloud copy uses its own alternating A/B sets, with version
 * markers written before and after each set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Lives on a single GameObject created on demand by instance(). Other code reads and edits the
/// three data objects, then calls save, save_etc or one of the per-file savers.
/// </summary>
public class DataManager : StaticObject
{
    /// <summary>
    /// Set in OnDestroy so that instance() stops handing out or recreating the object during
    /// shutdown.
    /// </summary>
    private static bool s_appIsQuitting = false;
    /// <summary>
    /// The one live component; a second one only appears if this reference is cleared and
    /// instance() is called again.
    /// </summary>
    private static DataManager s_instance;
    /// <summary>
    /// Stamped into m_secureData.version on every save_user_data; load rewrites all files when a
    /// loaded record carries a different number.
    /// </summary>
    public static int SL_VERSION = 1;

    [HideInInspector]
    public bool m_isLoaded = false;
    [HideInInspector]
    public bool m_isNeedLoad = false;
    [HideInInspector]
    public RandomDewdney m_rand = new RandomDewdney();

    [HideInInspector]
    public UserSecureData m_secureData = new UserSecureData();
    [HideInInspector]
    public UserBaseData m_baseData = new UserBaseData();
    [HideInInspector]
    public UserData m_userData = new UserData();

    /// <summary>
    /// True while co_save_cloud_data runs; clearing it from outside ends each wait loop early.
    /// </summary>
    public bool isSaveCloudData = false;
    /// <summary>
    /// Reset at the start of either cloud coroutine and set only when one reaches its end, so
    /// callers can poll it once the matching busy flag drops.
    /// </summary>
    public bool isCloudSuccess = false;
    /// <summary>
    /// True while co_load_cloud_data runs; it also drops to false when a blob is missing, without
    /// isCloudSuccess being set.
    /// </summary>
    public bool isLoadCloudData = false;

    /// <summary>
    /// Returns the shared component, creating a GameObject that carries it on first use.
    /// </summary>
    public static DataManager instance()
    {
        // Returns null after OnDestroy, so callers during shutdown must handle a null result.
        if (s_appIsQuitting)
            return null;

        if (null == s_instance)
        {
            GameObject go = new GameObject();
            go.name = "DataManager";
            s_instance = go.AddComponent(typeof(DataManager)) as DataManager;
        }
        return s_instance;
    }

    private void Awake()
    {
        _Awake();
    }

    // Use this for initialization
    void Start()
    {
        // Marks the data as not ready while the branch below runs, and empties the user
        // collections so a new install starts from nothing.
        m_isLoaded = false;
        m_userData.clear();

        bool isNewInstall = false;

        // Only the secure record is read here; its secureKey decides whether this is a new
        // install, because a record that never loaded keeps the default value.
        load_user_data();
        if (0 == m_secureData.secureKey)
        {
            isNewInstall = true;
        }

        if (isNewInstall)
        {
            // Wiping PlayerPrefs resets every slot flag, so both the S and E flags read 0 and the
            // first saves land in the unprefixed files.
            PlayerPrefs.DeleteAll();

            ObscuredPrefs.SetInt("versionDate", 20180520);

            // Seeds Unity's generator from the clock; the tick count is cast to int, so only its
            // low bits remain.
            UnityEngine.Random.InitState((int)System.DateTime.Now.Ticks);
            // Unity's int Range excludes the upper bound, so randomS falls in 1001 to 65534,
            // randomM in 1001 to 32766 and randomK in 1001 to 65534.
            m_secureData.randomS = (ObscuredInt)UnityEngine.Random.Range(1001, 65535);
            m_secureData.randomM = (ObscuredUInt)(uint)UnityEngine.Random.Range(1001, 32767);
            m_secureData.randomK = (ObscuredUInt)(uint)UnityEngine.Random.Range(1001, 65535);
            // The seeds are stored in m_secureData as well, so the record holds the inputs behind
            // the secureKey drawn next.
            m_rand.init(instance().m_secureData.randomS, instance().m_secureData.randomM, instance().m_secureData.randomK, 1000000);
            // The secureKey adds one to the first draw and becomes part of every local file
            // passphrase; changing it after files exist leaves the old files unreadable by load.
            m_secureData.secureKey = (ObscuredInt)((int)m_rand.rand() + 1);

            // A default Guid string is 36 characters long. Substring(20) keeps the last 16
            // characters, and Substring(0, 20) keeps the first 20, so name2 followed by name
            // rebuilds the whole Guid.
            string str = Guid.NewGuid().ToString();
            m_secureData.name = (ObscuredString)(str.Substring(20));
            m_secureData.name2 = (ObscuredString)(str.Substring(0, 20));

            // Starting roster: one Hero with id 1, Hon units with ids 1 through 26, and one
            // Mercenary, plus a single item added below.
            m_userData.add_unit(new UnitUserData(1, "Hero", 0));
            m_userData.add_unit(new UnitUserData(1, "Hon", 0));
            m_userData.add_unit(new UnitUserData(2, "Hon", 0));
            m_userData.add_unit(new UnitUserData(3, "Hon", 0));
            m_userData.add_unit(new UnitUserData(4, "Hon", 0));
            m_userData.add_unit(new UnitUserData(5, "Hon", 0));
            m_userData.add_unit(new UnitUserData(6, "Hon", 0));
            m_userData.add_unit(new UnitUserData(7, "Hon", 0));
            m_userData.add_unit(new UnitUserData(8, "Hon", 0));
            m_userData.add_unit(new UnitUserData(9, "Hon", 0));
            m_userData.add_unit(new UnitUserData(10, "Hon", 0));
            m_userData.add_unit(new UnitUserData(11, "Hon", 0));
            m_userData.add_unit(new UnitUserData(12, "Hon", 0));
            m_userData.add_unit(new UnitUserData(13, "Hon", 0));
            m_userData.add_unit(new UnitUserData(14, "Hon", 0));
            m_userData.add_unit(new UnitUserData(15, "Hon", 0));
            m_userData.add_unit(new UnitUserData(16, "Hon", 0));
            m_userData.add_unit(new UnitUserData(17, "Hon", 0));
            m_userData.add_unit(new UnitUserData(18, "Hon", 0));
            m_userData.add_unit(new UnitUserData(19, "Hon", 0));
            m_userData.add_unit(new UnitUserData(20, "Hon", 0));
            m_userData.add_unit(new UnitUserData(21, "Hon", 0));
            m_userData.add_unit(new UnitUserData(22, "Hon", 0));
            m_userData.add_unit(new UnitUserData(23, "Hon", 0));
            m_userData.add_unit(new UnitUserData(24, "Hon", 0));
            m_userData.add_unit(new UnitUserData(25, "Hon", 0));
            m_userData.add_unit(new UnitUserData(26, "Hon", 0));

            m_userData.add_unit(new UnitUserData(1, "Mercenary", 0, 1));

            m_userData.add_item(new ItemUserData(13, "HonPiece", 1, 0));

            // Flushes the marker written above before the data files are created.
            ObscuredPrefs.Save();
            
            Globals.instance().init_data();
            // Saves with the check off, so no slot flag is flipped and every file is written to
            // the unprefixed slot that the cleared flags point to.
            save(false);
            m_isLoaded = true;
        }
        else
        {
            // Reads the secure record again, then every slot file selected by the E flags.
            load();

            // Globals holds the live values the rest of the game reads, so each loaded field is
            // pushed into it; on_load_data_from_cloud repeats the same list.
            Globals.instance().Set_curGold((int)m_baseData.gold);
            Globals.instance().Set_curGems((int)m_baseData.gem);
            Globals.instance().Set_curStar((int)m_baseData.star);
            Globals.instance().Set_curTrophy((int)m_baseData.trophy);
            Globals.instance().Set_curTrophyOpenCount((int)m_baseData.trophyOpen);
            Globals.instance().Set_soundOn(m_baseData.soundOn);
            Globals.instance().Set_musicOn(m_baseData.musicOn);
            Globals.instance().Set_tutorialStep(m_baseData.tutorialStep);
            Globals.instance().Set_firstHeroIndex(m_baseData.firstHero);
            Globals.instance().Set_secondHeroIndex(m_baseData.secondHero);
            Globals.instance().Set_firstPetIndex(m_baseData.firstPet);
            Globals.instance().Set_firstHonIndex(m_baseData.firstHon);
            Globals.instance().Set_secondHonIndex(m_baseData.secondHon);
            Globals.instance().Set_thirdHonIndex(m_baseData.thirdHon);
            Globals.instance().Set_firstMercenaryIndex(m_baseData.firstMercenary);
        }
    }

    /// <summary>
    /// Any later instance() call returns null instead of building a new object during teardown.
    /// </summary>
    void OnDestroy()
    {
        s_appIsQuitting = true;
    }

    void OnApplicationQuit()
    {
    }

    void OnApplicationPause(bool pause)
    {
    }

    /// <summary>
    /// Records stars for stage _id, where the cleared-stage list is indexed by _id - 1, so stage
    /// ids must start at 1 and be cleared in order.
    /// </summary>
    public void clear_stage(int _id, int _star, bool _save = true)
    {
        // Skips any stage more than one past the end. With 3 cleared stages, _id 5 is ignored (4 <
        // 5), _id 4 is appended, and _id 2 updates index 1.
        if (m_userData.m_listClearedStage.Count + 1 < _id)
            return;

        if (m_userData.m_listClearedStage.Count < _id)
        {
            // Appending keeps the rule that index i holds stage i + 1.
            m_userData.m_listClearedStage.Add(new _DataIC(_id, _star));

            if (_save)
            {
                // Only the cleared-stage file is written; pass _save false to batch several
                // changes and save later.
                save_etc_data2();
            }
            return;
        }

        // A stage that is already cleared has its entry read, its cnt set to the new star count
        // and the entry stored back at the same index; this replaces the old count rather than
        // keeping the higher one.
        _DataIC di = m_userData.m_listClearedStage[_id - 1];
        di.cnt = _star;
        m_userData.m_listClearedStage[_id - 1] = di;

        if (_save)
        {
            save_etc_data2();
        }
    }

    public void connect_to_server()
    {
    }

    public void send_chat(string _message)
    {
    }

    public void disconnect()
    {
    }

    /// <summary>
    /// Full local load. The order matters, because every other reader builds its passphrase from
    /// the secureKey that load_user_data brings in.
    /// </summary>
    public void load()
    {
        // If userData.dat is missing or cannot be read, the current secure record stays in place
        // and the later files are decrypted with its key.
        load_user_data();

        load_user_data1();
        load_etc_data1();
        load_etc_data2();
        load_etc_data3();
        load_etc_data4();
        load_etc_data5();
        load_etc_data6();

        // A record saved under a different SL_VERSION triggers a full checked save, which restamps
        // the version and moves every file to the other slot.
        if (m_secureData.version != SL_VERSION)
            save();

        m_isLoaded = true;
        m_isNeedLoad = false;
    }

    /// <summary>
    /// Reads the unencrypted secure record with BinaryFormatter; with no file, m_secureData is left
    /// as it was.
    /// </summary>
    public void load_user_data()
    {
        string filePath = Application.persistentDataPath + "/userData.dat";

        if (!File.Exists(filePath))
            return;

        BinaryFormatter formatter = new BinaryFormatter();
        // A file that does not read back counts as none: the start seeds a new install.
        using (FileStream f = File.Open(Application.persistentDataPath + "/userData.dat", FileMode.Open))
        {
            try { m_secureData = (UserSecureData)formatter.Deserialize(f); }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Selects the slot named by the EuserData1 flag, which is the last slot a save finished
    /// writing, then decrypts and deserializes the base data.
    /// </summary>
    public void load_user_data1()
    {
        // A flag of 1 means the B-prefixed file; any other value, including a missing key, means
        // the plain file.
        ObscuredInt bin = PlayerPrefs.GetInt("EuserData1", 0);
        string file = "/userData1.dat";
        if (1 == bin)
            file = "/BuserData1.dat";

        string filePath = Application.persistentDataPath + file;

        // With no file, m_baseData keeps whatever it already held instead of being reset.
        if (!File.Exists(filePath))
            return;

        FileStream f = File.Open(filePath, FileMode.Open);

        byte[] buff = new byte[f.Length];
        f.Read(buff, 0, (int)f.Length);

        if (buff.Length > 0)
        {
            // The passphrase joins fixed text to the secureKey, so it only matches files written
            // under the same key. Its tag must stay identical to the one in save_user_data1.
            byte[] ba = Helper.Decrypt(buff, "WDD^^.1" + m_secureData.secureKey + "Hello~!");

            if (ba != null && ba.Length > 0)
            {
                // An empty file, a failed decrypt or a null result all leave a fresh UserBaseData
                // rather than null.
                m_baseData = Helper.Deserialize<UserBaseData>(ba);

                if (null == m_baseData)
                    m_baseData = new UserBaseData();
            }
            else
                m_baseData = new UserBaseData();
        }
        else
            m_baseData = new UserBaseData();

        f.Close();
    }

    /// <summary>
    /// Loads the item dictionary from the slot named by EuserEtcData1. It follows the same pattern
    /// as load_user_data1, with its own flag, files and passphrase tag.
    /// </summary>
    public void load_etc_data1()
    {
        ObscuredInt bin = PlayerPrefs.GetInt("EuserEtcData1", 0);
        string file = "/userEtcData1.dat";
        if (1 == bin)
            file = "/BuserEtcData1.dat";

        string filePath = Application.persistentDataPath + file;

        if (!File.Exists(filePath))
            return;

        FileStream f = File.Open(filePath, FileMode.Open);

        byte[] buff = new byte[f.Length];
        f.Read(buff, 0, (int)f.Length);

        if (buff.Length > 0)
        {
            // The passphrase tag here is one higher than the file number, and the same offset
            // holds for every etc file; it must match save_etc_data1.
            byte[] ba = Helper.Decrypt(buff, "WDD^^.2" + m_secureData.secureKey + "Hello~!");

            if (ba != null && ba.Length > 0)
            {
                m_userData.m_itemUserData = Helper.Deserialize<Dictionary<string, List<ItemUserData>>>(ba);

                if (null == m_userData.m_itemUserData)
                    m_userData.m_itemUserData = new Dictionary<string, List<ItemUserData>>();
            }
            else
                m_userData.m_itemUserData = new Dictionary<string, List<ItemUserData>>();
        }
        else
            m_userData.m_itemUserData = new Dictionary<string, List<ItemUserData>>();

        f.Close();
    }

    /// <summary>
    /// Loads the cleared-stage list that clear_stage indexes by stage id, from the slot named by
    /// EuserEtcData2.
    /// </summary>
    public void load_etc_data2()
    {
        ObscuredInt bin = PlayerPrefs.GetInt("EuserEtcData2", 0);
        string file = "/userEtcData2.dat";
        if (1 == bin)
            file = "/BuserEtcData2.dat";

        string filePath = Application.persistentDataPath + file;

        if (!File.Exists(filePath))
            return;

        FileStream f = File.Open(filePath, FileMode.Open);

        byte[] buff = new byte[f.Length];
        f.Read(buff, 0, (int)f.Length);

        if (buff.Length > 0)
        {
            byte[] ba = Helper.Decrypt(buff, "WDD^^.3" + m_secureData.secureKey + "Hello~!");

            if (ba != null && ba.Length > 0)
            {
                m_userData.m_listClearedStage = Helper.Deserialize<List<_DataIC>>(ba);

                if (null == m_userData.m_listClearedStage)
                    m_userData.m_listClearedStage = new List<_DataIC>();
            }
            else
                m_userData.m_listClearedStage = new List<_DataIC>();
        }
        else
            m_userData.m_listClearedStage = new List<_DataIC>();

        f.Close();
    }

    /// <summary>
    /// Loads the m_seure string dictionary from the slot named by EuserEtcData3, falling back to an
    /// empty dictionary on empty or unreadable data.
    /// </summary>
    public void load_etc_data3()
    {
        ObscuredInt bin = PlayerPrefs.GetInt("EuserEtcData3", 0);
        string file = "/userEtcData3.dat";
        if (1 == bin)
            file = "/BuserEtcData3.dat";

        string filePath = Application.persistentDataPath + file;

        if (!File.Exists(filePath))
            return;

        FileStream f = File.Open(filePath, FileMode.Open);

        byte[] buff = new byte[f.Length];
        f.Read(buff, 0, (int)f.Length);

        if (buff.Length > 0)
        {
            byte[] ba = Helper.Decrypt(buff, "WDD^^.4" + m_secureData.secureKey + "Hello~!");

            if (ba != null && ba.Length > 0)
            {
                m_userData.m_seure = Helper.Deserialize<Dictionary<string, ObscuredString>>(ba);

                if (null == m_userData.m_seure)
                    m_userData.m_seure = new Dictionary<string, ObscuredString>();
            }
            else
                m_userData.m_seure = new Dictionary<string, ObscuredString>();
        }
        else
            m_userData.m_seure = new Dictionary<string, ObscuredString>();

        f.Close();
    }

    /// <summary>
    /// Loads the coupon dictionary from the slot named by EuserEtcData4, falling back to an empty
    /// dictionary in the same cases.
    /// </summary>
    public void load_etc_data4()
    {
        ObscuredInt bin = PlayerPrefs.GetInt("EuserEtcData4", 0);
        string file = "/userEtcData4.dat";
        if (1 == bin)
            file = "/BuserEtcData4.dat";

        string filePath = Application.persistentDataPath + file;

        if (!File.Exists(filePath))
            return;

        FileStream f = File.Open(filePath, FileMode.Open);

        byte[] buff = new byte[f.Length];
        f.Read(buff, 0, (int)f.Length);

        if (buff.Length > 0)
        {
            byte[] ba = Helper.Decrypt(buff, "WDD^^.5" + m_secureData.secureKey + "Hello~!");

            if (ba != null && ba.Length > 0)
            {
                m_userData.m_coupon = Helper.Deserialize<Dictionary<string, ObscuredString>>(ba);

                if (null == m_userData.m_coupon)
                    m_userData.m_coupon = new Dictionary<string, ObscuredString>();
            }
            else
                m_userData.m_coupon = new Dictionary<string, ObscuredString>();
        }
        else
            m_userData.m_coupon = new Dictionary<string, ObscuredString>();

        f.Close();
    }

    /// <summary>
    /// Loads the units dictionary, which holds the starting roster on a new install, from the slot
    /// named by EuserEtcData5.
    /// </summary>
    public void load_etc_data5()
    {
        ObscuredInt bin = PlayerPrefs.GetInt("EuserEtcData5", 0);
        string file = "/userEtcData5.dat";
        if (1 == bin)
            file = "/BuserEtcData5.dat";

        string filePath = Application.persistentDataPath + file;

        if (!File.Exists(filePath))
            return;

        FileStream f = File.Open(filePath, FileMode.Open);

        byte[] buff = new byte[f.Length];
        f.Read(buff, 0, (int)f.Length);

        if (buff.Length > 0)
        {
            byte[] ba = Helper.Decrypt(buff, "WDD^^.6" + m_secureData.secureKey + "Hello~!");

            if (ba != null && ba.Length > 0)
            {
                m_userData.m_units = Helper.Deserialize<Dictionary<string, List<UnitUserData>>>(ba);

                if (null == m_userData.m_units)
                    m_userData.m_units = new Dictionary<string, List<UnitUserData>>();
            }
            else
                m_userData.m_units = new Dictionary<string, List<UnitUserData>>();
        }
        else
            m_userData.m_units = new Dictionary<string, List<UnitUserData>>();

        f.Close();
    }

    /// <summary>
    /// Loads the upgrade list from the slot named by EuserEtcData6, falling back to an empty list.
    /// </summary>
    public void load_etc_data6()
    {
        ObscuredInt bin = PlayerPrefs.GetInt("EuserEtcData6", 0);
        string file = "/userEtcData6.dat";
        if (1 == bin)
            file = "/BuserEtcData6.dat";

        string filePath = Application.persistentDataPath + file;

        if (!File.Exists(filePath))
            return;

        FileStream f = File.Open(filePath, FileMode.Open);

        byte[] buff = new byte[f.Length];
        f.Read(buff, 0, (int)f.Length);

        if (buff.Length > 0)
        {
            byte[] ba = Helper.Decrypt(buff, "WDD^^.7" + m_secureData.secureKey + "Hello~!");

            if (ba != null && ba.Length > 0)
            {
                m_userData.m_upgrades = Helper.Deserialize<List<UpgradeUserData>>(ba);

                if (null == m_userData.m_upgrades)
                    m_userData.m_upgrades = new List<UpgradeUserData>();
            }
            else
                m_userData.m_upgrades = new List<UpgradeUserData>();
        }
        else
            m_userData.m_upgrades = new List<UpgradeUserData>();

        f.Close();
    }

    /// <summary>
    /// Writes every local file. The secure record goes first so that the secureKey and the version
    /// stamp on disk match the passphrase used for the rest. With _check true, each data file moves
    /// to its other slot.
    /// </summary>
    public void save(bool _check = true)
    {
        save_user_data();

        save_user_data1(_check);
        save_etc_data1(_check);
        save_etc_data2(_check);
        save_etc_data3(_check);
        save_etc_data4(_check);
        save_etc_data5(_check);
        save_etc_data6(_check);

        Debug.Log(">>> data saved succssfully.");
    }

    /// <summary>
    /// Writes only the collections flagged dirty, each with a checked save, so unchanged files keep
    /// their slot.
    /// </summary>
    public void save_etc()
    {
        if (m_userData.m_dirty1)
            save_etc_data1();
        if (m_userData.m_dirty2)
            save_etc_data2();
        if (m_userData.m_dirty3)
            save_etc_data3();
        if (m_userData.m_dirty4)
            save_etc_data4();
        if (m_userData.m_dirty5)
            save_etc_data5();
        if (m_userData.m_dirty6)
            save_etc_data6();
    }

    /// <summary>
    /// File.Create overwrites userData.dat in place; unlike the data files, this record has only
    /// one slot.
    /// </summary>
    public void save_user_data()
    {
        BinaryFormatter f = new BinaryFormatter();
        FileStream file = File.Create(Application.persistentDataPath + "/userData.dat");

        // The version is stamped just before serializing, so the record on disk always carries the
        // current SL_VERSION.
        m_secureData.version = (ObscuredInt)SL_VERSION;

        f.Serialize(file, m_secureData);
        file.Close();
    }

    /// <summary>
    /// Two-slot write. The S flag records the slot about to be written and the E flag records the
    /// slot fully written, so a mismatch on the next save shows that the previous one stopped
    /// between the two.
    /// </summary>
    public void save_user_data1(bool _check = true)
    {
        int bin = PlayerPrefs.GetInt("EuserData1", 0);
        // Without the check the file is overwritten in whichever slot E already names, and neither
        // flag changes.
        if (_check)
        {
            ObscuredInt ts = PlayerPrefs.GetInt("SuserData1", 0);
            // Example: S=1 and E=0 means the last save set S but never reached the final E update,
            // so the failure is reported with the S value.
            if (ts != bin)
            {
                FacebookManager.instance().ReportSaveFail("userData1", ts);
            }

            // Flips to the other slot, so the file that load currently reads stays untouched until
            // the new one is written.
            if (0 == bin)
                bin = 1;
            else
                bin = 0;

            // S is flushed before the file is created, so an interruption after this point is
            // detectable.
            PlayerPrefs.SetInt("SuserData1", bin);
            PlayerPrefs.Save();
        }

        string file = "/userData1.dat";

        if (1 == bin)
            file = "/BuserData1.dat";

        // The data is serialized, then encrypted under the secureKey passphrase, and the buffer is
        // written whole.
        FileStream f = File.Create(Application.persistentDataPath + file);
        byte[] buff = Helper.Encrypt(Helper.SerializeToByteArray(m_baseData), "WDD^^.1" + m_secureData.secureKey + "Hello~!");
        f.Write(buff, 0, buff.Length);

        f.Close();

        // Only now does load switch to the new slot, and S and E agree again.
        PlayerPrefs.SetInt("EuserData1", bin);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Same two-slot write as save_user_data1, for the item dictionary, under the SuserEtcData1 and
    /// EuserEtcData1 flags.
    /// </summary>
    public void save_etc_data1(bool _check = true)
    {
        // The dirty flag is cleared before any file work, so save_etc will not pick this group
        // again until it is marked dirty once more.
        m_userData.m_dirty1 = false;

        ObscuredInt bin = PlayerPrefs.GetInt("EuserEtcData1", 0);

        if (_check)
        {
            ObscuredInt ts = PlayerPrefs.GetInt("SuserEtcData1", 0);
            if (ts != bin)
            {
                FacebookManager.instance().ReportSaveFail("userEtcData1", ts);
            }

            if (0 == bin)
                bin = 1;
            else
                bin = 0;

            PlayerPrefs.SetInt("SuserEtcData1", bin);
            PlayerPrefs.Save();
        }

        string file = "/userEtcData1.dat";
        if (1 == bin)
            file = "/BuserEtcData1.dat";

        FileStream f = File.Create(Application.persistentDataPath + file);
        byte[] buff = Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_itemUserData), "WDD^^.2" + m_secureData.secureKey + "Hello~!");
        f.Write(buff, 0, buff.Length);

        f.Close();

        PlayerPrefs.SetInt("EuserEtcData1", bin);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Two-slot write of the cleared-stage list; clear_stage calls it directly after each change
    /// when _save is true.
    /// </summary>
    public void save_etc_data2(bool _check = true)
    {
        m_userData.m_dirty2 = false;

        ObscuredInt bin = PlayerPrefs.GetInt("EuserEtcData2", 0);

        if (_check)
        {
            ObscuredInt ts = PlayerPrefs.GetInt("SuserEtcData2", 0);
            if (ts != bin)
            {
                FacebookManager.instance().ReportSaveFail("userEtcData2", ts);
            }

            if (0 == bin)
                bin = 1;
            else
                bin = 0;

            PlayerPrefs.SetInt("SuserEtcData2", bin);
            PlayerPrefs.Save();
        }

        string file = "/userEtcData2.dat";
        if (1 == bin)
            file = "/BuserEtcData2.dat";

        FileStream f = File.Create(Application.persistentDataPath + file);
        byte[] buff = Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_listClearedStage), "WDD^^.3" + m_secureData.secureKey + "Hello~!");
        f.Write(buff, 0, buff.Length);

        f.Close();

        PlayerPrefs.SetInt("EuserEtcData2", bin);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Two-slot write of the m_seure dictionary under the SuserEtcData3 and EuserEtcData3 flags.
    /// </summary>
    public void save_etc_data3(bool _check = true)
    {
        m_userData.m_dirty3 = false;

        ObscuredInt bin = PlayerPrefs.GetInt("EuserEtcData3", 0);

        if (_check)
        {
            ObscuredInt ts = PlayerPrefs.GetInt("SuserEtcData3", 0);
            if (ts != bin)
            {
                FacebookManager.instance().ReportSaveFail("userEtcData3", ts);
            }

            if (0 == bin)
                bin = 1;
            else
                bin = 0;

            PlayerPrefs.SetInt("SuserEtcData3", bin);
            PlayerPrefs.Save();
        }

        string file = "/userEtcData3.dat";
        if (1 == bin)
            file = "/BuserEtcData3.dat";

        FileStream f = File.Create(Application.persistentDataPath + file);
        byte[] buff = Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_seure), "WDD^^.4" + m_secureData.secureKey + "Hello~!");
        f.Write(buff, 0, buff.Length);

        f.Close();

        PlayerPrefs.SetInt("EuserEtcData3", bin);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Two-slot write of the coupon dictionary under the SuserEtcData4 and EuserEtcData4 flags.
    /// </summary>
    public void save_etc_data4(bool _check = true)
    {
        m_userData.m_dirty4 = false;

        ObscuredInt bin = PlayerPrefs.GetInt("EuserEtcData4", 0);

        if (_check)
        {
            ObscuredInt ts = PlayerPrefs.GetInt("SuserEtcData4", 0);
            if (ts != bin)
            {
                FacebookManager.instance().ReportSaveFail("userEtcData4", ts);
            }

            if (0 == bin)
                bin = 1;
            else
                bin = 0;

            PlayerPrefs.SetInt("SuserEtcData4", bin);
            PlayerPrefs.Save();
        }

        string file = "/userEtcData4.dat";
        if (1 == bin)
            file = "/BuserEtcData4.dat";

        FileStream f = File.Create(Application.persistentDataPath + file);
        byte[] buff = Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_coupon), "WDD^^.5" + m_secureData.secureKey + "Hello~!");
        f.Write(buff, 0, buff.Length);

        f.Close();

        PlayerPrefs.SetInt("EuserEtcData4", bin);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Two-slot write of the units dictionary under the SuserEtcData5 and EuserEtcData5 flags.
    /// </summary>
    public void save_etc_data5(bool _check = true)
    {
        m_userData.m_dirty5 = false;

        ObscuredInt bin = PlayerPrefs.GetInt("EuserEtcData5", 0);

        if (_check)
        {
            ObscuredInt ts = PlayerPrefs.GetInt("SuserEtcData5", 0);
            if (ts != bin)
            {
                FacebookManager.instance().ReportSaveFail("userEtcData5", ts);
            }

            if (0 == bin)
                bin = 1;
            else
                bin = 0;

            PlayerPrefs.SetInt("SuserEtcData5", bin);
            PlayerPrefs.Save();
        }

        string file = "/userEtcData5.dat";
        if (1 == bin)
            file = "/BuserEtcData5.dat";

        FileStream f = File.Create(Application.persistentDataPath + file);
        byte[] buff = Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_units), "WDD^^.6" + m_secureData.secureKey + "Hello~!");
        f.Write(buff, 0, buff.Length);

        f.Close();

        PlayerPrefs.SetInt("EuserEtcData5", bin);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Two-slot write of the upgrade list under the SuserEtcData6 and EuserEtcData6 flags.
    /// </summary>
    public void save_etc_data6(bool _check = true)
    {
        m_userData.m_dirty6 = false;

        ObscuredInt bin = PlayerPrefs.GetInt("EuserEtcData6", 0);

        if (_check)
        {
            ObscuredInt ts = PlayerPrefs.GetInt("SuserEtcData6", 0);
            if (ts != bin)
            {
                FacebookManager.instance().ReportSaveFail("userEtcData6", ts);
            }

            if (0 == bin)
                bin = 1;
            else
                bin = 0;

            PlayerPrefs.SetInt("SuserEtcData6", bin);
            PlayerPrefs.Save();
        }

        string file = "/userEtcData6.dat";
        if (1 == bin)
            file = "/BuserEtcData6.dat";

        FileStream f = File.Create(Application.persistentDataPath + file);
        byte[] buff = Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_upgrades), "WDD^^.7" + m_secureData.secureKey + "Hello~!");
        f.Write(buff, 0, buff.Length);

        f.Close();

        PlayerPrefs.SetInt("EuserEtcData6", bin);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Starts the cloud upload as a coroutine on this component; poll isSaveCloudData and
    /// isCloudSuccess for the outcome.
    /// </summary>
    public void save_to_cloud()
    {
        StartCoroutine(co_save_cloud_data());
    }

    /// <summary>
    /// Uploads one full set of eight blobs, written between a start marker (dataVersionS) and an
    /// end marker (dataVersionE), alternating between an unprefixed set and a B-prefixed set.
    /// </summary>
    IEnumerator co_save_cloud_data()
    {
        isSaveCloudData = true;
        isCloudSuccess = false;

        byte[] byteVersionE = null;
        // The end marker of the previous upload decides which set to overwrite, so the last
        // complete set is never the one being replaced.
        GpgsCloud.instance().Load("dataVersionE", (byte[] data) =>
        {
            byteVersionE = data;
        });
        // GpgsCloud runs one request at a time; each wait ends when it goes idle or when
        // isSaveCloudData is cleared elsewhere.
        while (GpgsCloud.instance().Working && isSaveCloudData)
        {
            yield return null;
        }
        string ver = "0";
        string prefix = string.Empty;
        // If no end marker exists yet, ver stays at 0 and the unprefixed set is used.
        bool isSaveE = (null != byteVersionE && byteVersionE.Length > 0);
        if (isSaveE)
        {
            SaveDataVersion v = Helper.Deserialize<SaveDataVersion>(byteVersionE);
            // Example: a previous end marker of 0 sends this upload to the B set with ver 1; an
            // end marker of 1 sends it back to the unprefixed set with ver 0.
            if (v.start == "0")
            {
                ver = "1";
                prefix = "B";
                Debug.Log("versionE == 0");
            }
        }
        Debug.Log("prefix=" + prefix + ", ver=" + ver);
        // The start marker is written before any blob, so a reader that finds start and end
        // markers differing knows this upload never finished.
        SaveDataVersion version = new SaveDataVersion(ver, System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        _CloudSaveData dataVersion = new _CloudSaveData("dataVersionS", Helper.SerializeToByteArray(version));
        GpgsCloud.instance().Save(ref dataVersion);
        while (GpgsCloud.instance().Working && isSaveCloudData)
        {
            yield return null;
        }

        // The secure record is uploaded without encryption, because a restoring device has to read
        // the secureKey before it can rebuild its local files.
        _CloudSaveData datas = new _CloudSaveData(prefix + "userDatas", Helper.SerializeToByteArray(m_secureData));
        GpgsCloud.instance().Save(ref datas);
        while (GpgsCloud.instance().Working && isSaveCloudData)
        {
            yield return null;
        }

        // Cloud blobs use passphrases built from Globals.prefsKey2 instead of the local secureKey,
        // so they stay readable on another install. Each tag must match its on_load_*_from_cloud
        // reader.
        _CloudSaveData datab = new _CloudSaveData(prefix + "userData", Helper.Encrypt(Helper.SerializeToByteArray(m_baseData), "1Win~!" + Globals.instance().prefsKey2 + ".Native()"));
        GpgsCloud.instance().Save(ref datab);
        while (GpgsCloud.instance().Working && isSaveCloudData)
        {
            yield return null;
        }

        _CloudSaveData data1 = new _CloudSaveData(prefix + "userData1", Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_itemUserData), "2Win~!" + Globals.instance().prefsKey2 + ".Native()"));
        GpgsCloud.instance().Save(ref data1);
        while (GpgsCloud.instance().Working && isSaveCloudData)
        {
            yield return null;
        }

        _CloudSaveData data2 = new _CloudSaveData(prefix + "userData2", Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_listClearedStage), "3Win~!" + Globals.instance().prefsKey2 + ".Native()"));
        GpgsCloud.instance().Save(ref data2);
        while (GpgsCloud.instance().Working && isSaveCloudData)
        {
            yield return null;
        }

        _CloudSaveData data3 = new _CloudSaveData(prefix + "userData3", Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_seure), "4Win~!" + Globals.instance().prefsKey2 + ".Native()"));
        GpgsCloud.instance().Save(ref data3);
        while (GpgsCloud.instance().Working && isSaveCloudData)
        {
            yield return null;
        }

        _CloudSaveData data4 = new _CloudSaveData(prefix + "userData4", Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_coupon), "5Win~!" + Globals.instance().prefsKey2 + ".Native()"));
        GpgsCloud.instance().Save(ref data4);
        while (GpgsCloud.instance().Working && isSaveCloudData)
        {
            yield return null;
        }

        _CloudSaveData data5 = new _CloudSaveData(prefix + "userData5", Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_units), "6Win~!" + Globals.instance().prefsKey2 + ".Native()"));
        GpgsCloud.instance().Save(ref data5);
        while (GpgsCloud.instance().Working && isSaveCloudData)
        {
            yield return null;
        }

        _CloudSaveData data6 = new _CloudSaveData(prefix + "userData6", Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_upgrades), "7Win~!" + Globals.instance().prefsKey2 + ".Native()"));
        GpgsCloud.instance().Save(ref data6);
        while (GpgsCloud.instance().Working && isSaveCloudData)
        {
            yield return null;
        }

        // The end marker repeats ver and is written last, so only a set that was uploaded in full
        // is named by it.
        version.init(ver, System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        dataVersion = new _CloudSaveData("dataVersionE", Helper.SerializeToByteArray(version));
        GpgsCloud.instance().Save(ref dataVersion);
        while (GpgsCloud.instance().Working && isSaveCloudData)
        {
            yield return null;
        }

        // Success is set only when every step has been passed.
        isCloudSuccess = true;
        isSaveCloudData = false;
    }

    /// <summary>
    /// Starts the cloud restore as a coroutine; poll isLoadCloudData and isCloudSuccess for the
    /// outcome.
    /// </summary>
    public void load_from_cloud()
    {
        StartCoroutine(co_load_cloud_data());
    }

    /// <summary>
    /// Reads both version markers, picks the set named by the end marker, fetches all eight blobs,
    /// and only applies them when every one is present. It then resaves locally and refreshes the
    /// text and lobby UI.
    /// </summary>
    IEnumerator co_load_cloud_data()
    {
        isLoadCloudData = true;
        isCloudSuccess = false;

        // check saved version
        byte[] dataVersionS = null;
        GpgsCloud.instance().Load("dataVersionS", (byte[] data) =>
        {
            dataVersionS = data;
        });
        while (GpgsCloud.instance().Working && isLoadCloudData)
        {
            yield return null;
        }

        // Clearing isLoadCloudData during either marker fetch cancels the restore before any data
        // is touched.
        if (!isLoadCloudData)
        {
            yield break;
        }

        byte[] dataVersionE = null;
        GpgsCloud.instance().Load("dataVersionE", (byte[] data) =>
        {
            dataVersionE = data;
        });
        while (GpgsCloud.instance().Working && isLoadCloudData)
        {
            yield return null;
        }

        if (!isLoadCloudData)
        {
            yield break;
        }

        // An empty or missing marker counts as absent.
        bool isSaveS = (null != dataVersionS && dataVersionS.Length > 0);
        bool isSaveE = (null != dataVersionE && dataVersionE.Length > 0);

        if (isSaveS && isSaveE)
        {
            SaveDataVersion vs = Helper.Deserialize<SaveDataVersion>(dataVersionS);
            SaveDataVersion ve = Helper.Deserialize<SaveDataVersion>(dataVersionE);

            // Differing markers show that the last upload stopped partway. This is reported, and
            // the restore still follows the end marker, which names the last complete set.
            if (vs.start != ve.start)
            {
                FacebookManager.instance().ReportSaveFailCloud("google_both", (string)m_secureData.name);
                Debug.Log("versionS != versionE");
            }
        }
        else if (isSaveS || isSaveE)
        {
            // Only one marker present is also reported, and the restore goes on with the end
            // marker if that is the one found.
            FacebookManager.instance().ReportSaveFailCloud("google_one", (string)m_secureData.name);
            Debug.Log("isSaveS || isSaveE");
        }

        string prefix = string.Empty;
        // With no end marker, or any value other than 1, the unprefixed set is read; this matches
        // how co_save_cloud_data picks its prefix.
        if (isSaveE)
        {
            SaveDataVersion v = Helper.Deserialize<SaveDataVersion>(dataVersionE);
            if (v.start == "1")
            {
                prefix = "B";
                Debug.Log("versionE == 1");
            }
        }
        Debug.Log("prefix=" + prefix);

        // Each blob is fetched in turn, and an empty or missing one stops the restore with
        // isCloudSuccess still false.
        byte[] userDatas = null;
        GpgsCloud.instance().Load(prefix + "userDatas", (byte[] data) =>
        {
            userDatas = data;
        });
        while (GpgsCloud.instance().Working && isLoadCloudData)
        {
            yield return null;
        }

        if (null == userDatas || 0 == userDatas.Length)
        {
            isLoadCloudData = false;
            yield break;
        }

        byte[] userData = null;
        GpgsCloud.instance().Load(prefix + "userData", (byte[] data) =>
        {
            userData = data;
        });
        while (GpgsCloud.instance().Working && isLoadCloudData)
        {
            yield return null;
        }

        if (null == userData || 0 == userData.Length)
        {
            isLoadCloudData = false;
            yield break;
        }

        byte[] userData1 = null;
        GpgsCloud.instance().Load(prefix + "userData1", (byte[] data) =>
        {
            userData1 = data;
        });
        while (GpgsCloud.instance().Working && isLoadCloudData)
        {
            yield return null;
        }

        if (null == userData1 || 0 == userData1.Length)
        {
            isLoadCloudData = false;
            yield break;
        }

        byte[] userData2 = null;
        GpgsCloud.instance().Load(prefix + "userData2", (byte[] data) =>
        {
            userData2 = data;
        });
        while (GpgsCloud.instance().Working && isLoadCloudData)
        {
            yield return null;
        }

        if (null == userData2 || 0 == userData2.Length)
        {
            isLoadCloudData = false;
            yield break;
        }

        byte[] userData3 = null;
        GpgsCloud.instance().Load(prefix + "userData3", (byte[] data) =>
        {
            userData3 = data;
        });
        while (GpgsCloud.instance().Working && isLoadCloudData)
        {
            yield return null;
        }

        if (null == userData3 || 0 == userData3.Length)
        {
            isLoadCloudData = false;
            yield break;
        }

        byte[] userData4 = null;
        GpgsCloud.instance().Load(prefix + "userData4", (byte[] data) =>
        {
            userData4 = data;
        });
        while (GpgsCloud.instance().Working && isLoadCloudData)
        {
            yield return null;
        }

        if (null == userData4 || 0 == userData4.Length)
        {
            isLoadCloudData = false;
            yield break;
        }

        byte[] userData5 = null;
        GpgsCloud.instance().Load(prefix + "userData5", (byte[] data) =>
        {
            userData5 = data;
        });
        while (GpgsCloud.instance().Working && isLoadCloudData)
        {
            yield return null;
        }

        if (null == userData5 || 0 == userData5.Length)
        {
            isLoadCloudData = false;
            yield break;
        }

        byte[] userData6 = null;
        GpgsCloud.instance().Load(prefix + "userData6", (byte[] data) =>
        {
            userData6 = data;
        });
        while (GpgsCloud.instance().Working && isLoadCloudData)
        {
            yield return null;
        }

        if (null == userData6 || 0 == userData6.Length)
        {
            isLoadCloudData = false;
            yield break;
        }

        // Applying happens only after all eight blobs have arrived. The secure record goes first,
        // since the save below encrypts the local files with its secureKey.
        on_load_datas_from_cloud(userDatas);
        on_load_data_from_cloud(userData);
        on_load_data1_from_cloud(userData1);
        on_load_data2_from_cloud(userData2);
        on_load_data3_from_cloud(userData3);
        on_load_data4_from_cloud(userData4);
        on_load_data5_from_cloud(userData5);
        on_load_data6_from_cloud(userData6);

        yield return null;

        // A checked save writes the restored data and secureKey to disk and moves every data file
        // to its other slot.
        instance().save();

        // The language is taken from Globals after the restore, and a frame passes before the text
        // components refresh.
        LocalTextLoader.instance().set_language((SystemLanguage)Globals.instance().selectedLanguage);
        yield return null;

        // Every TranslateText in the scene and the lobby scene redraw with the restored values.
        TranslateText[] texts = FindObjectsOfType<TranslateText>();
        for (int i = 0; i < texts.Length; ++i)
        {
            texts[i].update_ui();
        }
        SceneLobby.instance().update_ui();

        isCloudSuccess = true;
        isLoadCloudData = false;
    }

    /// <summary>
    /// Replaces the secure record with the uploaded one, which carries its secureKey. A null array
    /// changes nothing, and a null result falls back to a fresh record.
    /// </summary>
    public void on_load_datas_from_cloud(byte[] byteArray)
    {
        Debug.Log("on_load_datas_from_cloud");

        if (null == byteArray)
            return;

        Debug.Log("data=" + byteArray.Length);

        if (byteArray.Length > 0)
        {
            m_secureData = Helper.Deserialize<UserSecureData>(byteArray);
        }

        if (null == m_secureData)
        {
            m_secureData = new UserSecureData();
        }
    }

    /// <summary>
    /// Decrypts and deserializes the base data, replacing a null result with a fresh object, then
    /// pushes the same fields into Globals that Start pushes after a local load.
    /// </summary>
    public void on_load_data_from_cloud(byte[] byteArray)
    {
        Debug.Log("on_load_data_from_cloud");

        if (null == byteArray)
            return;

        Debug.Log("data=" + byteArray.Length);

        if (byteArray.Length > 0)
        {
            // The passphrase tag must match the one co_save_cloud_data uses for the userData blob.
            m_baseData = Helper.Deserialize<UserBaseData>(Helper.Decrypt(byteArray, "1Win~!" + Globals.instance().prefsKey2 + ".Native()"));
        }

        if (null == m_baseData)
            m_baseData = new UserBaseData();

        Globals.instance().Set_curGold((int)m_baseData.gold);
        Globals.instance().Set_curGems((int)m_baseData.gem);
        Globals.instance().Set_curStar((int)m_baseData.star);
        Globals.instance().Set_curTrophy((int)m_baseData.trophy);
        Globals.instance().Set_curTrophyOpenCount((int)m_baseData.trophyOpen);
        Globals.instance().Set_soundOn(m_baseData.soundOn);
        Globals.instance().Set_musicOn(m_baseData.musicOn);
        Globals.instance().Set_tutorialStep(m_baseData.tutorialStep);
        Globals.instance().Set_firstHeroIndex(m_baseData.firstHero);
        Globals.instance().Set_secondHeroIndex(m_baseData.secondHero);
        Globals.instance().Set_firstPetIndex(m_baseData.firstPet);
        Globals.instance().Set_firstHonIndex(m_baseData.firstHon);
        Globals.instance().Set_secondHonIndex(m_baseData.secondHon);
        Globals.instance().Set_thirdHonIndex(m_baseData.thirdHon);
        Globals.instance().Set_firstMercenaryIndex(m_baseData.firstMercenary);
    }

    /// <summary>
    /// Restores the item dictionary from its cloud blob; a null array leaves the current one, and a
    /// null result becomes empty.
    /// </summary>
    public void on_load_data1_from_cloud(byte[] byteArray)
    {
        Debug.Log("on_load_data1_from_cloud");
        if (null == byteArray)
            return;

        Debug.Log("data=" + byteArray.Length);

        if (byteArray.Length > 0)
        {
            m_userData.m_itemUserData = Helper.Deserialize<Dictionary<string, List<ItemUserData>>>(Helper.Decrypt(byteArray, "2Win~!" + Globals.instance().prefsKey2 + ".Native()"));
        }

        if (null == m_userData.m_itemUserData)
            m_userData.m_itemUserData = new Dictionary<string, List<ItemUserData>>();
    }

    /// <summary>
    /// Restores the cleared-stage list that clear_stage indexes by stage id, falling back to an
    /// empty list.
    /// </summary>
    public void on_load_data2_from_cloud(byte[] byteArray)
    {
        Debug.Log("on_load_data2_from_cloud");
        if (null == byteArray)
            return;

        Debug.Log("data=" + byteArray.Length);

        if (byteArray.Length > 0)
        {
            m_userData.m_listClearedStage = Helper.Deserialize<List<_DataIC>>(Helper.Decrypt(byteArray, "3Win~!" + Globals.instance().prefsKey2 + ".Native()"));
        }

        if (null == m_userData.m_listClearedStage)
            m_userData.m_listClearedStage = new List<_DataIC>();
    }

    /// <summary>
    /// Restores the m_seure dictionary from its cloud blob, falling back to an empty dictionary.
    /// </summary>
    public void on_load_data3_from_cloud(byte[] byteArray)
    {
        Debug.Log("on_load_data3_from_cloud");
        if (null == byteArray)
            return;

        Debug.Log("data=" + byteArray.Length);

        if (byteArray.Length > 0)
        {
            m_userData.m_seure = Helper.Deserialize<Dictionary<string, ObscuredString>>(Helper.Decrypt(byteArray, "4Win~!" + Globals.instance().prefsKey2 + ".Native()"));
        }

        if (null == m_userData.m_seure)
            m_userData.m_seure = new Dictionary<string, ObscuredString>();
    }

    /// <summary>
    /// Restores the coupon dictionary from its cloud blob, falling back to an empty dictionary.
    /// </summary>
    public void on_load_data4_from_cloud(byte[] byteArray)
    {
        Debug.Log("on_load_data4_from_cloud");
        if (null == byteArray)
            return;

        Debug.Log("data=" + byteArray.Length);

        if (byteArray.Length > 0)
        {
            m_userData.m_coupon = Helper.Deserialize<Dictionary<string, ObscuredString>>(Helper.Decrypt(byteArray, "5Win~!" + Globals.instance().prefsKey2 + ".Native()"));
        }

        if (null == m_userData.m_coupon)
            m_userData.m_coupon = new Dictionary<string, ObscuredString>();
    }

    /// <summary>
    /// Restores the units dictionary from its cloud blob, falling back to an empty dictionary.
    /// </summary>
    public void on_load_data5_from_cloud(byte[] byteArray)
    {
        Debug.Log("on_load_data5_from_cloud");
        if (null == byteArray)
            return;

        Debug.Log("data=" + byteArray.Length);

        if (byteArray.Length > 0)
        {
            m_userData.m_units = Helper.Deserialize<Dictionary<string, List<UnitUserData>>>(Helper.Decrypt(byteArray, "6Win~!" + Globals.instance().prefsKey2 + ".Native()"));
        }

        if (null == m_userData.m_units)
            m_userData.m_units = new Dictionary<string, List<UnitUserData>>();
    }

    /// <summary>
    /// Restores the upgrade list from its cloud blob, falling back to an empty list.
    /// </summary>
    public void on_load_data6_from_cloud(byte[] byteArray)
    {
        Debug.Log("on_load_data6_from_cloud");
        if (null == byteArray)
            return;

        Debug.Log("data=" + byteArray.Length);

        if (byteArray.Length > 0)
        {
            m_userData.m_upgrades = Helper.Deserialize<List<UpgradeUserData>>(Helper.Decrypt(byteArray, "7Win~!" + Globals.instance().prefsKey2 + ".Native()"));
        }

        if (null == m_userData.m_upgrades)
            m_userData.m_upgrades = new List<UpgradeUserData>();
    }

    /// <summary>
    /// Passes straight through to m_userData; changes made to the returned data reach disk only
    /// through a later save.
    /// </summary>
    public UnitUserData get_unit_user_data(int _id, string _type, bool _add = false)
    {
        return m_userData.get_unit_user_data(_id, _type, _add);
    }

    /// <summary>
    /// Passes through to m_userData's upgrade lookup by id and type.
    /// </summary>
    public UpgradeUserData get_upgrade_user_data(int _id, string _type)
    {
        return m_userData.get_upgrade_user_data(_id, _type);
    }

    /// <summary>
    /// Passes through to m_userData; nothing here marks a file dirty or saves it.
    /// </summary>
    public void add_upgrade_user_data(int _id, string _type, int _level)
    {
        m_userData.add_upgrade_user_data(_id, _type, _level);
    }

    /// <summary>
    /// Passes through to m_userData's item lookup, forwarding _add unchanged.
    /// </summary>
    public ItemUserData get_item_user_data(int _id, string _type, bool _add = false)
    {
        return m_userData.get_item_user_data(_id, _type, _add);
    }
}

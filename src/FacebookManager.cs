/*
 * Lazily created singleton component that exposes reporting calls for purchases, spent credits and
 * gold, used items, level progress, losses, infinite-mode waves and save failures. Each report
 * method and the pause handler have empty bodies, so calling them changes nothing.
 */
using UnityEngine;

public class FacebookManager : StaticObject
{
    private static bool s_appIsQuitting = false;
    private static FacebookManager s_instance;

    /// <summary>
    /// Returns null once OnDestroy has run; otherwise creates a GameObject named "FacebookManager"
    /// on the first call and reuses it.
    /// </summary>
    public static FacebookManager instance()
    {
        if(s_appIsQuitting)
        {
            return null;
        }

        if(null == s_instance)
        {
            GameObject obj = new GameObject();
            obj.name = "FacebookManager";
            s_instance = obj.AddComponent(typeof(FacebookManager)) as FacebookManager;
        }
        return s_instance;
    }

    void Awake()
    {
        _Awake();
    }
    
    void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
        }
    }

    /// <summary>
    /// Marks shutdown so instance() stops creating new objects.
    /// </summary>
    void OnDestroy()
    {
        s_appIsQuitting = true;
    }

    public void ReportPurchase(string packageName, float priceAmount, string priceCurrency)
    {
    }

    public void ReportSpentCredits(string storeItem, int numCredits)
    {
    }

    public void ReportSpentGolds(string storeItem, int numGold)
    {
    }

    public void ReportUsedItem(string usedItem, int count, string difficulty, int nLevel, int nWave)
    {
    }

    public void ReportAchievedLevel(string difficulty, int nLevel)
    {
    }
    public void ReportEnterLevel(string difficulty, int nLevel)
    {
    }

    public void ReportLose(string difficulty, int nLevel, int nWave)
    {
    }
    public void ReportLoseNextGo(string difficulty, int nLevel, int nWave, string _nextGo)
    {
    }

    public void ReportInfinityLastWave(string _mode, int nWave)
    {
    }

    public void ReportInfinityReward(string _mode, int nWave)
    {
    }
    
    public void ReportSaveFail(string file, int version)
    {
    }

    public void ReportSaveFailCloud(string file, string id)
    {
    }
}

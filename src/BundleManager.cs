/*
 * Provides a lazily created manager that loads assets from Resources by folder and name, and keeps
 * a stage folder for stage assets. load_stage only records that folder and sets m_isLoaded.
 * load_stage_resource and stage_resource then read from it, so load_stage must run before them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class BundleManager : StaticObject
{
    static bool s_appIsQuitting = false;
    static BundleManager s_instance;

    [HideInInspector] public bool m_isLoaded = false;

    //files
    string m_stageName = string.Empty;

    public static BundleManager instance()
    {
        // Once OnDestroy has set the flag, no new instance is created during shutdown and callers
        // get null.
        if (s_appIsQuitting == true)
        {
            return null;
        }
        
        if (null == s_instance)
        {
            GameObject obj = new GameObject();
            obj.name = "BundleManager";
            s_instance = obj.AddComponent(typeof(BundleManager)) as BundleManager;
        }

        return s_instance;
    }

    void Awake()
    {
        _Awake();

        // Clears Unity's downloaded-bundle cache at startup. CleanCache returns false while cached
        // content is in use.
        if (Caching.CleanCache())
        {
            Debug.Log("Successfully cleaned the cache.");
        }
        else
        {
            Debug.Log("Cache is being used.");
        }
    }

    void OnDestroy()
    {
        s_appIsQuitting = true;
    }

    public void init()
    {
    }

    public void load_scene(string _name)
    {
        m_isLoaded = true;
    }

    public void load_stage(string _name)
    {
        m_stageName = _name;
        m_isLoaded = true;
    }

    IEnumerator co_load_stage(string _name)
    {
        m_isLoaded = false;
        yield return null;

        m_isLoaded = true;
    }

    IEnumerator co_load_bundle(List<string> listLoad)
    {
        // Waits frame by frame until m_isLoaded is true.
        while (m_isLoaded == false)
        {
            yield return null;
        }

        m_isLoaded = false;

        m_isLoaded = true;
    }

    IEnumerator co_load_bundle(string _name)
    {
        yield return null;
    }

    /// <summary>
    /// Without _path the name is bundle/object. With it, _path is inserted as given and must supply
    /// its own separators: ("fx", "hit", "/sub/") gives "fx/sub/hit".
    /// </summary>
    public T load_resource<T>(string _bundle, string _object, string _path = null) where T : UnityEngine.Object
    {
        if (_path == null)
            return Resources.Load<T>(_bundle + "/" + _object);
        else
            return Resources.Load<T>(_bundle + _path + _object);
    }

    /// <summary>
    /// Resources.Load returns null for a missing asset, which Instantiate then rejects, so the
    /// asset must exist.
    /// </summary>
    public T instantiate_resource<T>(string _bundle, string _object, string _path = null) where T : UnityEngine.Object
    {
        if (_path == null)
            return Instantiate<T>(Resources.Load<T>(_bundle + "/" + _object));
        else
            return Instantiate<T>(Resources.Load<T>(_bundle + _path + _object));
    }

    /// <summary>
    /// With a stage folder of stage/stage1, the object x loads from stage/stage1/x.
    /// </summary>
    public T load_stage_resource<T>(string _object) where T : UnityEngine.Object
    {
        return Resources.Load<T>(m_stageName + "/" + _object);
    }

    public T stage_resource<T>(string _object) where T : UnityEngine.Object
    {
        return Instantiate<T>(Resources.Load<T>(m_stageName + "/" + _object));
    }
}

/*
 * Runs a cross-promotion popup built from a remote JSON list. The list is fetched once and kept in
 * static fields. On enable, the popup may close or stop based on the deny and rate entries,
 * downloads the frame images, picks random apps that pass the country filters and downloads their
 * icons. Downloads share m_loadCount and m_loadedCount: each one started adds to the first and
 * each one finished adds to the second, and a failure flag ends the wait early. The root is shown
 * only when every download has finished and the popup was not opened as a preload.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;

public class PopupMoreGame : PopupBase {

  public GameObject m_root;
  public RawImage m_rawBG;
  public RawImage[] m_rawShadow;
  public RawImage[] m_rawGotIt;
  public RawImage m_rawMore;
  public RawImage m_rawStart;
  public RawImage m_rawClose;

  public GameObject[] m_gotIt;
  public RawImage[] m_rawAppIcon;
	
  /// <summary>
  /// Package ids chosen for each icon slot, one per m_rawAppIcon entry, later read by on_open_app.
  /// </summary>
  private string[] m_appID;

  /// <summary>
  /// The parsed list is shared by all instances, and m_load marks it loaded so later openings skip
  /// the fetch.
  /// </summary>
  public static Dictionary<string, object> m_dicInfo = new Dictionary<string, object>();
  [HideInInspector]
  public bool		m_checkRate = false;
  public static bool m_load = false;

  private bool	m_isShowed = false;
  public bool isShowed{ get { return m_isShowed; } }
  private bool	m_working = false;
  public bool working{ get { return m_working; } }
  /// <summary>
  /// Set by any failed image download, which ends the wait loops in co_start.
  /// </summary>
  private bool m_loadFailured = false;
  private int m_loadCount = 0;
  private int m_loadedCount = 0;

  void Awake()
  {
    m_appID = new string[ m_rawAppIcon.Length ];
  }

  void OnEnable()
  {
    m_root.SetActive(false);
    m_working = true;
    m_isShowed = false;
    StartCoroutine( co_start() );
  }

  private bool m_preload = false;
  public bool preload{ get { return m_preload; } }
  /// <summary>
  /// Closing a normal showing also closes every popup through PopupManager, but a preload does not.
  /// The preload flag is reset here, so it lasts one enable cycle.
  /// </summary>
  void OnDisable()
  {
    if( !m_preload && PopupManager.instance() )
    {
      PopupManager.instance().on_close_all_popup();
    }
    m_working = false;
    m_preload = false;
  }

  IEnumerator co_start()
  {
    yield return null;

    if( !m_load )
    {
      string url = "http://cdn.example/new_morelist/hard/morelist.json";
      WWW www = new WWW( url );
      // The fetch is polled each frame against a 5-second budget counted down by Time.deltaTime.
      // On timeout or error the popup closes.
      float timer = 5.0f;
      bool failed = false;
      while( !www.isDone )
      {
        if( timer <= 0.0f )
        {
          failed = true;
          break;
        }
        timer -= Time.deltaTime;
        yield return null;
      }
      if( failed || !string.IsNullOrEmpty(www.error) )
      {
        Debug.Log( www.error );
        Invoke( "on_close_popup", 0.0f );
        www.Dispose();
        yield break;
      }
      m_dicInfo = MiniJSON.Json.Deserialize( www.text ) as Dictionary<string, object>;
      www.Dispose();
      www = null;
      if( m_dicInfo == null )
      {
        Invoke( "on_close_popup", 0.0f );
        yield break;
      }
      m_load = true;
    }

    // If DENY_APPID, split on '|', contains hdking, the popup closes before any download.
    string[] arrDeny = m_dicInfo["DENY_APPID"].ToString().Split( '|' );
    for( int i = 0; i < arrDeny.Length; ++i )
    {
      if( arrDeny[i] == "hdking" )
      {
        Invoke( "on_close_popup", 0.0f );
        yield break;
      }
    }

    // With the rate check on, RATE is a percent chance to continue. Random.Range(0, 100) yields 0
    // to 99, so RATE 30 continues on 0 to 29, 30 times in 100.
    if( m_checkRate )
    {
      int rate = int.Parse( m_dicInfo["RATE"].ToString() );
      if( Random.Range( 0, 100 ) >= rate )
      {
        Invoke( "on_stop_download", 0.0f );
        yield break;
      }
    }

    m_loadFailured = false;
    m_loadCount = 0;
    m_loadedCount = 0;

    string _url = m_dicInfo["BG_IMG_URL_ROW"].ToString();
    _url += ".png";
    // Each image URL is the JSON value with .png appended.
    StartCoroutine( co_download_file( _url, m_rawBG ) );

    _url = m_dicInfo["GOTIT_IMG_URL"].ToString();
    _url += ".png";
    StartCoroutine( co_download_file( _url, m_rawGotIt[0] ) );

    _url = m_dicInfo["ICONBACK_IMG_URL"].ToString();
    _url += ".png";
    StartCoroutine( co_download_file( _url, m_rawShadow[0] ) );

    _url = m_dicInfo["MORE_IMG_URL"].ToString();
    _url += ".png";
    StartCoroutine( co_download_file( _url, m_rawMore ) );

    _url = m_dicInfo["START_IMG_URL"].ToString();
    _url += ".png";
    StartCoroutine( co_download_file( _url, m_rawStart ) );

    _url = m_dicInfo["X_IMG_URL"].ToString();
    _url += ".png";
    StartCoroutine( co_download_file( _url, m_rawClose ) );

    // co_download_file raises m_loadCount before its first yield, and StartCoroutine runs it up to
    // that yield at once. All six downloads are therefore counted before this wait begins.
    while( m_loadCount != m_loadedCount && m_loadFailured == false )
    {
      yield return null;
    }

    // Equal counts mean every download ended. Unequal counts mean the failure flag ended the wait,
    // and the popup stops.
    if( m_loadCount != m_loadedCount )
    {
      Invoke( "on_stop_download", 0.0f );
      yield break;
    }

    // Shadow and GotIt slots after the first reuse the first downloaded texture.
    for( int i = 1; i < m_rawShadow.Length; ++i )
    {
      m_rawShadow[i].texture = m_rawShadow[0].texture;
      m_rawGotIt[i].texture = m_rawGotIt[0].texture;
    }

    m_loadCount = 0;
    m_loadedCount = 0;

    IList lApp = m_dicInfo["PACKAGE"] as IList;
    int nCount = lApp.Count;
    List<int> lPool = new List<int>();
    for(int i = 0; i < nCount; ++i )
    {
      lPool.Add( i );
    }

    // country falls back to empty when none is stored.
    string country = PlayerPrefs.GetString("country", "empty");
    for( int i = 0; i < m_rawAppIcon.Length; ++i )
    {
      // Each pick is removed from the pool, so no app is picked twice. A rejected pick retries the
      // same slot through i--. With the pool spent before every slot is filled, the popup stops.
      if( lPool.Count == 0 )
      {
        Invoke( "on_stop_download", 0.0f );
        yield break;
      }
      int nRand = Random.Range( 0, lPool.Count );
      int nIndex = lPool[nRand];

      IDictionary target = lApp[nIndex] as IDictionary;
      bool checkApp = false;
      // With no stored country, only apps whose allow and deny lists are both empty qualify.
      if( country == "empty" )
      {
        if( target[ "AOS_ALLOW_CONTRY_CODE" ].ToString() == string.Empty &&
            target[ "AOS_DENY_CONTRY_CODE" ].ToString() == string.Empty )
        {
          checkApp = true;
        }
      }
      else
      {
        // An empty allow list admits any country; otherwise the stored country must match a
        // lowercased entry. A deny match then overrides, so allow KR|JP with deny JP rejects jp.
        if( target[ "AOS_ALLOW_CONTRY_CODE" ].ToString() == string.Empty )
        {
          checkApp = true;
        }
        else
        {
          string[] allowCountry = target[ "AOS_ALLOW_CONTRY_CODE" ].ToString().Split( '|' );
          for( int cnt = 0; cnt < allowCountry.Length; ++cnt )
          {
            if( allowCountry[cnt].ToLower() == country )
            {
              checkApp = true;
              break;
            }
          }
        }

        if( target[ "AOS_DENY_CONTRY_CODE" ].ToString() != string.Empty )
        {
          string[] denyCountry = target[ "AOS_DENY_CONTRY_CODE" ].ToString().Split( '|' );
          for( int cnt = 0; cnt < denyCountry.Length; ++cnt )
          {
            if( denyCountry[cnt].ToLower() == country )
            {
              checkApp = false;
              break;
            }
          }
        }
      }
      
      if( checkApp )
      {
        m_appID[i] = (lApp[nIndex] as IDictionary)["AOS_PACKAGE"].ToString();
        // The GotIt mark shows when that app is already installed.
        m_gotIt[i].SetActive( Helper.IsAppInstalled(m_appID[i]) );

        string url = target["IMG_URL"].ToString();
        url += ".png";
        StartCoroutine( co_download_file( url, m_rawAppIcon[i], m_appID[i] ) );
      }
      else
      {
        i--;
      }
      lPool.RemoveAt( nRand );
    }

    while( m_loadCount != m_loadedCount && !m_loadFailured )
    {
      yield return null;
    }

    if( m_loadCount != m_loadedCount )
    {
      Invoke( "on_stop_download", 0.0f );
      yield break;
    }

    // A preload stops here with the images already written to the cache path, so a later normal
    // opening loads them from disk.
    if( m_preload )
    {
      Invoke( "on_stop_download", 0.0f );
      yield break;
    }

    m_root.SetActive( true );
    // The start button pulses between its scale and 1.03 every 0.35 s, looping back and forth
    // without end.
    m_rawStart.transform.DOScale(1.03f,0.35f).SetLoops(-1,DG.Tweening.LoopType.Yoyo);
    
    m_isShowed = true;
  }

  /// <summary>
  /// Counts the download before yielding. A cached file is loaded from disk and counted done at
  /// once; otherwise LoadImage fetches it and either counts it or sets the failure flag.
  /// </summary>
  IEnumerator co_download_file( string _url, RawImage _image, string _package = "" )
  {
    m_loadCount++;
    yield return null;
    string path = get_cache_path( _url );
    if( System.IO.File.Exists(path) )
    {
      m_loadedCount++;
      if( _image )
      {
        _image.texture = Helper.LoadPNG(path);
      }
    }
    else
    {
      StartCoroutine( LoadImage( _url, _package, _image ) );
    }
  }
  
  /// <summary>
  /// Stops every coroutine of this popup, pending downloads included, and hides it, which runs
  /// OnDisable.
  /// </summary>
  void on_stop_download()
  {
    StopAllCoroutines();
    gameObject.SetActive( false );
  }

  /// <summary>
  /// The cache file is named by the URL's last path segment, so a/b/icon.png maps to
  /// persistentDataPath/icon.png.
  /// </summary>
  private static string get_cache_path( string _url )
  {
    string strFileName = System.IO.Path.GetFileName( _url.Substring( _url.LastIndexOf('/') + 1 ) );
    return string.Format( "{0}/{1}", Application.persistentDataPath, strFileName );
  }

  public void on_btn_more_game()
  {
    Application.OpenURL( "http://play.google.com/store/apps/dev?id=DEVELOPER_ID" );
  }
  
  public void on_btn_start()
  {
    gameObject.SetActive( false );
  }

  public void on_open_app( int _index )
  {
    if( _index >= m_appID.Length )
    {
      return;
    }

    Application.OpenURL("market://details?id=" + m_appID[_index]);
  }

  /// <summary>
  /// Enabling starts co_start with the preload flag set, so images are fetched without showing the
  /// root.
  /// </summary>
  public void on_preload()
  {
    m_preload = true;
    gameObject.SetActive( true );
    m_root.SetActive( false );
  }

  /// <summary>
  /// Fetches one image against a 10-second budget. Errors, timeouts and empty responses set
  /// m_loadFailured. On success it writes the bytes to the cache path, sets the texture and counts
  /// the download done one frame later.
  /// </summary>
  IEnumerator LoadImage( string _url, string _package, RawImage _image )
  {
    WWW www = new WWW( _url );
    float timer = 10.0f;
    bool failed = false;
    while( !www.isDone )
    {
      if( timer <= 0.0f )
      {
        failed = true;
        break;
      }
      timer -= Time.deltaTime;
      yield return null;
    }

    if( failed || !string.IsNullOrEmpty(www.error) )
    {
      if( null != www.error )
      {
        Debug.Log( www.error );
      }
      www.Dispose();
      www = null;
      m_loadFailured = true;
      yield break;
    }
    if( 0 == www.size )
    {
      www.Dispose();
      www = null;
      m_loadFailured = true;
      yield break;
    }
    byte[] bytes = www.bytes;

    System.IO.File.WriteAllBytes( get_cache_path( _url ), bytes );
    
    if( _image )
    {
      _image.texture = www.texture;
    }
    www.Dispose();
    www = null;

    yield return null;
    m_loadedCount++;
  }
}

/*
 * Runs a cross-promotion list as a lazily created singleton component. setCrossKind stores the
 * screen, image extension and image size, turns downloading on and starts co_request, which asks a
 * remote server for promoted apps; a successful reply goes to setCrossCDNJson. That parser clears
 * the package-to-image map and, for each entry, either records an image already in
 * persistentDataPath or starts LoadImage to download it. The coroutines share m_loadingCount and
 * m_loadedCount, and isCrossOn turns true once every counted image is present. getCrossIndex and
 * nextCrossIndex step through the stored entries using an index saved in PlayerPrefs.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using System;
using System.IO;

public class CpManager : StaticObject
{
	/// <summary>
	/// Keys are package IDs and values are image paths relative to persistentDataPath, each
	/// starting with "/"; restored in Awake and written back to PlayerPrefs on every set_appInfo.
	/// </summary>
	public SaveDataTKV m_appInfo = new SaveDataTKV();

	/// <summary>
	/// Set in OnDestroy so instance() returns null during shutdown rather than creating a new
	/// object.
	/// </summary>
	private static bool s_appIsQuitting = false;
	private static CpManager s_instance;

	public string m_coutry;
	public string m_os;
	public string m_appID;
	public string m_screen;
	public string m_imgExt;
	public string m_imgSize;

	public bool isCrossPush;
	public bool isCrossOn;

	public int m_startIndex;
	public int m_playCount;

	private bool bDownLoadOn;

	/// <summary>
	/// Entries scheduled, counting cached images too; m_loadedCount counts images found or written,
	/// and equality of the two means every image is ready.
	/// </summary>
	private int m_loadingCount;
	private int m_loadedCount;
	/// <summary>
	/// Creates a GameObject carrying this component on the first call and returns the same one
	/// afterwards.
	/// </summary>
	public static CpManager instance()
	{
		if (s_appIsQuitting)
		{
			return null;
		}
		if (null == s_instance)
		{
			GameObject obj = new GameObject();
			obj.name = "CpManager";
			s_instance = obj.AddComponent(typeof(CpManager)) as CpManager;
		}
		return s_instance;
	}

	public string get_appInfo(string _key)
	{
		return m_appInfo.get_data(_key);
	}

	/// <summary>
	/// Rewrites the whole map to PlayerPrefs after each change, using the same two keys Awake
	/// reads, so the list survives a restart.
	/// </summary>
	public void set_appInfo(string _key, string _value)
	{
		m_appInfo.set_data(_key, _value);

		PlayerPrefs.SetString("cpInfo_k", m_appInfo.get_key_string());
		PlayerPrefs.SetString("cpInfo_v", m_appInfo.get_string());
		PlayerPrefs.Save();
	}

	void Awake()
	{
		_Awake();

		// With nothing saved, both stored strings come back empty.
		m_appInfo.init("cp"
			, PlayerPrefs.GetString("cpInfo_k", string.Empty)
			, PlayerPrefs.GetString("cpInfo_v", string.Empty), string.Empty);
	}

	// Use this for initialization
	void Start()
	{

	}

	void OnDestroy()
	{
		s_appIsQuitting = true;
	}

	public void setCrossKind(string _screen, string _imgExt, string _imgSize)
	{
		m_screen = _screen;
		m_imgExt = _imgExt;
		m_imgSize = _imgSize;

		m_coutry = Helper.get_country_code();
		m_os = "AOS_PACKAGE";
		m_appID = "com.velrovo.hdking";

		isCrossPush = false;
		isCrossOn = false;

		// Downloading must be on before the reply is parsed, or the parser records no images.
		setCrossCDNEnable(true);
		StartCoroutine(co_request());
	}

	IEnumerator co_request()
	{		
		string url = "http://cross.promo.example/ExtNotify/ExtNotify.aspx";
		url += "?os=aos";
		url += "&id=" + m_appID;
		url += "&country=" + PlayerPrefs.GetString("country", "empty");
		url += "&screen=" +m_screen;

		WWW www = new WWW(url);

		// Ten-second timeout measured from frame times; the loop yields one frame at a time until
		// the request finishes or the time runs out.
		float timer = 10;
		bool failed = false;
		while (www.isDone==false)
		{
			if (timer <= 0)
			{
				failed = true;
				break;
			}
			timer -= Time.deltaTime;
			yield return null;
		}		
		// On timeout or error, the promotion is shown from the previously saved map if that map
		// has any entries.
		if (failed || string.IsNullOrEmpty(www.error) == false)
		{
			Debug.Log(www.error);
			if (m_appInfo.get_count() > 0)
			{
				isCrossOn = true;
			}
			else{
				isCrossOn = false;
			}
		}
		else
		{

			Debug.Log(www.text);			
			setCrossCDNJson(www.text);			
		}
		www.Dispose(); 
	}


	void setCrossJson(string str_json)
	{
		JsonData data = JSONParser.Read(str_json);
		if (data.Count <= 0)
		{
			Debug.LogError("json parse error");
			return;
		}

		// If this app's ID is among the "|"-separated DENY_APPID values, the method returns before
		// clearing, so the old map stays.
		string strAppLimit = data["DENY_APPID"].ToString();
		if (!strAppLimit.Equals("empty") || string.IsNullOrEmpty(strAppLimit) == false)
		{
			string[] strAppLimitList = strAppLimit.Split('|');
			foreach (string oneApp in strAppLimitList)
			{
				if (oneApp.Equals(m_appID))
				{
					return;
				}
			}
		}

		m_appInfo.clear();
		// START_PLAY_COUNT is one-based; for example 3 gives m_startIndex 2, which getCrossIndex
		// uses as its default.
		m_startIndex = Convert.ToInt32(data["START_PLAY_COUNT"].ToString()) - 1;
		m_playCount = Convert.ToInt32(data["EXEC_PLAY_COUNT"].ToString());

		m_loadingCount = 0;
		m_loadedCount = 0;

		int nCount = data["PACKAGE"].Count;

		for (int i = 0; i < nCount; i++)
		{
			JsonData jdata = data["PACKAGE"][i];

			string package = jdata[m_os].ToString();
			if (string.IsNullOrEmpty(package) == true) package = string.Format("empty");

			//1.만약 게임의 packageID라면 넘어감.
			if (m_appID.Equals(package)) continue;
			
			//이번 게임의 국가 코드가 ALLOW_CONTRY_CODE( 허용 리스트 ) 안에 없다면 넘어감.
			string AllowedCountryCodes = jdata["ALLOW_CONTRY_CODE"].ToString();
			string[] AllowedCountryCodehList = AllowedCountryCodes.Split('|');
			string DeniedCountryCodes = jdata["DENY_CONTRY_CODE"].ToString();
			string[] DeniedCountryCodeList = DeniedCountryCodes.Split('|');
		  
			// "empty", an empty string and "all" all count as having no list.
			bool bJDataALLOWEmpty = (AllowedCountryCodes.Equals("empty") == true
				|| string.IsNullOrEmpty(AllowedCountryCodes) == true
				|| AllowedCountryCodes.Equals("all"));
			bool bJDataDENYEmpty = (DeniedCountryCodes.Equals("empty") == true
				|| string.IsNullOrEmpty(DeniedCountryCodes) == true
				|| DeniedCountryCodes.Equals("all"));

			// When the country is unknown, any entry that has an allow or deny list is skipped.
			if(m_coutry == string.Empty && (bJDataALLOWEmpty == false || bJDataDENYEmpty == false))
			{
				continue;
			}

			//@ 셋팅 예시, ALLOW_CONTRY_CODE=kr|us, DENY_CONTRY_CODE=sn
			//a. 허용리스트 O / 거부리스트 X
			//		-> 허용리스트에 없는것은 거부 (리스트에 있는 것만 노출하고 그외는 노출불가능), US-> OK, Kr -> ok, 그외 -> X
			//b. 허용리스트 X / 거부리스트 O
			//		-> 리스트에 있는 것만 거부 (리스트에 없는 것만 노출), Sn -> X, 그외 -> ok
			//C. 허용리스트 X / 게부리스트 X -> 모두 허용.
			//D. 허용리스트 O / 거부리스트 O -> 허용리스트만 적용.

			bool bisDeny = false; //기본적으로 거부 리스트
			if (bJDataALLOWEmpty == false)
			{
				bisDeny = true;//기본 거부
				for (int j = 0; j < AllowedCountryCodehList.Length; j++)
				{
					string allowedCode = AllowedCountryCodehList[j];
					// Compares the first two characters only, so a country of "usa" matches "us".
					if (string.Compare(m_coutry, 0, allowedCode, 0, 2) == 0)
					{	
						//허용리스트랑 비교해서 같으면 허용
						bisDeny = false;
					}

				}
			}
			else if (bJDataDENYEmpty == false)
			{
				bisDeny = false;
				for (int j = 0; j < DeniedCountryCodeList.Length; j++)
				{
					string negativeCode = DeniedCountryCodeList[j];
					if (string.Compare(m_coutry, 0, negativeCode, 0, 2) == 0)
					{
						bisDeny = true;//거부 리스트면 거부						
					}

				}
			}//끝.

			if (bisDeny == true)
			{
				continue;
			}			

			string imgUrl = jdata[m_imgSize].ToString();
			if (string.IsNullOrEmpty(imgUrl) == true) imgUrl = string.Format("empty");

			if (getCrossCDNEnable() == true && imgUrl.Equals("empty") == false && package.Equals("empty") == false)
			{
				imgUrl = string.Format("{0}.{1}", imgUrl, m_imgExt);

				// Keeps the last URL segment with its leading slash; for example ".../img/icon"
				// with extension "png" becomes "/icon.png".
				string imgPath = imgUrl.Substring(imgUrl.LastIndexOf("/"));
				string path = string.Format("{0}{1}", Application.persistentDataPath, imgPath);

				// Counted before the cache check, so cached and downloaded images add up to one
				// total.
				++m_loadingCount;

				if (File.Exists(path) == true)
				{
					set_appInfo(package, imgPath);
					++m_loadedCount;
					continue;
				}

				StartCoroutine(LoadImage(imgUrl, package));

				
			}

		}
	  
		// True here only when every image was already cached; otherwise the last LoadImage to
		// finish sets it.
		if (m_loadingCount > 0 && m_loadingCount == m_loadedCount)
		{
			isCrossOn = true;
		}
		
	}

	void setCrossCDNJson(string str_json)
	{		
		JsonData data = JSONParser.Read(str_json);
		if (data.Count <= 0)
		{
			Debug.LogError("json parse error");
			return;
		}

		// A count of zero or less returns before clearing, leaving the saved map in place.
		int nNotilistCount = int.Parse(data["notilistcnt"].ToString());
		if (nNotilistCount <= 0) return;

		m_appInfo.clear();

		m_loadingCount = 0;
		m_loadedCount = 0;

		int nCount = data["notilist"].Count;

		for (int i = 0; i < nCount; i++)
		{
			JsonData jdata = data["notilist"][i];
			
			string imgUrl = jdata["url"].ToString();
			if (string.IsNullOrEmpty(imgUrl) == true) imgUrl = string.Format("empty");

			string package = jdata["id"].ToString();
			if (string.IsNullOrEmpty(package) == true) package = string.Format("empty");

			if (getCrossCDNEnable() == true && 
				imgUrl.Equals("empty") == false && 
				package.Equals("empty") == false)
			{
				imgUrl = string.Format("{0}.{1}", imgUrl, m_imgExt);

				string imgPath = imgUrl.Substring(imgUrl.LastIndexOf("/"));
				string path = string.Format("{0}{1}", Application.persistentDataPath, imgPath);

				++m_loadingCount;

				if (File.Exists(path) == true)
				{
					set_appInfo(package, imgPath);
					++m_loadedCount;
					continue;
				}

				StartCoroutine(LoadImage(imgUrl, package));

			}

		}

		if (m_loadingCount > 0 && m_loadingCount == m_loadedCount)
		{
			isCrossOn = true;
		}
	}

	bool getCrossCDNEnable()
	{
		return bDownLoadOn;
	}

	/// <summary>
	/// Turning downloading off also hides the promotion; turning it on does not show it.
	/// </summary>
	public void setCrossCDNEnable(bool val)
	{		
		bDownLoadOn = val;
		if (val == false)
		{
			isCrossOn = false;
		}
	}

	/// <summary>
	/// The saved index, defaulting to m_startIndex, is wrapped by the entry count; with 5 entries a
	/// saved 7 gives 2, and an empty map gives 0.
	/// </summary>
	public int getCrossIndex()
	{
		if (m_appInfo.get_count() <= 0) return 0;

		int idx = PlayerPrefs.GetInt("CrossPromotionIndex", m_startIndex);
		return idx%m_appInfo.get_count();
	}

	/// <summary>
	/// Stores the wrapped index plus one and leaves the wrap to the next read; with 5 entries, 4 is
	/// stored as 5 and read back as 0.
	/// </summary>
	public void nextCrossIndex()
	{
		 int idx = getCrossIndex();
		 ++idx;
		 PlayerPrefs.SetInt("CrossPromotionIndex", idx);
	}


	/// <summary>
	/// Uses the same timeout, then saves the bytes under the same file name that the parsers check,
	/// so the next parse finds the file cached.
	/// </summary>
	IEnumerator LoadImage(string url, string _package)
	{
		WWW www = new WWW(url);

		float timer = 10;
		bool failed = false;
		while (www.isDone == false)
		{
			if (timer <= 0)
			{
				failed = true;
				break;
			}
			timer -= Time.deltaTime;
			yield return null;
		}

		// check for errors
		if (failed || string.IsNullOrEmpty(www.error) == false)
		{
			if(www.error != null)
				Debug.Log(www.error);
			www.Dispose();
			// A failed image leaves the count, so the others can still turn the promotion on.
			if (--m_loadingCount > 0 && m_loadingCount == m_loadedCount)
				isCrossOn = true;
			yield break;
		}

		// An empty response is treated like a failed download.
		if (www.size == 0)
		{
			www.Dispose();
			if (--m_loadingCount > 0 && m_loadingCount == m_loadedCount)
				isCrossOn = true;
			yield break;
		}

		byte[] raw = www.bytes;

		string imgPath = url.Substring(url.LastIndexOf('/'));        
		File.WriteAllBytes(Application.persistentDataPath + imgPath, raw);

		set_appInfo(_package, imgPath);
		
		www.Dispose();
		www = null;
		yield return null;
		++m_loadedCount;

		// Whichever download finishes last turns the promotion on.
		if (m_loadingCount == m_loadedCount)
		{
			isCrossOn = true;
		}
	}

}

using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using DG.Tweening;
using System.Collections.Generic;

using RallaTo;

using System.Net.Mail;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel;

using UnityDebug = UnityEngine.Debug;
using TMPro;

using UnityEngine.UI;


#if UNITY_WINRT && !UNITY_EDITOR

using System.Linq;
using Windows.Storage;
#endif

public static class Helper
{
	public static bool s_sendMail = true;
	public static bool s_sendComplete = false;

	// 크래시 리포터 메일 전송 설정.
	static CodeStage.AntiCheat.ObscuredTypes.ObscuredString s0 = "PLACEHOLDER";
	static CodeStage.AntiCheat.ObscuredTypes.ObscuredString s1 = "SMTP_PASSWORD_";
	static CodeStage.AntiCheat.ObscuredTypes.ObscuredInt k1 = 0;
	static CodeStage.AntiCheat.ObscuredTypes.ObscuredString s2 = "";

	// xml 에러 리포트를 전송한다.
	public static void send_mail(string _message)
	{
		MailMessage mail = new MailMessage();
		mail.From = new MailAddress("crashreport@mail.studio.example");
		mail.To.Add("crashreport@mail.studio.example");

		mail.Subject = "[Crash] " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
		mail.Body = _message;
		try
		{
			SmtpClient client = new SmtpClient("mail.studio.example");

			client.Port = 587;
			client.Credentials = new NetworkCredential("crashreport@studio", (string)s1 + k1 + (string)s0 + (string)s2) as ICredentialsByHost;
			client.EnableSsl = true;

			s_sendComplete = false;

			client.SendCompleted += new SendCompletedEventHandler(SendCompletedCallback);
			String userState = "Report Crash";
			client.SendAsync(mail, userState);
		}
		catch (SmtpException smpe)
		{
			UnityDebug.Log("failure to send mail :" + smpe.Message);
			s_sendMail = false;
		}
	}

	private static void SendCompletedCallback(object sender, AsyncCompletedEventArgs e)
	{
		String token = (string)e.UserState;
		if (e.Cancelled)
		{
			UnityDebug.Log(string.Format("[{0}] Send canceled.", token));
			s_sendMail = false;
		}
		if (e.Error != null)
		{
			UnityDebug.Log(string.Format("[{0}] {1}", token, e.Error.ToString()));
			s_sendMail = false;
		}
		else
		{
			UnityDebug.Log("Message sent.");
		}

		s_sendComplete = true;
	}

	public static string get_country_code()
	{
		using (AndroidJavaObject joActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity"))
		{
			using (AndroidJavaObject joSystmServ = joActivity.Call<AndroidJavaObject>("getSystemService", joActivity.GetStatic<string>("TELEPHONY_SERVICE")))
			{
				string plmn = joSystmServ.Call<string>("getNetworkCountryIso");
				if (!string.IsNullOrEmpty(plmn))
					return plmn;
			}
		}
		return string.Empty;
	}

	public static string get_language_code()
	{
		string strLang = "ko";

		using (AndroidJavaClass cls = new AndroidJavaClass("java.util.Locale"))
		{
			if (null != cls)
			{
				using (AndroidJavaObject obj = cls.CallStatic<AndroidJavaObject>("getDefault"))
				{
					if (null != obj)
					{
						strLang = obj.Call<string>("getLanguage");
						UnityDebug.Log("Android lang: " + strLang);
					}
				}
			}
		}

		UnityDebug.Log("Locale: " + strLang);

		return strLang;
	}

	public static bool IsAppInstalled(string bundleID)
	{
		AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject ca = up.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject packageManager = ca.Call<AndroidJavaObject>("getPackageManager");


		AndroidJavaObject launchIntent = null;
		try
		{
			launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", bundleID);
		}
		catch (Exception ex)
		{
			UnityDebug.Log("exception" + ex.Message);
		}

		if (launchIntent == null)
			return false;

		return true;
	}

	public static T DeepCopy<T>(T obj)
	{
		BinaryFormatter bf = new BinaryFormatter();
		using (MemoryStream ms = new MemoryStream())
		{
			bf.Serialize(ms, obj);
			ms.Position = 0;
			return (T)bf.Deserialize(ms);
		}
	}

	public static byte[] SerializeToByteArray(this object obj)
	{
		if (obj == null)
		{
			return null;
		}
		BinaryFormatter bf = new BinaryFormatter();
		using (var ms = new MemoryStream())
		{
			bf.Serialize(ms, obj);
			return ms.ToArray();
		}
	}

	public static T Deserialize<T>(this Byte[] byteArray) where T : class
	{
		if (byteArray == null)
		{
			return null;
		}

		using (var memStream = new MemoryStream())
		{
			var binForm = new BinaryFormatter();
			memStream.Write(byteArray, 0, byteArray.Length);
			memStream.Seek(0, SeekOrigin.Begin);
			T obj = null;
			try
			{
				obj = (T)binForm.Deserialize(memStream);
			}
			catch (Exception e)
			{
				UnityDebug.LogWarning(e.ToString());
			}
			finally
			{
				memStream.Close();
			}

			return obj;
		}
	}

	public static Byte[] Encrypt(Byte[] _data, String _hash)
	{
		using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
		{
			Byte[] byte_hash = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes(_hash));

			using (TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider() { KeySize = 128, Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7 })
			{
				tdes.Key = byte_hash;

				ICryptoTransform cTransform = tdes.CreateEncryptor();
				return cTransform.TransformFinalBlock(_data, 0, _data.Length);
			}
		}
	}

	public static Byte[] Decrypt(Byte[] _data, String _hash)
	{
		using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
		{
			Byte[] byte_hash = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes(_hash));

			using (TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider() { KeySize = 128, Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7 })
			{
				tdes.Key = byte_hash;

				ICryptoTransform cTransform = tdes.CreateDecryptor();

				Byte[] result = null;

				try
				{
					result = cTransform.TransformFinalBlock(_data, 0, _data.Length);
				}
				catch (CryptographicException ex)
				{
					UnityDebug.Log(ex.ToString());
				}

				return result;
			}
		}
	}

	// unity resources에서 문자열을 암호화된 상채로 로드하여 복호후 리턴 한다.
	public static string getTextFromEncryptedResource(string filename, string key)
	{
		// 이벤트 스크립트 등에 사용됨.
		TextAsset txt_asset = Resources.Load<TextAsset>(filename);
		if (txt_asset == null)
		{
			return null;
		}

		var tmp = Decrypt(txt_asset.bytes, "Event." + DataManager.SL_VERSION + key + "SALT_PLACEHOLDER");
		if (tmp == null)
		{
			return null;
		}

		return Encoding.UTF8.GetString(tmp);
	}

	// 게스트 다운로드를 위해 체크하는 용도
	// unity resources에서 문자열을 암호화된 상채로 로드하여 복호후 리턴 한다.
	public static string getTextFromEncryptedResource2(string filename, string key)
	{

		TextAsset txt_asset = Resources.Load<TextAsset>(filename);
		if (txt_asset == null)
		{
			return null;
		}

		var tmp = Decrypt(txt_asset.bytes, "Guest." + DataManager.SL_VERSION + key + "SALT_PLACEHOLDER");
		if (tmp == null)
		{
			return null;
		}

		return Encoding.UTF8.GetString(tmp);
	}

	// 게스트 다운로드를 위해 체크하는 용도
	// 복호 하지 않고 파일의 존재 여부를 판단한다.
	public static bool checkTextFromEncryptedResource2(string filename)
	{
		TextAsset txt_asset = Resources.Load<TextAsset>(filename);
		if (txt_asset == null)
		{
			return false;
		}

		return true;
	}

	public static Texture2D LoadPNG(string filePath)
	{
		Texture2D tex = null;

		if (File.Exists(filePath))
		{
			byte[] fileData = System.IO.File.ReadAllBytes(filePath);
			tex = new Texture2D(2, 2);
			tex.LoadImage(fileData);
		}
		return tex;
	}

	public static float bezierat_in(float a, float b, float c, float d, float t)
	{
		return Mathf.Pow(1 - t, 3) * a + 3 * t * Mathf.Pow(1 - t, 2) * b + 3 * Mathf.Pow(t, 2) * (1 - t) * c + Mathf.Pow(t, 3) * d;
	}

	// 자신을 포함한 모든 children의 알파값을 변경한다.
	public static void set_cascade_opacity(Transform trParent, float fTo)
	{
		Image[] pImgs = trParent.GetComponentsInChildren<Image>(true);
		for (int i = 0; i < pImgs.Length; i++)
		{
			pImgs[i].color = new Color(pImgs[i].color.r, pImgs[i].color.g, pImgs[i].color.b, fTo);
		}

		RawImage[] pRawImgs = trParent.GetComponentsInChildren<RawImage>(true);
		for (int i = 0; i < pRawImgs.Length; i++)
		{
			pRawImgs[i].color = new Color(pRawImgs[i].color.r, pRawImgs[i].color.g, pRawImgs[i].color.b, fTo);
		}

		SpriteRenderer[] pSprites = trParent.GetComponentsInChildren<SpriteRenderer>(true);
		for (int i = 0; i < pSprites.Length; i++)
		{
			pSprites[i].color = new Color(pSprites[i].color.r, pSprites[i].color.g, pSprites[i].color.b, fTo);
		}

		Text[] pTxt = trParent.GetComponentsInChildren<Text>(true);
		for (int i = 0; i < pTxt.Length; i++)
		{
			pTxt[i].color = new Color(pTxt[i].color.r, pTxt[i].color.g, pTxt[i].color.b, fTo);
		}
	}

	public static void tween_cascade_opacity(Transform trParent, float fTo, float fDuration, bool isLoop = false)
	{
		Image[] pImgs = trParent.GetComponentsInChildren<Image>(true);
		for (int i = 0; i < pImgs.Length; i++)
		{
			if (isLoop)
			{
				pImgs[i].DOFade(fTo, fDuration).SetLoops(-1, LoopType.Yoyo);
			}
			else
			{
				pImgs[i].DOFade(fTo, fDuration);
			}
		}

		RawImage[] pRawImgs = trParent.GetComponentsInChildren<RawImage>(true);
		for (int i = 0; i < pRawImgs.Length; i++)
		{
			if (isLoop)
			{
				pRawImgs[i].DOFade(fTo, fDuration).SetLoops(-1, LoopType.Yoyo);
			}
			else
			{
				pRawImgs[i].DOFade(fTo, fDuration);
			}
		}

		SpriteRenderer[] pSprites = trParent.GetComponentsInChildren<SpriteRenderer>(true);
		for (int i = 0; i < pSprites.Length; i++)
		{
			if (isLoop)
			{
				pSprites[i].DOFade(fTo, fDuration).SetLoops(-1, LoopType.Yoyo);
			}
			else
			{
				pSprites[i].DOFade(fTo, fDuration);
			}
		}

		Text[] pTxt = trParent.GetComponentsInChildren<Text>(true);
		for (int i = 0; i < pTxt.Length; i++)
		{
			if (isLoop)
			{
				pTxt[i].DOFade(fTo, fDuration).SetLoops(-1, LoopType.Yoyo);
			}
			else
			{
				pTxt[i].DOFade(fTo, fDuration);
			}
		}
	}

	// 크기변경 트윈
	public static void tween_scale(Transform trTarget, float fFrom, float fTo, float fDuration, Ease eEase = Ease.OutBack)
	{
		trTarget.transform.localScale = new Vector3(fFrom, fFrom, fFrom);
		trTarget.DOScale(fTo, fDuration).SetEase(eEase);
	}

	// 글로벌 타임 스케일을 조절한다.
	public static void tween_time_scale(int tweenId, float fTimeScale, bool playingTweensOnly = false)
	{
		List<Tween> tweens = DOTween.TweensById(tweenId, playingTweensOnly);
		if (null == tweens)
		{
			return;
		}

		for (int i = 0; i < tweens.Count; i++)
		{
			tweens[i].timeScale = fTimeScale;
		}
	}

	// 텍스트의 숫자를 변경시킨다.
	public static void tween_number(Text targetText, long from, long to, float fDuration, string strPreFix = "", Ease easeType = Ease.Linear)
	{
		if (null == targetText)
		{
			return;
		}

		Transform oldTemp = targetText.transform.Find("text_temp");
		if (null != oldTemp)
		{
			oldTemp.DOKill();
			oldTemp.parent = null;
			GameObject.Destroy(oldTemp.gameObject);
		}

		GameObject objTemp = new GameObject("text_temp");
		objTemp.transform.SetParent(targetText.transform, false);
		objTemp.transform.position = new Vector3(from, 0, 0);
		objTemp.transform.DOMoveX(to, fDuration).OnUpdate(() => { cb_update_number(targetText, strPreFix); })
													.SetEase(easeType)
													.OnComplete(() => { cb_number_finish(targetText, to, strPreFix); });
	}

	static void cb_update_number(Text objText, string strPreFix)
	{
		if (null == objText)
		{
			return;
		}
		objText.text = string.Format("{0}{1}", strPreFix, ((long)objText.transform.Find("text_temp").transform.position.x).ToString("n0"));
	}

	static void cb_number_finish(Text objText, long to, string strPreFix)
	{
		if (null == objText)
		{
			return;
		}
		objText.text = string.Format("{0}{1}", strPreFix, to.ToString("n0"));
		GameObject.Destroy(objText.transform.Find("text_temp").gameObject);
	}

	// 텍스트의 숫자를 변경시킨다.
	public static void tween_number(TextMeshProUGUI targetText, long from, long to, float fDuration, string strPreFix = "", Ease easeType = Ease.Linear)
	{
		if (null == targetText)
		{
			return;
		}

		Transform oldTemp = targetText.transform.Find("text_temp");
		if (null != oldTemp)
		{
			oldTemp.DOKill();
			oldTemp.parent = null;
			GameObject.Destroy(oldTemp.gameObject);
		}

		GameObject objTemp = new GameObject("text_temp");
		objTemp.transform.SetParent(targetText.transform, false);
		objTemp.transform.position = new Vector3(from, 0, 0);
		objTemp.transform.DOMoveX(to, fDuration).OnUpdate(() => { cb_update_number(targetText, strPreFix); })
													.SetEase(easeType)
													.OnComplete(() => { cb_number_finish(targetText, to, strPreFix); });
	}

	static void cb_update_number(TextMeshProUGUI objText, string strPreFix)
	{
		if (null == objText)
		{
			return;
		}
		objText.text = string.Format("{0}{1}", strPreFix, ((long)objText.transform.Find("text_temp").transform.position.x).ToString("n0"));
	}

	static void cb_number_finish(TextMeshProUGUI objText, long to, string strPreFix)
	{
		if (null == objText)
		{
			return;
		}
		objText.text = string.Format("{0}{1}", strPreFix, to.ToString("n0"));
		GameObject.Destroy(objText.transform.Find("text_temp").gameObject);
	}

	public static Vector3 Rotate(this Vector3 vector, float x, float y, float z)
	{
		return Quaternion.Euler(x, y, z) * vector;
	}

	public static Vector3 Rotate(this Vector3 vector, Vector3 eulerAngles)
	{
		return Quaternion.Euler(eulerAngles) * vector;
	}

	// 버튼에 콜백을 할당힌다.
	public static void alloc_callback(GameObject objParent, UnityEngine.Events.UnityAction<Button> callback)
	{
		Button[] btns = objParent.GetComponentsInChildren<Button>(true);
		for (int i = 0; i < btns.Length; i++)
		{
			Button btn = btns[i];
			btn.onClick.AddListener(() => { callback(btn); });
		}
		return;
	}
	internal static readonly string assertPrefix = "[ASSERT] ";
	public static string build_stack_trace(int skipLine)
	{
		string stackTrace = UnityEngine.StackTraceUtility.ExtractStackTrace();
		for (; skipLine > 0; --skipLine)
		{
			var idx = stackTrace.IndexOf('\n', 0);
			if (idx != -1)
			{
				stackTrace = stackTrace.Substring(idx + 1);
			}
		}
		return stackTrace;
	}

	public static void assert(bool condition)
	{
		if (condition)
		{
			return;
		}
		string stackTrace = build_stack_trace(2);
		var e = new System.Exception(assertPrefix + stackTrace);
		UnityEngine.Debug.LogException(e);
	}

	public static void assert(bool condition, string message)
	{
		if (condition)
		{
			return;
		}
		string stackTrace = build_stack_trace(2);
		var e = new System.Exception(assertPrefix + message + Environment.NewLine + stackTrace);
		UnityEngine.Debug.LogException(e);
	}
}

namespace RallaTo
{
	public static class HelperFile
	{
		public static string getTextFileFromResource(string filename)
		{
			TextAsset txt_asset = Resources.Load<TextAsset>(filename);
			if (txt_asset != null)
			{
				return txt_asset.text;
			}

			return string.Empty;
		}

		public static byte[] getBinaryFromResource(string filename)
		{
			TextAsset txt_asset = Resources.Load<TextAsset>(filename);
			if (txt_asset != null)
			{
				return txt_asset.bytes;
			}

			return null;
		}
	}
}

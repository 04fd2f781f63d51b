// Stands in for UnityEngine.AndroidJavaClass/AndroidJavaObject: a device answering the Java calls RallaTo/Helper.cs makes (GAME_COUNTRY, GAME_LANGUAGE, GAME_INSTALLED_APPS).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		const string Activity = "com.unity3d.player.UnityPlayerActivity";

		// "<Java class> <field or method>" -> answer to the call's arguments; a Java object is named by its class.
		static readonly Dictionary<string, Func<object[], object>> s_device = new Dictionary<string, Func<object[], object>>
		{
			{ "com.unity3d.player.UnityPlayer currentActivity", a => new AndroidJavaObject(Activity) },
			{ Activity + " TELEPHONY_SERVICE", a => "phone" },
			{ Activity + " getSystemService", a => (string)a[0] == "phone" ? new AndroidJavaObject("android.telephony.TelephonyManager") : null },
			{ "android.telephony.TelephonyManager getNetworkCountryIso", a => Environment.GetEnvironmentVariable("GAME_COUNTRY") ?? "us" },
			{ "java.util.Locale getDefault", a => new AndroidJavaObject("java.util.Locale") },
			{ "java.util.Locale getLanguage", a => language_code() },
			{ Activity + " getPackageManager", a => new AndroidJavaObject("android.content.pm.PackageManager") },
			{ "android.content.pm.PackageManager getLaunchIntentForPackage", a => installed((string)a[0]) ? new AndroidJavaObject("android.content.Intent") : null },
		};

		readonly string m_class;

		internal AndroidJavaObject(string className)
		{
			m_class = className;
		}

		/// <summary>
		/// Call and CallStatic read the same table in this stub, so instance and static members are
		/// not told apart as they are in Unity.
		/// </summary>
		public T Call<T>(string methodName, params object[] args) { return answer<T>(methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { return answer<T>(methodName, args); }
		public T GetStatic<T>(string fieldName) { return answer<T>(fieldName, null); }

		/// <summary>
		/// Does nothing in this stub; Unity's Dispose releases the Java reference.
		/// </summary>
		public void Dispose() { }

		T answer<T>(string member, object[] args)
		{
			// Any class and member pair missing from the table throws in this stub, where Unity
			// would call the Java member on the device.
			if (!s_device.TryGetValue(m_class + " " + member, out Func<object[], object> call))
				throw new MissingMemberException(m_class, member);
			return (T)call(args);
		}

		// Locale.getLanguage: the ISO 639 code of the system language (Chinese of either script is "zh").
		static string language_code()
		{
			string name = Application.systemLanguage.ToString();
			if (name.StartsWith("Chinese"))
				name = "Chinese";
			CultureInfo culture = CultureInfo.GetCultures(CultureTypes.NeutralCultures).FirstOrDefault(c => c.EnglishName == name);
			return culture != null ? culture.TwoLetterISOLanguageName : "en";
		}

		static bool installed(string packageName)
		{
			string apps = Environment.GetEnvironmentVariable("GAME_INSTALLED_APPS") ?? string.Empty;
			return apps.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Contains(packageName);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}

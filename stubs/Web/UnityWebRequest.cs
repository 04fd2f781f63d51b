// Stand-in for UnityEngine.Networking.UnityWebRequest and DownloadHandler: a form POST sent to the servers' stand-in on Send().
using StandIn.Web;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : System.IDisposable
	{
		string m_url;
		WWWForm m_form;
		WebReply m_reply;

		public int timeout { get; set; }

		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			return new UnityWebRequest { m_url = uri, m_form = formData };
		}

		public AsyncOperation Send()
		{
			m_reply = WebFetch.send(m_url, m_form.m_fields, timeout > 0 ? timeout : 5);
			var op = new AsyncOperation();
			op.finish();
			return op;
		}

		// As in Unity, an HTTP error status is not a system error.
		public bool isError { get { return m_reply != null && m_reply.error != null; } }
		public string error { get { return m_reply?.error; } }
		public DownloadHandler downloadHandler { get { return new DownloadHandler(m_reply?.bytes ?? new byte[0]); } }

		public void Dispose()
		{
		}
	}

	public class DownloadHandler
	{
		readonly byte[] m_data;

		internal DownloadHandler(byte[] data)
		{
			m_data = data;
		}

		public string text { get { return System.Text.Encoding.UTF8.GetString(m_data); } }
	}
}

// Stand-in for UnityEngine.WWW: a GET sent to the servers' stand-in when made; as in Unity, it is done from the next frame on.
using System;
using System.Collections.Generic;
using System.Text;
using StandIn.Web;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly WebReply m_reply;
		readonly float m_made = Time.unscaledTime;

		public WWW(string url)
		{
			m_reply = WebFetch.send(url, null, 5);
		}

		public override bool keepWaiting { get { return !isDone; } }
		public bool isDone { get { return Time.unscaledTime > m_made; } }
		public string error { get { return m_reply.error ?? m_reply.status; } }
		public byte[] bytes { get { return m_reply.bytes; } }
		public int size { get { return m_reply.bytes.Length; } }
		public string text { get { return Encoding.UTF8.GetString(m_reply.bytes); } }
		public Dictionary<string, string> responseHeaders { get { return m_reply.headers; } }

		public Texture2D texture
		{
			get {
				var tex = new Texture2D(2, 2);
				tex.LoadImage(m_reply.bytes);
				return tex;
			}
		}

		public void Dispose()
		{
		}
	}
}

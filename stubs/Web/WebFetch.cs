// Stand-in for the network under WWW and UnityWebRequest: sends each request at once to the servers' stand-in named by GAME_SERVER.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace StandIn.Web
{
	internal sealed class WebReply
	{
		public string error;
		public string status;
		public byte[] bytes = new byte[0];
		public readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
	}

	internal static class WebFetch
	{
		static readonly HttpClient s_client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

		// Real time is capped at `seconds`; game time does not pass while the request runs.
		public static WebReply send(string url, IEnumerable<KeyValuePair<string, string>> form, int seconds)
		{
			var reply = new WebReply();
			string server = Environment.GetEnvironmentVariable("GAME_SERVER");
			if (string.IsNullOrEmpty(server) || server == "none") {
				reply.error = "Cannot resolve destination host";
				return reply;
			}
			// Only the url's path and query are kept; the scheme, host and port come from
			// GAME_SERVER.
			var target = new Uri(new Uri(server).GetLeftPart(UriPartial.Authority) + new Uri(url).PathAndQuery);
			var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, target);
			if (form != null) request.Content = new FormUrlEncodedContent(form);
			try {
				using var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(seconds));
				using var response = s_client.Send(request, cancel.Token);
				foreach (var h in response.Headers) reply.headers[h.Key] = string.Join(", ", h.Value);
				foreach (var h in response.Content.Headers) reply.headers[h.Key] = string.Join(", ", h.Value);
				var body = new MemoryStream();
				response.Content.ReadAsStream(cancel.Token).CopyTo(body);
				reply.bytes = body.ToArray();
				if (!response.IsSuccessStatusCode) reply.status = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception e) when (e is HttpRequestException || e is IOException || e is OperationCanceledException) {
				reply.error = e is OperationCanceledException ? "Request timeout" : "Cannot connect to destination host";
				reply.bytes = new byte[0];
				reply.headers.Clear();
			}
			return reply;
		}
	}
}

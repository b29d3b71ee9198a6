// Stand-in for the game engine (UnityEngine): WWW and WWWForm (file:// and loopback http:// only)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	public sealed partial class WWWForm
	{
		readonly StringBuilder m_data = new StringBuilder();
		public void AddField(string fieldName, string value)
		{
			if (m_data.Length > 0) m_data.Append('&');
			m_data.Append(WWW.EscapeURL(fieldName)).Append('=').Append(WWW.EscapeURL(value ?? ""));
		}
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(m_data.ToString()); } }
	}

	public sealed partial class WWW : IDisposable
	{
		static readonly HttpClient s_http = new HttpClient();
		readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
		volatile bool m_done;
		byte[] m_bytes = new byte[0];
		string m_error;
		AssetBundle m_bundle;
		public ThreadPriority threadPriority = ThreadPriority.Normal;
		public string url { get; private set; }

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form != null ? form.data : new byte[0], "application/x-www-form-urlencoded") { }
		public WWW(string url, byte[] postData) : this(url, postData, "application/x-www-form-urlencoded") { }
		WWW(string url, byte[] postData, string contentType)
		{
			this.url = url;
			Uri uri;
			if (url != null && !url.Contains("://") && Path.IsPathRooted(url)) url = "file://" + url;
			if (url == null || !Uri.TryCreate(url, UriKind.Absolute, out uri)) { Fail("Malformed URL: " + url); return; }
			if (uri.IsFile)
			{
				try { m_bytes = File.ReadAllBytes(uri.LocalPath); }
				catch (Exception) { m_error = "Couldn't open file " + uri.LocalPath; }
				m_done = true;
				return;
			}
			// Any host that is not loopback, or any scheme other than HTTP, fails here with this
			// message, while Unity would make the network request.
			if ((uri.Scheme != "http" && uri.Scheme != "https") || !uri.IsLoopback) { Fail("Couldn't resolve host '" + uri.Host + "'"); return; }
			Task.Run(() => Fetch(uri, postData, contentType));
		}
		void Fail(string error) { m_error = error; m_done = true; }

		async Task Fetch(Uri uri, byte[] postData, string contentType)
		{
			try
			{
				var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
				if (postData != null) { req.Content = new ByteArrayContent(postData); req.Content.Headers.TryAddWithoutValidation("Content-Type", contentType); }
				using (var resp = await s_http.SendAsync(req, m_cancel.Token).ConfigureAwait(false))
				{
					m_bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!resp.IsSuccessStatusCode) m_error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
				}
			}
			catch (OperationCanceledException) { m_error = "Aborted"; }
			catch (Exception e) { m_error = e.InnerException != null ? e.InnerException.Message : e.Message; }
			m_done = true;
		}

		public bool isDone { get { return m_done; } }
		/// <summary>
		/// Jumps from 0 to 1 with no values in between, unlike Unity.
		/// </summary>
		public float progress { get { return m_done ? 1f : 0f; } }
		public string error { get { return m_done ? m_error : null; } }
		public byte[] bytes { get { return m_done ? m_bytes : new byte[0]; } }
		public string text
		{
			get
			{
				if (!m_done) return "";
				int skip = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_bytes, skip, m_bytes.Length - skip);
			}
		}
		public AssetBundle assetBundle
		{
			get
			{
				if (m_bundle == null && m_done && m_error == null) m_bundle = StandIn.AssetBundles.FromBytes(url, m_bytes);
				return m_bundle;
			}
		}
		public void Dispose() { if (!m_done) m_cancel.Cancel(); }

		/// <summary>
		/// Ignores the version and keeps no cache, while Unity caches downloads by version.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
		public static string EscapeURL(string s) { return s == null ? null : WebUtility.UrlEncode(s); }
	}
}

// Stand-in for the engine's WWW: a real HTTP request (one shared HttpClient) that completes on the player loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		private static readonly HttpClient s_client = new HttpClient();

		private readonly string m_url;
		private readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
		private readonly Task<Result> m_task;
		private Result m_result;
		private bool m_isDone;
		private bool m_listening;

		public WWW(string url)
		{
			m_url = url;
			m_task = Start(url, null, null);
			Listen();
		}

		public WWW(string url, WWWForm form)
		{
			m_url = url;
			m_task = Start(url, form.data, form.headers);
			Listen();
		}

		/// <summary>
		/// Ignores version and caches nothing, so each call downloads again, where Unity keeps a
		/// versioned cache of asset bundles.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url);
		}

		public string url
		{
			get { return m_url; }
		}

		public bool isDone
		{
			get { return m_isDone; }
		}

		public float progress
		{
			// Jumps from 0 to 1 at completion, where Unity reports the fraction downloaded so far.
			get { return m_isDone ? 1f : 0f; }
		}

		public override bool keepWaiting
		{
			get { return !m_isDone; }
		}

		public string error
		{
			get { return m_isDone ? m_result.error : null; }
		}

		public byte[] bytes
		{
			get { return m_isDone && m_result.bytes != null ? m_result.bytes : new byte[0]; }
		}

		public string text
		{
			get
			{
				byte[] data = bytes;
				if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
				{
					return Encoding.UTF8.GetString(data, 3, data.Length - 3);
				}
				return Encoding.UTF8.GetString(data);
			}
		}

		public Texture2D texture
		{
			get
			{
				// As the engine: a new texture on each read, filled from the downloaded image.
				Texture2D result = new Texture2D(2, 2);
				if (m_isDone)
				{
					result.LoadImage(bytes);
				}
				return result;
			}
		}

		public void Dispose()
		{
			StopListening();
			m_cancel.Cancel();
		}

		public static string EscapeURL(string s)
		{
			if (s == null)
			{
				return null;
			}
			return EscapeBytes(Encoding.UTF8.GetBytes(s));
		}

		// Form/URL escaping as the engine's transcoder: letters, digits and -_.* kept, space as '+', the rest %XX.
		internal static string EscapeBytes(byte[] data)
		{
			const string hex = "0123456789ABCDEF";
			StringBuilder text = new StringBuilder(data.Length);
			foreach (byte b in data)
			{
				char c = (char)b;
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*')
				{
					text.Append(c);
				}
				else if (c == ' ')
				{
					text.Append('+');
				}
				else
				{
					text.Append('%').Append(hex[b >> 4]).Append(hex[b & 15]);
				}
			}
			return text.ToString();
		}

		private void Listen()
		{
			m_listening = true;
			EngineLoop.FrameStep += OnFrame;
		}

		private void StopListening()
		{
			if (m_listening)
			{
				m_listening = false;
				EngineLoop.FrameStep -= OnFrame;
			}
		}

		private void OnFrame(float deltaTime)
		{
			if (!m_task.IsCompleted)
			{
				return;
			}
			StopListening();
			m_result = m_task.Result;
			m_isDone = true;
		}

		private Task<Result> Start(string url, byte[] postData, Dictionary<string, string> headers)
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
			{
				return Task.FromResult(new Result { error = "<url> malformed" });
			}
			if (uri.IsFile)
			{
				return Task.Run(() => ReadFile(uri.LocalPath));
			}
			if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
			{
				return Task.FromResult(new Result { error = "<url> malformed" });
			}
			HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
			if (postData != null)
			{
				request.Content = new ByteArrayContent(postData);
			}
			if (headers != null)
			{
				foreach (KeyValuePair<string, string> header in headers)
				{
					if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
					{
						request.Content.Headers.Remove(header.Key);
						request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}
			}
			return Send(request, m_cancel.Token);
		}

		private static Result ReadFile(string path)
		{
			try
			{
				return new Result { bytes = File.ReadAllBytes(path), headers = new Dictionary<string, string>() };
			}
			catch (Exception)
			{
				return new Result { error = "Couldn't open file " + path };
			}
		}

		private static async Task<Result> Send(HttpRequestMessage request, CancellationToken cancel)
		{
			Result result = new Result();
			try
			{
				using (HttpResponseMessage response = await s_client.SendAsync(request, cancel).ConfigureAwait(false))
				{
					result.bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					result.headers = new Dictionary<string, string>();
					result.headers["STATUS"] = "HTTP/" + response.Version.ToString(2) + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
					foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
					{
						result.headers[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
					}
					foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
					{
						result.headers[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
					}
					if ((int)response.StatusCode >= 400)
					{
						result.error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (OperationCanceledException)
			{
				result.error = cancel.IsCancellationRequested ? "Request aborted" : "Request timeout";
			}
			catch (HttpRequestException e)
			{
				SocketException socket = e.InnerException as SocketException;
				if (socket != null && socket.SocketErrorCode == SocketError.HostNotFound)
				{
					result.error = "Cannot resolve destination host";
				}
				else if (socket != null)
				{
					result.error = "Cannot connect to destination host";
				}
				else
				{
					result.error = e.Message;
				}
			}
			catch (Exception e)
			{
				result.error = e.Message;
			}
			return result;
		}

		private struct Result
		{
			public byte[] bytes;
			public string error;
			public Dictionary<string, string> headers;
		}
	}
}

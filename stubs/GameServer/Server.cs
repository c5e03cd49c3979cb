// Stand-in for the game's server and master server: HTTP on 127.0.0.1 answering ms.php and every v1.0/<method>.php that ClientPlayerProfile calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Common.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed partial class Server
	{
		// GetMasterServerAddress.m_masterServerAddressInfo: the password the game decrypts the addresses with.
		public const string AddressPassword = "System.Linq";

		private readonly HttpListener m_listener;
		private readonly string m_dataFile;
		private readonly Store m_store;
		private readonly object m_lock = new object();
		private Task m_loop;

		private Server(HttpListener listener, int port, string dataFile)
		{
			m_listener = listener;
			m_dataFile = dataFile;
			m_store = Store.Load(dataFile);
			m_store.Save(dataFile); // a fresh server's file holds the content, for the person running it to edit
			BaseUrl = "http://127.0.0.1:" + port + "/";
			MasterUrl = BaseUrl;
		}

		// The base the game calls "<BaseUrl>v1.0/<method>.php" on (what ms.php answers, encrypted).
		public string BaseUrl { get; }

		// The master server base the game calls "<MasterUrl>ms.php?..." on.
		public string MasterUrl { get; }

		// AES.Encrypt(MasterUrl): the value for GetMasterServerAddress.m_masterServerURL.
		public string EncryptedMasterUrl
		{
			get { return AES.Encrypt(MasterUrl, AddressPassword, false); }
		}

		// AES.Encrypt(BaseUrl): what ms.php answers, and the value for the PlayerPrefs key "sba".
		public string EncryptedBaseUrl
		{
			get { return AES.Encrypt(BaseUrl, AddressPassword, false); }
		}

		// Starts listening on 127.0.0.1:port (0 = any free port); dataFile (optional) keeps the store between runs.
		public static Server Start(int port, string dataFile)
		{
			for (int attempt = 0; ; attempt++)
			{
				int usePort = port != 0 ? port : FreePort();
				HttpListener listener = new HttpListener();
				listener.Prefixes.Add("http://127.0.0.1:" + usePort + "/");
				try
				{
					listener.Start();
				}
				catch (HttpListenerException)
				{
					listener.Close();
					if (port != 0 || attempt >= 10)
					{
						throw;
					}
					continue;
				}
				Server server = new Server(listener, usePort, dataFile);
				server.m_loop = Task.Run(server.Loop);
				return server;
			}
		}

		public void Stop()
		{
			try
			{
				m_listener.Stop();
				m_listener.Close();
			}
			catch (ObjectDisposedException)
			{
			}
			try
			{
				m_loop?.Wait(2000);
			}
			catch (AggregateException)
			{
			}
		}

		private static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		private async Task Loop()
		{
			while (m_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await m_listener.GetContextAsync().ConfigureAwait(false);
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Handle(context);
				}
				catch (Exception e)
				{
					System.Console.Error.WriteLine("[GameServer] " + e);
					try
					{
						Reply(context.Response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
					}
					catch (Exception)
					{
					}
				}
			}
		}

		private void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath;
			Request req = Request.Read(request);
			if (path == "/ms.php")
			{
				// The master server: the game's base URL, encrypted as GetMasterServerAddress decrypts it.
				Reply(context.Response, 200, "text/plain", Encoding.UTF8.GetBytes(EncryptedBaseUrl));
				return;
			}
			const string prefix = "/v1.0/";
			if (!path.StartsWith(prefix, StringComparison.Ordinal) || !path.EndsWith(".php", StringComparison.Ordinal))
			{
				Reply(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
				return;
			}
			string method = path.Substring(prefix.Length, path.Length - prefix.Length - 4);
			Answer answer;
			lock (m_lock)
			{
				answer = Dispatch(method, req);
				if (answer.changed)
				{
					m_store.Save(m_dataFile);
				}
			}
			if (answer.bytes != null)
			{
				Reply(context.Response, 200, answer.contentType, answer.bytes);
			}
			else if (answer.json != null)
			{
				Reply(context.Response, 200, "application/json", Encoding.UTF8.GetBytes(answer.json.ToString(Formatting.None)));
			}
			else
			{
				Reply(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
			}
		}

		private static void Reply(HttpListenerResponse response, int status, string contentType, byte[] body)
		{
			response.StatusCode = status;
			response.ContentType = contentType;
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
			response.OutputStream.Close();
		}

		// A method's answer: JSON, or raw bytes (a screenshot), or nothing (404); changed = the store must be written.
		private struct Answer
		{
			public JObject json;
			public byte[] bytes;
			public string contentType;
			public bool changed;
		}

		// The fields of a request: query string, url-encoded form or multipart form (text fields and files).
		private sealed class Request
		{
			public readonly Dictionary<string, string> fields = new Dictionary<string, string>();
			public readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

			public string Get(string name)
			{
				string value;
				return fields.TryGetValue(name, out value) ? value : "";
			}

			// A field the game escaped with WWW.EscapeURL before adding it (names, search text, reports).
			public string GetEscaped(string name)
			{
				return WebUtility.UrlDecode(Get(name));
			}

			public int GetInt(string name, int fallback = 0)
			{
				int value;
				return int.TryParse(Get(name), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value) ? value : fallback;
			}

			public static Request Read(HttpListenerRequest http)
			{
				Request req = new Request();
				string query = http.Url.Query;
				if (query.Length > 1)
				{
					req.ParseUrlEncoded(query.Substring(1));
				}
				if (!http.HasEntityBody)
				{
					return req;
				}
				byte[] body;
				using (MemoryStream buffer = new MemoryStream())
				{
					http.InputStream.CopyTo(buffer);
					body = buffer.ToArray();
				}
				string type = http.ContentType ?? "";
				if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
				{
					int at = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
					if (at >= 0)
					{
						req.ParseMultipart(body, type.Substring(at + 9).Trim('"'));
					}
				}
				else
				{
					req.ParseUrlEncoded(Encoding.UTF8.GetString(body));
				}
				return req;
			}

			private void ParseUrlEncoded(string text)
			{
				foreach (string pair in text.Split('&'))
				{
					if (pair.Length == 0)
					{
						continue;
					}
					int eq = pair.IndexOf('=');
					string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
					string value = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
					fields[name] = value;
				}
			}

			private void ParseMultipart(byte[] body, string boundary)
			{
				byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
				int pos = IndexOf(body, delimiter, 0);
				while (pos >= 0)
				{
					int start = pos + delimiter.Length;
					if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-')
					{
						break;
					}
					start += 2;
					int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
					int next = IndexOf(body, delimiter, start);
					if (headEnd < 0 || next < 0)
					{
						break;
					}
					string head = Encoding.UTF8.GetString(body, start, headEnd - start);
					int dataStart = headEnd + 4;
					int dataEnd = next - 2;
					byte[] data = new byte[Math.Max(0, dataEnd - dataStart)];
					Array.Copy(body, dataStart, data, 0, data.Length);
					string name = HeaderParam(head, "name");
					if (name != null)
					{
						if (HeaderParam(head, "filename") != null)
						{
							files[name] = data;
						}
						else
						{
							fields[name] = Encoding.UTF8.GetString(data);
						}
					}
					pos = next;
				}
			}

			private static string HeaderParam(string head, string param)
			{
				foreach (string line in head.Split(new[] { "\r\n" }, StringSplitOptions.None))
				{
					if (!line.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}
					foreach (string part in line.Split(';'))
					{
						string p = part.Trim();
						if (p.StartsWith(param + "=", StringComparison.OrdinalIgnoreCase))
						{
							return p.Substring(param.Length + 1).Trim('"');
						}
					}
				}
				return null;
			}

			private static int IndexOf(byte[] data, byte[] pattern, int from)
			{
				for (int i = Math.Max(0, from); i <= data.Length - pattern.Length; i++)
				{
					int j = 0;
					while (j < pattern.Length && data[i + j] == pattern[j])
					{
						j++;
					}
					if (j == pattern.Length)
					{
						return i;
					}
				}
				return -1;
			}
		}
	}
}

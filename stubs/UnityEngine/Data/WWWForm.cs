// Stand-in for the engine's WWWForm: fields posted as application/x-www-form-urlencoded, multipart with binary data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		private readonly List<string> m_names = new List<string>();
		private readonly List<byte[]> m_values = new List<byte[]>();
		private readonly List<string> m_fileNames = new List<string>();
		private readonly List<string> m_types = new List<string>();
		private readonly string m_boundary;
		private bool m_containsFiles;

		public WWWForm()
		{
			const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
			System.Random random = new System.Random();
			char[] boundary = new char[40];
			for (int i = 0; i < boundary.Length; i++)
			{
				boundary[i] = chars[random.Next(chars.Length)];
			}
			m_boundary = new string(boundary);
		}

		public void AddField(string fieldName, string value)
		{
			m_names.Add(fieldName);
			m_fileNames.Add(null);
			m_values.Add(Encoding.UTF8.GetBytes(value ?? string.Empty));
			m_types.Add("text/plain; charset=\"utf-8\"");
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			m_containsFiles = true;
			m_names.Add(fieldName);
			m_fileNames.Add(string.IsNullOrEmpty(fileName) ? "file.dat" : fileName);
			m_values.Add(contents ?? new byte[0]);
			m_types.Add(string.IsNullOrEmpty(mimeType) ? "application/octet-stream" : mimeType);
		}

		public Dictionary<string, string> headers
		{
			get
			{
				Dictionary<string, string> result = new Dictionary<string, string>();
				if (m_containsFiles)
				{
					result["Content-Type"] = "multipart/form-data; boundary=" + m_boundary;
				}
				else
				{
					result["Content-Type"] = "application/x-www-form-urlencoded";
				}
				return result;
			}
		}

		public byte[] data
		{
			get { return m_containsFiles ? MultipartData() : UrlEncodedData(); }
		}

		private byte[] UrlEncodedData()
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < m_names.Count; i++)
			{
				if (i > 0)
				{
					text.Append('&');
				}
				text.Append(WWW.EscapeURL(m_names[i]));
				text.Append('=');
				text.Append(WWW.EscapeBytes(m_values[i]));
			}
			return Encoding.ASCII.GetBytes(text.ToString());
		}

		private byte[] MultipartData()
		{
			MemoryStream stream = new MemoryStream();
			for (int i = 0; i < m_names.Count; i++)
			{
				StringBuilder head = new StringBuilder();
				head.Append("--").Append(m_boundary).Append("\r\n");
				if (m_fileNames[i] == null)
				{
					head.Append("Content-Type: ").Append(m_types[i]).Append("\r\n");
					head.Append("Content-disposition: form-data; name=\"").Append(m_names[i]).Append("\"\r\n\r\n");
				}
				else
				{
					head.Append("Content-disposition: form-data; name=\"").Append(m_names[i]).Append("\"; filename=\"").Append(m_fileNames[i]).Append("\"\r\n");
					head.Append("Content-Type: ").Append(m_types[i]).Append("\r\n\r\n");
				}
				Write(stream, Encoding.UTF8.GetBytes(head.ToString()));
				Write(stream, m_values[i]);
				Write(stream, Encoding.ASCII.GetBytes("\r\n"));
			}
			Write(stream, Encoding.ASCII.GetBytes("--" + m_boundary + "--\r\n"));
			return stream.ToArray();
		}

		private static void Write(MemoryStream stream, byte[] bytes)
		{
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}

/*
 * Holds downloaded images in a fixed pool of textures, reusing the slot with the oldest use time.
 * Callers poll RequestTexture: a hit returns the texture and refreshes its time, a miss queues the
 * URL. Update, which needs Start to have set the MonoBehaviour and built the pool, starts up to
 * three DoRequest coroutines and clears the failure list a minute after the latest failure.
 * DoRequest tries a Resources asset, then a file in persistentDataPath, then the web, saving
 * downloads to disk and loading the bytes into the chosen slot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

internal static class g_ScreenshotsCache
{
	/// <summary>
	/// Start overwrites these defaults; the pool length is fixed there.
	/// </summary>
	public static int m_maxTextureCache			= 12; // max textures in cache
	public static int m_cachedTexWidth			= 128;
	public static int m_cachedTexHeight			= 128;
	public const  int m_maxSimultaneousRequests	= 3;
	
	private class CachedTex
	{
		public Texture2D m_tex2D;
		/// <summary>
		/// Time.time of the last hit or load; 0 for unused slots, so GetTexCacheIndex picks them
		/// before used ones.
		/// </summary>
		public float m_timestamp;
		/// <summary>
		/// Empty marks a slot with no usable image; RequestTexture rejects "", so such a slot is
		/// never returned.
		/// </summary>
		public string m_url;
		
		public CachedTex(Texture2D tex2D)
		{
			m_tex2D		= tex2D;
			m_timestamp	= 0.0f;
			m_url		= "";
		}
	}
	
	static CachedTex[]	m_cachedTex2D			= null;
	
	/// <summary>
	/// URLs waiting, URLs with a coroutine in flight, and URLs that failed and are not queued again
	/// until the list clears.
	/// </summary>
	static List<string>	m_requestsQueue			= new List<string>();
	static List<string>	m_requestsRunning		= new List<string>();
	static List<string>	m_requestsError			= new List<string>();
	static float		m_requestsErrorResetTimer	= 0.0f;
	
	public static MonoBehaviour m_monoBehaviour = null;
	
	public static void Start(MonoBehaviour mb, int maxTextureCache, int cachedTexWidth, int cachedTexHeight)
	{
		m_maxTextureCache	= maxTextureCache;
		m_cachedTexWidth	= cachedTexWidth;
		m_cachedTexHeight	= cachedTexHeight;
		
		m_cachedTex2D = new CachedTex[m_maxTextureCache];
		
		m_monoBehaviour= mb;
		
		for(int i=0; i<m_cachedTex2D.Length; i++)
		{
            // LoadImage later replaces size and format with those of the loaded image, so these
            // only set the initial state.
            m_cachedTex2D[i] = new CachedTex(new Texture2D(m_cachedTexWidth, m_cachedTexHeight, TextureFormat.DXT1, false));
		}
    }
	public static void Update(float dt)
	{
		if(m_monoBehaviour == null)
			return;
		
		// Fills free request slots from the front of the queue; a URL already running is dropped
		// rather than queued again.
		while(m_requestsRunning.Count < m_maxSimultaneousRequests)
		{
			if(m_requestsQueue.Count == 0)
				break;
			
			string url = m_requestsQueue[0];
			m_requestsQueue.RemoveAt(0);
			
			if(m_requestsRunning.Contains(url) == false)
			{
				m_requestsRunning.Add(url);
				m_monoBehaviour.StartCoroutine(DoRequest(url));
			}
		}
		
		// Each failure resets the timer to 60, so the whole list clears 60 seconds after the
		// latest failure.
		if(m_requestsErrorResetTimer > 0)
		{
			m_requestsErrorResetTimer -= dt;
			if(m_requestsErrorResetTimer <= 0)
			{
				m_requestsError.Clear();
			}
		}
	}

	public static Texture2D RequestTexture(string url)
	{
		// Null means not loaded yet, and callers must ask again on a later frame.
		if(url == "" || m_monoBehaviour == null)
			return null;
		
		for(int i=0; i<m_cachedTex2D.Length; i++)
		{
			if(m_cachedTex2D[i].m_url == url)
			{
				m_cachedTex2D[i].m_timestamp = Time.time;
				return m_cachedTex2D[i].m_tex2D;
			}
		}
		
		if(	m_requestsQueue.Contains(url) == false && 
		   	m_requestsRunning.Contains(url) == false && 
			m_requestsError.Contains(url) == false)
		{
			m_requestsQueue.Add(url);
		}
		
		return null;
	}
	public static void ForgetTexture(string url)
	{
		// Only queued URLs are removed; a running request still finishes and fills a slot.
		if(url == "" || m_monoBehaviour == null)
		{
			return;
		}
		
		if(m_requestsQueue.Contains(url))
		{
			m_requestsQueue.Remove(url);
		}
	}
	
    static int GetTexCacheIndex()
	{
		int chosenTimestap	= 0;
		float curTimestamp	= 0.0f;
		
		for(int i=0; i<m_cachedTex2D.Length; i++)
		{
			// The first slot seeds the search and strict < keeps the lowest index among ties:
			// times {5, 0, 0} pick index 1.
			if(i == 0 || m_cachedTex2D[i].m_timestamp < curTimestamp)
			{
				curTimestamp	= m_cachedTex2D[i].m_timestamp;
				chosenTimestap	= i;
			}
		}
		
		return chosenTimestap;
	}
	
	static IEnumerator DoRequest(string url)
	{
		string localImageFilename = UnityEngine.Application.persistentDataPath+"/"+URLToLocalImageFilename(url);
		bool loaded = false;
		
		// CHECK RESOURCES
		{
			string sname = URLToLocalImageFilename(url);
			int index = sname.LastIndexOf(".");
			if(index >= 0)
				sname = sname.Substring(0, index);

			TextAsset tAsset = (TextAsset) Resources.Load(sname, typeof(TextAsset));
			if(tAsset != null)
			{
				int texCacheIndex = GetTexCacheIndex();
				
				if(m_cachedTex2D[texCacheIndex].m_tex2D.LoadImage(tAsset.bytes))
				{
					m_cachedTex2D[texCacheIndex].m_timestamp	= Time.time;
					m_cachedTex2D[texCacheIndex].m_url			= url;
					
					loaded = true;
				}
				else
				{
					// The slot's texture may have been overwritten, so clearing the URL stops it
					// being returned for its previous image.
					m_cachedTex2D[texCacheIndex].m_url			= "";
				}
			}
		}
		
		// CHECK FOR PREVIOUSLY DOWNLOADED FILES
		if(loaded == false)
		{
			if(File.Exists(localImageFilename) == true)
			{
				byte[] fileData = null;
				try
				{
					// Read errors are ignored and the code falls through to the web download.
					fileData = File.ReadAllBytes(localImageFilename);
				}
				catch(System.Exception)
				{
				}
				if(fileData != null)
				{
					int texCacheIndex = GetTexCacheIndex();
					
					if(m_cachedTex2D[texCacheIndex].m_tex2D.LoadImage(fileData))
					{
						m_cachedTex2D[texCacheIndex].m_timestamp	= Time.time;
						m_cachedTex2D[texCacheIndex].m_url			= url;
						
						loaded = true;
					}
					else
					{
						m_cachedTex2D[texCacheIndex].m_url			= "";
					}
				}
			}	
		}

		// DOWNLOAD WEB
		if(loaded == false && m_requestsError.Contains(url) == false)
		{
			WWW imageRequest = new WWW(url);
			
			// The coroutine pauses here until the download ends.
			yield return imageRequest;
			
			if (string.IsNullOrEmpty (imageRequest.error) == true && imageRequest.bytes.Length > 0) 
			{
				try
				{
					// A failed write is ignored; the image still loads from memory but will be
					// fetched again later.
					File.WriteAllBytes(localImageFilename, imageRequest.bytes);
				}
				catch(System.Exception)
				{
				}
				
				int texCacheIndex = GetTexCacheIndex();
				
				if(m_cachedTex2D[texCacheIndex].m_tex2D.LoadImage(imageRequest.bytes))
				{
					m_cachedTex2D[texCacheIndex].m_timestamp	= Time.time;
					m_cachedTex2D[texCacheIndex].m_url			= url;
				}
				else
				{
					m_cachedTex2D[texCacheIndex].m_url			= "";
					m_requestsError.Add(url);
					m_requestsErrorResetTimer = 60.0f;
				}
			} 
			else
			{
				m_requestsError.Add(url);
				m_requestsErrorResetTimer = 60.0f;
			}
			
			imageRequest.Dispose();
		}
		
		// Freed on every path so Update can start the next queued URL.
		m_requestsRunning.Remove(url);
	}
	static string URLToLocalImageFilename(string url)
	{
		// Flattens the URL into one filename by turning separator and query characters into "_".
		return "IMG_"+url.Replace("/", "_").
			Replace("\\", "_").
			Replace("+", "_").
			Replace("?", "_").
			Replace(":", "_").
			Replace("/", "_").
			Replace("&", "_").
			Replace(" ", "_");
	}
    
}

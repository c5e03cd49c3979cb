using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

//-------------------------------------------------------------------------------------------------
static class g_FacebookUserPictureCache
{
	//---------------------------------------------------------------------------------------------
	private class CachedTex
    {
        public Texture2D m_tex2D;   // textura da imagem do usuario do facebook deste slot
        public float m_timestamp;   // timestamp da ultima renderizacao em tela ( usado para LRU )
        public string m_url;        // URL da textura do usuario do facebook resolvida que esta guardada neste slot


        public CachedTex( Texture2D tex2D )
        {
            m_tex2D = tex2D;
            m_timestamp = 0f;
            m_url = string.Empty;
        }
    }

    //---------------------------------------------------------------------------------------------
    public static int m_maxTextureCache = 12;       // maximo de texturas de usuarios do facebook guardadas em cache simultaneamente
                                                    //  set-apenas-em-Start() ( Start() faz este set antes de qualquer outro metodo )
    public static int m_cachedTexWidth = 128;       // largura em pixels das texturas em cache
                                                    //  set-apenas-em-Start() ( Start() faz este set antes de qualquer outro metodo )
    public static int m_cachedTexHeight = 128;      // altura em pixels das texturas em cache
                                                    //  set-apenas-em-Start() ( Start() faz este set antes de qualquer outro metodo )

    private static CachedTex[] m_cachedTex2D = null;


    // ATENCAO: fila de URLs sem download 
    private static List<string> m_requestsQueue = new List<string>();

    // ATENCAO: no maximo m_maxSimultaneousRequests URLs jah em andamento
    public const int m_maxSimultaneousRequests = 3;
	
    // ATENCAO: URLs em andamento
    private static List<string> m_requestsRunning = new List<string>();

    // ATENCAO: URLs em erro, tica a espera que usuario tente de novo
    private static List<string> m_requestsError = new List<string>();
    private static float m_requestsErrorResetTimer = 0f;

    //---------------------------------------------------------------------------------------------
    public static MonoBehaviour m_monoBehaviour = null;

    //---------------------------------------------------------------------------------------------
    public static void Start( MonoBehaviour mb, int maxTextureCache, int cachedTexWidth, int cachedTexHeight )
    {
        m_maxTextureCache = maxTextureCache;
        m_cachedTexWidth = cachedTexWidth;
        m_cachedTexHeight = cachedTexHeight;
        m_cachedTex2D = new CachedTex[ m_maxTextureCache ];
        m_monoBehaviour = mb;

        for( int i = 0 ; i < m_cachedTex2D.Length ; i++ )
        {
            m_cachedTex2D[ i ] = new CachedTex( new Texture2D( m_cachedTexWidth, m_cachedTexHeight, TextureFormat.DXT1, false ) );
        }
    }

    //---------------------------------------------------------------------------------------------
    public static void Update( float dt )
    {
        if( m_monoBehaviour == null ) return;

        // ATENCAO: Mantem a atividade de baixar texturas sempre o maximo possivel de simultaneas
        //  ( mas uma de cada vez, sequencialmente )
        while( m_requestsRunning.Count < m_maxSimultaneousRequests )
        {
            if( m_requestsQueue.Count == 0 )
            {
                break;
            }

            string url = m_requestsQueue[ 0 ];
            m_requestsQueue.RemoveAt( 0 );
            if( m_requestsRunning.Contains( url ) )
            {
                continue;
            }
            else
            {
                m_requestsRunning.Add( url );
                m_monoBehaviour.StartCoroutine( DoRequest( url ) );
            }
        }

        // ATENCAO: Esvazia a fila de URLs em erro periodicamente para que possa tentar de novo
        if( m_requestsErrorResetTimer > 0.0f )
        {
            m_requestsErrorResetTimer -= dt;
            if( m_requestsErrorResetTimer <= 0.0f )
            {
                m_requestsError.Clear();
            }
        }
    }

    //---------------------------------------------------------------------------------------------
    public static Texture2D RequestTexture( string url )
    {
        if( m_monoBehaviour == null || url == string.Empty ) return null;

        // ATENCAO: Se jah esta resolvida numa das texturas em cache, devolve ela
        for( int i = 0 ; i < m_cachedTex2D.Length ; i++ )
        {
            if( m_cachedTex2D[ i ].m_url == url )
            {
                m_cachedTex2D[ i ].m_timestamp = Time.time;
                return m_cachedTex2D[ i ].m_tex2D;
            }
        }

        // ATENCAO: Caso contrario, mete na fila de downloads ( desde que jah nao esteja enfileirado
        //  ou em andamento neste momento )
        if( m_requestsQueue.Contains( url ) == false && m_requestsRunning.Contains( url ) == false && m_requestsError.Contains( url ) == false )
        {
            Debug.Log("*** START REQUEST: " + url);
            m_requestsQueue.Add( url );
        }

        // ATENCAO: Ainda nao foi baixada e transformada em textura
        return null;
    }

    //---------------------------------------------------------------------------------------------
    public static void ForgetTexture( string url )
    {
        if( m_monoBehaviour == null || url == string.Empty ) return;

        // ATENCAO: Se jah esta na fila de download, remove ela dah
        if( m_requestsQueue.Contains( url ) )
        {
            Debug.Log("*** REMOVE REQUEST: " + url);
            m_requestsQueue.Remove( url );
            return;
        }

        // ATENCAO: Se estah em andamento, a ideia eh fazer Destroy(WWW) mas a gente nao tem ponteiro para o WWW, entao o jeito 
        //  eh esperar acabar.
    }

    //---------------------------------------------------------------------------------------------
    private static int GetTexCacheIndex()
    {
        int oldestTex2D = 0;
        float oldestTex2DTimestamp = 0f;
        for( int i = 0 ; i < m_cachedTex2D.Length ; i++ )
        {
            if( i == 0 || m_cachedTex2D[ i ].m_timestamp < oldestTex2DTimestamp )
            {
                oldestTex2DTimestamp = m_cachedTex2D[ i ].m_timestamp;
                oldestTex2D = i;
            }
        }
        return oldestTex2D;
    }

    //---------------------------------------------------------------------------------------------
    private static IEnumerator DoRequest( string url )
    {
        Debug.Log("*** PERFORM REQUEST: " + url);

        // ATENCAO: NOME DO ARQUIVO LOCAL COM BASE NA URL FB
        int i = url.LastIndexOf( '/' );
        string localImageFilename = Application.persistentDataPath + "/" + URLToLocalImageFilename( url );

        // ATENCAO: TEXTURA DEFAULT ( estatica, pois quando a internet nao ta legal a gente nao bloqueia a tela nem baixa nada )
        bool loaded = false;
        {
            string defaultResourceName = URLToLocalImageFilename( url );
            int q = defaultResourceName.LastIndexOf( "." );
            if( q >= 0 ) defaultResourceName = defaultResourceName.Substring( 0, q );
            TextAsset defaultTextAsset = (TextAsset)( Resources.Load( defaultResourceName, typeof( TextAsset ) ) );
            if( defaultTextAsset != null )
            {
                Debug.Log( "*** DEFAULT FOUND: " + url );
                int defaultTex2DIndex = GetTexCacheIndex();
                bool result = m_cachedTex2D[ defaultTex2DIndex ].m_tex2D.LoadImage( defaultTextAsset.bytes ); 
                if( result )
                {
                    m_cachedTex2D[ defaultTex2DIndex ].m_timestamp = Time.time;
                    m_cachedTex2D[ defaultTex2DIndex ].m_url = url;
                    Debug.Log( "*** DEFAULT CONVERTED: " + url );
                    loaded = true;
                }
                else
                {
                    Debug.Log( "*** DEFAULT ERROR: LoadImage failed.");
                    m_cachedTex2D[ defaultTex2DIndex ].m_url = "";
                }
            }
        }

        // ATENCAO: TENTATIVA LOCAL ( evita ter que baixar da Internet varias vezes )
        if( ( loaded == false ) && File.Exists( localImageFilename ) )
        {
            byte[] data = null;
            try
            {
                data = File.ReadAllBytes( localImageFilename );
            }
            catch( System.Exception e )
            {
                Debug.LogError( "*** LOCAL READ ERROR: " + e.Message );
            }
            if( data != null )
            {
                Debug.Log("*** LOCAL CACHED: " + url);
                int localTex2DIndex = GetTexCacheIndex();
                bool result = m_cachedTex2D[ localTex2DIndex ].m_tex2D.LoadImage( data );
                if( result )
                {
                    m_cachedTex2D[ localTex2DIndex ].m_timestamp = Time.time;
                    m_cachedTex2D[ localTex2DIndex ].m_url = url;
                    Debug.Log( "*** LOCAL CONVERTED: " + url );
                    loaded = true;
                }
                else
                {
                    Debug.Log( "*** LOCAL ERROR: LoadImage failed.");
                    m_cachedTex2D[ localTex2DIndex ].m_url = "";
                }
            }
        }

        // ATENCAO: ULTIMO RECURSO => TENTATIVA REMOTA
        if( ( loaded == false ) && ( m_requestsError.Contains( url ) == false ) )
        {
            WWW imageRequest = new WWW( url );
            yield return imageRequest;

            if( string.IsNullOrEmpty( imageRequest.error ) && ( imageRequest.bytes.Length > 0 ) )
            {
                Debug.Log("*** REMOTE ARRIVED: " + url);

                try
                {
                    File.WriteAllBytes( localImageFilename, imageRequest.bytes );
                    Debug.Log("*** REMOTE SAVED: " + localImageFilename);
                }
                catch( System.Exception e )
                {
                    Debug.LogError( "*** REMOTE SAVE ERROR: " + e.Message );
                }
					
                int remoteTex2DIndex = GetTexCacheIndex();
                bool result = m_cachedTex2D[ remoteTex2DIndex ].m_tex2D.LoadImage( imageRequest.bytes );
                if( result ) {
                    m_cachedTex2D[ remoteTex2DIndex ].m_timestamp = Time.time;
                    m_cachedTex2D[ remoteTex2DIndex ].m_url = url;
                    Debug.Log( "*** REMOTE CONVERTED: " + url );
                }
                else
                {
                    Debug.Log( "*** REMOTE ERROR: LoadImage failed.");
                    m_cachedTex2D[ remoteTex2DIndex ].m_url = "";

                    m_requestsError.Add( url );
                    m_requestsErrorResetTimer = 60.0f;
                }
            }
            else
            {
                Debug.LogError( "*** REMOTE ERROR: " + imageRequest.error );

                m_requestsError.Add( url );
                m_requestsErrorResetTimer = 60.0f;
            }

            imageRequest.Dispose();
        }

        m_requestsRunning.Remove( url );
    }

    //---------------------------------------------------------------------------------------------
	private static string URLToLocalImageFilename(string url)
	{
		string filename = "IMG_" + url.Replace("/", "_").Replace("\\", "_").Replace("+", "_").Replace("?", "_").Replace(":", "_").Replace("/", "_").Replace("&", "_").Replace(" ","_");

		return filename;
	}
}

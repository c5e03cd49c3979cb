/*
 * Wraps the Facebook Unity SDK behind static methods and a small state machine held in the static
 * m_state. Init starts SDK initialization and LogIn asks for read permissions. Each SDK callback
 * then moves the machine on, so a login runs LoggingIn, RetrievingPlayerInfo,
 * RetrievingFriendsInfo and ends in Connected, or in Disconnected on any failure. Caller delegates
 * are kept in static fields and fired from those callbacks. The scene component feeds Update into
 * both the state machine and g_FacebookUserPictureCache, which User.GetPictureTex2D uses for
 * profile pictures. Start has to run first, because it sizes that cache and gives it this
 * component for coroutines.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;

//-------------------------------------------------------------------------------------------------

public delegate void FacebookInitOk();
public delegate void FacebookInitError();
public delegate void FacebookOnAppFocusChange( bool focus );
public delegate void FacebookOnPlayerInfo( ManagerFacebook.User player );
public delegate void FacebookOnFriendsInfo( List<ManagerFacebook.User> friends );
public delegate void FacebookLoginOk();
public delegate void FacebookLoginError();
public delegate void FacebookShareLinkOk( string postId );
public delegate void FacebookShareLinkErrorOrCancel( bool cancelled );
public delegate void FacebookAppInviteOk();
public delegate void FacebookAppInviteErrorOrCancel( bool cancelled );

//-------------------------------------------------------------------------------------------------

public class ManagerFacebook : MonoBehaviour
{
    //---------------------------------------------------------------------------------------------
    public class User
    {
        public string m_fbId;
        public string m_name;

        public User( string id, string name )
        {
            m_fbId = id;
            m_name = name;
        }

        /// <summary>
        /// Returns null until the cache holds a texture for this id. A URL that is already queued,
        /// running or in error is not queued again, and a cached hit refreshes its timestamp, so
        /// calling this every frame while drawing both waits for the download and keeps the picture
        /// from being evicted.
        /// </summary>
        public Texture2D GetPictureTex2D()
        {
            // Width and height in the query match the cache texture size, so with the default 128
            // the URL ends in picture?width=128&height=128.
            Texture2D tex = g_FacebookUserPictureCache.RequestTexture( "http://graph.facebook.com/" + m_fbId + 
                "/picture?width=" + g_FacebookUserPictureCache.m_cachedTexWidth + 
                "&height=" + g_FacebookUserPictureCache.m_cachedTexHeight );
            return tex;
        }
    }

    //---------------------------------------------------------------------------------------------
    private enum State
    {
        /// <summary>
        /// Null is the state before any Init; Init only starts again from Null or Error.
        /// </summary>
        Null,
        Initializing,
        LoggingIn,
        Connected,
        Disconnected,
        Error,
        /// <summary>
        /// These two plus LoggingIn form IsLoggingIn, the stretch between the login request and
        /// Connected.
        /// </summary>
        RetrievingPlayerInfo,
        RetrievingFriendsInfo
    };

    //---------------------------------------------------------------------------------------------
    public int m_maxUserPicturesOnScreen = 16;
    /// <summary>
    /// Used for both the width and the height of every cache texture; the field above sets how many
    /// cache slots Start creates.
    /// </summary>
    public int m_userPictureSizePixels = 128;

    //---------------------------------------------------------------------------------------------
    private static FacebookInitOk m_callbackInitOk = null;
    /// <summary>
    /// Callback fields are static and are overwritten by each Init, LogIn, ShareLink or AppInvite
    /// call, so only the latest caller's delegates fire.
    /// </summary>
    private static FacebookInitError m_callbackInitError = null;
    private static FacebookOnAppFocusChange m_callbackOnAppFocusChange = null;
    private static FacebookOnPlayerInfo m_callbackOnPlayerInfo = null;
    private static FacebookOnFriendsInfo m_callbackOnFriendsInfo = null;
    private static FacebookLoginOk m_callbackLoginOk = null;
    private static FacebookLoginError m_callbackLoginError = null;
    private static FacebookShareLinkOk m_callbackShareLinkOk = null;
    private static FacebookShareLinkErrorOrCancel m_callbackShareLinkError = null;
    private static FacebookAppInviteOk m_callbackAppInviteOk = null;
    private static FacebookAppInviteErrorOrCancel m_callbackAppInviteError = null;

    //---------------------------------------------------------------------------------------------
    private static State m_state = State.Null;

    //---------------------------------------------------------------------------------------------
    public static bool IsInitialized()
    {
        return FB.IsInitialized;
    }
    public static bool IsLoggedIn()
    {
        // All three are needed: the SDK may already hold a token while the player and friends
        // fetch is still running, and only Connected means that fetch finished.
        return IsInitialized() && FB.IsLoggedIn && m_state == State.Connected;
    }
    public static bool IsLoggingIn()
    {
        // True across the whole login chain, so LogIn refuses to start a second login while the
        // profile or friends request is outstanding.
        return m_state == State.LoggingIn || 
               m_state == State.RetrievingPlayerInfo ||
               m_state == State.RetrievingFriendsInfo;
    }

    //---------------------------------------------------------------------------------------------
    public static bool Init( FacebookInitOk callbackOk, FacebookInitError callbackError, 
        FacebookOnAppFocusChange callbackOnAppFocusChange,
        FacebookOnPlayerInfo callbackOnPlayerInfo, FacebookOnFriendsInfo callbackOnFriendsInfo )
    {
        bool isInited = FB.IsInitialized;
        // Callbacks are stored before the guard, so a call that returns false still replaces the
        // delegates used by later SDK results.
        m_callbackInitOk = callbackOk;
        m_callbackInitError = callbackError;
        m_callbackOnAppFocusChange = callbackOnAppFocusChange;
        m_callbackOnPlayerInfo = callbackOnPlayerInfo;
        m_callbackOnFriendsInfo = callbackOnFriendsInfo;
        // Refuses when the SDK is already up or an earlier Init is in flight or done; from Error
        // it retries, e.g. after InitCallback set Error, a new Init enters Initializing again.
        if( isInited || ( ( m_state != State.Null ) && ( m_state != State.Error ) ) ) return false;
        EnterState( State.Initializing );

        return true;
    }
    //---------------------------------------------------------------------------------------------
    public static bool LogIn( FacebookLoginOk callbackOk, FacebookLoginError callbackError )
    {
        if( FB.IsLoggedIn || IsLoggingIn() ) return false;
        m_callbackLoginOk = callbackOk;
        m_callbackLoginError = callbackError;
        // Entering LoggingIn is what opens the SDK login; its result arrives in AuthCallback.
        EnterState( State.LoggingIn );
        ManagerAnalytics.LogFacebook( ManagerAnalytics.FacebookState.Login );

        return true;
    }
    //---------------------------------------------------------------------------------------------
    public static bool LogOut()
    {
        // Works only from Connected with a live token; a session still fetching player or friends
        // info can't be logged out here.
        if( !IsLoggedIn() ) return false;
        FB.LogOut();
        EnterState( State.Disconnected );

        // Clears the stored Facebook id locally, then sends the profile to the server; the game is
        // saved only in the success delegate.
        PlayerProfile.gameData.info.fbId = string.Empty;
        ManagerNetwork.instance.m_clientPlayerProfile.SetPlayerInfo( 
            PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, PlayerProfile.gameData.info,
            delegate() {
                Debug.Log( "SetPlayerInfo: OK." );
                PlayerProfile.SaveGame( true );
            } ,
            delegate( string errorCode ) {
                Debug.Log( "SetPlayerInfo: Error = " + errorCode );
            },
            3, string.Empty );
        ManagerAnalytics.LogFacebook( ManagerAnalytics.FacebookState.Logout );

        return true;
    }
    //---------------------------------------------------------------------------------------------
    public static bool LogAppEvent( string eventName, Dictionary<string,object> eventParams )
    {
        // Needs the SDK initialized, not a login.
        if( !IsInitialized() ) return false;
        // The null argument is the SDK's optional value-to-sum.
        FB.LogAppEvent( eventName.ToString(), null, eventParams );
        return true;
    }
    //---------------------------------------------------------------------------------------------
    public static bool ShareLink( string title, string desc, string contentURL, string imageURL, 
                                  FacebookShareLinkOk callbackOk, FacebookShareLinkErrorOrCancel callbackError )
    {
        if( !IsLoggedIn() ) return false;

        // Callbacks are stored before the Uri constructors, so a malformed or null URL throws
        // after they were replaced and no share starts.
        m_callbackShareLinkOk = callbackOk;
        m_callbackShareLinkError = callbackError;

        System.Uri url = new System.Uri( contentURL );
        System.Uri urlImage = new System.Uri( imageURL );
        // Title and description lose any &nbsp; text first; the outcome comes back through
        // ShareCallback.
        FB.ShareLink( url, RemoveStringTags(title), RemoveStringTags(desc), urlImage, ShareCallback );

        return true;
    }
    //---------------------------------------------------------------------------------------------
    public static bool AppInvite( string appLinkURL, string previewImageURL, FacebookAppInviteOk callbackOk, FacebookAppInviteErrorOrCancel callbackError )
    {
        if( !IsLoggedIn() ) return false;

        m_callbackAppInviteOk = callbackOk;
        m_callbackAppInviteError = callbackError;
        // Mobile SDK call; the result arrives in InviteCallback.
        FB.Mobile.AppInvite( new System.Uri( appLinkURL ) , new System.Uri( previewImageURL ),  InviteCallback );

        return true;
    }

    private void Start()
    {
        // Sets up the picture cache before Init so User.GetPictureTex2D has slots and a component
        // to run download coroutines on.
        g_FacebookUserPictureCache.Start( this, m_maxUserPicturesOnScreen, m_userPictureSizePixels, m_userPictureSizePixels );
        Init( delegate { 
            Debug.Log( "ManagerFacebook.Init: OK." );           
        },
        delegate {
            Debug.Log( "ManagerFacebook.Init: Error." );
        },
        delegate ( bool focus ) {
            Debug.Log( "ManagerFacebook.Init: On focus change..." );
        },
        delegate ( User player ) {
            Debug.Log( "ManagerFacebook.Init: On player info...." );
            
            // Updates the profile only when Facebook reports a different id and the player already
            // has a login id, then pushes it to the server.
            if( player.m_fbId != PlayerProfile.gameData.info.fbId && PlayerProfile.gameData.login.id.Length > 0 )
            {
                PlayerProfile.gameData.info.fbId = player.m_fbId;
                // The Facebook name replaces the in-game name.
                PlayerProfile.gameData.info.gameName = player.m_name;

                ManagerNetwork.instance.m_clientPlayerProfile.SetPlayerInfo( 
                	PlayerProfile.gameData.login.id, PlayerProfile.gameData.login.passcode, PlayerProfile.gameData.info,
	                delegate() {
	                    Debug.Log( "SetPlayerInfo: OK." );
	                    PlayerProfile.SaveGame( true );
	                } ,
	                delegate( string errorCode ) {
	                    Debug.Log( "SetPlayerInfo: Error = " + errorCode );
	                },
	                3, string.Empty );
            }
        },
        delegate ( List<User> friends ) {
            // Replaces the stored friend list with the one just fetched.
            PlayerProfile.gameData.fbFriends = friends;
            Debug.Log( "ManagerFacebook.Init: On friends info, " + friends.Count + " friend(s)..." );
        });
    }
    //---------------------------------------------------------------------------------------------
    private void Update()
    {
        // Only the Connected state does per-frame work.
        UpdateState( Time.deltaTime );

        g_FacebookUserPictureCache.Update( Time.deltaTime );
    }
    //---------------------------------------------------------------------------------------------
    private static void EnterState( State nextState )
    {
        // Re-entering the current state does nothing, so a repeated request never repeats its SDK
        // call.
        if( nextState == m_state ) return;
        LeaveState( nextState );
        Debug.Log( "Facebook EnterState: " + m_state.ToString() );
        m_state = nextState;
        switch( m_state )
        {
            case State.Initializing:
                {
                    // InitCallback receives the init result and OnHideUnity the focus changes.
                    if( !FB.IsInitialized  ) FB.Init( InitCallback, OnHideUnity );
                    else FB.ActivateApp();
                }
                break;
            case State.LoggingIn:
                {
                    // Read permissions asked at login; user_friends is what lets the later
                    // /me/friends request return data.
                    List<string> permissions = new List<string>() { "public_profile", "email", "user_friends" };
                    FB.LogInWithReadPermissions( permissions, AuthCallback );
                }
                break;
            case State.Connected:
                {
                }
                break;
            case State.Disconnected:
                {
                }
                break;
            case State.Error:
                {
                }
                break;
            case State.RetrievingPlayerInfo:
                {
					// The reply's id and name are read in PlayerInfoResult.
					FB.API("/me", HttpMethod.GET, PlayerInfoResult);
                }
                break;
            case State.RetrievingFriendsInfo:
                {
                    // Asks for id, installed and name of up to 10000 friends in one request.
                    FB.API("/me/friends?fields=id,installed,name&limit=10000", HttpMethod.GET, FriendsInfoResult);
                }
                break;
        }
    }
    //---------------------------------------------------------------------------------------------
    private static void LeaveState( State nextState )
    {
        // Every case is empty, so leaving a state has no side effects; exit work placed here runs
        // before m_state changes.
        switch( m_state )
        {
            case State.Initializing:
                {
                }
                break;
            case State.LoggingIn:
                {
                }
                break;
            case State.Connected:
                {
                }
                break;
            case State.Disconnected:
                {
                }
                break;
            case State.Error:
                {
                }
                break;
            case State.RetrievingPlayerInfo:
                {
                }
                break;
            case State.RetrievingFriendsInfo:
                {
                }
                break;
        }
    }
    //---------------------------------------------------------------------------------------------
    private static void UpdateState( float dt )
    {
        switch( m_state )
        {
            case State.Initializing:
                {
                }
                break;
            case State.LoggingIn:
                {
                }
                break;
            case State.Connected:
                {
                    // Notices a token dropped by the SDK outside LogOut and moves to Disconnected.
                    if( !FB.IsLoggedIn )
                        EnterState( State.Disconnected );
                }
                break;
            case State.Disconnected:
                {
                }
                break;
            case State.Error:
                {
                }
                break;
            case State.RetrievingPlayerInfo:
                {
                }
                break;
            case State.RetrievingFriendsInfo:
                {
                }
                break;
        }
    }

    //---------------------------------------------------------------------------------------------
    private static void InitCallback()
    {
        // IsInitialized tells init success from failure.
        if( FB.IsInitialized )
        {
            FB.ActivateApp();
            // A restored session is already logged in: the login delegates are cleared so an
            // earlier LogIn's callbacks can't fire, and the player and friends fetch starts at
            // once.
            if( FB.IsLoggedIn )
            {
                m_callbackLoginOk = null;
                m_callbackLoginError = null;
                EnterState( State.RetrievingPlayerInfo );
            }
            else EnterState( State.Disconnected );
            // InitOk fires after the state change, so the player-info request is already sent when
            // it runs.
            if( m_callbackInitOk != null ) m_callbackInitOk();
        }
        else
        {
            EnterState( State.Error );
            if( m_callbackInitError != null ) m_callbackInitError();
        }
    }
    //---------------------------------------------------------------------------------------------
    private static void OnHideUnity( bool isGameShown )
    {
        m_callbackOnAppFocusChange( isGameShown );
    }
    //---------------------------------------------------------------------------------------------
    private static void AuthCallback( ILoginResult result )
    {
        // Success is judged by FB.IsLoggedIn, not by the result object; on failure the SDK session
        // is also closed.
        if( FB.IsLoggedIn ) 
            EnterState( State.RetrievingPlayerInfo );
        else
        {
            FB.LogOut();
            EnterState( State.Disconnected );
            if( m_callbackLoginError != null ) m_callbackLoginError();
        }
    }
    //---------------------------------------------------------------------------------------------
    private static void PlayerInfoResult( IResult result )
    {
        // Valid only with a non-empty raw body, no error and no cancel; anything else falls to the
        // failure path at the end.
        if( result != null && string.IsNullOrEmpty( result.RawResult ) == false && string.IsNullOrEmpty( result.Error ) && ( result.Cancelled == false ) )
        {
            IDictionary<string, object> resDictionary = result.ResultDictionary;

            if( resDictionary[ "id" ] != null && resDictionary[ "name" ] != null )
            {
                // State moves on before the player callback, so the friends request is already in
                // flight and IsLoggingIn stays true while the callback runs.
                EnterState( State.RetrievingFriendsInfo );
                if( m_callbackOnPlayerInfo != null ) m_callbackOnPlayerInfo( new User( resDictionary[ "id" ].ToString(),
                                                            resDictionary[ "name" ].ToString() ) );
                return;
            }
        }
        // The error delegate fires before logout and Disconnected, so inside it the state is still
        // RetrievingPlayerInfo.
        if( m_callbackLoginError != null ) m_callbackLoginError();
        FB.LogOut();
        EnterState( State.Disconnected );
    }

    //---------------------------------------------------------------------------------------------
    private static void FriendsInfoResult( IResult result )
    {
        if( result != null && string.IsNullOrEmpty( result.RawResult ) == false && string.IsNullOrEmpty( result.Error ) && ( result.Cancelled == false ) )
        {
            IDictionary<string, object> resDictionary = result.ResultDictionary;
            // The friend list sits under data; a reply without it counts as failure.
            if( resDictionary.ContainsKey( "data" ) )
            {
                IList lsFriends = (IList)( resDictionary["data"] );
                if (lsFriends != null)
                {
                    List<User> friends = new List<User>();
                    foreach( IDictionary friend in lsFriends )
                    {
                        // A friend is kept when the installed, id and name keys are all present;
                        // the value of installed is not read.
                        if( friend.Contains( "installed" ) && friend.Contains( "id") && friend.Contains( "name" )  )
                        {
                            friends.Add( new User( friend[ "id" ].ToString(), friend[ "name" ].ToString() ) );
                        }
                    }
                    // Connected is set before the delegates, so IsLoggedIn is already true inside
                    // them; friends are delivered before LoginOk.
                    EnterState( State.Connected );
                    if( m_callbackOnFriendsInfo != null ) m_callbackOnFriendsInfo( friends );
                    if( m_callbackLoginOk != null ) m_callbackLoginOk();
                    return;
                }
            }
        }
        // Same failure path as for player info: error delegate, SDK logout, Disconnected.
        if( m_callbackLoginError != null ) m_callbackLoginError();
        FB.LogOut();
        EnterState( State.Disconnected );
    }
    //---------------------------------------------------------------------------------------------
	private static void ShareCallback( IShareResult result )
    {
        // Cancel or error goes to the error delegate, with the flag telling which one.
        if( result.Cancelled || !string.IsNullOrEmpty( result.Error ) )
        {
            if( m_callbackShareLinkError != null ) m_callbackShareLinkError( result.Cancelled );
        }
        else if( !string.IsNullOrEmpty( result.PostId ) )
        {
			if( m_callbackShareLinkOk != null ) m_callbackShareLinkOk( result.PostId );
        }
		else
		{
            // A success without a post id still reports OK, with an empty string.
            if( m_callbackShareLinkOk != null ) m_callbackShareLinkOk( string.Empty );
		}
    }
    //---------------------------------------------------------------------------------------------
	private static void InviteCallback( IAppInviteResult result )
    {
        // Same split as ShareCallback, but the OK delegate takes no data.
        if( result.Cancelled || !string.IsNullOrEmpty( result.Error ) )
        {
            if( m_callbackAppInviteError != null) m_callbackAppInviteError( result.Cancelled );
            return;
        }
        if( m_callbackAppInviteOk != null) m_callbackAppInviteOk();
    }
    //---------------------------------------------------------------------------------------------
    private static string RemoveStringTags( string text )
    {
        // Only the literal &nbsp; entity is removed; other markup passes through.
        return( text.Replace( "&nbsp;", string.Empty ) );
    }
}

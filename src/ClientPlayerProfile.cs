/*
 * Client for a player-profile web service. Apart from CancelRequest, each public or internal
 * method sends one named request to a PHP endpoint under the master server's v1.0 path and reports
 * back through a success delegate or a string error callback. Each such method starts a static
 * coroutine on this MonoBehaviour and wraps the caller's error callback in a lambda that may call
 * the method again with one fewer retry. Every coroutine follows the same path: wait a frame, hash
 * the request values plus a per-request constant with MD5, collect named fields, let BuildURL
 * choose GET or POST, wait on a WWW download, then read the reply and branch on it. Failures are
 * also recorded through g_Misc.SetLastErrorMsg as a three-letter request tag, a colon and the
 * error code.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

//using extend http://extend.sourceforge.net/trac/wiki/Documentation
using extend;

/// <summary>
/// Receives the I, P and T values of a successful create-player reply, in that order.
/// </summary>
public delegate void CreateNewPlayerOk(string playerId, string playerPasscode, string playerCreateToken);
public delegate void SetPlayerInfoOk();
/// <summary>
/// Receives the parts of a get-player-data reply; garage, story mode and tutorial arrive as null
/// whenever the request was made in light mode, whatever the server sent.
/// </summary>
public delegate void GetPlayerDataOk(GameVars gameVars, PlayerInfo playerInfo, Pocket pocket, TrophyRoom trophyRoom, Garage garage, StoryMode storyMode, Season season, Tutorial tutorial,
    Slots slots, Products products, ChestsShop chestsShop);
/// <summary>
/// Receives the TrackId field of the save reply, not the id that was sent with the request.
/// </summary>
public delegate void SaveTrackOk(int trackId);
/// <summary>
/// Receives the whole list-tracks reply object instead of selected fields, so the caller picks what
/// it needs.
/// </summary>
public delegate void ListTracksOk(MsgReturnListTracks game);
/// <summary>
/// Receives the TrackId and TrackData of a get-track-data reply; the full reply has already been
/// stored in StorageManager.lastLoadedTrack when this runs.
/// </summary>
public delegate void GetTrackDataOk(int trackId, string trackData);
/// <summary>
/// Receives the texture decoded from the raw screenshot response, which is read as an image and not
/// parsed as JSON.
/// </summary>
public delegate void GetTrackScreenshotOk(Texture2D snapshot);
public delegate void GetTopTracksOk(string[] trackList, string[] trackIdList);
/// <summary>
/// Receives the send-race-results reply after any NewChest with an empty id has been replaced by
/// null.
/// </summary>
public delegate void SendRaceResultsOk(MsgReturnSendRaceResults ret);
/// <summary>
/// Receives the results list and payload string of a retrieve-race-results reply; the rest of the
/// reply is dropped.
/// </summary>
public delegate void RetrieveRaceResultsOk(List<RaceResults> results, string payload);
public delegate void PlayerSaveGarageOk(MsgReturnPlayerSaveGarage ret);
public delegate void PlayerOpenChestOk(MsgReturnPlayerOpenChest ret);
/// <summary>
/// Receives only the Slots part of the manage-chests reply.
/// </summary>
public delegate void PlayerManageChestsOk(Slots slots);
/// <summary>
/// Receives only the PlayerInfo part of the level-up reply.
/// </summary>
public delegate void PlayerLevelUpOk(PlayerInfo playerInfo);
public delegate void SeasonLeagueUpOk(MsgReturnSeasonLeagueUp ret);
public delegate void PlayerUseCauldronOk(MsgReturnPlayerUseCauldron ret);
/// <summary>
/// Takes no arguments, so the caller learns only that the server answered OK.
/// </summary>
public delegate void PlayerUnlockWorldOk();
public delegate void TutorialSetValueOk();
public delegate void PlayerSendRatingOk();
public delegate void ReportTrackErrorOk(MsgReturnReportTrackError ret);
public delegate void ReportGhostErrorOk(MsgReturnReportGhostError ret);
public delegate void EndedCupDoneOk(MsgReturnEndedCupDone ret);
public delegate void EndedSeasonDoneOk(MsgReturnEndedSeasonDone ret);
public delegate void PlayerRefillLivesOk(MsgReturnPlayerRefillLives ret);
public delegate void BuyChestOfferOk(MsgReturnBuyChestOffer ret);
public delegate void ListAvailableProductsOk(MsgReturnListAvailableProducts ret);
/// <summary>
/// Receives the PurchasedProducts and Pocket parts of a validated purchase reply.
/// </summary>
public delegate void ValidatePlayerPurchaseOk(PurchasedProducts purchasedProducts, Pocket pocket);

/// <summary>
/// Must live on a GameObject because every request runs through StartCoroutine on this instance.
/// The request coroutines themselves are static and share no fields, so the instance only hosts the
/// coroutines and no call order between requests is required.
/// </summary>
public class ClientPlayerProfile : MonoBehaviour {

    /// <summary>
    /// Result of BuildURL: the HTTP method to use, the full URL (including the query string when
    /// GET was chosen) and, for POST only, the form that carries the fields.
    /// </summary>
    private class URLHelper
    {
        public RequestType type;
        public String url;
        public WWWForm form;
        public URLHelper(RequestType type, String url)
        {
            this.type = type;
            this.url = url;
            // GET requests keep form null; BuildURL fills it only on the POST path, and every
            // caller tests type before choosing the WWW constructor that reads it.
            this.form = null;
        }
    }

    /// <summary>
    /// One request field, holding either a string value or binary file data with a file name and
    /// MIME type. BuildURL checks dataString first, so a field built from a string is never sent as
    /// a file part.
    /// </summary>
    private class FieldData
    {
        public String dataString;
        public byte[] dataByte;
        public String fileName;
        public String fileType;
        public FieldData(String data)
        {
            this.dataString = data;
        }
        /// <summary>
        /// The binary constructor leaves dataString null; BuildURL then needs non-empty fName and
        /// fType as well as the bytes, or it logs an error and leaves the field out of the form.
        /// </summary>
        public FieldData(byte[] data, String fName, String fType)
        {
            this.dataByte = data;
            this.fileName = fName;
            this.fileType = fType;
        }
    }

    /// <summary>
    /// GET is chosen only in debug builds when the full query URL stays under 2000 characters;
    /// every other request goes out as POST.
    /// </summary>
    public enum RequestType
    {
        GET,
        POST
    }

    /// <summary>
    /// Per-request constants appended as the last piece of each MD5 input. The hash is sent in
    /// field H next to the values it covers, so changing any of these strings changes H for every
    /// request that appends it.
    /// </summary>
    const string m_createNewPlayerSW = "System.Globalization";
    const string m_setPlayerInfoSW = "System.Linq";
    const string m_getPlayerDataSW = "System.Runtime";
    const string m_saveTrackSW = "System.Collections";
    const string m_listTracksSW = "System.Data";
    const string m_getTrackDataSW = "System.Drawing";
    const string m_getTrackScreenshotSW = "System.IO";
    const string m_saveRaceResultsSW = "System.Timers";
    const string m_retrieveRaceResultsSW = "System.Web";
    const string m_playerSaveGarageSW = "string";
    const string m_playerOpenChestSW = "0xfffe";
    const string m_playerManageChestsSW = "abdcefghijklmnopqrstuvwxyz";
    const string m_playerLevelUpSW = ".rgba";
    const string m_playerUseCauldronSW = "System.Web.Services";
    const string m_playerUnlockWorldSW = "UnityEngine";
    const string m_tutorialSetValueSW = "System.Collections.Generic";
    const string m_playerSendRatingSW = "System.Threading";
    const string m_reportTrackErrorSW = "System.Data.Linq.Mapping";
    const string m_reportGhostErrorSW = "System.Data.Design";
    const string m_endedCupDoneSW = "System.Collections.ObjectModel";
    const string m_endedSeasonDoneSW = "System.Collections.Specialized";
    const string m_playerRefillLivesSW = "System.ServiceModel.Channels";
    const string m_buyChestOfferSW = "System.Xml.Xsl";
    const string m_listAvailableProductsSW = "0x49ff";
    const string m_validatePlayerPurchaseSW = "System.Xml";

    /// <summary>
    /// Builds the request target as the master server base URL, then "v1.0/", the method name and
    /// ".php"; method "gpd" gives a path ending in v1.0/gpd.php. Values are used as given with no
    /// escaping here, which is why callers escape free text such as names before adding it as a
    /// field.
    /// </summary>
    static URLHelper BuildURL(string method, Dictionary<string, FieldData> data)
    {
        //v1.0
        string url = GetMasterServerAddress.m_serverBaseURL + "v1.0/" + method + ".php";

        // Debug builds first try a GET whose full query appears in the logged URL; release builds
        // skip this block and always build a POST.
        if (Debug.isDebugBuild)
        {
            var dataUrl = "";
            int cnt = 0;
            // Pairs are appended in the order the dictionary enumerates them; the first gets "?"
            // and the rest "&", so V=1.0 followed by I=abc gives ?V=1.0&I=abc.
            foreach (KeyValuePair<string, FieldData> pair in data)
            {
                dataUrl += (cnt == 0 ? "?" : "&") + pair.Key + "=" + pair.Value.dataString;
                ++cnt;
            }
            // The 2000-character cap counts base URL plus query: a 60-character URL with a
            // 1950-character query totals 2010, fails the test and falls through to POST.
            if (url.Length + dataUrl.Length < 2000)
            {
                return new URLHelper(RequestType.GET, url + dataUrl);
            }
        }
        // POST keeps the bare URL and carries every field in a WWWForm instead of the query
        // string.
        URLHelper ret = new URLHelper(RequestType.POST, url);
        // Create a form object for sending the request data to the server
        ret.form = new WWWForm();
        foreach (KeyValuePair<string, FieldData> pair in data)
        {
            // String fields become plain form fields; this test comes first, so dataString wins
            // when both kinds of data are set.
            if (pair.Value.dataString != null)
            {
                ret.form.AddField(pair.Key, pair.Value.dataString);
            }
            else if (pair.Value.dataByte != null && !String.IsNullOrEmpty(pair.Value.fileName) && !String.IsNullOrEmpty(pair.Value.fileType))
            {
                ret.form.AddBinaryData(pair.Key, pair.Value.dataByte, pair.Value.fileName, pair.Value.fileType);
            }
            else
            {
                // A FieldData with neither kind of data, or bytes missing a name or type, is
                // logged and left out; the request is still sent without that field.
                Debug.LogError("BUILD URL ERROR! FIELD DATA INVALID!");
            }
        }
        return ret;
    }

    /// <summary>
    /// Stops the coroutine for one attempt, so none of that attempt's callbacks run. Only
    /// SetPlayerInfo, ListTracks and RetrieveRaceResults hand out a handle, and it belongs to the
    /// first attempt; a retry started after a failure runs in a new coroutine that this call does
    /// not reach.
    /// </summary>
    public void CancelRequest(Coroutine cr)
    {
        StopCoroutine(cr);
    }

    /// <summary>
    /// Retries on every error, E00 included: each failure logs the error and calls this method
    /// again with retries - 1, carrying the error text in errorCode. With the default 3 the request
    /// is sent up to three times; after the third failure retries is 0 and callbackError receives
    /// the last error text. A call made with retries 0 or less sends nothing and reports errorCode,
    /// which is empty by default.
    /// </summary>
    public void CreateNewPlayer(string playerCreateKey, PlayerInfo info, CreateNewPlayerOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return;
        }

        // The lambda takes the place of callbackError inside the coroutine, so every error path
        // there feeds this retry logic rather than reaching the caller directly.
        StartCoroutine(CoCreateNewPlayer(playerCreateKey, info, callbackOk, ((string error) =>
        {
            Debug.LogError(error);
            CreateNewPlayer(playerCreateKey, info, callbackOk, callbackError, retries - 1, error);
        })));
    }

    /// <summary>
    /// Sends request cnp with the create key and the player info fields; on an OK reply callbackOk
    /// receives the I, P and T values from the reply.
    /// </summary>
    static IEnumerator CoCreateNewPlayer(string playerCreateKey, PlayerInfo info, CreateNewPlayerOk callbackOk, PlayerProfileError callbackError)
    {
        // Defers the rest of the body by one frame, so the request is built after the public
        // method has returned and no callback can run inside the caller's own call.
        yield return null;
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerCreateKey + info.fbId + info.gameName.Trim() + info.gameImage.ToString() + info.gameColor + m_createNewPlayerSW);
        // The hash just computed joins its pieces with no separator and uses the trimmed,
        // unescaped name, while PN carries the escaped then trimmed name; key K1, id 55, name Ann,
        // image 3 and color 2 give K155Ann32 before the constant.
        string method = "cnp";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        // V is sent with every request and matches the v1.0 path that BuildURL puts in the URL.
        fields.Add("V", new FieldData("1.0"));
        fields.Add("K", new FieldData(playerCreateKey));
        fields.Add("PF", new FieldData(info.fbId));
        fields.Add("PN", new FieldData(WWW.EscapeURL(info.gameName).Trim()));
        fields.Add("PI", new FieldData(info.gameImage.ToString()));
        fields.Add("PC", new FieldData(info.gameColor.ToString()));
        fields.Add("H", new FieldData(hash));
        URLHelper urlH = BuildURL(method, fields);
        // For GET the logged URL shows every field; for POST it shows only the endpoint, since the
        // fields sit in the form.
        Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        // Creating the WWW can throw; that is reported as E00 with the exception message and the
        // coroutine ends, which the wrapper above turns into another attempt.
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            g_Misc.SetLastErrorMsg("CNP:E00");
            callbackError("E00:" + e.Message);
            yield break;
        }

        // Wait until the download is done
        yield return www;

        // www is set whenever control reaches here, because the catch branch leaves the coroutine;
        // the check only guards the body against null.
        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                g_Misc.SetLastErrorMsg("CNP:E00");
                callbackError("E00:" + www.error);
                yield break;
            }
                // The raw reply is logged before parsing, whatever its content.
                Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnCreateNewPlayer ret = null;
                // Malformed JSON either throws or produces null; both cases end up as a plain
                // "E00" below, without a message attached.
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnCreateNewPlayer>(www.text);
                }
                catch (System.Exception)
                {
                    ret = null;
                }
                if (ret != null)
                {
                    // Only the exact string OK counts as success; any other Ret value is passed to
                    // callbackError unchanged.
                    if (ret.Ret == "OK")
                    {
                        callbackOk(ret.I, ret.P, ret.T);
                    }
                    else
                    {
                        // The last-error text is the request tag plus the server code, so a Ret of
                        // X is stored as CNP:X.
                        g_Misc.SetLastErrorMsg("CNP:" + ret.Ret);
                        callbackError(ret.Ret);
                    }
                }
                else
                {
                    g_Misc.SetLastErrorMsg("CNP:E00");
                    callbackError("E00");
                }
            }
            yield break;
        }
    }

    /// <summary>
    /// Same retry-on-every-error policy as CreateNewPlayer, but returns the Coroutine of the first
    /// attempt so the caller can pass it to CancelRequest. Returns null when the retries are
    /// already spent, after calling callbackError with errorCode.
    /// </summary>
    public Coroutine SetPlayerInfo(string playerId, string playerPasscode, PlayerInfo info, SetPlayerInfoOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return null;
        }

        Coroutine cr = StartCoroutine(CoSetPlayerInfo(playerId, playerPasscode, info, callbackOk, ((string error) =>
        {
            Debug.LogError(error);
            SetPlayerInfo(playerId, playerPasscode, info, callbackOk, callbackError, retries - 1, error);
        })));
        return cr;
    }

    /// <summary>
    /// Sends request spi: the player is identified by id and passcode and the same info fields as
    /// on creation are sent. Here PN escapes the name after trimming it, and the hash covers the
    /// trimmed name before escaping. Success carries no data.
    /// </summary>
    static IEnumerator CoSetPlayerInfo(string playerId, string playerPasscode, PlayerInfo info, SetPlayerInfoOk callbackOk, PlayerProfileError callbackError)
    {
        // Because the body waits a frame, the handle returned by SetPlayerInfo exists before any
        // request is made and can cancel it cleanly before sending.
        yield return null;
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode + info.fbId + info.gameName.Trim() + info.gameImage.ToString() + info.gameColor + m_setPlayerInfoSW);
        string method = "spi";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("PF", new FieldData(info.fbId));
        fields.Add("PN", new FieldData(WWW.EscapeURL(info.gameName.Trim())));
        fields.Add("PI", new FieldData(info.gameImage.ToString()));
        fields.Add("PC", new FieldData(info.gameColor.ToString()));
        fields.Add("H", new FieldData(hash));
        URLHelper urlH = BuildURL(method, fields);
        Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            g_Misc.SetLastErrorMsg("SPI:E00");
            callbackError("E00:" + e.Message);
            yield break;
        }

        // Wait until the download is done
        yield return www;

        if (www != null)
        {
            // SPI:E00 is recorded before the wrapper runs, so the last-error text is already set
            // when a retry begins.
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                g_Misc.SetLastErrorMsg("SPI:E00");
                callbackError("E00:" + www.error);
                yield break;
            }
                Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnOk ret = null;
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnOk>(www.text);
                }
                catch(System.Exception)
                {
                    ret = null;
                }
                if (ret != null)
                {
                    // MsgReturnOk is parsed for its Ret value only, so an OK reply leads to a
                    // callbackOk with no arguments.
                    if (ret.Ret == "OK")
                    {
                        callbackOk();
                    }
                    else
                    {
                        g_Misc.SetLastErrorMsg("SPI:" + ret.Ret);
                        callbackError(ret.Ret);
                    }
                }
                else
                {
                    g_Misc.SetLastErrorMsg("SPI:E00");
                    callbackError("E00");
                }
            }
            yield break;
        }
    }

    /// <summary>
    /// Unlike the other wrappers, this one gives up at once on any error text containing E06 or E00
    /// and retries only other server codes. Contains matches anywhere in the text, so "E00:"
    /// followed by a transport message also ends the chain. Three different non-E00, non-E06 codes
    /// in a row use all three attempts, and the caller receives the third code.
    /// </summary>
    public void GetPlayerData(string playerId, string playerPasscode, bool light, GetPlayerDataOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return;
        }

        StartCoroutine(CoGetPlayerData(playerId, playerPasscode, light, callbackOk, ((string error) =>
            {
                Debug.LogError(error);
                if(error.Contains("E06") || error.Contains("E00"))
                    callbackError(error);
                else
                    GetPlayerData(playerId, playerPasscode, light, callbackOk, callbackError, retries - 1, error);
            })));
    }

    /// <summary>
    /// Sends request gpd. The hash covers only id, passcode and the constant, so the L flag is not
    /// part of it; L is "1" for light mode and "0" otherwise.
    /// </summary>
    static IEnumerator CoGetPlayerData(string playerId, string playerPasscode, bool light, GetPlayerDataOk callbackOk, PlayerProfileError callbackError)
    {
        yield return null;
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode + m_getPlayerDataSW);
        string method = "gpd";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("L", new FieldData(light ? "1" : "0"));
        fields.Add("H", new FieldData(hash));
        URLHelper urlH = BuildURL(method, fields);
        Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            // Here the wrapper, and any retry it starts, is called before GPD:E00 is recorded,
            // which is the reverse of the order used for cnp and spi.
            callbackError("E00:" + e.Message);
            g_Misc.SetLastErrorMsg("GPD:E00");
            yield break;
        }

        // Wait until the download is done
        yield return www;

        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                callbackError("E00:" + www.error);
                g_Misc.SetLastErrorMsg("GPD:E00");
                yield break;
            }
                Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnGetPlayerData ret = null;
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnGetPlayerData>(www.text);
                }
                catch (System.Exception)
                {
                    ret = null;
                }
                if (ret != null)
                {
                    if (ret.Ret == "OK")
                    {
                        // In light mode Garage, StoryMode and Tutorial are replaced by null
                        // whatever the reply holds; the other eight values are passed on exactly
                        // as parsed.
                        callbackOk(ret.GameVars, ret.PlayerInfo, ret.Pocket, ret.TrophyRoom, !light ? ret.Garage : null, !light ? ret.StoryMode : null, ret.Season, !light ? ret.Tutorial : null, ret.Slots, ret.Products, ret.ChestsShop);
                    }
                    else
                    {
                        callbackError(ret.Ret);
                        g_Misc.SetLastErrorMsg("GPD:" + ret.Ret);
                    }
                }
                else
                {
                    callbackError("E00");
                    g_Misc.SetLastErrorMsg("GPD:E00");
                }
            }
            yield break;
        }
    }

    /// <summary>
    /// Ends the chain on any error containing E00 and retries other server codes, three attempts in
    /// all by default. Most of the requests that follow use this same rule: a first server code X
    /// retries with retries 2, and a transport error on that second attempt reaches the caller at
    /// once as "E00:" plus its message.
    /// </summary>
    internal void SaveTrack(string playerId, string playerPasscode, TrackEntity track, SaveTrackOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return;
        }

        StartCoroutine(CoSaveTrack(playerId, playerPasscode, track, callbackOk, ((string error) =>
            {
                Debug.LogError(error);
                if (error.Contains("E00"))
                    callbackError(error);
                else
                    SaveTrack(playerId, playerPasscode, track, callbackOk, callbackError, retries - 1, error);
            })));
    }

    /// <summary>
    /// Sends request sat: reads the track contents through StorageManager, sends the name, laps,
    /// skin, status and data, and adds the screenshot as a JPEG file part when the track has one.
    /// </summary>
    static IEnumerator CoSaveTrack(string playerId, string playerPasscode, TrackEntity track, SaveTrackOk callbackOk, PlayerProfileError callbackError)
    {
        yield return null;
        // The contents are read after the one-frame wait, and each retry runs this coroutine
        // again, so every attempt reads them afresh from StorageManager.
        string trackData = StorageManager.GetTrackContentsStr(track.id, true);
        // Negative local ids are sent as 0, so -1 becomes 0; the same adjusted id goes into the
        // hash, field T and the screenshot file name.
        int trackId = track.id < 0 ? 0 : track.id;
        // The screenshot bytes enter the hash as Base64 text; without a screenshot this piece is
        // empty and the hash covers only the other values.
        string screenshotHash = track.screenshot ? System.Convert.ToBase64String(track.screenshot.bytes) : String.Empty;
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode
                                                 + trackId + track.name.Trim()
                                                 +
                                                 track.laps + track.skin + track.status
                                                 + trackData + screenshotHash + m_saveTrackSW);
        // The hash order is id, passcode, trackId, trimmed unescaped name, laps, skin, status,
        // data, screenshot Base64 and constant; field N carries the escaped and trimmed name
        // instead.
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("T", new FieldData(trackId.ToString()));
        fields.Add("N", new FieldData(WWW.EscapeURL(track.name).Trim()));
        fields.Add("L", new FieldData(track.laps.ToString()));
        fields.Add("S", new FieldData(track.skin.ToString()));
        fields.Add("R", new FieldData(track.status.ToString()));
        fields.Add("D", new FieldData(trackData));
        fields.Add("H", new FieldData(hash));
        //screenshot (optional)
        if (track.screenshot)
            fields.Add("J", new FieldData(track.screenshot.bytes, "ss_" + trackId + ".jpg", "image/jpeg"));
        //build final URL
        URLHelper urlH = BuildURL("sat", fields);
        // J is a binary field, so BuildURL adds it to the form as ss_ plus the track id plus .jpg
        // with type image/jpeg; a track id of 0 gives ss_0.jpg.
        Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            callbackError("E00:" + e.Message);
            g_Misc.SetLastErrorMsg("SAT:E00");
            yield break;
        }

        // Wait until the download is done
        yield return www;

        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                callbackError("E00:" + www.error);
                g_Misc.SetLastErrorMsg("SAT:E00");
                yield break;
            }
                Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnSaveTrack ret = null;
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnSaveTrack>(www.text);
                }
                catch (System.Exception)
                {
                    ret = null;
                }
                if (ret != null)
                {
                    if (ret.Ret == "OK")
                    {
                        // callbackOk receives the TrackId from the reply, which the caller can
                        // keep in place of the id it sent.
                        callbackOk(ret.TrackId);
                    }
                    else
                    {
                        callbackError(ret.Ret);
                        g_Misc.SetLastErrorMsg("SAT:" + ret.Ret);
                    }
                }
                else
                {
                    callbackError("E00");
                    g_Misc.SetLastErrorMsg("SAT:E00");
                }
            }
            yield break;
        }
    }

    /// <summary>
    /// Returns the Coroutine of the first attempt so a pending search can be cancelled, or null
    /// once the retries are spent. E00 ends the chain; other server codes retry with the same page
    /// and search text.
    /// </summary>
    internal Coroutine ListTracks(string playerId, string playerPasscode, int filterMode, int sortMode, string textSearch, int currentPage, int maxResults, ListTracksOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return null;
        }

        Coroutine cr = StartCoroutine(CoListTracks(playerId, playerPasscode, filterMode, sortMode, textSearch, currentPage, maxResults, callbackOk, ((string error) =>
        {
            Debug.LogError(error);
            if (error.Contains("E00"))
                callbackError(error);
            else
                ListTracks(playerId, playerPasscode, filterMode, sortMode, textSearch, currentPage, maxResults, callbackOk, callbackError, retries - 1, error);
        })));
        return cr;
    }

    /// <summary>
    /// Sends request lit with filter, sort, search text, page and page size. The hash uses the
    /// trimmed search text while T sends it trimmed and escaped, and numbers are joined with no
    /// separator: filter 1, sort 2, page 0 and size 20 add 12, then the text, then 020.
    /// </summary>
    static IEnumerator CoListTracks(string playerId, string playerPasscode, int filterMode, int sortMode, string textSearch, int currentPage, int maxResults, ListTracksOk callbackOk, PlayerProfileError callbackError)
    {
        yield return null;
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode + filterMode + sortMode + textSearch.Trim() + currentPage + maxResults + m_listTracksSW);
        string method = "lit";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("F", new FieldData(filterMode.ToString()));
        fields.Add("S", new FieldData(sortMode.ToString()));
        fields.Add("T", new FieldData(WWW.EscapeURL(textSearch.Trim())));
        fields.Add("C", new FieldData(currentPage.ToString()));
        fields.Add("M", new FieldData(maxResults.ToString()));
        fields.Add("H", new FieldData(hash));
        URLHelper urlH = BuildURL(method, fields);
        Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            callbackError("E00:" + e.Message);
            g_Misc.SetLastErrorMsg("LIT:E00");
            yield break;
        }
        
        // Wait until the download is done
        yield return www;

        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                callbackError("E00:" + www.error);
                g_Misc.SetLastErrorMsg("LIT:E00");
                yield break;
            }
            Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnListTracks ret = null;
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnListTracks>(www.text);
                }
                catch (System.Exception)
                {
                    ret = null;
                }
                
                if (ret != null)
                {
                    if (ret.Ret == "OK")
                    {
                        // The whole reply goes to callbackOk, so the caller reads whatever list
                        // fields it needs from it.
                        callbackOk(ret);
                    }
                    else
                    {
                        callbackError(ret.Ret);
                        g_Misc.SetLastErrorMsg("LIT:" + ret.Ret);
                    }
                }
                else
                {
                    callbackError("E00");
                    g_Misc.SetLastErrorMsg("LIT:E00");
                }
            }
            yield break;
        }
    }

    /// <summary>
    /// Fetches one track's stored data by id. E00 ends the chain and any other server code triggers
    /// another attempt with the same id.
    /// </summary>
    internal void GetTrackData(string playerId, string playerPasscode, int trackId, GetTrackDataOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return;
        }

        StartCoroutine(CoGetTrackData(playerId, playerPasscode, trackId, callbackOk, ((string error) =>
        {
            Debug.LogError(error);
            if (error.Contains("E00"))
                callbackError(error);
            else
                GetTrackData(playerId, playerPasscode, trackId, callbackOk, callbackError, retries - 1, error);
        })));
    }

    /// <summary>
    /// Sends request gtd with the track id as T; the hash is id, passcode, track id and constant,
    /// so track 12 adds 12 after the passcode.
    /// </summary>
    static IEnumerator CoGetTrackData(string playerId, string playerPasscode, int trackId, GetTrackDataOk callbackOk, PlayerProfileError callbackError)
    {
        yield return null;
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode + trackId + m_getTrackDataSW);
        string method = "gtd";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("T", new FieldData(trackId.ToString()));
        fields.Add("H", new FieldData(hash));
        URLHelper urlH = BuildURL(method, fields);
        Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            callbackError("E00:" + e.Message);
            g_Misc.SetLastErrorMsg("GTD:E00");
            yield break;
        }


        // Wait until the download is done
        yield return www;

        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                callbackError("E00:" + www.error);
                g_Misc.SetLastErrorMsg("GTD:E00");
                yield break;
            }
                Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnGetTrackData ret = null;
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnGetTrackData>(www.text);
                }
                catch (System.Exception)
                {
                    ret = null;
                }
            
                if (ret != null)
                {
                    if (ret.Ret == "OK")
                    {
                        // The whole reply is saved in StorageManager.lastLoadedTrack before
                        // callbackOk runs, so code inside the callback already sees it; a failed
                        // request leaves the previous value in place.
                        StorageManager.lastLoadedTrack = ret;
                        callbackOk(ret.TrackId, ret.TrackData);
                    }
                    else
                    {
                        callbackError(ret.Ret);
                        g_Misc.SetLastErrorMsg("GTD:" + ret.Ret);
                    }
                }
                else
                {
                    callbackError("E00");
                    g_Misc.SetLastErrorMsg("GTD:E00");
                }
            }
            yield break;
        }
    }

    /// <summary>
    /// Uses the same E00 rule as SaveTrack, but callbackOk receives a Texture2D rather than a
    /// parsed message.
    /// </summary>
    internal void GetTrackScreenshot(string playerId, string playerPasscode, int trackId, GetTrackScreenshotOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return;
        }

        StartCoroutine(CoGetTrackScreenshot(playerId, playerPasscode, trackId,callbackOk, ((string error) =>
        {
            Debug.LogError(error);
            if (error.Contains("E00"))
                callbackError(error);
            else
                GetTrackScreenshot(playerId, playerPasscode, trackId, callbackOk, callbackError, retries - 1, error);
        })));
    }

    static IEnumerator CoGetTrackScreenshot(string playerId, string playerPasscode, int trackId, GetTrackScreenshotOk callbackOk, PlayerProfileError callbackError)
    {
        yield return null;
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode + trackId + m_getTrackScreenshotSW);
        string method = "gts";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("T", new FieldData(trackId.ToString()));
        fields.Add("H", new FieldData(hash));
        URLHelper urlH = BuildURL(method, fields);
        Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            callbackError("E00:" + e.Message);
            g_Misc.SetLastErrorMsg("GTS:E00");
            yield break;
        }

        // Wait until the download is done
        yield return www;

        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                callbackError("E00:" + www.error);
                g_Misc.SetLastErrorMsg("GTS:E00");
                yield break;
            }
            if(www.texture != null)
            {
                callbackOk(www.texture);
            }
            else
            {
                callbackError(www.error);
                g_Misc.SetLastErrorMsg("GTS:" + www.error);
            }
            yield break;
        }
    }

    /// <summary>
    /// Sends the outcome of one race. Transport and parse errors (E00) end the chain; other server
    /// codes retry with the same arguments, payload included.
    /// </summary>
    internal void SendRaceResults(string playerId, string playerPasscode, int cupId, int trackId, int playerPlace, GhostRecord result, string payload, SendRaceResultsOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return;
        }

        StartCoroutine(CoSendRaceResults(playerId, playerPasscode, cupId, trackId, playerPlace, result, payload, callbackOk, ((string error) =>
        {
            Debug.LogError(error);
            if (error.Contains("E00"))
                callbackError(error);
            else
                SendRaceResults(playerId, playerPasscode, cupId, trackId, playerPlace, result, payload, callbackOk, callbackError, retries - 1, error);
        })));
    }

    /// <summary>
    /// Request srr has two shapes: with a GhostRecord it sends kart, record and frame count as C, D
    /// and F; without one it sends the finishing place as R. The hash follows the same choice, and
    /// it puts trackId before cupId while the fields send T and S.
    /// </summary>
    static IEnumerator CoSendRaceResults(string playerId, string playerPasscode, int cupId, int trackId, int playerPlace, GhostRecord raceResult, string payload,
        SendRaceResultsOk callbackOk, PlayerProfileError callbackError)
    {
        yield return null;
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode + trackId + cupId + ((raceResult != null) ? raceResult.kart + raceResult.record + raceResult.frameCount : playerPlace.ToString()) + payload + m_saveRaceResultsSW);
        string method = "srr";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("T", new FieldData(trackId.ToString()));
        fields.Add("S", new FieldData(cupId.ToString()));
        // X carries the payload exactly as given, unescaped, and the hash covers the same text.
        fields.Add("X", new FieldData(payload));
        fields.Add("H", new FieldData(hash));
        if (raceResult != null)
        {
            fields.Add("C", new FieldData(raceResult.kart));
            fields.Add("D", new FieldData(raceResult.record));
            fields.Add("F", new FieldData(raceResult.frameCount.ToString()));
        }
        else
        {
            fields.Add("R", new FieldData(playerPlace.ToString()));
        }
        URLHelper urlH = BuildURL(method, fields);
        Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            callbackError("E00:" + e.Message);
            g_Misc.SetLastErrorMsg("SRR:E00");
            yield break;
        }

        // Wait until the download is done
        yield return www;

        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                callbackError("E00:" + www.error);
                g_Misc.SetLastErrorMsg("SRR:E00");
                yield break;
            }
                Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnSendRaceResults ret = null;
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnSendRaceResults>(www.text);
                }
                catch (System.Exception)
                {
                    ret = null;
                }
                if (ret != null)
                {
                    if (ret.Ret == "OK")
                    {
                        //ignores empty chests
                        if (ret.NewChest != null && ret.NewChest.id.Length == 0)
                            ret.NewChest = null;
                        // By this point a NewChest with an empty id has been set to null, so the
                        // callback can test NewChest for null alone.
                        callbackOk(ret);
                    }
                    else
                    {
                        callbackError(ret.Ret);
                        g_Misc.SetLastErrorMsg("SRR:" + ret.Ret);
                    }
                }
                else
                {
                    callbackError("E00");
                    g_Misc.SetLastErrorMsg("SRR:E00");
                }
            }
            yield break;
        }
    }

    /// <summary>
    /// Returns the Coroutine of the first attempt, like ListTracks, so the caller can cancel a
    /// pending fetch; E00 ends the chain and other codes retry.
    /// </summary>
    internal Coroutine RetrieveRaceResults(string playerId, string playerPasscode, int cupId, int trackId, int resultsMode, RetrieveRaceResultsOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return null;
        }

        Coroutine cr = StartCoroutine(CoRetrieveRaceResults(playerId, playerPasscode, cupId, trackId, resultsMode, callbackOk, ((string error) =>
        {
            Debug.LogError(error);
            if (error.Contains("E00"))
                callbackError(error);
            else
                RetrieveRaceResults(playerId, playerPasscode, cupId, trackId, resultsMode, callbackOk, callbackError, retries - 1, error);
        })));
        return cr;
    }

    /// <summary>
    /// Sends request rrr with track, cup and results mode; the hash puts trackId before cupId and
    /// then the mode, so track 7, cup 3 and mode 1 add 731 after the passcode.
    /// </summary>
    static IEnumerator CoRetrieveRaceResults(string playerId, string playerPasscode, int cupId, int trackId, int resultsMode, RetrieveRaceResultsOk callbackOk, PlayerProfileError callbackError)
    {
        yield return null;
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode + trackId + cupId + resultsMode + m_retrieveRaceResultsSW);
        string method = "rrr";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("T", new FieldData(trackId.ToString()));
        fields.Add("S", new FieldData(cupId.ToString()));
        fields.Add("M", new FieldData(resultsMode.ToString()));
        fields.Add("H", new FieldData(hash));
        URLHelper urlH = BuildURL(method, fields);
        Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            callbackError("E00:" + e.Message);
            g_Misc.SetLastErrorMsg("RRR:E00");
            yield break;
        }
        // Wait until the download is done
        yield return www;

        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                callbackError("E00:" + www.error);
                g_Misc.SetLastErrorMsg("RRR:E00");
                yield break;
            }
                Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnRetrieveRaceResults ret = null;
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnRetrieveRaceResults>(www.text);
                }
                catch (System.Exception)
                {
                    ret = null;
                }
                if (ret != null)
                {
                    if (ret.Ret == "OK")
                    {
                        // Only the results list and payload string are passed on.
                        callbackOk(ret.results, ret.payload);
                    }
                    else
                    {
                        callbackError(ret.Ret);
                        g_Misc.SetLastErrorMsg("RRR:" + ret.Ret);
                    }
                }
                else
                {
                    callbackError("E00");
                    g_Misc.SetLastErrorMsg("RRR:E00");
                }
            }
            yield break;
        }
    }

    /// <summary>
    /// Saves the selected car id together with the garage encoded as one string. E00 ends the chain
    /// and other server codes send the same string again.
    /// </summary>
    internal void PlayerSaveGarage(string playerId, string playerPasscode, string carSelId, string garageString, PlayerSaveGarageOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return;
        }

        StartCoroutine(CoPlayerSaveGarage(playerId, playerPasscode, carSelId, garageString, callbackOk, ((string error) =>
        {
            Debug.LogError(error);
            if (error.Contains("E00"))
                callbackError(error);
            else
                PlayerSaveGarage(playerId, playerPasscode, carSelId, garageString, callbackOk, callbackError, retries - 1, error);
        })));
    }

    /// <summary>
    /// Sends request psg: C and G are sent as given with no escaping, and the hash covers them in
    /// the same order, selected id then garage string.
    /// </summary>
    static IEnumerator CoPlayerSaveGarage(string playerId, string playerPasscode, string carSelId, string garageString, PlayerSaveGarageOk callbackOk, PlayerProfileError callbackError)
    {
        yield return null;
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode + carSelId + garageString + m_playerSaveGarageSW);
        string method = "psg";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("C", new FieldData(carSelId));
        fields.Add("G", new FieldData(garageString));
        fields.Add("H", new FieldData(hash));
        URLHelper urlH = BuildURL(method, fields);
        Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            callbackError("E00:" + e.Message);
            g_Misc.SetLastErrorMsg("PSG:E00");
            yield break;
        }


        // Wait until the download is done
        yield return www;

        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                callbackError("E00:" + www.error);
                g_Misc.SetLastErrorMsg("PSG:E00");
                yield break;
            }
                Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnPlayerSaveGarage ret = null;
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnPlayerSaveGarage>(www.text);
                }
                catch (System.Exception)
                {
                    ret = null;
                }
                if (ret != null)
                {
                    if (ret.Ret == "OK")
                    {
                        callbackOk(ret);
                    }
                    else
                    {
                        callbackError(ret.Ret);
                        g_Misc.SetLastErrorMsg("PSG:" + ret.Ret);
                    }
                }
                else
                {
                    callbackError("E00");
                    g_Misc.SetLastErrorMsg("PSG:E00");
                }
            }
            yield break;
        }
    }

    /// <summary>
    /// The bool is turned into 1 or 0 here; a retry passes the original bool back in, so every
    /// attempt sends and hashes the same digit.
    /// </summary>
    internal void PlayerOpenChest(string playerId, string playerPasscode, string chestId, bool useTokens, PlayerOpenChestOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return;
        }

        StartCoroutine(CoPlayerOpenChest(playerId, playerPasscode, chestId, useTokens ? 1 : 0, callbackOk, ((string error) =>
        {
            Debug.LogError(error);
            if (error.Contains("E00"))
                callbackError(error);
            else
                PlayerOpenChest(playerId, playerPasscode, chestId, useTokens, callbackOk, callbackError, retries - 1, error);
        })));
    }

    /// <summary>
    /// Sends request poc: C is the chest id and T the 0 or 1 flag; the hash appends the flag as a
    /// digit after the chest id, so chest c9 with tokens gives c91 before the constant.
    /// </summary>
    static IEnumerator CoPlayerOpenChest(string playerId, string playerPasscode, string chestId, int useTokens, PlayerOpenChestOk callbackOk, PlayerProfileError callbackError)
    {
        yield return null;
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode + chestId + useTokens + m_playerOpenChestSW);
        string method = "poc";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("C", new FieldData(chestId));
        fields.Add("T", new FieldData(useTokens.ToString()));
        fields.Add("H", new FieldData(hash));
        URLHelper urlH = BuildURL(method, fields);
        Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            callbackError("E00:" + e.Message);
            g_Misc.SetLastErrorMsg("POC:E00");
            yield break;
        }

        // Wait until the download is done
        yield return www;

        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                callbackError("E00:" + www.error);
                g_Misc.SetLastErrorMsg("POC:E00");
                yield break;
            }
                Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnPlayerOpenChest ret = null;
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnPlayerOpenChest>(www.text);
                }
                catch (System.Exception)
                {
                    ret = null;
                }
                if (ret != null)
                {
                    if (ret.Ret == "OK")
                    {
                        callbackOk(ret);
                    }
                    else
                    {
                        callbackError(ret.Ret);
                        g_Misc.SetLastErrorMsg("POC:" + ret.Ret);
                    }
                }
                else
                {
                    callbackError("E00");
                    g_Misc.SetLastErrorMsg("POC:E00");
                }
            }
            yield break;
        }
    }

    /// <summary>
    /// Uses the same E00 rule; the chest number is sent unchanged on every attempt.
    /// </summary>
    internal void PlayerManageChests(string playerId, string playerPasscode, int chestNum, PlayerManageChestsOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return;
        }

        StartCoroutine(CoPlayerManageChests(playerId, playerPasscode, chestNum, callbackOk, ((string error) =>
        {
            Debug.LogError(error);
            if (error.Contains("E00"))
                callbackError(error);
            else
                PlayerManageChests(playerId, playerPasscode, chestNum, callbackOk, callbackError, retries - 1, error);
        })));
    }

    /// <summary>
    /// Sends request pmc with chestNum as C; only the Slots part of the reply reaches callbackOk.
    /// </summary>
    static IEnumerator CoPlayerManageChests(string playerId, string playerPasscode, int chestNum, PlayerManageChestsOk callbackOk, PlayerProfileError callbackError)
    {
        yield return null;
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode + chestNum + m_playerManageChestsSW);
        string method = "pmc";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("C", new FieldData(chestNum.ToString()));
        fields.Add("H", new FieldData(hash));
        URLHelper urlH = BuildURL(method, fields);
        Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            callbackError("E00:" + e.Message);
            g_Misc.SetLastErrorMsg("PMC:E00");
            yield break;
        }

        // Wait until the download is done
        yield return www;

        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                callbackError("E00:" + www.error);
                g_Misc.SetLastErrorMsg("PMC:E00");
                yield break;
            }
                Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnPlayerManageChests ret = null;
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnPlayerManageChests>(www.text);
                }
                catch (System.Exception)
                {
                    ret = null;
                }
                if (ret != null)
                {
                    if (ret.Ret == "OK")
                    {
                        callbackOk(ret.Slots);
                    }
                    else
                    {
                        callbackError(ret.Ret);
                        g_Misc.SetLastErrorMsg("PMC:" + ret.Ret);
                    }
                }
                else
                {
                    callbackError("E00");
                    g_Misc.SetLastErrorMsg("PMC:E00");
                }
            }
            yield break;
        }
    }

    /// <summary>
    /// Carries no game values: the request holds only the player's identity and the result comes
    /// from the server's reply.
    /// </summary>
    internal void PlayerLevelUp(string playerId, string playerPasscode, PlayerLevelUpOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return;
        }

        StartCoroutine(CoPlayerLevelUp(playerId, playerPasscode, callbackOk, ((string error) =>
        {
            Debug.LogError(error);
            if (error.Contains("E00"))
                callbackError(error);
            else
                PlayerLevelUp(playerId, playerPasscode, callbackOk, callbackError, retries - 1, error);
        })));
    }

    /// <summary>
    /// Sends request plu; the hash is just id, passcode and the level-up constant, and on OK the
    /// callback receives the returned PlayerInfo.
    /// </summary>
    static IEnumerator CoPlayerLevelUp(string playerId, string playerPasscode, PlayerLevelUpOk callbackOk, PlayerProfileError callbackError)
    {
        yield return null;
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode + m_playerLevelUpSW);
        string method = "plu";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("H", new FieldData(hash));
        URLHelper urlH = BuildURL(method, fields);
        Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            callbackError("E00:" + e.Message);
            g_Misc.SetLastErrorMsg("PLU:E00");
            yield break;
        }

        // Wait until the download is done
        yield return www;

        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                callbackError("E00:" + www.error);
                g_Misc.SetLastErrorMsg("PLU:E00");
                yield break;
            }
                Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnPlayerLevelUp ret = null;
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnPlayerLevelUp>(www.text);
                }
                catch (System.Exception)
                {
                    ret = null;
                }
                if (ret != null)
                {
                    if (ret.Ret == "OK")
                    {
                        callbackOk(ret.PlayerInfo);
                    }
                    else
                    {
                        callbackError(ret.Ret);
                        g_Misc.SetLastErrorMsg("PLU:" + ret.Ret);
                    }
                }
                else
                {
                    callbackError("E00");
                    g_Misc.SetLastErrorMsg("PLU:E00");
                }
            }
            yield break;
        }
    }

    /// <summary>
    /// Uses the same E00 rule as the other identity-only requests; callbackOk receives the whole
    /// reply.
    /// </summary>
    internal void SeasonLeagueUp(string playerId, string playerPasscode, SeasonLeagueUpOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return;
        }
        StartCoroutine(CoSeasonLeagueUp(playerId, playerPasscode, callbackOk,
        ((string error) =>
        {
            Debug.LogError(error);
            if (error.Contains("E00"))
                callbackError(error);
            else
                SeasonLeagueUp(playerId, playerPasscode, callbackOk, callbackError, retries - 1, error);
        })));
    }

    /// <summary>
    /// Sends request slu. Its hash input is id, passcode and m_playerLevelUpSW, so changing that
    /// constant changes H for both plu and slu.
    /// </summary>
    static IEnumerator CoSeasonLeagueUp(string playerId, string playerPasscode, SeasonLeagueUpOk callbackOk, PlayerProfileError callbackError)
    {
        yield return null;
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode + m_playerLevelUpSW);
        string method = "slu";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("H", new FieldData(hash));
        URLHelper urlH = BuildURL(method, fields);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            callbackError("E00:" + e.Message);
            g_Misc.SetLastErrorMsg("SLU:E00");
            yield break;
        }
        // Wait until the download is done
        yield return www;

        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                callbackError("E00:" + www.error);
                g_Misc.SetLastErrorMsg("SLU:E00");
                yield break;
            }
            Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnSeasonLeagueUp ret = null;
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnSeasonLeagueUp>(www.text);
                }
                catch (System.Exception)
                {
                    ret = null;
                }
                if (ret != null)
                {
                    if (ret.Ret == "OK")
                    {
                        callbackOk(ret);
                    }
                    else
                    {
                        callbackError(ret.Ret);
                        g_Misc.SetLastErrorMsg("SLU:" + ret.Ret);
                    }
                }
                else
                {
                    callbackError("E00");
                    g_Misc.SetLastErrorMsg("SLU:E00");
                }
            }
            yield break;
        }
    }

    /// <summary>
    /// Sends lists of kart parts and colors together with an operation mode. E00 ends the chain and
    /// other codes retry with the same lists.
    /// </summary>
    internal void PlayerUseCauldron(string playerId, string playerPasscode, int operationMode, List<KartPartStats> parts, List<KartColor> colors, PlayerUseCauldronOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return;
        }

        StartCoroutine(CoPlayerUseCauldron(playerId, playerPasscode, operationMode, parts, colors, callbackOk, ((string error) =>
        {
            Debug.LogError(error);
            if (error.Contains("E00"))
                callbackError(error);
            else
                PlayerUseCauldron(playerId, playerPasscode, operationMode, parts, colors, callbackOk, callbackError, retries - 1, error);
        })));
    }

    /// <summary>
    /// Sends request puc with the operation mode and two comma-separated id lists.
    /// </summary>
    static IEnumerator CoPlayerUseCauldron(string playerId, string playerPasscode, int operationMode, List<KartPartStats> parts, List<KartColor> colors,
        PlayerUseCauldronOk callbackOk, PlayerProfileError callbackError)
    {
        yield return null;

        // Ids are joined with commas and no trailing comma: parts with ids 4, 7 and 9 give 4,7,9,
        // and an empty list gives an empty string that is still sent and hashed.
        String partIdsStr = String.Empty;
        foreach(KartPartStats s in parts){
            partIdsStr += (partIdsStr.Length > 0 ? "," : String.Empty) + s.id;
        }
        String colorIdsStr = String.Empty;
        foreach(KartColor c in colors){
            colorIdsStr += (colorIdsStr.Length > 0 ? "," : String.Empty) + c.id;
        }

        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode + operationMode + partIdsStr + colorIdsStr + m_playerUseCauldronSW);
        string method = "puc";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("O", new FieldData(operationMode.ToString()));
        // LP and LC hold the same joined strings that went into the hash, parts before colors.
        fields.Add("LP", new FieldData(partIdsStr));
        fields.Add("LC", new FieldData(colorIdsStr));
        fields.Add("H", new FieldData(hash));
        URLHelper urlH = BuildURL(method, fields);
        Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            callbackError("E00:" + e.Message);
            g_Misc.SetLastErrorMsg("PUC:E00");
            yield break;
        }

        // Wait until the download is done
        yield return www;

        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                callbackError("E00:" + www.error);
                g_Misc.SetLastErrorMsg("PUC:E00");
                yield break;
            }
                Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnPlayerUseCauldron ret = null;
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnPlayerUseCauldron>(www.text);
                }
                catch (System.Exception)
                {
                    ret = null;
                }
                if (ret != null)
                {
                    if (ret.Ret == "OK")
                    {
                        callbackOk(ret);
                    }
                    else
                    {
                        callbackError(ret.Ret);
                        g_Misc.SetLastErrorMsg("PUC:" + ret.Ret);
                    }
                }
                else
                {
                    callbackError("E00");
                    g_Misc.SetLastErrorMsg("PUC:E00");
                }
            }
            yield break;
        }
    }

    /// <summary>
    /// Uses the same E00 rule; the world number is sent unchanged on every attempt.
    /// </summary>
    internal void PlayerUnlockWorld(string playerId, string playerPasscode, int worldNum, PlayerUnlockWorldOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return;
        }

        StartCoroutine(CoPlayerUnlockWorld(playerId, playerPasscode, worldNum, callbackOk, ((string error) =>
            {
                Debug.LogError(error);
                if (error.Contains("E00"))
                    callbackError(error);
                else
                    PlayerUnlockWorld(playerId, playerPasscode, worldNum, callbackOk, callbackError, retries - 1, error);
            })));
    }

    /// <summary>
    /// Sends request puw with the world number as W; success carries no data.
    /// </summary>
    static IEnumerator CoPlayerUnlockWorld(string playerId, string playerPasscode, int worldNum, PlayerUnlockWorldOk callbackOk, PlayerProfileError callbackError)
    {
        yield return null;
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode + worldNum + m_playerUnlockWorldSW);
        string method = "puw";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("W", new FieldData(worldNum.ToString()));
        fields.Add("H", new FieldData(hash));
        URLHelper urlH = BuildURL(method, fields);
        Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            callbackError("E00:" + e.Message);
            g_Misc.SetLastErrorMsg("PUW:E00");
            yield break;
        }

        // Wait until the download is done
        yield return www;

        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                callbackError("E00:" + www.error);
                g_Misc.SetLastErrorMsg("PUW:E00");
                yield break;
            }
                Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnPlayerUnlockWorld ret = null;
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnPlayerUnlockWorld>(www.text);
                }
                catch (System.Exception)
                {
                    ret = null;
                }
                if (ret != null)
                {
                    if (ret.Ret == "OK")
                    {
                        callbackOk();
                    }
                    else
                    {
                        callbackError(ret.Ret);
                        g_Misc.SetLastErrorMsg("PUW:" + ret.Ret);
                    }
                }
                else
                {
                    callbackError("E00");
                    g_Misc.SetLastErrorMsg("PUW:E00");
                }
            }
            yield break;
        }
    }

    /// <summary>
    /// Uses the same E00 rule; key and value are resent unchanged on every attempt.
    /// </summary>
    internal void TutorialSetValue(string playerId, string playerPasscode, string key, int value, TutorialSetValueOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return;
        }

        StartCoroutine(CoTutorialSetValue(playerId, playerPasscode, key, value, callbackOk, ((string error) =>
            {
                Debug.LogError(error);
                if (error.Contains("E00"))
                    callbackError(error);
                else
                    TutorialSetValue(playerId, playerPasscode, key, value, callbackOk, callbackError, retries - 1, error);
            })));
    }

    /// <summary>
    /// Sends request tsv: the key goes out unescaped as K and the value as C; the hash is the key
    /// followed by the value's digits, so key k with value 1 adds k1.
    /// </summary>
    static IEnumerator CoTutorialSetValue(string playerId, string playerPasscode, string key, int value, TutorialSetValueOk callbackOk, PlayerProfileError callbackError)
    {
        yield return null;
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode + key + value.ToString() + m_tutorialSetValueSW);
        string method = "tsv";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("K", new FieldData(key));
        fields.Add("C", new FieldData(value.ToString()));
        fields.Add("H", new FieldData(hash));
        URLHelper urlH = BuildURL(method, fields);
        Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            callbackError("E00:" + e.Message);
            g_Misc.SetLastErrorMsg("TSV:E00");
            yield break;
        }

        // Wait until the download is done
        yield return www;

        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                callbackError("E00:" + www.error);
                g_Misc.SetLastErrorMsg("TSV:E00");
                yield break;
            }
                Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnTutorialSetValue ret = null;
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnTutorialSetValue>(www.text);
                }
                catch (System.Exception)
                {
                    ret = null;
                }
                if (ret != null)
                {
                    if (ret.Ret == "OK")
                    {
                        callbackOk();
                    }
                    else
                    {
                        callbackError(ret.Ret);
                        g_Misc.SetLastErrorMsg("TSV:" + ret.Ret);
                    }
                }
                else
                {
                    callbackError("E00");
                    g_Misc.SetLastErrorMsg("TSV:E00");
                }
            }
            yield break;
        }
    }


    /// <summary>
    /// Uses the same E00 rule; cup, track and star count are resent unchanged on every attempt.
    /// </summary>
    internal void PlayerSendRating(string playerId, string playerPasscode, int cupId, int trackId, int ratingStars, PlayerSendRatingOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return;
        }

        StartCoroutine(CoPlayerSendRating(playerId, playerPasscode, cupId, trackId, ratingStars, callbackOk, ((string error) =>
            {
                Debug.LogError(error);
                if (error.Contains("E00"))
                    callbackError(error);
                else
                    PlayerSendRating(playerId, playerPasscode, cupId, trackId, ratingStars, callbackOk, callbackError, retries - 1, error);
            })));
    }

    /// <summary>
    /// Sends request psr; the hash order is track, cup, stars while the fields are T, S and R, so
    /// track 5, cup 2 and 4 stars add 524.
    /// </summary>
    static IEnumerator CoPlayerSendRating(string playerId, string playerPasscode, int cupId, int trackId, int ratingStars, PlayerSendRatingOk callbackOk, PlayerProfileError callbackError)
    {
        yield return null;
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode + trackId.ToString() + cupId.ToString() + ratingStars.ToString() + m_playerSendRatingSW);
        string method = "psr";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("T", new FieldData(trackId.ToString()));
        fields.Add("S", new FieldData(cupId.ToString()));
        fields.Add("R", new FieldData(ratingStars.ToString()));
        fields.Add("H", new FieldData(hash));
        URLHelper urlH = BuildURL(method, fields);
        Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            callbackError("E00:" + e.Message);
            g_Misc.SetLastErrorMsg("PSR:E00");
            yield break;
        }

        // Wait until the download is done
        yield return www;

        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                callbackError("E00:" + www.error);
                g_Misc.SetLastErrorMsg("PSR:E00");
                yield break;
            }
                Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnPlayerSendRating ret = null;
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnPlayerSendRating>(www.text);
                }
                catch (System.Exception)
                {
                    ret = null;
                }
                if (ret != null)
                {
                    if (ret.Ret == "OK")
                    {
                        callbackOk();
                    }
                    else
                    {
                        callbackError(ret.Ret);
                        g_Misc.SetLastErrorMsg("PSR:" + ret.Ret);
                    }
                }
                else
                {
                    callbackError("E00");
                    g_Misc.SetLastErrorMsg("PSR:E00");
                }
            }
            yield break;
        }
    }
    
    /// <summary>
    /// Sends an error report for a track. E00 ends the chain and other codes retry with the same
    /// message and device info.
    /// </summary>
    internal void ReportTrackError(string playerId, string playerPasscode, int cupId, int trackId, string errorMsg, string deviceInfo, ReportTrackErrorOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return;
        }
        
        StartCoroutine(CoReportTrackError(playerId, playerPasscode, cupId, trackId, errorMsg, deviceInfo, callbackOk, ((string error) =>
            {
                Debug.LogError(error);
                if (error.Contains("E00"))
                    callbackError(error);
                else
                    ReportTrackError(playerId, playerPasscode, cupId, trackId, errorMsg, deviceInfo, callbackOk, callbackError, retries - 1, error);
            })));
    }
    
    /// <summary>
    /// Sends request rte: the error message and device info are escaped for E and D but hashed
    /// unescaped, so the hash covers the raw text.
    /// </summary>
    static IEnumerator CoReportTrackError(string playerId, string playerPasscode, int cupId, int trackId, string errorMsg, string deviceInfo, ReportTrackErrorOk callbackOk, PlayerProfileError callbackError)
    {
        yield return null;
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode + trackId.ToString() + cupId.ToString() + errorMsg + deviceInfo + m_reportTrackErrorSW);
        string method = "rte";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("T", new FieldData(trackId.ToString()));
        fields.Add("S", new FieldData(cupId.ToString()));
        fields.Add("E", new FieldData(WWW.EscapeURL(errorMsg)));
        fields.Add("D", new FieldData(WWW.EscapeURL(deviceInfo)));
        fields.Add("H", new FieldData(hash));
        URLHelper urlH = BuildURL(method, fields);
        Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            callbackError("E00:" + e.Message);
            g_Misc.SetLastErrorMsg("RTE:E00");
            yield break;
        }
        
        // Wait until the download is done
        yield return www;
        
        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                callbackError("E00:" + www.error);
                g_Misc.SetLastErrorMsg("RTE:E00");
                yield break;
            }
            Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnReportTrackError ret = null;
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnReportTrackError>(www.text);
                }
                catch (System.Exception)
                {
                    ret = null;
                }
                if (ret != null)
                {
                    if (ret.Ret == "OK")
                    {
                        callbackOk(ret);
                    }
                    else
                    {
                        callbackError(ret.Ret);
                        g_Misc.SetLastErrorMsg("RTE:" + ret.Ret);
                    }
                }
                else
                {
                    callbackError("E00");
                    g_Misc.SetLastErrorMsg("RTE:E00");
                }
            }
            yield break;
        }
    }

    /// <summary>
    /// Sends a ghost error report. E00 ends the chain and other codes retry with the same counts.
    /// </summary>
    internal void ReportGhostError(string playerId, string playerPasscode, string raceId, string ghostId, int errorCount, int errorSum, string deviceInfo, ReportGhostErrorOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return;
        }
        
        StartCoroutine(CoReportGhostError(playerId, playerPasscode, raceId, ghostId, errorCount, errorSum, deviceInfo, callbackOk, ((string error) =>
            {
                Debug.LogError(error);
                if (error.Contains("E00"))
                    callbackError(error);
                else
                    ReportGhostError(playerId, playerPasscode, raceId, ghostId, errorCount, errorSum, deviceInfo, callbackOk, callbackError, retries - 1, error);
            })));
    }
    
    /// <summary>
    /// Sends request rge: race and ghost ids go out unescaped as R and G, the counts as C and S,
    /// and device info escaped as D; the hash covers raw device info in the order race, ghost,
    /// count, sum, device.
    /// </summary>
    static IEnumerator CoReportGhostError(string playerId, string playerPasscode, string raceId, string ghostId, int errorCount, int errorSum, string deviceInfo, ReportGhostErrorOk callbackOk, PlayerProfileError callbackError)
    {
        yield return null;
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode + raceId + ghostId + errorCount.ToString() + errorSum.ToString() + deviceInfo + m_reportGhostErrorSW);
        string method = "rge";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("R", new FieldData(raceId));
        fields.Add("G", new FieldData(ghostId));
        fields.Add("C", new FieldData(errorCount.ToString()));
        fields.Add("S", new FieldData(errorSum.ToString()));
        fields.Add("D", new FieldData(WWW.EscapeURL(deviceInfo)));
        fields.Add("H", new FieldData(hash));
        URLHelper urlH = BuildURL(method, fields);
        Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            callbackError("E00:" + e.Message);
            g_Misc.SetLastErrorMsg("RGE:E00");
            yield break;
        }
        
        // Wait until the download is done
        yield return www;
        
        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                callbackError("E00:" + www.error);
                g_Misc.SetLastErrorMsg("RGE:E00");
                yield break;
            }
            Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnReportGhostError ret = null;
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnReportGhostError>(www.text);
                }
                catch (System.Exception)
                {
                    ret = null;
                }
                if (ret != null)
                {
                    if (ret.Ret == "OK")
                    {
                        callbackOk(ret);
                    }
                    else
                    {
                        callbackError(ret.Ret);
                        g_Misc.SetLastErrorMsg("RGE:" + ret.Ret);
                    }
                }
                else
                {
                    callbackError("E00");
                    g_Misc.SetLastErrorMsg("RGE:E00");
                }
            }
            yield break;
        }
    }

    /// <summary>
    /// Uses the same E00 rule; the ended cup id is resent unchanged on every attempt.
    /// </summary>
    internal void EndedCupDone(string playerId, string playerPasscode, string endedCupId, EndedCupDoneOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return;
        }
        
        StartCoroutine(CoEndedCupDone(playerId, playerPasscode, endedCupId, callbackOk, ((string error) =>
            {
                Debug.LogError(error);
                if (error.Contains("E00"))
                    callbackError(error);
                else
                    EndedCupDone(playerId, playerPasscode, endedCupId, callbackOk, callbackError, retries - 1, error);
            })));
    }
    
    /// <summary>
    /// Sends request ecd with the ended cup id as E, hashed right after the passcode; the whole
    /// reply is passed on.
    /// </summary>
    static IEnumerator CoEndedCupDone(string playerId, string playerPasscode, string endedCupId, EndedCupDoneOk callbackOk, PlayerProfileError callbackError)
    {
        yield return null;
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode + endedCupId + m_endedCupDoneSW);
        string method = "ecd";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("E", new FieldData(endedCupId));
        fields.Add("H", new FieldData(hash));
        URLHelper urlH = BuildURL(method, fields);
        Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            callbackError("E00:" + e.Message);
            g_Misc.SetLastErrorMsg("ECD:E00");
            yield break;
        }

        // Wait until the download is done
        yield return www;
        
        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                callbackError("E00:" + www.error);
                g_Misc.SetLastErrorMsg("ECD:E00");
                yield break;
            }
            Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnEndedCupDone ret = null;
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnEndedCupDone>(www.text);
                }
                catch (System.Exception)
                {
                    ret = null;
                }
                if (ret != null)
                {
                    if (ret.Ret == "OK")
                    {
                        callbackOk(ret);
                    }
                    else
                    {
                        callbackError(ret.Ret);
                        g_Misc.SetLastErrorMsg("ECD:" + ret.Ret);
                    }
                }
                else
                {
                    callbackError("E00");
                    g_Misc.SetLastErrorMsg("ECD:E00");
                }
            }
            yield break;
        }
    }

    /// <summary>
    /// Uses the same E00 rule; the ended season id is resent unchanged on every attempt.
    /// </summary>
    internal void EndedSeasonDone(string playerId, string playerPasscode, string endedSeasonId, EndedSeasonDoneOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return;
        }
        
        StartCoroutine(CoEndedSeasonDone(playerId, playerPasscode, endedSeasonId, callbackOk, ((string error) =>
        {
            Debug.LogError(error);
            if (error.Contains("E00"))
                callbackError(error);
            else
                EndedSeasonDone(playerId, playerPasscode, endedSeasonId, callbackOk, callbackError, retries - 1, error);
        })));
    }
    
    /// <summary>
    /// Sends request esd, which has the same shape as ecd but carries a season id and appends its
    /// own constant.
    /// </summary>
    static IEnumerator CoEndedSeasonDone(string playerId, string playerPasscode, string endedSeasonId, EndedSeasonDoneOk callbackOk, PlayerProfileError callbackError)
    {
        yield return null;
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode + endedSeasonId + m_endedSeasonDoneSW);
        string method = "esd";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("E", new FieldData(endedSeasonId));
        fields.Add("H", new FieldData(hash));
        URLHelper urlH = BuildURL(method, fields);
        Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            callbackError("E00:" + e.Message);
            g_Misc.SetLastErrorMsg("ESD:E00");
            yield break;
        }

        // Wait until the download is done
        yield return www;
        
        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                callbackError("E00:" + www.error);
                g_Misc.SetLastErrorMsg("ESD:E00");
                yield break;
            }
            Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnEndedSeasonDone ret = null;
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnEndedSeasonDone>(www.text);
                }
                catch (System.Exception)
                {
                    ret = null;
                }
                if (ret != null)
                {
                    if (ret.Ret == "OK")
                    {
                        callbackOk(ret);
                    }
                    else
                    {
                        callbackError(ret.Ret);
                        g_Misc.SetLastErrorMsg("ESD:" + ret.Ret);
                    }
                }
                else
                {
                    callbackError("E00");
                    g_Misc.SetLastErrorMsg("ESD:E00");
                }
            }
            yield break;
        }
    }
	
    /// <summary>
    /// Uses the same E00 rule; the mode is resent unchanged on every attempt.
    /// </summary>
    internal void PlayerRefillLives(string playerId, string playerPasscode, int mode, PlayerRefillLivesOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return;
        }
		
        StartCoroutine(CoPlayerRefillLives(playerId, playerPasscode, mode, callbackOk, ((string error) =>
		{
			Debug.LogError(error);
			if (error.Contains("E00"))
				callbackError(error);
			else
				PlayerRefillLives(playerId, playerPasscode, mode, callbackOk, callbackError, retries - 1, error);
		})));
    }
	
    /// <summary>
    /// Sends request prl with the mode as M; the mode's digits follow the passcode in the hash, so
    /// mode 1 adds 1.
    /// </summary>
    static IEnumerator CoPlayerRefillLives(string playerId, string playerPasscode, int mode, PlayerRefillLivesOk callbackOk, PlayerProfileError callbackError)
    {
		yield return null;
		// Create a hash value to sent to the server for validation
		string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode + mode + m_playerRefillLivesSW);
		string method = "prl";
		Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
		fields.Add("V", new FieldData("1.0"));
		fields.Add("I", new FieldData(playerId));
		fields.Add("P", new FieldData(playerPasscode));
		fields.Add("M", new FieldData(mode.ToString()));
		fields.Add("H", new FieldData(hash));
		URLHelper urlH = BuildURL(method, fields);
		Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
		// Post the URL to the site and create a download object to fetch result
		WWW www = null;
		try
		{
			www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
		}
		catch (System.Exception e)
		{
			Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
			callbackError("E00:" + e.Message);
			g_Misc.SetLastErrorMsg("PRL:E00");
			yield break;
		}

		// Wait until the download is done
		yield return www;
		
		if (www != null)
		{
			if (www.error != string.Empty && www.error != null)
			{
				Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
				callbackError("E00:" + www.error);
				g_Misc.SetLastErrorMsg("PRL:E00");
				yield break;
			}
			
			Debug.Log(www.text);
			{
				//use Json to get response from server
				MsgReturnPlayerRefillLives ret = null;
				try
				{
					ret = JsonUtility.FromJson<MsgReturnPlayerRefillLives>(www.text);
				}
				catch (System.Exception)
				{
					ret = null;
				}
				if (ret != null)
				{
					if (ret.Ret == "OK")
					{
						callbackOk(ret);
					}
					else
					{
						callbackError(ret.Ret);
						g_Misc.SetLastErrorMsg("PRL:" + ret.Ret);
					}
				}
				else
				{
					callbackError("E00");
					g_Misc.SetLastErrorMsg("PRL:E00");
				}
			}
			yield break;
		}
    }

    /// <summary>
    /// Uses the same E00 rule; the offer id is resent unchanged on every attempt.
    /// </summary>
    internal void BuyChestOffer(string playerId, string playerPasscode, string offerId, BuyChestOfferOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return;
        }
        
        StartCoroutine(CoBuyChestOffer(playerId, playerPasscode, offerId, callbackOk, ((string error) =>
        {
            Debug.LogError(error);
            if (error.Contains("E00"))
                callbackError(error);
            else
                BuyChestOffer(playerId, playerPasscode, offerId, callbackOk, callbackError, retries - 1, error);
        })));
    }
    
    /// <summary>
    /// Sends request bco with the offer id in field C, hashed right after the passcode.
    /// </summary>
    static IEnumerator CoBuyChestOffer(string playerId, string playerPasscode, string offerId, BuyChestOfferOk callbackOk, PlayerProfileError callbackError)
    {
        yield return null;
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode + offerId + m_buyChestOfferSW);
        string method = "bco";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("C", new FieldData(offerId));
        fields.Add("H", new FieldData(hash));
        URLHelper urlH = BuildURL(method, fields);
        Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            callbackError("E00:" + e.Message);
            g_Misc.SetLastErrorMsg("BCO:E00");
            yield break;
        }

        // Wait until the download is done
        yield return www;
        
        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                callbackError("E00:" + www.error);
                g_Misc.SetLastErrorMsg("BCO:E00");
                yield break;
            }
            Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnBuyChestOffer ret = null;
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnBuyChestOffer>(www.text);
                }
                catch (System.Exception)
                {
                    ret = null;
                }
                if (ret != null)
                {
                    if (ret.Ret == "OK")
                    {
                        callbackOk(ret);
                    }
                    else
                    {
                        callbackError(ret.Ret);
                        g_Misc.SetLastErrorMsg("BCO:" + ret.Ret);
                    }
                }
                else
                {
                    callbackError("E00");
                    g_Misc.SetLastErrorMsg("BCO:E00");
                }
            }
            yield break;
        }
    }

    /// <summary>
    /// Uses the same E00 rule; the request takes no values beyond the player's identity.
    /// </summary>
    internal void ListAvailableProducts(string playerId, string playerPasscode, ListAvailableProductsOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return;
        }
        
        StartCoroutine(CoListAvailableProducts(playerId, playerPasscode, callbackOk, ((string error) =>
        {
            Debug.LogError(error);
            if (error.Contains("E00"))
                callbackError(error);
            else
                ListAvailableProducts(playerId, playerPasscode, callbackOk, callbackError, retries - 1, error);
        })));
    }
    
    /// <summary>
    /// Sends request lap carrying only identity; the hash is id, passcode and the constant.
    /// </summary>
    static IEnumerator CoListAvailableProducts(string playerId, string playerPasscode, ListAvailableProductsOk callbackOk, PlayerProfileError callbackError)
    {
        yield return null;
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode + m_listAvailableProductsSW);
        string method = "lap";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("H", new FieldData(hash));
        URLHelper urlH = BuildURL(method, fields);
        Debug.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            callbackError("E00:" + e.Message);
            g_Misc.SetLastErrorMsg("LAP:E00");
            yield break;
        }

        // Wait until the download is done
        yield return www;
        
        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                callbackError("E00:" + www.error);
                g_Misc.SetLastErrorMsg("LAP:E00");
                yield break;
            }
            Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnListAvailableProducts ret = null;
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnListAvailableProducts>(www.text);
                }
                catch (System.Exception)
                {
                    ret = null;
                }
                if (ret != null)
                {
                    if (ret.Ret == "OK")
                    {
                        callbackOk(ret);
                    }
                    else
                    {
                        callbackError(ret.Ret);
                        g_Misc.SetLastErrorMsg("LAP:" + ret.Ret);
                    }
                }
                else
                {
                    callbackError("E00");
                    g_Misc.SetLastErrorMsg("LAP:E00");
                }
            }
            yield break;
        }
    }

    /// <summary>
    /// Like CreateNewPlayer and SetPlayerInfo, retries on every error, E00 included, so a receipt
    /// is sent up to three times by default before callbackError receives the last error text.
    /// </summary>
    public void ValidatePlayerPurchase(string playerId, string playerPasscode, string receipt, string transactionId, string productId, ValidatePlayerPurchaseOk callbackOk, PlayerProfileError callbackError, int retries = 3, string errorCode = "")
    {
        if (retries <= 0)
        {
            callbackError(errorCode);
            return;
        }
        
        StartCoroutine(CoValidatePlayerPurchase(playerId, playerPasscode, receipt, transactionId, productId, callbackOk, ((string error) =>
        {
            Debug.LogError(error);
            ValidatePlayerPurchase(playerId, playerPasscode, receipt, transactionId, productId, callbackOk, callbackError, retries - 1, error);
        })));
    }
    
    /// <summary>
    /// Sends request vpp: the value G and the sandbox value 0 are fixed here and appear both in the
    /// hash and in fields S and SB. The hash order is id, passcode, G, receipt, transaction id,
    /// sandbox, product id and constant.
    /// </summary>
    static IEnumerator CoValidatePlayerPurchase(string playerId, string playerPasscode, string receipt, string transactionId, string productId, ValidatePlayerPurchaseOk callbackOk, PlayerProfileError callbackError)
    {
        yield return null;
        string sandbox = "0";
        // Create a hash value to sent to the server for validation
        string hash = MD5Wrapper.Md5Sum(playerId + playerPasscode +
                                        "G" + receipt + transactionId + sandbox + productId + 
                                        m_validatePlayerPurchaseSW);
        string method = "vpp";
        Dictionary<string, FieldData> fields = new Dictionary<string, FieldData>();
        fields.Add("V", new FieldData("1.0"));
        fields.Add("I", new FieldData(playerId));
        fields.Add("P", new FieldData(playerPasscode));
        fields.Add("S", new FieldData("G"));
        // The receipt and transaction id go out unescaped as P1 and P2; a receipt that pushes the
        // debug query URL past 2000 characters switches the request to POST.
        fields.Add("P1", new FieldData(receipt));
        fields.Add("P2", new FieldData(transactionId));
        fields.Add("SB", new FieldData(sandbox));
        fields.Add("PI", new FieldData(productId));
        fields.Add("H", new FieldData(hash));
        URLHelper urlH = BuildURL(method, fields);
        Console.Log("ClientPlayerProfile> Sending: " + urlH.url);
        // Post the URL to the site and create a download object to fetch result
        WWW www = null;
        try
        {
            www = urlH.type == RequestType.POST ? new WWW(urlH.url, urlH.form) : new WWW(urlH.url);
        }
        catch (System.Exception e)
        {
            Debug.LogError("ClientPlayerProfile> Received E00: " + e.Message);
            callbackError("E00:" + e.Message);
            g_Misc.SetLastErrorMsg("VPP:E00");
            yield break;
        }

        // Wait until the download is done
        yield return www;
        
        if (www != null)
        {
            if (www.error != string.Empty && www.error != null)
            {
                Debug.LogError("ClientPlayerProfile> Received E00: " + www.error);
                callbackError("E00:" + www.error);
                g_Misc.SetLastErrorMsg("VPP:E00");
                yield break;
            }
            Debug.Log(www.text);
            {
                //use Json to get response from server
                MsgReturnValidatePlayerPurchase ret = null;
                try
                {
                    ret = JsonUtility.FromJson<MsgReturnValidatePlayerPurchase>(www.text);
                }
                catch (System.Exception)
                {
                    ret = null;
                }
                if (ret != null)
                {
                    if (ret.Ret == "OK")
                    {
                        // Only PurchasedProducts and Pocket are passed to callbackOk.
                        callbackOk(ret.PurchasedProducts, ret.Pocket);
                    }
                    else
                    {
                        callbackError(ret.Ret);
                        g_Misc.SetLastErrorMsg("VPP:" + ret.Ret);
                    }
                }
                else
                {
                    callbackError("E00");
                    g_Misc.SetLastErrorMsg("VPP:E00");
                }
            }
            yield break;
        }
    }
}

/*
 * Holds a track's serializable metadata together with its contents, screenshot and ghost records,
 * which are kept out of serialization and reached through properties. The screenshot and ghost
 * getters ask StorageManager to load by id when their field is null, then return whatever the
 * field holds after that call. NewTrack builds a local track with empty parts already filled in,
 * so those getters do not go to storage for it.
 */
using System;
using UnityEngine;

[Serializable]
public class TrackEntity {
	public int id;
	public int cupId;
	public string name;
	public int skin;
	public string author;
	public string updated;
	public int plays;
	public int yourPlays;
	public int tickets;
	public int cupPlayers;
	public int cupPlace;
	public int cupBestTime;
	public float rating;
	public int status;
	public int laps;

	public int invalidCode;

	/// <summary>
	/// These parts are left out of serialization, so a deserialized entity starts with them null
	/// until a property fills them.
	/// </summary>
	[NonSerialized]
	private TrackContents _contents;
	[NonSerialized]
	private TrackScreenshot _screenshot;
	[NonSerialized]
	private TrackGhostRecords _ghosts;

	public TrackEntity () {}

	public void CopyContent (TrackEntity source) {
		// Takes the source's cached parts by direct assignment, without going through the loading
		// getters.
		this._contents = source._contents;
		this._screenshot = source._screenshot;
		this._ghosts = source._ghosts;
	}

	//--------------------------------------------
	// Properties
	//--------------------------------------------

	/// <summary>
	/// Track contents property.
	/// </summary>
	public TrackContents contents { get {
			return this._contents;
		} set { this._contents = value; } }

	//--------------------------------------------
	// Methods
	//--------------------------------------------

	public int GetRating () {
		// Expresses the star rating as a rounded percentage of the maximum, e.g. rating 3.5 with 5
		// max stars gives 100 * 3.5 / 5 = 70.
		return Mathf.RoundToInt(100 * this.rating / PlayerProfile.gameData.gameVars.trackRatingMaxStars);
	}

	//--------------------------------------------
	// Public Methods
	//--------------------------------------------

	internal static TrackEntity NewTrack () {
		return new TrackEntity {
			id = StorageManager.GenerateLocalTrackId(),
			name = "New Track",
			author = string.Empty,
			updated = string.Empty,
			_contents = new TrackContents(),
			_screenshot = new TrackScreenshot(),
			_ghosts = new TrackGhostRecords(),
			invalidCode = 4
		};
	}

	public void DeleteGhostData () {
		// The in-memory records are replaced before the stored ghosts for this id are reset.
		this.ghosts = new TrackGhostRecords();
		StorageManager.ResetTrackGhosts(this.id);
	}

	internal void SetScreenshot (byte[] newScreenshot) {
		// This check goes through the getter, so a screenshot stored for this id is loaded first
		// and then has its bytes overwritten.
		if (this.screenshot == null) {
			this.screenshot = new TrackScreenshot();
			this.screenshot.bytes = newScreenshot;
		} else {
			this.screenshot.bytes = newScreenshot;
		}
		// Only tracks with status 0 have the new screenshot written back to storage.
		if (this.status == 0) StorageManager.SaveTrackScreenshotToPlayerPrefs(this.id);
	}

	internal Texture2D GetScreenshotTexture () {
		Texture2D texture = new Texture2D(
			ManagerScreenshot.m_screenshotWidthPixels,
			ManagerScreenshot.m_screenshotHeightPixels,
			TextureFormat.RGB24,
			false
		);
		// Without image bytes the new texture is destroyed and null is returned, so callers must
		// handle a null texture.
		if (this.screenshot != null && this.screenshot.bytes != null) {
			texture.LoadImage(this.screenshot.bytes);
			texture.Apply();
			return texture;
		}
		UnityEngine.Object.Destroy(texture);
		return null;
	}

	public TrackScreenshot screenshot { get {
			if (this._screenshot == null) StorageManager.LoadTrackScreenshotFromPlayerPrefs(this.id);
			return this._screenshot;
		} set { this._screenshot = value; } }

	public TrackGhostRecords ghosts {
		get {
			// When nothing is cached and the load reports failure, an empty record set is used so
			// callers never get null here.
			if (this._ghosts == null && !StorageManager.LoadTrackGhostsFromPlayerPrefs(this.id)) {
				this._ghosts = new TrackGhostRecords();
			}
			return this._ghosts;
		}
		set {
			this._ghosts = value;
		}
	}

	/// <summary>
	/// Determines whether this instance is walls computed.
	/// </summary>
	/// <returns><c>true</c> if this instance is walls computed; otherwise, <c>false</c>.</returns>
	public bool IsWallsComputed {
		get {
			// Counts as computed only when the walls list exists and holds at least one entry.
			return (this.contents.walls != null && this.contents.walls.Count > 0);
		}
	}
}

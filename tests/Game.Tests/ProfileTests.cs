/*
 * Round-trips a login through PlayerProfile.SaveGame and LoadGame on PlayerPrefs. It also checks
 * that a missing, damaged or mismatched save makes LoadGame fail and leaves an empty profile. Load
 * relies on LoadGame calling back before it returns; if it does not, Load gives null, which fails
 * both kinds of assert.
 */
using UnityEngine;
using Xunit;

// The saved game: PlayerProfile keeps the player's login encrypted in PlayerPrefs ("PL_V") with an MD5 check ("PL_M").
public class ProfileTests : GameTest
{
	public ProfileTests()
	{
		PlayerProfile.gameData = new GameData();
	}

	private static PlayerLogin Login(string id, string name)
	{
		// The arguments land in token, fbId and gameName, then image 3, colour 5, xp 1200, level 4
		// and league 2.
		return new PlayerLogin(id, "pass-" + id, new PlayerInfo("tok-" + id, "fb-" + id, name, 3, 5, 1200, 4, 2));
	}

	private static bool? Load()
	{
		bool? result = null;
		PlayerProfile.LoadGame((bool ok, bool restart) => result = ok);
		return result;
	}

	[Fact]
	public void SavedLoginLoadsBackIntoANewSession()
	{
		PlayerProfile.gameData.login = Login("p42", "Racer");
		PlayerProfile.SaveGame(true);
		PlayerProfile.gameData = new GameData();

		Assert.True(Load());

		PlayerLogin login = PlayerProfile.gameData.login;
		Assert.True(login.IsEqual(Login("p42", "Racer")));
		Assert.Equal("Racer", login.info.gameName);
		Assert.Equal("tok-p42", login.info.token);
		Assert.Equal("fb-p42", login.info.fbId);
		Assert.Equal(new[] { 3, 5, 1200, 4, 2 }, new[] { login.info.gameImage, login.info.gameColor, login.info.xp, login.info.level, login.info.league });
		// The stored value must not show the player's name as plain text.
		Assert.DoesNotContain("Racer", PlayerPrefs.GetString("PL_V"));
	}

	[Theory]
	[InlineData("missing")]
	[InlineData("garbage")]
	[InlineData("swapped")]
	public void BadSaveIsRefusedAndLeavesAFreshProfile(string damage)
	{
		PlayerProfile.gameData.login = Login("first", "First");
		PlayerProfile.SaveGame(true);
		string firstValue = PlayerPrefs.GetString("PL_V");
		PlayerProfile.gameData.login = Login("second", "Second");
		PlayerProfile.SaveGame(true);
		switch (damage)
		{
			case "missing":
				PlayerPrefs.DeleteAll();
				break;
			case "garbage":
				// The first character is changed, and everything past the 41st character is
				// dropped.
				PlayerPrefs.SetString("PL_V", "x" + firstValue.Substring(1, 40));
				break;
			case "swapped":
				// A whole, decryptable save of another login under this save's checksum.
				PlayerPrefs.SetString("PL_V", firstValue);
				break;
		}
		// Set before loading, so the test can see that a failed load resets the pocket to 0.
		PlayerProfile.gameData.pocket.tokens = 500;

		Assert.False(Load());

		Assert.False(PlayerProfile.gameData.login.IsValid());
		Assert.Equal(0, PlayerProfile.gameData.pocket.tokens);
	}
}

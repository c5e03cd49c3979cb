// Stand-in for the game server's content: what only the real server decides, kept plain and small in the
// store's data file, where the person running the stand-in can edit it.
using System.Collections.Generic;

namespace GameServer
{
	internal class Content
	{
		// Story mode: the stored tracks that are its stages, in order (16 a world, the last of each world its boss
		// level), and each world's boss (GameModeLoader knows PACO, MUU, BABA and PEOPEO); one world per boss.
		public List<int> storyStages = new List<int>();
		public List<string> worldBosses = new List<string> { "PACO", "MUU", "BABA", "PEOPEO" };
		// The cups season: its cups with their stored tracks and rewards, and the leagues its points reach.
		public ContentSeason season = new ContentSeason();
	}
}

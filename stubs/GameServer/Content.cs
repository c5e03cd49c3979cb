// Stand-in for the game server's content: what only the real server decides, kept plain and small in the
// store's data file, where the person running the stand-in can edit it.
namespace GameServer
{
	internal class Content
	{
	}
}

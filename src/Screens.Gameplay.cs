// Namespace the project's files import; none of its types is used any more.
namespace Screens.Gameplay
{
}

// Stand-in for the A* Pathfinding Project package, written from the game's calls (src/MasterManager.cs imports this namespace).
namespace Pathfinding.Serialization.JsonFx
{
	// src/MasterManager.cs has `using Pathfinding.Serialization.JsonFx;` but uses nothing from it; a
	// namespace only exists for a using directive when it holds a type, so this empty one is here.
	public static class NamespaceMarker
	{
	}
}

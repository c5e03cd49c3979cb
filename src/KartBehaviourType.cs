// Who drives a kart: the local player, the AI or a recorded ghost.
public enum KartBehaviourType
{
	Player,
	AI,
	Ghost,
}

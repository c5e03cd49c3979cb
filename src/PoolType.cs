// Kind of pool a kart can drive through.
public enum PoolType
{
	Water,
	Ice,
	Lava,
	Mud,
}

// The boss fight of world 2 (boss MUU): the boss fires a missile at the nearest kart in front every 10 seconds.

class BossFightW2 : StoryBossController
{
	protected override ItemsEnum BossItem
	{
		get { return ItemsEnum.missile; }
	}

	protected override float BossItemInterval
	{
		get { return 10f; }
	}
}

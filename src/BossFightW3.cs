// The boss fight of world 3 (boss BABA): the boss shoots a ray at the kart straight ahead every 9 seconds.

class BossFightW3 : StoryBossController
{
	protected override ItemsEnum BossItem
	{
		get { return ItemsEnum.ray; }
	}

	protected override float BossItemInterval
	{
		get { return 9f; }
	}
}

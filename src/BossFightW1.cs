// The boss fight of world 1 (boss PACO): the boss boosts away every 8 seconds.

class BossFightW1 : StoryBossController
{
	protected override ItemsEnum BossItem
	{
		get { return ItemsEnum.boost; }
	}

	protected override float BossItemInterval
	{
		get { return 8f; }
	}
}

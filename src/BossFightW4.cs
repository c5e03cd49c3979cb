// The boss fight of world 4 (boss PEOPEO): the boss sets off an explosion that shakes the karts near it every 7 seconds.

class BossFightW4 : StoryBossController
{
	protected override ItemsEnum BossItem
	{
		get { return ItemsEnum.explosion; }
	}

	protected override float BossItemInterval
	{
		get { return 7f; }
	}
}

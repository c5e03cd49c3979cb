// The boss fight of world 1.

class BossFightW1 : StoryBossController
{
}

// The boss fight of world 4.

class BossFightW4 : StoryBossController
{
}

// The boss fight of world 3.

class BossFightW3 : StoryBossController
{
}

// The boss fight of world 2.

class BossFightW2 : StoryBossController
{
}

using UnityEngine;
using Xunit;

// The track's enemies in a race: an enemy walking along an axis turns back at walls and at the track's edge.
public class EnemyTests : GameTest
{
	public EnemyTests()
	{
		PlayerProfile.gameData = new GameData();
		PlacementsController.Clear();
		UnityEngine.Random.InitState(7);
	}

	[Fact]
	public void WallHitAfterTheEnemyHasLeftTheTrackOnceShowsAsACollision()
	{
		RaceScene race = new RaceScene(3, 0);
		Assert.True(race.RunUntil(() => GameModeBase.GameModeStatus == GameModeState.Playing, 6f));
		// Beside the start line, made as the loader makes the track's objects: it walks across towards the line's wall.
		ProvideWalkingEnemy(91);
		EnemyMoveLinearDir enemy = (EnemyMoveLinearDir)ObjectFactory.CreateObject(new ObjectEntity { id = 91, p = "-12,0.2,20" });
		Animator animator = enemy.m_animator;

		// It turns back at the wall, then walks off the track's edge and turns back again.
		Assert.True(race.RunUntil(() => animator.GetBool("OutOfBounds"), 15f));
		Assert.True(animator.GetBool("Collide"));
		Assert.True(enemy.transform.position.x < -19f);
		animator.ResetTrigger("Collide"); // the triggers as the animator takes them
		animator.ResetTrigger("OutOfBounds");

		// Back at the wall head-on, the hit shows as a collision, not as going off the track.
		Assert.True(race.RunUntil(() => animator.GetBool("Collide") || animator.GetBool("OutOfBounds"), 15f));
		Assert.True(enemy.transform.position.x > -5f);
		Assert.True(animator.GetBool("Collide"));
		Assert.False(animator.GetBool("OutOfBounds"));
		Assert.Null(EngineLoop.lastException);
	}

	// A walking enemy, as the engine's project holds it among the track objects: moving along the x axis, with its
	// body, collider and animator.
	static void ProvideWalkingEnemy(int id)
	{
		GameObject prefab = new GameObject("Enemy");
		prefab.SetActive(false);
		prefab.layer = LayerManager.TrackObjects;
		EnemyMoveLinearDir enemy = prefab.AddComponent<EnemyMoveLinearDir>();
		enemy.id = id;
		enemy.m_movementAxis = MovementAxis.X;
		enemy.m_visual = new GameObject("Visual");
		enemy.m_visual.transform.SetParent(prefab.transform, false);
		BoxCollider box = prefab.AddComponent<BoxCollider>();
		box.center = new Vector3(0f, 0.5f, 0f);
		enemy.m_collider = box;
		enemy.m_rigidBody = prefab.AddComponent<Rigidbody>();
		enemy.m_rigidBody.useGravity = false;
		enemy.m_animator = prefab.AddComponent<Animator>();
		prefab.SetActive(true);
		Resources.Provide("Data/Objects/Enemy", prefab);
		ObjectFactory.ClearAll();
	}
}

/*
 * Each test starts the second level through Host, places and arms units directly, advances frames,
 * then checks unit energies, sight checks and camera-to-ground raycasts against what GameEngine
 * reports.
 */
using System;
using UnityEngine;
using Xunit;

// What the battle reads back from physics and cameras.
public class PhysicsTests
{
	/// <summary>
	/// One past the index FirstLevelIndex(0) returns; ScreensTests defines the same value.
	/// </summary>
	static readonly int Level2 = Game.FirstLevelIndex(0) + 1;

	[Fact]
	public void AShellFliesAtItsSpeedAndHurtsTheUnitItHits() {
		Game game = Host.Start(Host.NewPrefs(), level: Level2);
		game.Press("GO");
		MapUnitGroup from = Host.Unit("GreenTank"), to = Host.Unit("GreenTank2");
		from.forceModelVisible();
		to.forceModelVisible();
		game.Frames(1);
		Vector3 start = from.transform.position + Vector3.up * 0.6f;
		GameObject shell = (GameObject)UnityEngine.Object.Instantiate(from.GetComponentsInChildren<RotatingGun>()[0].shootParticle, start, Quaternion.identity);
		Projectile p = shell.GetComponent<Projectile>();
		p.setProjectileOwner(from);
		p.shootTo(to.getCurrentToAimTransform());
		// Takes the shell's speed as startForce applied for 0.02 s, divided by its mass: a
		// startForce of 500 on mass 1 gives 10 units per second.
		float speed = p.startForce * 0.02f / shell.GetComponent<Rigidbody>().mass;
		float distance = Vector3.Distance(start, to.transform.position) - 0.6f;
		// A distance of 5 at speed 10 with a FrameTime of 0.02 gives 25 frames to impact.
		int frames = (int)Math.Ceiling(distance / speed / Game.FrameTime);

		// Stops two frames before the expected impact, so neither unit has lost energy yet.
		game.Frames(frames - 2);
		Assert.Equal(30f, to.getCurrentEnergy());
		Assert.Equal(30f, from.getCurrentEnergy());
		// These four frames span the impact: the target drops from 30 to 24 and the shooter stays
		// at 30.
		game.Frames(4);
		Assert.Equal(24f, to.getCurrentEnergy());
		Assert.Equal(30f, from.getCurrentEnergy());
		Assert.True(to.isEnergyShown());
	}

	[Fact]
	public void NoSightThroughTheRockAndNoMapCornerWhereTheScreenMissesTheGround() {
		Game game = Host.Start(Host.NewPrefs(), level: Level2);
		MapUnitGroup green = Host.Unit("GreenInfantry"), red = Host.Unit("RedInfantry");
		green.transform.position = new Vector3(-7, 0, 1);
		red.transform.position = new Vector3(-7, 0, 7);
		// The same start point fails the check for a target straight ahead at z 7 and passes it
		// once the target moves to x -3.
		Assert.False(green.isInAngleRange(red));
		red.transform.position = new Vector3(-3, 0, 7);
		Assert.True(green.isInAngleRange(red));

		GameEngine engine = Host.Engine();
		RaycastHit hit;
		// The screen point (960, 640) hits nothing on the ground layer within 100 units, and the
		// top-right corner is then expected to be the zero vector.
		Assert.False(Physics.Raycast(Camera.mainCamera.ScreenPointToRay(new Vector3(960, 640, 0)), out hit, 100f, InputHandler.groundColliderMask));
		Assert.Equal(Vector3.zero, engine.getTopRightMapCorner());
		Assert.True(Physics.Raycast(Camera.mainCamera.ScreenPointToRay(Vector3.zero), out hit, 100f, InputHandler.groundColliderMask));
		Assert.Equal(hit.point, engine.getBottomLeftMapCorner());
	}
}

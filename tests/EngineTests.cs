/*
 * Starting the game again on the same prefs path stands in for a restart, and each test looks for
 * its state again with GameManager.findGameManager after such a start. The checks cover stored
 * progress and money, the music fade done across frames, and the GameManager object kept or
 * rebuilt around scene loads.
 */
using System.IO;
using UnityEngine;
using Xunit;

// What GameManager needs from the engine: prefs that outlive the program, music fades over
// frames, a manager that survives scene loads.
public class EngineTests
{
	[Fact]
	public void ProgressSurvivesARestartAndClearingPutsItBack() {
		string prefs = Host.NewPrefs();
		Host.Start(prefs);
		GameManager gm = GameManager.findGameManager();
		// Levels 0 to 4 get 1, 2, 3, 1 and 2 stars: 9 stars over 5 passed levels, which is the "9
		// / 45" and the 5 in "[5/10]".
		for (int level = 0; level < 5; level++) gm.setLevelPassed(level, 0, level % 3 + 1);

		Game second = Host.Start(prefs);
		Assert.Contains("RANK: CORPORAL [5/10]", second.Look());
		second.Press("Play");
		Assert.Contains("button Campaign1\n  Stars: \"9 / 45\"", second.Look());
		second.Press("Campaign1");
		string missions = second.Look();
		// With five levels passed, Level6 is open and Level7 is locked; Level5 shows its 2 stars.
		Assert.Contains("button Level6\n  Number: \"6\"\n  button Level7\n  (Lock)", missions);
		Assert.Contains("button Level5\n  Number: \"5\"\n  (Star1)\n  (Star2)\n  button Level6", missions);

		gm = GameManager.findGameManager();
		gm.increasePlayerMoney(500);
		// Clearing wipes the prefs, so the next start has no passed levels, level index 1 locked
		// and green back at 100 money.
		gm.clearAllStoredData();
		Host.Start(prefs);
		gm = GameManager.findGameManager();
		Assert.Equal(0, gm.getPassedLevelsNumber());
		Assert.False(gm.isLevelActive(1, 0));
		Assert.Equal(100, gm.getPlayerManagerData(PlayerColor.GREEN).money);
	}

	[Fact]
	public void MusicSwitchIsRememberedAndANewClipFadesInAfterTheOldFadesOut() {
		string prefs = Host.NewPrefs();
		Game game = Host.Start(prefs);
		GameManager gm = GameManager.findGameManager();
		AudioSource music = gm.audio;
		Assert.True(music.isPlaying);
		Assert.Equal("menu music", music.clip.name);

		AudioClip next = new AudioClip("battle music");
		gm.playMusic(next);
		// One second in, the old clip still plays at about 0.4. By 2.2 seconds the new clip plays
		// near silence, and by 4.2 seconds it is at 0.8, checked to three decimals.
		game.Wait(1f);
		Assert.Equal("menu music", music.clip.name);
		Assert.InRange(music.volume, 0.35f, 0.45f);
		game.Wait(1.2f);
		Assert.Same(next, music.clip);
		Assert.True(music.isPlaying);
		Assert.InRange(music.volume, 0.0f, 0.2f);
		game.Wait(2f);
		Assert.Equal(0.8f, music.volume, 3);

		gm.switchMusic(false);
		Assert.False(music.isPlaying);
		// Music switched off stays off across a restart.
		Host.Start(prefs);
		gm = GameManager.findGameManager();
		Assert.False(gm.isMusicPlaying());
		Assert.False(gm.audio.isPlaying);
	}

	[Fact]
	public void TheManagerOutlivesALevelLoadAndIsMadeAnewWhenNoneIsLeft() {
		Game game = Host.Start(Host.NewPrefs());
		GameManager gm = GameManager.findGameManager();
		GameObject oldMenu = GameObject.Find("Menu");
		Application.LoadLevel(0);
		// The load is done within two frames: the old menu is destroyed and a new one is there,
		// but the manager is the same object.
		game.Frames(2);
		Assert.True(oldMenu == null);
		Assert.NotNull(GameObject.Find("Menu"));
		Assert.Same(gm, GameManager.getGameManager(game.gameManagerPrefab));

		Object.Destroy(gm.gameObject);
		game.Frames(1);
		// With no manager left, getGameManager makes one from the prefab, named "GameManager"
		// without "(Clone)", and it plays music.
		GameManager fresh = GameManager.getGameManager(game.gameManagerPrefab);
		Assert.NotSame(gm, fresh);
		Assert.Equal("GameManager", fresh.name);
		Assert.True(fresh.isMusicPlaying());
	}
}

/*
 * Plays the game end to end through the example scene: each test gets a fresh scene built with
 * seed 1, then types the player's commands and checks what printed and what the scene holds. Test
 * parallelisation is off, since the engine, prefs, input and console they use are static and
 * shared. Helpers read the live tile, pillars and labels by name or path. Choose, Lose and Fly
 * build on Run to start a round, lose one, or steer the tile frame by frame. Build passes no prefs
 * file, so prefs stay in memory.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One test for each of the game's jobs, through the example's scene and the player's commands.</summary>
public class GameTests {
	/// <summary>
	/// xUnit makes one instance per test, so each starts from its own Build; tests needing Android
	/// or seed 0 build again, and Engine.Clear drops this scene.
	/// </summary>
	readonly GameControl control = Build(false);

	/// <summary>Seed 1 gives a round whose tile flies through its first gaps and changes colour in the first.</summary>
	static GameControl Build(bool android) {
		// Seeding before Build makes the round's random choices repeat, so the expected gaps,
		// colours and sounds below hold.
		UnityEngine.Random.InitState(1);
		return Scene.Build(null, android);
	}

	/// <summary>Runs the commands as a player types them and returns what the game printed.</summary>
	static string Run(params string[] commands) {
		// Only output printed while these commands run is returned; behaviour exceptions go to
		// Console.Error and are not captured.
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		foreach (string command in commands) Scene.Command(command);
		Console.SetOut(console);
		return output.ToString();
	}

	/// <summary>
	/// Reads the live Game copy, so it throws when no round exists.
	/// </summary>
	static TileAI Tile => GameObject.FindWithTag("Game").transform.FindChild("Tile").GetComponent<TileAI>();
	static PillarAI[] Pillars => GameObject.FindWithTag("Game").GetComponentsInChildren<PillarAI>();
	/// <summary>
	/// True WhiteOrBlack means white: for a black tile, right picks Black and wrong picks White.
	/// </summary>
	static string Bar(bool right) => Tile.WhiteOrBlack == right ? "White" : "Black";
	static string Text(string path) => GameObject.Find(path).GetComponent<UILabel>().text;
	static bool Shown(string path) => GameObject.Find(path) != null;

	/// <summary>Starts a round and taps the bar of the tile's colour, or the other one.</summary>
	static string Choose(bool right, string start = "tap") => Run(start) + Run("tap " + Bar(right));

	/// <summary>Starts a round and loses it on the wrong bar; returns what printed until its score board.</summary>
	static string Lose(string start = "tap") => Choose(false, start) + Run("wait 2.1");

	/// <summary>Flies frame by frame, tapping the tile's bar when it falls below the height given for the
	/// next gap, until done or the time is over; returns what printed.</summary>
	static string Fly(Func<float, float> height, Func<bool> done, float seconds = 30) {
		string output = "";
		float last = 0;
		// seconds * 50 iterations of one 0.02-second frame each, so 3 seconds is 150; a tap goes
		// in only while the tile falls and is more than 0.4 below the target.
		for (int i = 0; i < Math.Round(seconds * 50) && !done(); i++) {
			float y = Tile.transform.position.y;
			// The tile at x -1.5 is 0.4 wide and a pillar 0.5, so beyond x -1.95 a pillar has not
			// yet passed it; with no such pillar the gap is 0.
			float gap = Pillars.Where(p => p.transform.position.x > -1.95f).Select(p => p.transform.position.y).FirstOrDefault();
			output += Run(y < last && y < height(gap) - 0.4f ? "tap " + Bar(true) : "wait 0.02");
			last = y;
		}
		return output;
	}

	[Fact]
	public void StartShowsTheStartBoardWithEveryButtonWired() {
		// Before any tap only the start board is active, and with no round there is no tile line.
		Assert.StartsWith("startBoard: Top at y 2.5 Bottom at y -2.5\nviewport", Run("show"));
		string[] buttons = { "btnRestart", "btnExit", "btnOption", "btnRank", "btnEdit", "btnComment", "btnFeedback", "btnBack", "btnClose", "btnReset", "btnListen", "Checkbox" };
		foreach (string name in buttons.Concat(Enumerable.Range(0, 44).Select(i => "key" + i))) {
			// The panels are hidden, so buttons are reached by FindChild, since GameObject.Find
			// skips hidden objects.
			Transform button = new[] { control.scoreBoard, control.option, control.piano }.Select(p => p.transform.FindChild(name)).First(t => t != null);
			Assert.NotNull(button.GetComponent<UIEventListener>().onClick);
		}
	}

	[Fact]
	public void ATapStartsARound() {
		string show = Run("tap", "wait 1", "show");
		// After a second the start board has slid open to ±7.5 and the tile waits at height 0.
		Assert.StartsWith("startBoard: Top at y 7.5 Bottom at y -7.5\ntipsBoard:\ntile: height 0.00", show);
		Assert.True(Shown("White") && Shown("Black"));
	}

	[Fact]
	public void TheRightColourStartsTheRoundAndTheWrongOneKillsTheTile() {
		Choose(true);
		Assert.Equal("0", Text("scoreBar/txtScore"));
		Assert.StartsWith("sound key", Run("wait 0.4"));
		// The same seed gives the same tile colour, so Bar(false) is again the wrong bar.
		Build(false);
		Run("tap");
		Assert.Equal("sound error\n", Run("tap " + Bar(false), "wait 0.8"));
		Assert.True(Tile.IsDeath);
		Assert.False(Shown("scoreBar"));
	}

	[Fact]
	public void TapsOnTheTilesColourLiftItUpTo3Point3AndTheOtherColourKillsIt() {
		Choose(true);
		Run("wait 0.8");
		float y = Tile.transform.position.y;
		Run("tap " + Bar(true), "wait 0.1");
		Assert.True(Tile.transform.position.y > y);
		float top = 0;
		// A target of 9 is out of reach, so the tile is tapped each time it falls; done only
		// records the highest point and the 3 seconds end the flight.
		Fly(gap => 9, () => (top = Math.Max(top, Tile.transform.position.y)) > 9, 3);
		Assert.InRange(top, 3.3f, 4.1f);
		Run("tap " + Bar(false));
		Assert.True(Tile.IsDeath);
	}

	[Fact]
	public void PassingAGapScoresAPointAndTheTileTakesThePillarsColour() {
		Choose(true);
		bool before = Tile.WhiteOrBlack;
		Fly(gap => gap, () => Text("scoreBar/txtScore") == "1");
		Assert.NotEqual(before, Tile.WhiteOrBlack);
		Assert.Equal(Pillars[0].WhiteOrBlack, Tile.WhiteOrBlack);
	}

	[Fact]
	public void DeathOnAPillarStopsTheRoundAndShowsTheScoreAndTheKeptBest() {
		PlayerPrefs.SetInt(GameConfig.KEY_BEST, 3);
		Choose(true);
		// Aiming 2.5 above the gap centre keeps the tile above its top edge at +1.5, so it hits a
		// pillar.
		Fly(gap => gap + 2.5f, () => Tile.IsDeath);
		// From the death the error sound comes within 0.98 s and bgMovie 0.04 s later; a second
		// on, the same pillars sit at the same x, and a score of 0 leaves the kept best of 3.
		Assert.Equal("sound error\n", Run("wait 0.98"));
		Assert.True(GameObject.Find("Background").GetComponent<Animator>().enabled);
		PillarAI[] pillars = Pillars;
		float x = pillars[0].transform.position.x;
		Assert.Contains("bgMovie", Run("wait 0.04", "show"));
		Assert.False(Shown("scoreBar"));
		Assert.False(Shown("scoreBoard"));
		Run("wait 1");
		Assert.Equal(pillars, Pillars);
		Assert.Equal(x, Pillars[0].transform.position.x);
		Assert.Equal(("0", "3"), (Text("scoreBoard/txtScore"), Text("scoreBoard/txtBest")));
		Assert.Equal("提示：下轮得分没有超过0分将会弹出广告", Text("scoreBoard/txtTips"));
		Assert.Equal(3, PlayerPrefs.GetInt(GameConfig.KEY_BEST));
	}

	[Fact]
	public void PillarsComeEvery1Point8SecondsFromAlternatingRangesAndGoAfter10Seconds() {
		Choose(true);
		// No pillar at 1.78 s and one 0.04 s later puts the first near 1.8 s; it lasts 9.96 s more
		// and is gone 0.04 s after, leaving the five from about 3.6 to 10.8 s.
		Fly(gap => gap, () => false, 1.78f);
		Assert.Empty(Pillars);
		Fly(gap => gap, () => false, 0.04f);
		PillarAI first = Assert.Single(Pillars);
		Fly(gap => gap, () => false, 9.96f);
		Assert.True(first);
		Fly(gap => gap, () => false, 0.04f);
		Assert.False(first);
		PillarAI[] pillars = Pillars;
		Assert.Equal(5, pillars.Length);
		for (int i = 0; i < pillars.Length; i++) {
			// Spacing of 1.8 units for 1.8 seconds fits one unit a second; even pillars have gaps
			// in -1.5 to 2, odd ones in -1 to 1.5.
			Assert.InRange(pillars[i].transform.position.x, -4.23f + 1.8f * i, -4.21f + 1.8f * i);
			Assert.InRange(pillars[i].transform.position.y, i % 2 == 0 ? -1.5f : -1, i % 2 == 0 ? 2 : 1.5f);
		}
	}

	[Fact]
	public void RestartRemovesTheOldRoundOpensTheCurtainAndWaitsForAColour() {
		Lose();
		GameObject old = GameObject.FindWithTag("Game");
		string show = Run("click scoreBoard/btnRestart", "wait 1", "show");
		// Destroy acts at the frame's end, so after the waits the old round tests false.
		Assert.False(old);
		// bgMovie halves at ±7.5 show it open; the new tile waits at 0 until a colour tap.
		Assert.Contains("bgMovie: Top at y 7.5 Bottom at y -7.5\ntipsBoard:\ntile: height 0.00", show);
		Assert.DoesNotContain("scoreBoard", show);
		Run("tap " + Bar(true));
		Assert.Equal("0", Text("scoreBar/txtScore"));
		Assert.True(Tile.enabled);
	}

	[Fact]
	public void OptionsOpenFromTheScoreBoardGoBackAndExitQuits() {
		// Before a loss the score board is hidden, so the click finds no target and runs no frame.
		Assert.Equal("not shown: scoreBoard/btnOption\n", Run("click scoreBoard/btnOption"));
		Lose();
		Run("click scoreBoard/btnOption");
		Assert.True(Shown("option"));
		Run("click option/btnBack");
		Assert.False(Shown("option"));
		Assert.Equal("quit\n", Run("click scoreBoard/btnExit"));
		Assert.True(Application.quit);
	}

	[Fact]
	public void ThePianoEditorPlaysAddsListensResetsAndStoresTheTune() {
		Lose();
		Run("click scoreBoard/btnOption", "click option/btnEdit");
		Assert.Equal("我的乐谱当前共有0个音符", Text("piano/txtTips"));
		Assert.Equal("sound key12\n", Run("click piano/key12"));
		Run("click piano/key0", "click piano/btnListen");
		Assert.Equal(("我的乐谱当前共有2个音符", "暂停"), (Text("piano/txtTips"), Text("piano/btnListen/Label")));
		Assert.Equal("sound key12\nsound key0\n", Run("wait 0.8"));
		Run("click piano/btnListen");
		Assert.Equal("试听", Text("piano/btnListen/Label"));
		Run("click piano/btnClose");
		// The tune of key12 then key0 is kept under KEY_BGM as this string, and Reset empties it.
		Assert.Equal("ma", PlayerPrefs.GetString(GameConfig.KEY_BGM));
		Run("click option/btnEdit", "click piano/btnReset");
		Assert.Equal(("我的乐谱当前共有0个音符", ""), (Text("piano/txtTips"), PlayerPrefs.GetString(GameConfig.KEY_BGM)));
		// The checkbox click flips it to selected, stored as 1, and the next round then plays the
		// edited key2.
		Run("click piano/key2", "click piano/Checkbox", "click piano/btnClose", "click scoreBoard/btnRestart");
		Assert.Equal(1, PlayerPrefs.GetInt(GameConfig.KEY_BGM_SELECTED));
		Run("tap " + Bar(true));
		Assert.Equal("sound key2\n", Run("wait 0.4"));
	}

	[Fact]
	public void ARoundPlaysOneStepEach0Point4SecondsWithChordsTogetherAndRestsSilent() {
		UnityEngine.Random.InitState(0);
		Scene.Build(null, false);
		Choose(true);
		// Seed 0 picks the fifth preset, "(oh)-l-(oj)...": o, h, l and j are keys 14, 7, 11 and 9.
		string[] steps = Enumerable.Range(0, 5).Select(i => Fly(gap => gap, () => false, 0.4f)).ToArray();
		Assert.Equal(new[] { "sound key14\nsound key7\n", "", "sound key11\n", "", "sound key14\nsound key9\n" }, steps);
	}

	[Fact]
	public void OnAndroidTheFirstRoundAndEveryRoundThatBeatsNoBestShowAnAd() {
		Build(true);
		// The first round shows an ad, and so does a second one scoring 0, which beats no best;
		// the third scores 1 and shows none.
		Assert.Contains("android showPopupAd", Lose());
		Assert.Contains("android showPopupAd", Lose("click scoreBoard/btnRestart"));
		Run("click scoreBoard/btnRestart");
		Run("tap " + Bar(true));
		Fly(gap => gap, () => Text("scoreBar/txtScore") == "1");
		Assert.DoesNotContain("android", Fly(gap => -9, () => Tile.IsDeath) + Run("wait 2.1"));
		Assert.Equal("提示：下轮得分没有超过1分将会弹出广告", Text("scoreBoard/txtTips"));
	}

	[Fact]
	public void OnAndroidKeysShowAnAdAndRankAsksForANameThenSubmitsTheBest() {
		Build(true);
		PlayerPrefs.SetInt(GameConfig.KEY_BEST, 7);
		// Escape and Home each show an ad on Android, one frame each.
		Assert.Equal("android showPopupAd\nandroid showPopupAd\n", Run("key Escape", "key Home"));
		Lose();
		Run("click scoreBoard/btnOption");
		// With no name kept, Rank asks for one; after name Ann it submits with the best of 7.
		Assert.Equal("android showNameDialog\n", Run("click option/btnRank"));
		Run("name Ann");
		Assert.Equal("android addScore Ann  7 0\n", Run("click option/btnRank"));
		Assert.Equal("android showComment\nandroid showFeedback\n", Run("click option/btnComment", "click option/btnFeedback"));
	}

	[Fact]
	public void OnADesktopNoAndroidCallIsMade() {
		// The same commands on a desktop print no android line.
		string output = Lose() + Run("key Escape", "click scoreBoard/btnOption", "click option/btnRank", "name Ann", "click option/btnRank");
		Assert.DoesNotContain("android", output + Run("click option/btnComment", "click option/btnFeedback"));
	}

	[Fact]
	public void TheViewportFollowsItsCornerMarkersAndKeepsItsRectWithoutOne() {
		UIViewport corners = GameObject.Find("Viewport").GetComponent<UIViewport>();
		// Build sets Screen.width back to 480, so this change does not carry into other tests.
		Screen.width = 400;
		corners.topLeft.position = new Vector3(-1.25f, 1.25f, 0);
		corners.bottomRight.position = new Vector3(1.25f, -2.5f, 0);
		Assert.EndsWith("viewport: rect 0.25 0.25 0.5 0.375, size 0.375\n", Run("wait 0.02", "show"));
		// Without a top-left marker the viewport keeps its last rect and size though the other
		// corner moved.
		corners.topLeft = null;
		corners.bottomRight.position = Vector3.zero;
		Assert.EndsWith("viewport: rect 0.25 0.25 0.5 0.375, size 0.375\n", Run("wait 0.02", "show"));
	}
}

// The host's part that Unity plays: builds the game's scene in code (no scene file is written), runs
// its frames and reads the player's commands, one a line.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Scene {
	/// <summary>
	/// Seconds per frame; wait divides by it and rounds, so wait 2.1 runs 105 frames and wait 0.01
	/// runs none.
	/// </summary>
	const float Step = 0.02f;
	static GameControl control;
	static UIPanel[] panels;
	static Camera viewport;

	static void Main(string[] args) {
		Build("playerprefs.txt", args.Contains("android"));
		// The loop stops at end of input or once Application.quit is set.
		for (string line; !Application.quit && (line = Console.ReadLine()) != null; ) Command(line);
	}

	/// <summary>Builds the scene on a 480x800 screen, world y from -5 to 5, and runs its first frame.</summary>
	public static GameControl Build(string prefsFile, bool android) {
		// Invariant culture keeps parsing and printing on a dot, so wait 0.4 parses and Show
		// prints 2.5 on any machine.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		// Clearing first lets Build run again in one process, as the tests do, with no objects,
		// timers or contacts left over.
		Engine.Clear();
		PlayerPrefs.Open(prefsFile);
		Application.platform = android ? RuntimePlatform.Android : RuntimePlatform.LinuxPlayer;
		Screen.width = 480;
		Screen.height = 800;
		// These indices are the layers Make gives below: the pillar halves on 8, the bottom bars
		// on 9 and the tile on 10, so NameToLayer finds them by name.
		LayerMask.layers[8] = GameConfig.Pillar;
		LayerMask.layers[9] = GameConfig.Bottom;
		LayerMask.layers[10] = GameConfig.Tile;
		// Tagged MainCamera so Camera.main finds it; size 5 on 800 pixels gives 80 pixels a unit,
		// so the 480-pixel width shows x from -3 to 3.
		Make("Main Camera", null, 0, 0, 0, "MainCamera").AddComponent<Camera>();

		// A pillar: two halves around a gap 3 high, and the trigger that counts a pass behind the gap.
		GameObject pillar = Make("Pillar");
		pillar.prefab = true;
		// Each half is 10 high and centred 6.5 from the pillar, so their inner edges sit at y 1.5
		// and -1.5: the 3-high gap is centred on the pillar's y.
		Box(Make("Top", pillar.transform, 0, 6.5f, 8, "Pillar"), 0.5f, 10).gameObject.AddComponent<SpriteRenderer>();
		Box(Make("Bottom", pillar.transform, 0, -6.5f, 8, "Pillar"), 0.5f, 10).gameObject.AddComponent<SpriteRenderer>();
		// The halves span x -0.25 to 0.25, so this thin trigger sits at their back edge and fills
		// the gap.
		Box(Make("Pass", pillar.transform, 0.25f, 0, 0, "Pass"), 0.1f, 3).isTrigger = true;
		pillar.AddComponent<PillarAI>();

		GameObject game = Make("Game", null, 0, 0, 0, "Game");
		game.prefab = true;
		GameObject tile = Make(GameConfig.Tile, game.transform, -1.5f, 0, 10);
		tile.AddComponent<TileAI>().enabled = false;
		tile.AddComponent<Animator>();
		tile.AddComponent<Rigidbody2D>();
		Box(tile, 0.4f, 0.4f);
		Make("View", tile.transform).AddComponent<SpriteRenderer>();
		// At x 4 the spawner is right of the visible -3 to 3, so pillars appear off screen.
		Make("Spawner", game.transform, 4).AddComponent<NormalGameSpawner>().pillar = pillar;
		Make("Background", game.transform).AddComponent<Animator>().enabled = false;

		GameObject bottom = Make("Bottom");
		bottom.prefab = true;
		// White covers x -3 to 0 and Black 0 to 3, both from y -5 to -3.5, the bottom strip of the
		// screen.
		Box(Make("White", bottom.transform, -1.5f, -4.25f, 9), 3, 1.5f).gameObject.AddComponent<Animator>().enabled = false;
		Box(Make("Black", bottom.transform, 1.5f, -4.25f, 9), 3, 1.5f).gameObject.AddComponent<Animator>().enabled = false;
		Box(Make("Floor", bottom.transform, 0, -4.25f, 0, "Floor"), 6, 1.5f);

		control = Make("GameControl").AddComponent<GameControl>();
		control.normalGame = game.AddComponent<NormalGameControl>();
		control.bottom = bottom;
		control.errorSound = new AudioClip { name = "error" };
		// The names match the piano's buttons key0 to key43, and the sound stub prints them.
		control.pianoSound = Enumerable.Range(0, 44).Select(i => new AudioClip { name = "key" + i }).ToArray();
		panels = new[] {
			control.startBoard = Panel("startBoard", "Top", "Bottom"),
			control.scoreBar = Panel("scoreBar", "txtScore"),
			control.scoreBoard = Panel("scoreBoard", "btnRestart", "btnExit", "btnOption", "txtScore", "txtBest", "txtTips"),
			control.bgMovie = Panel("bgMovie", "Top", "Bottom"),
			control.tipsBoard = Panel("tipsBoard"),
			control.option = Panel("option", "btnRank", "btnEdit", "btnComment", "btnFeedback", "btnBack"),
			control.piano = Panel("piano", new[] { "btnClose", "btnReset", "btnListen", "Checkbox", "txtTips" }.Concat(Enumerable.Range(0, 44).Select(i => "key" + i)).ToArray())
		};
		// Start board halves begin at ±2.5 and go to ±7.5, beyond the ±5 shown; bgMovie does the
		// reverse.
		Tween(control.startBoard, 2.5f, 7.5f);
		Tween(control.bgMovie, 7.5f, 2.5f);
		Make("Label", control.piano.transform.FindChild("btnListen")).AddComponent<UILabel>().text = "试听";
		control.piano.transform.FindChild("Checkbox").gameObject.AddComponent<UIToggle>();

		GameObject view = Make("Viewport");
		viewport = view.AddComponent<Camera>();
		UIViewport corners = view.AddComponent<UIViewport>();
		corners.topLeft = Make("TopLeft", null, -1.5f, 2.5f).transform;
		corners.bottomRight = Make("BottomRight", null, 1.5f, -2.5f).transform;
		Engine.Frame(Step);
		return control;
	}

	/// <summary>
	/// The parent is set before localPosition, so x and y are relative to the parent.
	/// </summary>
	static GameObject Make(string name, Transform parent = null, float x = 0, float y = 0, int layer = 0, string tag = "Untagged") {
		GameObject g = new GameObject(name) { layer = layer, tag = tag };
		g.transform.parent = parent;
		g.transform.localPosition = new Vector3(x, y, 0);
		return g;
	}

	static BoxCollider2D Box(GameObject g, float width, float height) {
		BoxCollider2D box = g.AddComponent<BoxCollider2D>();
		box.size = new Vector2(width, height);
		return box;
	}

	/// <summary>A hidden panel with its children; those named txt... hold a label.</summary>
	static UIPanel Panel(string name, params string[] children) {
		GameObject panel = Make(name);
		foreach (string child in children) {
			GameObject g = Make(child, panel.transform);
			if (child.StartsWith("txt")) g.AddComponent<UILabel>();
		}
		panel.SetActive(false);
		return panel.AddComponent<UIPanel>();
	}

	/// <summary>The panel's Top and Bottom halves slide from y (and -y) to "to" (and -to).</summary>
	static void Tween(UIPanel panel, float y, float to) {
		foreach (int side in new[] { 1, -1 }) {
			TweenPosition tween = panel.transform.FindChild(side > 0 ? "Top" : "Bottom").gameObject.AddComponent<TweenPosition>();
			tween.from = tween.transform.localPosition = new Vector3(0, side * y, 0);
			tween.to = new Vector3(0, side * to, 0);
		}
	}

	/// <summary>
	/// Splits at the first space only, so the argument may hold spaces; the target is found by name
	/// or slash path among shown objects, else null.
	/// </summary>
	public static void Command(string line) {
		string[] words = line.Split(' ', 2);
		string arg = words.Length > 1 ? words[1] : "";
		GameObject target = GameObject.Find(arg);
		switch (words[0]) {
			// A bare tap presses at (240, 799), the top middle pixel, about world (0, 4.99), far
			// from the bars.
			case "tap" when arg == "":
				Input.Press(new Vector3(Screen.width / 2, Screen.height - 1, 0));
				break;
			case "tap" when target != null:
				// For example, the White bar at world (-1.5, -4.25) becomes screen point (120,
				// 60).
				Input.Press(Camera.main.WorldToScreenPoint(target.transform.position));
				break;
			case "click" when target != null:
				target.SendMessage("OnClick");
				break;
			// A tap or click whose target is not shown prints and returns without a frame.
			case "tap":
			case "click":
				Console.WriteLine("not shown: " + arg);
				return;
			// Key names that KeyCode lacks fall to the unknown-command case.
			case "key" when Enum.TryParse(arg, out KeyCode key):
				Input.Press(key);
				break;
			case "wait" when float.TryParse(arg, out float seconds):
				// Runs whole frames and returns, so no extra frame follows: wait 0.98 runs 49.
				for (int i = (int)Math.Round(seconds / Step); i > 0; i--) Engine.Frame(Step);
				return;
			case "show":
				Show();
				return;
			case "name":
				control.gameObject.SendMessage("SetName", arg);
				return;
			default:
				Console.WriteLine("unknown command: " + line);
				return;
		}
		// Taps, clicks and keys get one frame so the game sees the press; the frame's end releases
		// it.
		Engine.Frame(Step);
	}

	static void Show() {
		// Each active panel prints its labels and the y of its tweened halves, as in "startBoard:
		// Top at y 2.5 Bottom at y -2.5".
		foreach (UIPanel p in panels.Where(p => p.gameObject.activeInHierarchy)) {
			Console.WriteLine(p.name + ":" + string.Concat(p.GetComponentsInChildren<UILabel>().Select(l => " " + l.name + "=" + l.text))
				+ string.Concat(p.GetComponentsInChildren<TweenPosition>().Select(t => $" {t.name} at y {t.transform.localPosition.y:0.##}")));
		}
		// The prefab original is never found, so before the first round the tile and pillar lines
		// are skipped.
		GameObject game = GameObject.FindWithTag("Game");
		if (game != null) {
			TileAI tile = game.transform.FindChild(GameConfig.Tile).GetComponent<TileAI>();
			Console.WriteLine($"tile: height {tile.transform.position.y:0.00}, {Colour(tile.WhiteOrBlack)}, {(tile.IsDeath ? "dead" : "alive")}");
			foreach (PillarAI p in game.GetComponentsInChildren<PillarAI>()) {
				Console.WriteLine($"pillar: x {p.transform.position.x:0.00}, gap {p.transform.position.y:0.00}, {Colour(p.WhiteOrBlack)}");
			}
		}
		Rect r = viewport.rect;
		Console.WriteLine($"viewport: rect {r.x} {r.y} {r.width} {r.height}, size {viewport.orthographicSize}");
	}

	static string Colour(bool white) => white ? "white" : "black";
}

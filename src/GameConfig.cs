/*
 * Shared constants: names used for layer and child lookups, PlayerPrefs keys, the game state
 * values and the event delegate type.
 */
using UnityEngine;

public class GameConfig : MonoBehaviour {
	public delegate void EventListener (GameObject target);

	public enum GameState {
		Idle,
		Play,
		End
	}

	public const string Pillar = "Pillar";
	public const string Bottom = "Bottom";
	public const string Tile = "Tile";

	public const string KEY_BEST = "Best";
	public const string KEY_NAME = "Name";
	public const string KEY_BGM = "BGM";
	public const string KEY_BGM_SELECTED = "BGM_SELECTED";
}

/*
 * Runs one round. A tap on the White or Black bottom collider is checked against the tile's
 * colour; a match starts spawning and the tile and raises StartHandler. The tile's die, pass and
 * hit events are forwarded: death stops spawning, freezes every child pillar and raises
 * EndHandler, and a pass raises PassHandler.
 */
using UnityEngine;

public class NormalGameControl : MonoBehaviour {
	public GameConfig.EventListener PassHandler;
	public GameConfig.EventListener EndHandler;
	public GameConfig.EventListener StartHandler;
	
	private TileAI tileAI;
	
	private NormalGameSpawner spawner;
	
	public GameConfig.GameState gameState;
	// Use this for initialization
	void Start () {
		
		tileAI = transform.FindChild(GameConfig.Tile).GetComponent<TileAI>();
		
		spawner = transform.FindChild("Spawner").GetComponent<NormalGameSpawner>();
		
		tileAI.DieHandler += tile_dieHandler;
		tileAI.PassHandler += tile_passHandler;
		tileAI.HitHandler += tile_hitHandler;
	}
	
	private void tile_hitHandler(GameObject go) {
		transform.FindChild("Background").GetComponent<Animator>().enabled = true;
	}
	
	private void tile_dieHandler(GameObject go) {
		spawner.StopSpawn();
		
		// NormalGameSpawner parents spawned pillars to this object, so this call finds them all.
		PillarAI[] pls = GetComponentsInChildren<PillarAI>();
		foreach (PillarAI pl in pls) {
			pl.StopMove();
		}
		
		if (EndHandler != null) {
			EndHandler (gameObject);
		}

	}
	
	private void tile_passHandler(GameObject go) {
		if (PassHandler != null) {
			PassHandler(gameObject);
		}
	}

	// Update is called once per frame
	void Update () {
		if (Input.GetMouseButtonDown (0)) {
			switch(gameState) {
				case GameConfig.GameState.Idle:
					
					// Tests only colliders on the Bottom layer under the tap; the mask is 1
					// shifted by that layer's index.
					Collider2D c = Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition), 1 << LayerMask.NameToLayer(GameConfig.Bottom));
					if (c) {
						if (c.name == "White") {
							// gameState becomes Play for either colour, so only the first tap on a
							// bottom counts.
							gameState = GameConfig.GameState.Play;
							if (tileAI.WhiteOrBlack) {
								
								spawner.StartSpawn();
								
								tileAI.StartGame();
								
								if (StartHandler != null) {
									StartHandler(gameObject);
								}
							} else {
								// On a mismatch the tile starts already marked dead, spawning
								// never begins, StartHandler is not raised, and the tapped
								// collider's Animator is enabled.
								tileAI.StartGame();
								tileAI.IsDeath = true;
								c.GetComponent<Animator>().enabled = true;
							}
						} else if (c.name == "Black") {
							gameState = GameConfig.GameState.Play;
							if (!tileAI.WhiteOrBlack) {
							
								spawner.StartSpawn();
							
								tileAI.StartGame();
							
								if (StartHandler != null) {
									StartHandler(gameObject);
								}
							} else {
								tileAI.StartGame();
								tileAI.IsDeath = true;
								c.GetComponent<Animator>().enabled = true;
							}
						}
					}
					
					break;
				case GameConfig.GameState.Play:
					break;
				case GameConfig.GameState.End:
					break;
			}
		}
	}
}

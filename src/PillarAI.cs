/*
 * Moves a pillar left each frame, gives both halves the same random white or black, and destroys
 * it after ten seconds unless StopMove freezes it first.
 */
using UnityEngine;

public class PillarAI : MonoBehaviour {
	private float mLifeTime = 10;
	
	public float xSpeed = -1;
	
	public bool WhiteOrBlack = true;
	
	void Awake() {
		WhiteOrBlack = Random.value > 0.5;
		
		SpriteRenderer topImg = transform.FindChild("Top").GetComponent<SpriteRenderer>();
			topImg.color = WhiteOrBlack ? Color.white : Color.black;
		
		SpriteRenderer bottomImg = transform.FindChild("Bottom").GetComponent<SpriteRenderer>();
			bottomImg.color = WhiteOrBlack ? Color.white : Color.black;
	}
	
	// Use this for initialization
	void Start () {
		Invoke("removeMe", mLifeTime);
	}
	
	// Update is called once per frame
	void Update () {
		transform.Translate (xSpeed * Time.deltaTime, 0, 0);
		// Resets z to 0 after each translation.
		transform.position = new Vector3 (transform.position.x, transform.position.y, 0);
	}
	
	public void StopMove() {
		// Cancelling the removal and disabling Update leaves the pillar in place.
		CancelInvoke("removeMe");
		
		this.enabled = false;
	}
	
	void removeMe() {
		Destroy (gameObject);
	}
}

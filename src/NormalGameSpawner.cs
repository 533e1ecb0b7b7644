/*
 * Spawns a pillar every 1.8 seconds at the spawner's x, parents it beside the spawner, and
 * alternates its y between two ranges.
 */
using UnityEngine;

public class NormalGameSpawner : MonoBehaviour {

	public GameObject pillar;
	
	bool mFirstRange = true;
	
	public void StartSpawn() {
		InvokeRepeating ("Spawn", 1.8f, 1.8f);
	}
	
	public void StopSpawn() {
		CancelInvoke ("Spawn");
	}
	
	void Spawn() {
		float yPos = 0;
		
		if (mFirstRange) {
			// The int overload of Random.Range excludes its max, so y runs from -1.0 to 1.49999
			// here and from -1.5 to 1.99999 on the next spawn.
			yPos = Random.Range (-100000, 150000) * 0.00001f;
		} else {
			yPos = Random.Range (-150000, 200000) * 0.00001f;
		}
		

		mFirstRange = !mFirstRange;

		GameObject row = (GameObject)Instantiate (pillar, new Vector3(transform.position.x, yPos, 0), transform.rotation);
		row.transform.parent = transform.parent;
	}
}

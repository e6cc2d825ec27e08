/*
 * Runs repeating matching rounds. Each round spawns three different shapes twice: an outline at a
 * hole spawn point and a solid piece at a full spawn point. The outlines are handed to the
 * ShapeMovment on MovmentMan. Once CorrectShapes reaches 3, Update plays every child particle
 * system and the applause clip once. It then waits three seconds, destroys all six objects and
 * spawns a new round.
 */
using UnityEngine;

public class ShapeSpawner : MonoBehaviour
{

	public GameObject MovmentMan;
	public GameObject ParticelManager;
	public GameObject[] ShapeSpawnHoles;
	public GameObject[] ShapeSpawnFull;
	public GameObject[] ShapeHoles;
	public GameObject[] ShapeFulls;
	public GameObject[] ObjList;

	/// <summary>
	/// The three prefab indices index both ShapeHoles and ShapeFulls, so the outline and the solid
	/// in the same slot match.
	/// </summary>
	int[] SpawnNr;
	Vector3[] SpawnPosHoles;
	public Vector3[] SpawnPosFull;
	public int CorrectShapes;
	float Timer;
	public AudioClip Applaus;
	/// <summary>
	/// Keeps the effects and applause to one play per round while Timer counts toward the respawn.
	/// </summary>
	bool Clapped;

	void Start ()
	{ 
		SpawnNr = new int[3];
		SpawnPosHoles = new Vector3[3];
		SpawnPosFull = new Vector3[3];
		ObjList = new GameObject[6];
		SpawnShapes ();
	}
	
	void Update ()
	{
				if (CorrectShapes == 3) {
						if (!Clapped) {
								for (int i = 0; i < ParticelManager.transform.childCount; i++)
										ParticelManager.transform.GetChild (i).particleSystem.Play ();

								audio.PlayOneShot (Applaus);
								Clapped = true;
						}
                     if (Timer >= 3) {
								ReSpawn ();
						} else {
								Timer += Time.deltaTime;
						}
				}
	}

	void ReSpawn()
		{
		foreach (GameObject obj in ObjList)
				Destroy (obj);
		CorrectShapes = 0;
		Timer = 0;
		Clapped = false;
		SpawnShapes ();
	}

	void SpawnShapes()
	{
		RandomSpawner ();
		RandomPosHoles ();
		RandomPosFulls ();

		ObjList [0] = (GameObject)Instantiate (ShapeHoles [SpawnNr [0]], SpawnPosHoles [0], Quaternion.identity);
		ObjList [1] = (GameObject)Instantiate (ShapeHoles [SpawnNr [1]], SpawnPosHoles [1], Quaternion.identity);
		ObjList [2] = (GameObject)Instantiate (ShapeHoles [SpawnNr [2]], SpawnPosHoles [2], Quaternion.identity);

		ObjList [3] = (GameObject)Instantiate (ShapeFulls [SpawnNr [0]], SpawnPosFull [0], Quaternion.identity);
		ObjList [4] = (GameObject)Instantiate (ShapeFulls [SpawnNr [1]], SpawnPosFull [1], Quaternion.identity);
		ObjList [5] = (GameObject)Instantiate (ShapeFulls [SpawnNr [2]], SpawnPosFull [2], Quaternion.identity);

		// Only the solid pieces go on layer 31; the outlines keep their prefab layer.
		ObjList [3].layer = 31;
		ObjList [4].layer = 31;
		ObjList [5].layer = 31;

		MovmentMan.GetComponent<ShapeMovment>().Hole1Object = ObjList[0];
		MovmentMan.GetComponent<ShapeMovment>().Hole2Object = ObjList[1];
		MovmentMan.GetComponent<ShapeMovment>().Hole3Object = ObjList[2];


	}
		
	void RandomSpawner ()
		{
		// Random.Range(0, 9) yields 0 to 8, so both prefab arrays need nine entries; the loops
		// redraw until all three indices differ.
		SpawnNr [0] = Random.Range (0, 9);
		do{
			SpawnNr [1] = Random.Range (0, 9);
		}while(SpawnNr [1] == SpawnNr [0]);
		do{
			SpawnNr [2] = Random.Range (0, 9);
		}while(SpawnNr [2] == SpawnNr [1] || SpawnNr [2] == SpawnNr [0]);


	}
	void RandomPosHoles()
	{
		// Draws from the first three spawn points and redraws on equal positions, so these points
		// must sit at different positions for the loops to end.
		SpawnPosHoles[0] = ShapeSpawnHoles[Random.Range(0,3)].transform.position;
		do{
			SpawnPosHoles[1] = ShapeSpawnHoles[Random.Range(0,3)].transform.position;
		}while(SpawnPosHoles[1] == SpawnPosHoles[0]);
		do{
			SpawnPosHoles[2] = ShapeSpawnHoles[Random.Range(0,3)].transform.position;
		}while(SpawnPosHoles[2] == SpawnPosHoles[1] || SpawnPosHoles[2] == SpawnPosHoles[0]);

	}

	void RandomPosFulls()
	{
		SpawnPosFull[0] = ShapeSpawnFull[Random.Range(0,3)].transform.position;
		do{
			SpawnPosFull[1] = ShapeSpawnFull[Random.Range(0,3)].transform.position;
		}while(SpawnPosFull[1] == SpawnPosFull[0]);
		do{
			SpawnPosFull[2] = ShapeSpawnFull[Random.Range(0,3)].transform.position;
		}while(SpawnPosFull[2] == SpawnPosFull[1] || SpawnPosFull[2] == SpawnPosFull[0]);

	}
	

}

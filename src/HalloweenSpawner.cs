/*
 * Only on the server, waits for the game-start event, then instantiates one doll at each spawn
 * point under a named child and spawns it so that Mirror replicates it to every client.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.Events;

public class HalloweenSpawner : NetworkBehaviour
{
	private void Start()
	{
		// Clients never subscribe, so the dolls are created and spawned once, by the server.
		if (!base.isServer)
		{
			return;
		}
	
		GameStartManager.instance.onGameStarted.AddListener(new UnityAction(this.OnGameStarted));
	}

	private void OnGameStarted()
	{
		this.SpawnHauntedDolls();
	}

	/// <summary>
	/// Returns the direct children of the named child transform and hides each one's first
	/// sub-object along the way; a missing child gives an empty list, not null.
	/// </summary>
	private List<GameObject> GetNewList(string childName)
	{
		List<GameObject> list = new List<GameObject>();
		if (base.transform.Find(childName) == null)
		{
			return list;
		}
		foreach (Transform child in base.transform.Find(childName))
		{
			list.Add(child.gameObject);
			if (child.transform.childCount > 0)
			{
				child.transform.GetChild(0).gameObject.SetActive(false);
			}
		}
		return list;
	}

	private void RemoveNullObjectsFromList(List<GameObject> objectList)
	{
		List<GameObject> list = new List<GameObject>();
		foreach (GameObject obj in objectList)
		{
			list.Add(obj);
		}
		objectList = list;
	}

	private void SpawnHauntedDolls()
	{
		this.hauntedDollsSpawnPoints = this.GetNewList("HauntedDollsSpawnLocations");
		// Spawn point i takes prefab i from hauntedDolls, so the two are paired by index: three
		// points use the first three prefabs.
		for (int i = 0; i < this.hauntedDollsSpawnPoints.Count; i++)
		{
			Transform spawnPoint = this.hauntedDollsSpawnPoints[i].transform;
			NetworkServer.Spawn(UnityEngine.Object.Instantiate<GameObject>(this.hauntedDolls[i], spawnPoint.position, spawnPoint.rotation));
		}
	}

	[Header("HauntedDolls")]
	public GameObject[] hauntedDolls;

	public List<GameObject> hauntedDollsSpawnPoints = new List<GameObject>();
}

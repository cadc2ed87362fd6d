/*
 * A singleton that, once the game starts, has the server instantiate a window or door prefab at
 * each child of the two spawn-point parents and spawn it for all clients. BreakableEnvironment
 * also reparents door frames under its transform.
 */
using UnityEngine;
using Mirror;

public class BreakableEnvironmentSpawner : NetworkBehaviour
{
    public static BreakableEnvironmentSpawner instance;

    public Transform doorSpawnPoints;
    public Transform windowSpawnPoints;

    public GameObject doorPrefab, windowPrefab;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            // Destroys only this component, not its GameObject.
            Destroy(this);
        }
    }

    void Start()
    {
        // GameStartManager.instance must already exist when this Start runs.
        GameStartManager.instance.onGameStarted.AddListener(OnGameStarted);
    }

    void OnGameStarted()
    {
        // Clients get the objects through NetworkServer.Spawn rather than instantiating them.
        if (isServer)
        {
            foreach (Transform t in windowSpawnPoints)
            {
                GameObject window = Instantiate(windowPrefab, t.position, t.rotation);
                // Scale is copied separately because Instantiate takes only position and rotation.
                window.transform.localScale = t.localScale;
                NetworkServer.Spawn(window);
            }

            foreach (Transform t in doorSpawnPoints)
            {
                GameObject door = Instantiate(doorPrefab, t.position, t.rotation);
                door.transform.localScale = t.localScale;
                NetworkServer.Spawn(door);
            }
        }
    }
}

/*
 * Keeps one scene-wide instance and hides the renderers of every child of Grid and Obstacles at
 * start. One second later, only in single-player mode, it creates the granny prefab at the first
 * granny spawn point, turns on its GrannyAI and spawns it through Mirror's NetworkServer.
 */
using UnityEngine;
using UnityEngine.UI;
using Mirror;

public class SinglePlayerManager : NetworkBehaviour
{
    public static SinglePlayerManager instance;

    public GameObject granny;

    public bool IsSinglePlayer => GSimNetworkManager.instance.IsSinglePlayer;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            return;
        }

        // A second copy removes only this component and leaves its GameObject in place.
        Destroy(this);
    }

    void Start()
    {
        DisableMeshRenderers();

        CancelInvoke("SpawnGranny");
        Invoke("SpawnGranny", 1f);
    }

    private void DisableMeshRenderers()
    {
        Transform holder = transform.Find("Grid");

        foreach (Transform child in holder)
        {
            child.GetComponent<MeshRenderer>().enabled = false;
        }

        holder = transform.Find("Obstacles");

        foreach (Transform child in holder)
        {
            child.GetComponent<MeshRenderer>().enabled = false;
        }
    }

    private void SpawnGranny()
    {
        if (IsSinglePlayer)
        {
            // Always uses the first child of GrannySpawnPoints.
            Transform spawnPoint = GameObject.Find("StartPositions").transform.Find("GrannySpawnPoints").GetChild(0);
            GameObject _granny = Instantiate(granny, spawnPoint.position, Quaternion.identity, null);
            _granny.GetComponent<Player>().CharacterMeleeDemo.GetComponent<GrannyAI>().enabled = true;
            NetworkServer.Spawn(_granny);
        }
    }
}

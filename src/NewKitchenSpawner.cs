/*
 * When the game starts, the server creates the two oven doors and two fridge doors at their
 * spawn-point transforms and spawns them over the network so clients receive them. Clients
 * register the same listener but return straight away.
 */
using UnityEngine;
using Mirror;

public class NewKitchenSpawner : NetworkBehaviour
{

    public GameObject ovenTopDoor;
    public GameObject ovenBottomDoor;
    public GameObject fridgeTopDoor;
    public GameObject fridgeBottomDoor;

    public GameObject ovenTopDoorSP;
    public GameObject ovenBottomDoorSP;
    public GameObject fridgeTopDoorSP;
    public GameObject fridgeBottomDoorSP;
    // Start is called before the first frame update
    void Start()
    {
        // GameStartManager.instance must already exist when Start runs.
        GameStartManager.instance.onGameStarted.AddListener(OnGameStarted);
    }

    void OnGameStarted() {
        if (!isServer)
            return;

        GameObject go1 = Instantiate(ovenTopDoor, ovenTopDoorSP.transform.position, ovenTopDoorSP.transform.rotation);
        GameObject go2 = Instantiate(ovenBottomDoor, ovenBottomDoorSP.transform.position, ovenBottomDoorSP.transform.rotation);
        GameObject go3 = Instantiate(fridgeTopDoor, fridgeTopDoorSP.transform.position, fridgeTopDoorSP.transform.rotation);
        GameObject go4 = Instantiate(fridgeBottomDoor, fridgeBottomDoorSP.transform.position, fridgeBottomDoorSP.transform.rotation);

        // Mirror can only spawn an object that carries a NetworkIdentity, so each door prefab
        // needs one.
        NetworkServer.Spawn(go1);
        NetworkServer.Spawn(go2);
        NetworkServer.Spawn(go3);
        NetworkServer.Spawn(go4);
    }
}

/*
 * Mirror network manager, kept as a persistent singleton, that spawns each player as a toddler or
 * a granny. On connecting, a client sends a CreateMMOCharacterMessage carrying its characterType.
 * The server handler, registered in OnStartServer, instantiates the matching prefab at the next
 * spawn point and makes it that connection's player. Spawn points are handed out round robin per
 * type, from children of "ToddlerSpawnPoints" and "GrannySpawnPoints" under "StartPositions".
 */
using UnityEngine;
using Mirror;
using Steamworks;
using TMPro;
using UnityEngine.SceneManagement;

public class GSimNetworkManager : NetworkManager
{
    public static GSimNetworkManager instance;

    public GameObject toddler, granny;

    public enum CharacterType
    {
        Toddler, Granny
    }

    public CharacterType characterType;

    /// <summary>
    /// Set true by DelaySinglePlayerStart and whenever scene 0 loads.
    /// </summary>
    public bool IsSinglePlayer { get; set; }

    /// <summary>
    /// Next spawn index per type. These are not reset on scene load; they wrap in GetSpawnPosition.
    /// </summary>
    private int currentToddlers = 0;
    private int currentGrannies = 0;

    void OnLevelWasLoaded(int level)
    {
        if (level == 0)
        {
            IsSinglePlayer = true;
        }
    }

    /// <summary>
    /// Left empty, so the base NetworkManager OnDestroy does not run.
    /// </summary>
    public override void OnDestroy()
    {

    }

    public override void Awake()
    {
        if (instance == this)
        {
            Debug.LogError(123);
            return;
        }
        else
        {

            if (instance == null)
            {
                instance = this;
            }
            else
            {
                Destroy(gameObject);
            }

            DontDestroyOnLoad(gameObject);
        }

        base.Awake();


        // The type follows isToddler, so it is granny unless isToddler is set.
        characterType = isToddler == true ? CharacterType.Toddler : CharacterType.Granny;
    }

    /// <summary>
    /// Of these fields, OnCreateCharacter reads only cType.
    /// </summary>
    public struct CreateMMOCharacterMessage : NetworkMessage
    {
        public CharacterType cType;
        public string name;
        public Color hairColor;
        public Color eyeColor;
    }
    public bool isToddler = false;

    public void ZZZZZZSwitchCharacter(TextMeshProUGUI text)
    {
        isToddler = !isToddler;

        characterType = isToddler == true ? CharacterType.Toddler : CharacterType.Granny;

        if (isToddler)
        {
            text.text = "Player is toddler";
        }
        else
        {
            text.text = "Player is granny";
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        // Registered after base start so the server can spawn players when the message arrives.
        NetworkServer.RegisterHandler<CreateMMOCharacterMessage>(OnCreateCharacter);
    }

    public override void OnClientConnect()
    {
        base.OnClientConnect();

        CreateMMOCharacterMessage characterMessage = new CreateMMOCharacterMessage
        {
            cType = characterType,
            name = "Alex Sample",
            hairColor = UnityEngine.Color.red,
            eyeColor = UnityEngine.Color.green
        };

        NetworkClient.Send(characterMessage);
    }

    void OnCreateCharacter(NetworkConnectionToClient conn, CreateMMOCharacterMessage message)
    {
        GameObject gameobject = null;

        if (message.cType == CharacterType.Toddler)
        {
            gameobject = Instantiate(toddler, GetSpawnPosition(message.cType).position, Quaternion.identity, null);
        }
        else
        {
            gameobject = Instantiate(granny, GetSpawnPosition(message.cType).position, Quaternion.identity, null);
        }

        NetworkServer.AddPlayerForConnection(conn, gameobject);
    }

    /// <summary>
    /// Both objects are looked up by name on every call. With three toddler points, toddlers get
    /// points 0, 1 and 2, and the fourth wraps back to 0.
    /// </summary>
    Transform GetSpawnPosition(CharacterType t)
    {
        Transform spawnPoint = null;

        if (t == CharacterType.Toddler)
        {
            Transform spawnPoints = GameObject.Find("StartPositions").transform.Find("ToddlerSpawnPoints");

            if (currentToddlers >= spawnPoints.childCount)
            {
                currentToddlers = 0;
            }

            spawnPoint = spawnPoints.GetChild(currentToddlers);
            currentToddlers += 1;
        }
        else
        {
            Transform spawnPoints = GameObject.Find("StartPositions").transform.Find("GrannySpawnPoints");

            if (currentGrannies >= spawnPoints.childCount)
            {
                currentGrannies = 0;
            }

            spawnPoint = spawnPoints.GetChild(currentGrannies);
            currentGrannies += 1;
        }

        return spawnPoint;
    }
}

using System;
using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine;
using Steamworks;
using UnityEngine.UI;
     
public class SteamLobby : MonoBehaviour
{
    public static SteamLobby instance = null;
    public string GAME_ID = "GrannySimulator";
    
    //Host
    public ELobbyType ELobbyType;
    
    //Callbacks
    protected Callback<LobbyCreated_t> lobbyCreated;
    protected Callback<GameLobbyJoinRequested_t> gameLobbyJoinRequested;
    protected Callback<LobbyEnter_t> lobbyEntered;
    protected Callback<LobbyChatUpdate_t> lobbyChatUpdate;
    protected Callback<LobbyDataUpdate_t> lobbyDataUpdate_t;

    //Variables for easy light usage of steamAPI
    public CSteamID SteamID => SteamUser.GetSteamID();
    public string SteamUserName => SteamFriends.GetPersonaName();
    public CSteamID LobbyID { get; set; }
    public int AmountOfPlayers => SteamMatchmaking.GetNumLobbyMembers(LobbyID);
    const string HostAddressKey = "HostAddress";
    private NetworkManager networkManager;
    
    //Steam Transport
    private Mirror.FizzySteam.FizzySteamworks fizzy = null;
    
    private void Awake()
    {
        // Only the first instance is kept; any later copy destroys its own GameObject.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        networkManager = FindObjectOfType<NetworkManager>();
        
        //We add here all our Callbacks for our host lobby. Every functions here will always be active since the game started
        lobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
        gameLobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(OnGameLobbyJoinRequested);
        lobbyEntered = Callback<LobbyEnter_t>.Create(OnLobbyEntered);
        lobbyChatUpdate = Callback<LobbyChatUpdate_t>.Create(OnLobbyChatUpdate);
        lobbyDataUpdate_t = Callback<LobbyDataUpdate_t>.Create(OnLobbyDataUpdate_t);
    }

    public void OnDisconnected()
    {
    }
    
    //Requests the list of current active lobbies
    public SteamAPICall_t GetJoinableLobbies()
    {
        return SteamMatchmaking.RequestLobbyList();
    }
    
    public ELobbyType lobbyType;
    public void HostLobby()
    {
        // The lobby's member limit is the same as Mirror's maxConnections.
        SteamMatchmaking.CreateLobby(lobbyType, networkManager.maxConnections);
    }
    
    private void OnLobbyDataUpdate_t(LobbyDataUpdate_t callback)
    {
        CheckIfEveryoneIsReady();
    }

    private void OnLobbyChatUpdate(LobbyChatUpdate_t callback)
    {
        UpdatePlayersInLobby();
    }
    
    // Called when someone created a game
    private void OnLobbyCreated(LobbyCreated_t callback)
    {

        if(callback.m_eResult != EResult.k_EResultOK)
            return;
        
        SteamMatchmaking.SetLobbyMemberData(LobbyID, "gameStarted", "false");
    }
    
    // Called when someone accept a game invite
    private void OnGameLobbyJoinRequested(GameLobbyJoinRequested_t callback)
    {
        // LobbyID is stored before the join so that it is set while the join request is pending.
        LobbyID = new CSteamID(callback.m_steamIDLobby.m_SteamID);
        SteamMatchmaking.JoinLobby(callback.m_steamIDLobby);
    }

    private void OnLobbyEntered(LobbyEnter_t callback)
    {
        // Lobby entries are ignored while this instance is already running the Mirror server.
        if (NetworkServer.active) { return; }
        // A refused entry (a full, closed or vanished lobby) is answered too, and joins nothing.
        if (callback.m_EChatRoomEnterResponse != (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess) { return; }
        LobbyID = new CSteamID(callback.m_ulSteamIDLobby);
        
        //If you are owner, set up the lobby
        if(SteamMatchmaking.GetLobbyOwner(LobbyID) == SteamID)
        {
            SteamMatchmaking.SetLobbyJoinable(LobbyID, true);
            
            SteamMatchmaking.SetLobbyData(LobbyID, "game", GAME_ID);
            SteamMatchmaking.SetLobbyData(LobbyID, "LobbyName", SteamFriends.GetPersonaName());
        }
        
        SteamMatchmaking.SetLobbyData(LobbyID, "game", GAME_ID);
        SteamMatchmaking.SetLobbyMemberData(LobbyID, "gameStarted", "false");
        SteamMatchmaking.SetLobbyMemberData(LobbyID, "ready", "false");
        SteamMatchmaking.SetLobbyMemberData(LobbyID, "name", SteamFriends.GetPersonaName()+"");
        
        FindObjectOfType<MainMenu>().SetScreenState("HostLobbyScreen");
        
        //We have to recreate all members information
        UpdatePlayersInLobby();
    }

    private void UpdatePlayersInLobby()
    {
        // gameStarted is this member's own data. Once it is "true", later member-list changes
        // leave the list as it is.
        if (SteamMatchmaking.GetLobbyMemberData(LobbyID, SteamID, "gameStarted") == "true")
        {
            //Early escape if the game was already started
            return;
        }
        
        int numLobbyMembers = SteamMatchmaking.GetNumLobbyMembers(LobbyID);
        // A lone member who isn't the owner leaves the list untouched.
        if(numLobbyMembers == 1)
        {
            if(SteamID != SteamMatchmaking.GetLobbyOwner(LobbyID))
            {
                return;
            }
        }
        
        Transform listOfPlayersHolder = GameObject.Find("ListOfPlayers").transform;
        foreach (Transform child in listOfPlayersHolder)
        {
            child.GetComponent<TextMeshProUGUI>().text = "";
            // Child 0 of a row is its ready checkbox and child 1 is its ready mark; both stay
            // hidden until the row is filled in again.
            child.GetChild(0).gameObject.SetActive(false);
            child.GetChild(1).gameObject.SetActive(false);
            // Child 0 survives because CreateNewPlayerText clones it as the template for every
            // other row.
            if (child != listOfPlayersHolder.GetChild(0))
            {
                Destroy(child.gameObject);
            }
        }
        //Handle new clients
        
        for (int i = 0; i < numLobbyMembers; i++)
        {
            CSteamID lobbyMemberId = SteamMatchmaking.GetLobbyMemberByIndex(LobbyID, i);
            if (lobbyMemberId == SteamID)
            {
                string playerText = SteamFriends.GetPersonaName();
                CreateNewPlayerText(i, playerText, listOfPlayersHolder);
                continue;
            }
            string clientPlayerText = SteamFriends.GetFriendPersonaName(lobbyMemberId);
            CreateNewPlayerText(i, clientPlayerText, listOfPlayersHolder);
        }
    }
    
    private void CreateNewPlayerText(int index, string playerText, Transform listOfPlayersHolder)
    {
        //The first text is used as the template for the others
        GameObject defaultText = listOfPlayersHolder.GetChild(0).gameObject;
        // Member 0 reuses the template row; every other member gets a clone appended after it.
        if (index > 0)
        {
            GameObject newText = Instantiate(defaultText, listOfPlayersHolder);
            newText.GetComponent<TextMeshProUGUI>().text = playerText;
            newText.transform.GetChild(0).gameObject.SetActive(true);   //Activates the checkbox for displaying when the player is ready
            return;
        }
        //The first player reuses the template text
        defaultText.GetComponent<TextMeshProUGUI>().text = playerText;
        defaultText.transform.GetChild(0).gameObject.SetActive(true);   //Activates the checkbox for displaying when the player is ready
    }

    public void ReadyUp()
    {
        // Each call flips this member's ready flag between "true" and "false".
        string readyStatut = SteamMatchmaking.GetLobbyMemberData(LobbyID, SteamID, "ready");
        if (readyStatut == "true")
        {
            SteamMatchmaking.SetLobbyMemberData(LobbyID, "ready", "false");
            return;
        }
        SteamMatchmaking.SetLobbyMemberData(LobbyID, "ready", "true");
    }
    
    private void CheckIfEveryoneIsReady()
    {
        if (SteamMatchmaking.GetLobbyMemberData(LobbyID, SteamID, "gameStarted") == "true")
        {
            //Early escape if the game was already started
            return;
        }
        
        //We do here a check to wait until the game starts as we don't want to recall this each time there is an update. We do it with the active parameter on the HostLobby Object
        if (!GameObject.Find("HostLobbyScreen").transform.GetChild(0).gameObject.activeInHierarchy)
        {
            return;
        }
        
        Transform listOfPlayersHolder = GameObject.Find("ListOfPlayers").transform;
        //We parcour all players in the lobby and reset their statut
        foreach(Transform child in listOfPlayersHolder)
        {
            // Every ready mark is cleared first, so a row whose member is gone or not ready shows
            // no mark.
            child.GetChild(1).gameObject.SetActive(false);
        }
        
        //Ready status of every member in the lobby
        List<string> listOfBools = new List<string>(); 
        
        for (int i = 0; i < SteamMatchmaking.GetNumLobbyMembers(LobbyID); i++)
        {
            CSteamID lobbyMemberId = SteamMatchmaking.GetLobbyMemberByIndex(LobbyID, i);
            string readyStatut = "";
            string persoName = SteamFriends.GetFriendPersonaName(lobbyMemberId);

            if (lobbyMemberId == SteamID)
            {
                readyStatut = SteamMatchmaking.GetLobbyMemberData(LobbyID, SteamID, "ready");
            }
            else
            {
                readyStatut = SteamMatchmaking.GetLobbyMemberData(LobbyID, lobbyMemberId, "ready");
            }
            
            //For loop through the player list and set what object should be component based on there statut
            if (readyStatut == "true")
            {
                // Row i is taken to belong to member i. This holds only if UpdatePlayersInLobby
                // built the rows in member-index order for the current member count; a missing row
                // makes GetChild throw.
                listOfPlayersHolder.GetChild(i).GetChild(1).gameObject.SetActive(true);
            }
            else
            {
                listOfPlayersHolder.GetChild(i).GetChild(1).gameObject.SetActive(false);
            }
            listOfBools.Add(readyStatut);
        }
        
        bool isEveryoneIsReady = true;
        foreach (string isReady in listOfBools)
        {
            // Only "true" counts as ready, and a single not-ready member is enough to block the
            // start. Example: with values "true", "" (not yet written) and "true", nobody starts.
            if (isReady != "true")
            {
                isEveryoneIsReady = false;
            }
        }
        if (isEveryoneIsReady)
        {
            if (SteamMatchmaking.GetLobbyOwner(LobbyID) == SteamID)
            {
                // gameStarted is set before hosting because setting member data raises another
                // lobby data update, which calls this method again. The flag makes that call and
                // any later one return early, so StartHost or StartClient runs only once per
                // member.
                SteamMatchmaking.SetLobbyMemberData(LobbyID, "gameStarted", "true");
                // Closing the lobby stops new members from joining once the match is being hosted.
                SteamMatchmaking.SetLobbyJoinable(LobbyID, false);
                FindObjectOfType<NetworkManager>().StartHost();

            }
            else
            {
                SteamMatchmaking.SetLobbyMemberData(LobbyID, "gameStarted", "true");
                var networkManager = FindObjectOfType<NetworkManager>();
                CSteamID ownerSteamID = SteamMatchmaking.GetLobbyOwner(LobbyID);
                // The client's network address is the owner's 64-bit Steam ID written in decimal,
                // not an IP address, because the Steam transport connects to peers by Steam ID.
                networkManager.networkAddress = ownerSteamID.m_SteamID.ToString();
                networkManager.StartClient();
            }
            
            
            FindObjectOfType<MainMenu>().OnGameStarted();
        }
    }
}

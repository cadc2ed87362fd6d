/*
 * Keeps one lasting lobby object that joins Steam lobbies and stores each member's choices in
 * Steam lobby member data: character, ready flag, preferred level and a loaded-in flag. It redraws
 * the lobby screen from that data whenever Steam reports a chat or data change. Each change also
 * restarts a one-second timer for LastChecks, which tallies level votes and checks readiness and
 * team sizes. Once every check passes, it marks the game as started, waits two seconds, then
 * starts Mirror as host if this member owns the lobby, or as a client pointed at the owner. A
 * lobby "failedLoad" value of "true" makes each member that receives the update leave and reset
 * the menu. The isLoading flag is shared by these paths and keeps a start from being set off
 * twice.
 */
using System;
using System.Collections.Generic;
using Mirror;
using Mirror.FizzySteam;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class GSimSteamLobby : MonoBehaviour
{
	/// <summary>
	/// Set by the first instance to wake; any later copy destroys itself in Awake.
	/// </summary>
	public static GSimSteamLobby instance;

	/// <summary>
	/// Scene picked by the latest LastChecks vote tally and handed to the network manager as its
	/// online scene.
	/// </summary>
	[Scene, FormerlySerializedAs("m_OnlineScene")]
	private string sceneToLoad = "";


	[Scene, FormerlySerializedAs("m_OnlineScene")]
	public string mainMenuScene = "";

	[Scene, FormerlySerializedAs("m_OnlineScene")]
	public string scene1 = "";

	[Scene, FormerlySerializedAs("m_OnlineScene")]
	public string scene2 = "";

	[Scene, FormerlySerializedAs("m_OnlineScene")]
	public string scene3 = "";

	[Scene, FormerlySerializedAs("m_OnlineScene")]
	public string scene4 = "";

	[Scene, FormerlySerializedAs("m_OnlineScene")]
	public string scene5 = "";

	/// <summary>
	/// Written to the lobby's "game" data each time a lobby is entered.
	/// </summary>
	public string GAME_ID = "GrannySimulator";

	public ELobbyType ELobbyType;

	protected Callback<LobbyCreated_t> lobbyCreated;
	protected Callback<GameLobbyJoinRequested_t> gameLobbyJoinRequested;
	protected Callback<LobbyEnter_t> lobbyEntered;
	protected Callback<LobbyChatUpdate_t> lobbyChatUpdate;
	protected Callback<LobbyDataUpdate_t> lobbyDataUpdate_t;
	private const string HostAddressKey = "HostAddress";
	private FizzySteamworks fizzy;

	/// <summary>
	/// Visibility passed to CreateLobby by HostLobby.
	/// </summary>
	public ELobbyType lobbyType;

	/// <summary>
	/// Recorded in StartGameAndThrow just before the host or client is started.
	/// </summary>
	public int numberOfPlayersWeStartedTheGameWith;

	/// <summary>
	/// Set from a join request and again from a successful entry; every lobby and member data read
	/// or write here goes through it.
	/// </summary>
	public CSteamID LobbyID { get; set; }

	/// <summary>
	/// Asks Steam on every read, so it follows joins and leaves without any caching.
	/// </summary>
	public int AmountOfPlayers => SteamMatchmaking.GetNumLobbyMembers(LobbyID);

	/// <summary>
	/// Only a member whose "loadedIn" value is exactly "false" makes this false; any other value
	/// counts as loaded. With no members the loop never runs and the result is true.
	/// </summary>
	public bool HasEveryoneLoadedIn
	{
		get
		{
			CSteamID lobbyId = LobbyID;
			bool result = true;
			for (int i = 0; i < SteamMatchmaking.GetNumLobbyMembers(lobbyId); i++)
			{
				if (SteamMatchmaking.GetLobbyMemberData(lobbyId,
					    SteamMatchmaking.GetLobbyMemberByIndex(lobbyId, i), "loadedIn") == "false")
				{
					result = false;
				}
			}

			return result;
		}
	}

	/// <summary>
	/// The first instance is kept across scene loads, so a copy made when its scene loads again
	/// removes itself and returns before DontDestroyOnLoad.
	/// </summary>
	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		else
		{
			Destroy(gameObject);
			return;
		}

		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Hooks the five Steam callbacks; each routes into a handler below.
	/// </summary>
	private void Start()
	{
		lobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
		gameLobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(OnGameLobbyJoinRequested);
		lobbyEntered = Callback<LobbyEnter_t>.Create(OnLobbyEntered);
		lobbyChatUpdate = Callback<LobbyChatUpdate_t>.Create(OnLobbyChatUpdate);
		lobbyDataUpdate_t = Callback<LobbyDataUpdate_t>.Create(OnLobbyDataUpdate_t);
	}

	public CSteamID SteamID => SteamUser.GetSteamID();

	public string SteamUserName => SteamFriends.GetPersonaName();

	/// <summary>
	/// Only clears the loading flag; setup of a new lobby happens in OnLobbyEntered, which the
	/// creator also receives.
	/// </summary>
	private void OnLobbyCreated(LobbyCreated_t callback)
	{
		isLoading = false;
	}

	/// <summary>
	/// Ignored while a Mirror server is running. On success, the owner opens the lobby and names
	/// it, then every member writes its own default member data and shows the lobby screen.
	/// </summary>
	void OnLobbyEntered(LobbyEnter_t callback)
	{
		//Everyone
		if (NetworkServer.active) { return; }
		// A refused entry (a full, closed or vanished lobby) is answered too, and joins nothing.
		if (callback.m_EChatRoomEnterResponse != (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess) { return; }

		// Taken from the callback because HostLobby never sets LobbyID, so this is where the
		// creator learns it.
		LobbyID = new CSteamID(callback.m_ulSteamIDLobby);

		if (SteamMatchmaking.GetLobbyOwner(LobbyID) == SteamID)
		{
			SteamMatchmaking.SetLobbyJoinable(LobbyID, true);
			SteamMatchmaking.SetLobbyData(LobbyID, "game", GAME_ID);
			SteamMatchmaking.SetLobbyData(LobbyID, "LobbyName",
				SteamFriends.GetPersonaName());
		}

		// Each entry resets this member's values, so a returning player starts not ready, as
		// Granny, not loaded in, and with "level1" as preference. "level1" matches none of the
		// "Level Button (n)" names, so it counts as no vote.
		SteamMatchmaking.SetLobbyData(LobbyID, "game", GAME_ID);
		SteamMatchmaking.SetLobbyData(LobbyID, "failedLoad", "false");
		SteamMatchmaking.SetLobbyMemberData(LobbyID, "gameStarted", "false");
		SteamMatchmaking.SetLobbyMemberData(LobbyID, "ready", "false");
		SteamMatchmaking.SetLobbyMemberData(LobbyID, "name", SteamFriends.GetPersonaName());
		SteamMatchmaking.SetLobbyMemberData(LobbyID, "CharacterType", "Granny");
		SteamMatchmaking.SetLobbyMemberData(LobbyID, "PreferedLevel", "level1");
		SteamMatchmaking.SetLobbyMemberData(LobbyID, "loadedIn", "false");
		isLoading = false;

		SelectCharacter(0);
		GSimMainMenu.instance.SetMenuActive("LobbyScreen");
		UpdatePlayersInLobby();
	}

	/// <summary>
	/// Fires on joins and leaves. The name pass runs first because the other redraws look up slots
	/// by the Steam ID names it assigns. CancelInvoke then Invoke collapses a burst of updates into
	/// one LastChecks call, one second after the last.
	/// </summary>
	void OnLobbyChatUpdate(LobbyChatUpdate_t callback)
	{
		UpdatePlayersInLobby();
		UpdatePlayersSelectedCharacters();
		UpdateReadyStatus();
		UpdatePreferedLevel();
		CancelInvoke(nameof(LastChecks));
		Invoke(nameof(LastChecks), 1);
	}

	/// <summary>
	/// A lobby marked "failedLoad" sends this member back to the main menu; any other update is a
	/// redraw plus a restart of the one-second check timer.
	/// </summary>
	private void OnLobbyDataUpdate_t(LobbyDataUpdate_t callback)
	{
		if (SteamMatchmaking.GetLobbyData(LobbyID, "failedLoad") == "true")
		{
			LeaveLobby();
			GSimMainMenu.instance.ResetMainMenu();
		}
		else
		{
			UpdatePlayersInLobby();
			UpdatePlayersSelectedCharacters();
			UpdateReadyStatus();
			UpdatePreferedLevel();
			CancelInvoke(nameof(LastChecks));
			Invoke(nameof(LastChecks), 1);
		}
	}

	/// <summary>
	/// Only issues the request; the returned handle is how a caller receives the matching lobby
	/// list.
	/// </summary>
	public SteamAPICall_t GetJoinableLobbies()
	{
		return SteamMatchmaking.RequestLobbyList();
	}

	/// <summary>
	/// The join finishes in OnLobbyEntered, which overwrites LobbyID with the entered lobby's ID.
	/// </summary>
	void OnGameLobbyJoinRequested(GameLobbyJoinRequested_t callback)
	{
		LobbyID = callback.m_steamIDLobby;
		SteamMatchmaking.JoinLobby(callback.m_steamIDLobby);
	}

	/// <summary>
	/// The member limit is the network manager's maxConnections.
	/// </summary>
	public void HostLobby()
	{
		SteamMatchmaking.CreateLobby(lobbyType, GSimNetworkManager.instance.maxConnections);
	}

	public void LeaveLobby()
	{
		isLoading = false;
		SteamMatchmaking.LeaveLobby(LobbyID);
		UpdatePlayersInLobby();
	}

	/// <summary>
	/// Writing this lobby value sets off the leave-and-reset branch in OnLobbyDataUpdate_t for
	/// members that receive the update.
	/// </summary>
	public void OnPlayersNotConnected()
	{
		SteamMatchmaking.SetLobbyData(LobbyID, "failedLoad", "true");
	}

	/// <summary>
	/// Any index other than 0 selects Toddler, so 1 and 7 both give "Toddler".
	/// </summary>
	public void SelectCharacter(int index)
	{
		string value = index == 0 ? "Granny" : "Toddler";
		SteamMatchmaking.SetLobbyMemberData(LobbyID, "CharacterType", value);
	}

	public void SetReadyStatus(bool value)
	{
		SteamMatchmaking.SetLobbyMemberData(LobbyID, "ready", value ? "true" : "false");
	}

	/// <summary>
	/// Counted as a vote only if it equals one of the "Level Button (1)" to "Level Button (5)"
	/// names checked in UpdatePreferedLevel.
	/// </summary>
	public void SetPreferedLevel(string value)
	{
		SteamMatchmaking.SetLobbyMemberData(LobbyID, "PreferedLevel", value);
	}

	/// <summary>
	/// Hides both portraits on every slot, then shows one per member found by its Steam ID slot
	/// name. A member whose value is neither "Granny" nor "Toddler" shows no portrait.
	/// </summary>
	void UpdatePlayersSelectedCharacters()
	{
		CSteamID lobbyId = LobbyID;
		// Player slots are the child at index 3 of LobbyScreen's first child; the ?. only guards
		// against LobbyScreen being absent.
		GameObject players =
			GameObject.Find("LobbyScreen")?.transform.GetChild(0).GetChild(3)
				.gameObject;
		if (players == null) { return; }

		foreach (Transform go in players.transform)
		{
			go.Find("GrannyImage").GetComponent<Image>().enabled = false;
			go.Find("ToddlerImage").GetComponent<Image>().enabled = false;
		}

		int amountInLobby = SteamMatchmaking.GetNumLobbyMembers(lobbyId);
		for (int i = 0; i < amountInLobby; i++)
		{
			CSteamID steamId = SteamMatchmaking.GetLobbyMemberByIndex(lobbyId, i);
			string characterEnum = SteamMatchmaking.GetLobbyMemberData(lobbyId, steamId, "CharacterType");
			if (characterEnum == "Granny")
			{
				players.transform.Find(steamId.m_SteamID.ToString()).Find("GrannyImage")
					.GetComponent<Image>().enabled = true;
				players.transform.Find(steamId.m_SteamID.ToString()).Find("ToddlerImage")
					.GetComponent<Image>().enabled = false;
			}
			else if (characterEnum == "Toddler")
			{
				players.transform.Find(steamId.m_SteamID.ToString()).Find("GrannyImage")
					.GetComponent<Image>().enabled = false;
				players.transform.Find(steamId.m_SteamID.ToString()).Find("ToddlerImage")
					.GetComponent<Image>().enabled = true;
			}
		}
	}

	/// <summary>
	/// Fills slot i with member i's name and renames the slot to that member's Steam ID. For
	/// example, three members fill slots 0 to 2, and every later slot keeps empty text.
	/// </summary>
	void UpdatePlayersInLobby()
	{
		CSteamID lobbyId = LobbyID;
		int amountInLobby = SteamMatchmaking.GetNumLobbyMembers(lobbyId);
		string currentLobbyName = SteamMatchmaking.GetLobbyData(lobbyId, "LobbyName");
		string hostName =
			SteamFriends.GetFriendPersonaName(SteamMatchmaking.GetLobbyOwner(lobbyId));
		// Keeps the lobby name equal to the current owner's name, which changes when ownership
		// passes to another member.
		if (currentLobbyName != hostName)
		{
			SteamMatchmaking.SetLobbyData(lobbyId, "LobbyName", hostName);
		}


		GameObject players =
			GameObject.Find("LobbyScreen")?.transform.GetChild(0).GetChild(3)
				.gameObject;
		if (players == null) { return; }

		foreach (Transform go in players.transform)
		{
			go.GetComponent<TextMeshProUGUI>().text = "";
			// The placeholder name keeps a departed member's Steam ID from still matching a later
			// Find.
			go.name = "1";
		}

		for (int i = 0; i < amountInLobby; i++)
		{
			CSteamID steamId = SteamMatchmaking.GetLobbyMemberByIndex(lobbyId, i);
			string steamName = "";
			if (steamId == SteamID)
			{
				steamName = SteamFriends.GetPersonaName();
			}
			else
			{
				steamName = SteamFriends.GetFriendPersonaName(steamId);
			}

			players.transform.GetChild(i).GetComponent<TextMeshProUGUI>().text = steamName;
			players.transform.GetChild(i).name = steamId.m_SteamID.ToString();
		}
	}

	/// <summary>
	/// Every member slot gets the black dot plus either the ready pair or the not-ready pair; any
	/// value other than "true" shows not ready.
	/// </summary>
	void UpdateReadyStatus()
	{
		CSteamID lobbyId = LobbyID;
		GameObject players =
			GameObject.Find("LobbyScreen")?.transform.GetChild(0).GetChild(3)
				.gameObject;
		if (players == null) { return; }

		foreach (Transform go in players.transform)
		{
			go.Find("BlackDot").GetComponent<Image>().enabled = false;
			go.Find("ReadyImage").GetChild(0).GetComponent<Image>().enabled = false;
			go.Find("ReadyImage").GetChild(1).GetComponent<Image>().enabled = false;
			go.Find("NotReadyImage").GetChild(0).GetComponent<Image>().enabled = false;
			go.Find("NotReadyImage").GetChild(1).GetComponent<Image>().enabled = false;
		}

		int amountInLobby = SteamMatchmaking.GetNumLobbyMembers(lobbyId);
		for (int i = 0; i < amountInLobby; i++)
		{
			CSteamID steamId = SteamMatchmaking.GetLobbyMemberByIndex(lobbyId, i);
			string readinessEnum = SteamMatchmaking.GetLobbyMemberData(lobbyId, steamId, "ready");
			players.transform.Find(steamId.m_SteamID.ToString()).Find("BlackDot").GetComponent<Image>()
				.enabled = true;
			if (readinessEnum == "true")
			{
				players.transform.Find(steamId.m_SteamID.ToString()).Find("ReadyImage").GetChild(0)
					.GetComponent<Image>().enabled = true;
				players.transform.Find(steamId.m_SteamID.ToString()).Find("ReadyImage").GetChild(1)
					.GetComponent<Image>().enabled = true;
				players.transform.Find(steamId.m_SteamID.ToString()).Find("NotReadyImage").GetChild(0)
					.GetComponent<Image>().enabled = false;
				players.transform.Find(steamId.m_SteamID.ToString()).Find("NotReadyImage").GetChild(1)
					.GetComponent<Image>().enabled = false;
			}
			else
			{
				players.transform.Find(steamId.m_SteamID.ToString()).Find("ReadyImage").GetChild(0)
					.GetComponent<Image>().enabled = false;
				players.transform.Find(steamId.m_SteamID.ToString()).Find("ReadyImage").GetChild(1)
					.GetComponent<Image>().enabled = false;
				players.transform.Find(steamId.m_SteamID.ToString()).Find("NotReadyImage").GetChild(0)
					.GetComponent<Image>().enabled = true;
				players.transform.Find(steamId.m_SteamID.ToString()).Find("NotReadyImage").GetChild(1)
					.GetComponent<Image>().enabled = true;
			}
		}
	}

	/// <summary>
	/// Vote tallies written by UpdatePreferedLevel and read later by LastChecks and WasInturrupted,
	/// so a check uses the counts from the latest redraw.
	/// </summary>
	int level1, level2, level3, level4, level5;

	/// <summary>
	/// Each member adds at most one vote, to the button whose name equals their "PreferedLevel"
	/// value.
	/// </summary>
	void UpdatePreferedLevel()
	{
		CSteamID lobbyId = LobbyID;
		GameObject levelsMenu =
			GameObject.Find("LobbyScreen");
		if (levelsMenu == null) { return; }

		int amountInLobby = SteamMatchmaking.GetNumLobbyMembers(lobbyId);

		level1 = 0;
		level2 = 0;
		level3 = 0;
		level4 = 0;
		level5 = 0;

		for (int i = 0; i < amountInLobby; i++)
		{
			CSteamID steamId = SteamMatchmaking.GetLobbyMemberByIndex(lobbyId, i);
			string levelChoice = SteamMatchmaking.GetLobbyMemberData(lobbyId, steamId, "PreferedLevel");
			if (levelChoice == "Level Button (1)") { level1++; }

			if (levelChoice == "Level Button (2)") { level2++; }

			if (levelChoice == "Level Button (3)") { level3++; }

			if (levelChoice == "Level Button (4)") { level4++; }

			if (levelChoice == "Level Button (5)") { level5++; }
		}

		SetCheckMarks(levelsMenu.transform.GetChild(0).Find("LevelsHolder").Find("Level Button (1)"),
			level1);
		SetCheckMarks(levelsMenu.transform.GetChild(0).Find("LevelsHolder").Find("Level Button (2)"),
			level2);
		SetCheckMarks(levelsMenu.transform.GetChild(0).Find("LevelsHolder").Find("Level Button (3)"),
			level3);
		SetCheckMarks(levelsMenu.transform.GetChild(0).Find("LevelsHolder").Find("Level Button (4)"),
			level4);
		SetCheckMarks(levelsMenu.transform.GetChild(0).Find("LevelsHolder").Find("Level Button (5)"),
			level5);
	}

	/// <summary>
	/// As many leading children are shown as there are votes. For example, 2 votes on a button
	/// with 4 children shows children 0 and 1 and hides 2 and 3.
	/// </summary>
	void SetCheckMarks(Transform t, int votes)
	{
		int count = t.childCount;
		for (int i = 0; i < count; i++)
		{
			if (i + 1 <= votes)
			{
				t.GetChild(i).gameObject.SetActive(true);
			}
			else
			{
				t.GetChild(i).gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Set once a start is under way and cleared on lobby creation, entry or leave; while set,
	/// LastChecks does nothing.
	/// </summary>
	private bool isLoading;

	/// <summary>
	/// Runs only in build index 0 and when no start is under way. A lone ready member is told more
	/// players are needed; otherwise team and level rules are checked before starting.
	/// </summary>
	void LastChecks()
	{
		if (isLoading) { return; }
		if (SceneManager.GetActiveScene().buildIndex != 0) { return; }

		bool onlyOnePlayer = false;
		int amountInLobby = SteamMatchmaking.GetNumLobbyMembers(LobbyID);
		if (amountInLobby == 1)
		{
			onlyOnePlayer = true;
		}


		bool levelWasSelected = true;
		// levelPick becomes the highest vote count; zero means no member voted for any level.
		List<int> levelPicks = new() { level1, level2, level3, level4, level5 };
		int levelPick = -1;
		foreach (int i in levelPicks)
		{
			if (i > levelPick)
			{
				// Ties go to the later level because each match overwrites sceneToLoad. For
				// example, votes of 2,0,2,0,0 load scene3; votes of all zero set scene5 but start
				// nothing, as no level was selected.
				levelPick = i;
			}
		}

		if (levelPick == 0)
		{
			levelWasSelected = false;
		}

		if (levelPick == level1)
		{
			sceneToLoad = scene1;
		}

		if (levelPick == level2)
		{
			sceneToLoad = scene2;
		}

		if (levelPick == level3)
		{
			sceneToLoad = scene3;
		}

		if (levelPick == level4)
		{
			sceneToLoad = scene4;
		}

		if (levelPick == level5)
		{
			sceneToLoad = scene5;
		}

		bool allReady = true;
		int grannyAmount = 0;
		int grandsonAmount = 0;
		for (int i = 0; i < amountInLobby; i++)
		{
			CSteamID steamId = SteamMatchmaking.GetLobbyMemberByIndex(LobbyID, i);
			string readinessEnum = SteamMatchmaking.GetLobbyMemberData(LobbyID, steamId, "ready");
			// Only "true" counts as ready; a member whose ready value is not yet written blocks
			// the start too.
			if (readinessEnum != "true")
			{
				allReady = false;
			}

			string characterEnum =
				SteamMatchmaking.GetLobbyMemberData(LobbyID, steamId, "CharacterType");

			// This member's own entry sets the network manager's character; any value but "Granny"
			// becomes Toddler, matching the count below.
			if (steamId.m_SteamID == SteamID.m_SteamID)
			{
				if (characterEnum == "Granny")
				{
					GSimNetworkManager.instance.characterType = GSimNetworkManager.CharacterType.Granny;
				}
				else
				{
					GSimNetworkManager.instance.characterType = GSimNetworkManager.CharacterType.Toddler;
				}
			}

			// Anything not "Granny" counts toward the second team, including a value not yet
			// written.
			if (characterEnum == "Granny")
			{
				grannyAmount++;
			}
			else
			{
				grandsonAmount++;
			}
		}

		// Runs even when not everyone is ready, so the online scene follows the current vote.
		SetSceneLevel(sceneToLoad);
		if (allReady)
		{
			if (onlyOnePlayer)
			{
				GSimMainMenu.instance._ReadyUp();
				GameObject.Find("LobbyScreen").transform.GetChild(0).Find("NeedMoreCharactersText")
					.gameObject.GetComponent<TextMeshProUGUI>()
					.enabled = true;
				// Restarting the countdown keeps the message up for four seconds after the latest
				// failed check.
				CancelInvoke(nameof(ResetNeedMorePlayersText));
				Invoke(nameof(ResetNeedMorePlayersText), 4f);
				return;
			}

			// Any failed rule stops the start; its message or highlight is shown by
			// WasInturrupted.
			if (WasInturrupted(grannyAmount, grandsonAmount, levelWasSelected)) { return; }

			GSimNetworkManager.instance.IsSinglePlayer = false;

			// The owner closes the lobby to new joins. Others set Mirror's network address to the
			// owner's Steam ID in decimal, which the Steam transport uses to reach the host.
			if (SteamMatchmaking.GetLobbyOwner(LobbyID) == SteamID)
			{
				SteamMatchmaking.SetLobbyMemberData(LobbyID, "gameStarted", "true");
				SteamMatchmaking.SetLobbyJoinable(LobbyID, false);
			}
			else
			{
				SteamMatchmaking.SetLobbyMemberData(LobbyID, "gameStarted", "true");
				CSteamID ownerId = SteamMatchmaking.GetLobbyOwner(LobbyID);
				GSimNetworkManager.instance.networkAddress = ownerId.m_SteamID.ToString();
			}

			// Set before the two-second delay, so checks that fire in the meantime return early.
			isLoading = true;

			FindObjectOfType<MainMenuItemThrower>().ThrowItem();
			CancelInvoke(nameof(StartGameAndThrow));
			Invoke(nameof(StartGameAndThrow), 2f);
			GSimMainMenu.instance.OnGameStarted();
		}
	}

	/// <summary>
	/// Chooses host or client by lobby ownership at the moment the delay ends.
	/// </summary>
	void StartGameAndThrow()
	{
		numberOfPlayersWeStartedTheGameWith = AmountOfPlayers;

		if (SteamMatchmaking.GetLobbyOwner(LobbyID) == SteamID)
		{
			GSimNetworkManager.instance.StartHost();
		}
		else
		{
			GSimNetworkManager.instance.StartClient();
		}
	}


	public void SetSceneLevel(string s)
	{
		GSimNetworkManager.instance.onlineScene = s;
	}

	/// <summary>
	/// Three independent rules, each showing its own feedback: at least one of each character, at
	/// most four of each, and some level voted for. For example, 5 Grannies and 1 Toddler fail only
	/// the maximum rule, while 3 Grannies and no Toddler fail only the diversity rule.
	/// </summary>
	bool WasInturrupted(int grannyAmount, int grandsonAmount, bool lvlWasSelected)
	{
		bool wasInturrupted = false;
		GameObject textInfo = null;
		if (grannyAmount == 0 || grandsonAmount == 0)
		{
			GSimMainMenu.instance._ReadyUp();
			textInfo =
				GameObject.Find("LobbyScreen").transform.GetChild(0).Find("DiverseCharacterText")
					.gameObject;
			textInfo.GetComponent<TextMeshProUGUI>().enabled = true;
			wasInturrupted = true;
			CancelInvoke(nameof(ResetDiverseCharacterText));
			Invoke(nameof(ResetDiverseCharacterText), 4f);
		}

		if (grannyAmount > 4 || grandsonAmount > 4)
		{
			// The guard stops _ReadyUp from running twice when both team rules fail in one check.
			if (!wasInturrupted) GSimMainMenu.instance._ReadyUp();
			textInfo =
				GameObject.Find("LobbyScreen").transform.GetChild(0)
					.Find("CanOnlyPlayWithAMaximumOf4GranniesAnd4Toddlers")
					.gameObject;
			textInfo.GetComponent<TextMeshProUGUI>().enabled = true;
			wasInturrupted = true;
			CancelInvoke(nameof(ResetTooMannyPlayersText));
			Invoke(nameof(ResetTooMannyPlayersText), 4f);
		}

		// The highlight is reset after two seconds by ResetPickALevelText.
		if (!lvlWasSelected)
		{
			textInfo = GameObject.Find("LobbyScreen").transform.GetChild(0).Find("LevelsHolder")
				.gameObject;
			if (level1 > 0)
			{
				textInfo.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.red;
			}

			if (level2 > 0)
			{
				textInfo.transform.GetChild(1).GetComponent<TextMeshProUGUI>().color = Color.red;
			}

			if (level3 > 0)
			{
				textInfo.transform.GetChild(2).GetComponent<TextMeshProUGUI>().color = Color.red;
			}

			if (level4 > 0)
			{
				textInfo.transform.GetChild(3).GetComponent<TextMeshProUGUI>().color = Color.red;
			}

			if (level5 > 0)
			{
				textInfo.transform.GetChild(4).GetComponent<TextMeshProUGUI>().color = Color.red;
			}

			wasInturrupted = true;
			CancelInvoke(nameof(ResetPickALevelText));
			Invoke(nameof(ResetPickALevelText), 2f);
		}

		return wasInturrupted;
	}

	/// <summary>
	/// Called four seconds after the diversity message is shown; the same delayed pattern is used
	/// by the two reset methods below.
	/// </summary>
	void ResetDiverseCharacterText()
	{
		GameObject.Find("LobbyScreen").transform.GetChild(0).Find("DiverseCharacterText").gameObject
			.GetComponent<TextMeshProUGUI>()
			.enabled = false;
	}

	void ResetTooMannyPlayersText()
	{
		GameObject.Find("LobbyScreen").transform.GetChild(0)
			.Find("CanOnlyPlayWithAMaximumOf4GranniesAnd4Toddlers").gameObject.GetComponent<TextMeshProUGUI>()
			.enabled = false;
	}

	void ResetNeedMorePlayersText()
	{
		GameObject.Find("LobbyScreen").transform.GetChild(0)
			.Find("NeedMoreCharactersText").gameObject.GetComponent<TextMeshProUGUI>().enabled = false;
	}

	/// <summary>
	/// Sets every child of LevelsHolder back to white, so each child needs a TextMeshProUGUI
	/// component.
	/// </summary>
	void ResetPickALevelText()
	{
		foreach (Transform t in GameObject.Find("LobbyScreen").transform.GetChild(0).Find("LevelsHolder").gameObject
			         .transform)
		{
			t.GetComponent<TextMeshProUGUI>()
				.color = Color.white;
		}
	}
}

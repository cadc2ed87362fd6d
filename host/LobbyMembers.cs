using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Other people, as far as the typed commands say: Steam stand-in users who join the local user's
/// lobby or host one of their own, writing the data their own game writes. Their game runs elsewhere,
/// so when the local user starts the match, each member connects to its server through the transport
/// and asks for its character as its client does on connecting, then reports its level loaded.
/// </summary>
public static class LobbyMembers
{
    static readonly Dictionary<CSteamID, GSimNetworkManager.CharacterType> members =
        new Dictionary<CSteamID, GSimNetworkManager.CharacterType>();

    public static void Reset() => members.Clear();

    /// <summary>A user joins the local user's lobby, enters it as the game does, then picks the side,
    /// votes for the level (1 to 5; 0 for no vote) and readies up, as the lobby screen's buttons write.</summary>
    public static void Join(string name, GSimNetworkManager.CharacterType side, int level)
    {
        CSteamID lobby = GSimSteamLobby.instance.LobbyID;
        CSteamID user = SteamStandIn.AddUser(name);
        SteamStandIn.JoinAs(user, lobby);
        if (!InLobby(lobby, user))
        {
            throw new InvalidOperationException("the local user is in no lobby that takes " + name + " in");
        }
        Enter(user, lobby, name);
        SteamStandIn.SetMemberDataAs(user, lobby, "CharacterType", side.ToString());
        if (level > 0)
        {
            SteamStandIn.SetMemberDataAs(user, lobby, "PreferedLevel", "Level Button (" + level + ")");
        }
        SteamStandIn.SetMemberDataAs(user, lobby, "ready", "true");
        members[user] = side;
    }

    /// <summary>A user hosts a public lobby of this game, writing what the game's own host writes.</summary>
    public static CSteamID Host(string name)
    {
        CSteamID owner = SteamStandIn.AddUser(name);
        CSteamID lobby = SteamStandIn.CreateLobbyAs(owner, ELobbyType.k_ELobbyTypePublic, GSimNetworkManager.instance.maxConnections);
        SteamStandIn.SetLobbyDataAs(owner, lobby, "LobbyName", name);
        Enter(owner, lobby, name);
        return lobby;
    }

    /// <summary>The data that GSimSteamLobby.OnLobbyEntered writes for every member.</summary>
    static void Enter(CSteamID user, CSteamID lobby, string name)
    {
        SteamStandIn.SetLobbyDataAs(user, lobby, "game", GSimSteamLobby.instance.GAME_ID);
        SteamStandIn.SetLobbyDataAs(user, lobby, "failedLoad", "false");
        foreach ((string key, string value) in new[] { ("gameStarted", "false"), ("ready", "false"), ("name", name),
                     ("CharacterType", "Granny"), ("PreferedLevel", "level1"), ("loadedIn", "false") })
        {
            SteamStandIn.SetMemberDataAs(user, lobby, key, value);
        }
    }

    static bool InLobby(CSteamID lobby, CSteamID user) =>
        Enumerable.Range(0, SteamMatchmaking.GetNumLobbyMembers(lobby)).Any(i => SteamMatchmaking.GetLobbyMemberByIndex(lobby, i) == user);

    /// <summary>A level loaded by the local host of a lobby match: the members' clients connect once its
    /// server is up, in the next frame.</summary>
    public static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.buildIndex > 0 && NetworkServer.active && !GSimNetworkManager.instance.IsSinglePlayer)
        {
            EngineLoop.Schedule(0f, null, Connect);
        }
    }

    /// <summary>Each member still in the lobby starts its game, connects to the owner's address, sends
    /// what GSimNetworkManager.OnClientConnect sends, and is loaded in, as GameStartManager.Start writes.</summary>
    static void Connect()
    {
        CSteamID lobby = GSimSteamLobby.instance.LobbyID;
        string owner = SteamMatchmaking.GetLobbyOwner(lobby).ToString();
        foreach (KeyValuePair<CSteamID, GSimNetworkManager.CharacterType> member in members.Where(m => InLobby(lobby, m.Key)))
        {
            SteamStandIn.SetMemberDataAs(member.Key, lobby, "gameStarted", "true");
            RemoteClient client = RemoteClient.Connect(owner);
            if (client == null)
            {
                continue;
            }
            client.Send(new GSimNetworkManager.CreateMMOCharacterMessage
            {
                cType = member.Value,
                name = "Alex Sample",
                hairColor = Color.red,
                eyeColor = Color.green
            });
            SteamStandIn.SetMemberDataAs(member.Key, lobby, "loadedIn", "true");
        }
    }
}

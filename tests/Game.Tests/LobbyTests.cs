/*
 * Drives the main menu's lobby flow through the Steamworks API, with other users, their lobbies
 * and their member data created through SteamStandIn or the "member" and "lobby" console commands.
 * Tests host or join a lobby and check its data, the player rows, level votes, start rules,
 * browser paging, connection retries and the abort when a member cannot load. The helpers find UI
 * by object name and read member data of GSimSteamLobby's current lobby, so they work only while
 * that lobby and screen exist. Scene build index 0 is the menu, and a started match loads the
 * index of the voted level.
 */
using System.Linq;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LobbyTests
{
    /// <summary>
    /// A property, so the local user's ID is read again on every access.
    /// </summary>
    static CSteamID Me => SteamUser.GetSteamID();

    /// <summary>
    /// The 0.1 s wait lets the lobby be created before its ID is read, so the returned ID belongs
    /// to the new lobby.
    /// </summary>
    static CSteamID HostLobby()
    {
        GameRun.Start();
        GameHost.Click("HostPublicButton");
        GameHost.Wait(0.1f);
        return GSimSteamLobby.instance.LobbyID;
    }

    /// <summary>Another user joins and, in the same frame, picks a side and readiness.</summary>
    static CSteamID Join(CSteamID lobby, string name, string character, string ready)
    {
        // Returns the new user's ID; ready is passed as the same "true" or "false" string the
        // lobby stores.
        CSteamID user = SteamStandIn.AddUser(name);
        SteamStandIn.JoinAs(user, lobby);
        SteamStandIn.SetMemberDataAs(user, lobby, "CharacterType", character);
        SteamStandIn.SetMemberDataAs(user, lobby, "ready", ready);
        return user;
    }

    /// <summary>
    /// Creates a public lobby with 8 slots owned by a new user. The "game" key decides whether the
    /// browser lists it, and its name is the owner's name.
    /// </summary>
    static CSteamID OthersLobby(string owner, string game)
    {
        CSteamID user = SteamStandIn.AddUser(owner);
        CSteamID lobby = SteamStandIn.CreateLobbyAs(user, ELobbyType.k_ELobbyTypePublic, 8);
        SteamStandIn.SetLobbyDataAs(user, lobby, "game", game);
        SteamStandIn.SetLobbyDataAs(user, lobby, "LobbyName", owner);
        return lobby;
    }

    /// <summary>
    /// Always reads the current lobby of GSimSteamLobby, not one passed in.
    /// </summary>
    static string Data(CSteamID user, string key) => SteamMatchmaking.GetLobbyMemberData(GSimSteamLobby.instance.LobbyID, user, key);

    /// <summary>
    /// Player rows are named after the member's CSteamID string; a member without a row makes the
    /// callers throw on the null result.
    /// </summary>
    static Transform Row(CSteamID user) => GameObject.Find("PlayersHolder").transform.Find(user.ToString());

    static bool Lit(CSteamID user, string image) => Row(user).Find(image).GetComponent<Image>().enabled;

    /// <summary>
    /// A panel counts as shown when its first child is active.
    /// </summary>
    static bool Panel(string name) => GSimMainMenu.instance.transform.Find(name).GetChild(0).gameObject.activeSelf;

    static TextMeshProUGUI LobbyText(string name) => GameObject.Find("LobbyScreenPanel").transform.Find(name).GetComponent<TextMeshProUGUI>();

    /// <summary>
    /// 0 is the menu; tests that vote Level Button (n) expect index n after the start.
    /// </summary>
    static int Scene => SceneManager.GetActiveScene().buildIndex;

    [Fact]
    public void HostingOpensTheLobbyScreenWithTheHostsRowAndDefaults()
    {
        CSteamID lobby = HostLobby();

        Assert.True(Panel("LobbyScreen"));
        Assert.Equal(Me, SteamMatchmaking.GetLobbyOwner(lobby));
        Assert.Equal(GSimSteamLobby.instance.GAME_ID, SteamMatchmaking.GetLobbyData(lobby, "game"));
        Assert.Equal("Player", SteamMatchmaking.GetLobbyData(lobby, "LobbyName"));
        // A new host is not started, not ready, a granny and not loaded in. "level1" is stored as
        // the preferred level, and the lobby name is the local user's name, "Player", which also
        // labels the host's row.
        Assert.Equal(new[] { "false", "false", "Granny", "level1", "false" },
            new[] { "gameStarted", "ready", "CharacterType", "PreferedLevel", "loadedIn" }.Select(k => Data(Me, k)));
        Assert.Equal("Player", Row(Me).GetComponent<TextMeshProUGUI>().text);
        GameHost.Click("InviteButton");
        Assert.Contains("[steam overlay] Friends", GameRun.Output.ToString());
    }

    /// <summary>
    /// The console member joins as a granny; the later checks find it ready.
    /// </summary>
    [Fact]
    public void WithBothSidesReadyTheOwnerHostsTheVotedLevelAfterTheItemThrow()
    {
        CSteamID lobby = HostLobby();
        GameHost.Execute("member Bob Granny");
        CSteamID bob = SteamMatchmaking.GetLobbyMemberByIndex(lobby, 1);
        GameHost.Click("ToddlerButton");
        GameHost.Click("Level Button (3)");
        // The host's row shows not ready before the click; right after it the ready button is
        // disabled.
        Assert.True(Row(Me).Find("NotReadyImage/NotReadyImageLeft").GetComponent<Image>().enabled);
        GameHost.Click("ReadyButton");
        Assert.False(GSimMainMenu.instance.readyButton.interactable);
        GameHost.Wait(0.1f);

        Assert.Equal("Bob", Row(bob).GetComponent<TextMeshProUGUI>().text);
        Assert.True(Lit(bob, "GrannyImage"));
        Assert.True(Lit(Me, "ToddlerImage"));
        Assert.True(Row(Me).Find("ReadyImage/ReadyImageLeft").GetComponent<Image>().enabled);
        Assert.True(Row(bob).Find("ReadyImage/ReadyImageLeft").GetComponent<Image>().enabled);
        // One vote for level 3 lights CheckMark (1) but not (2), so each checkmark stands for one
        // vote.
        Transform level3 = GameObject.Find("LevelsHolder").transform.Find("Level Button (3)");
        Assert.True(level3.Find("CheckMark (1)").gameObject.activeSelf);
        Assert.False(level3.Find("CheckMark (2)").gameObject.activeSelf);
        Assert.True(Panel("LobbyScreen"));

        // A second later the loading screen is up in the menu scene, items have been spawned and
        // thrown, and gameStarted is set. A user joining now is not counted, so the lobby stays at
        // 2 members.
        GameHost.Wait(1f);
        Assert.True(Panel("LoadingScreen"));
        Assert.Equal(0, Scene);
        Assert.Contains(Object.FindObjectsOfType<Rigidbody>(), r => r.name.EndsWith("(Clone)"));
        Assert.Equal("true", Data(Me, "gameStarted"));
        SteamStandIn.JoinAs(SteamStandIn.AddUser("Late"), lobby);
        Assert.Equal(2, SteamMatchmaking.GetNumLobbyMembers(lobby));

        // After two more seconds level 3 is loaded and the ready button works again. The host is
        // the toddler, the other member is a granny at GrannySpawnPoint0, and the other member has
        // written loadedIn.
        GameHost.Wait(2f);
        Assert.True(GSimMainMenu.instance.readyButton.interactable);
        Assert.Equal(3, Scene);
        Assert.Equal(TaskType.Toddler, GameManager.GetLocalPlayer().PlayerType);
        Player granny = GameManager.playersList.Values.Single(p => !p.isLocalPlayer);
        Assert.Equal(TaskType.Granny, granny.PlayerType);
        Assert.True(Vector3.Distance(GameObject.Find("GrannySpawnPoint0").transform.position, granny.CharacterMeleeDemo.transform.position) < 0.5f);
        Assert.Equal("true", Data(bob, "loadedIn"));
        GameRun.NoExceptions();
    }

    /// <summary>
    /// Counts exclude the host, whose side is mine. Cases: a lone granny; two toddlers; two
    /// grannies; 5 grannies against 1 toddler; 5 toddlers. The first grannies members added are
    /// grannies and the rest toddlers.
    /// </summary>
    [Theory]
    [InlineData("Granny", 0, 0, "NeedMoreCharactersText")]
    [InlineData("Toddler", 0, 1, "DiverseCharacterText")]
    [InlineData("Granny", 1, 0, "DiverseCharacterText")]
    [InlineData("Granny", 4, 1, "CanOnlyPlayWithAMaximumOf4GranniesAnd4Toddlers")]
    [InlineData("Toddler", 0, 4, "CanOnlyPlayWithAMaximumOf4GranniesAnd4Toddlers")]
    public void AStartAgainstTheRulesShowsItsMessageForFourSecondsAndUnreadies(string mine, int grannies, int toddlers, string message)
    {
        CSteamID lobby = HostLobby();
        GameHost.Click(mine + "Button");
        for (int i = 0; i < grannies + toddlers; i++)
        {
            GameHost.Execute("member Other" + i + (i < grannies ? " Granny" : " Toddler"));
        }
        GameHost.Click("ReadyButton");
        // Within 1.2 s the rule message shows and the host's ready is reset. It is still shown at
        // 4.8 s, with the menu still up, and gone by 5.2 s.
        GameHost.Wait(1.2f);

        Assert.True(LobbyText(message).enabled);
        Assert.Equal("false", Data(Me, "ready"));
        GameHost.Wait(3.6f);
        Assert.True(LobbyText(message).enabled);
        Assert.True(Panel("LobbyScreen"));
        Assert.Equal(0, Scene);
        GameHost.Wait(0.4f);
        Assert.False(LobbyText(message).enabled);
        GameRun.NoExceptions();
    }

    [Fact]
    public void VotesCountOnlyAsButtonNamesAndTheMostVotedLevelWinsTiesGoingToTheLater()
    {
        HostLobby();
        // The host's stored "level1" is not a button name, so it casts no vote. With every level
        // at zero the tie goes to the latest level, Level5.
        GameHost.Execute("member Carl Toddler");
        GameHost.Wait(1.2f);
        Assert.Equal("Level5", GSimNetworkManager.instance.onlineScene);

        // A vote for level 2 and the host's click on level 4 tie at one each, and the later level,
        // 4, wins. A second vote for level 2 makes it 2 to 1, and level 2 shows exactly two
        // checkmarks.
        GameHost.Execute("member Bob Toddler 2");
        GameHost.Click("Level Button (4)");
        GameHost.Wait(1.2f);
        Assert.Equal("Level4", GSimNetworkManager.instance.onlineScene);

        GameHost.Execute("member Dan Toddler 2");
        GameHost.Wait(1.2f);
        Assert.Equal("Level2", GSimNetworkManager.instance.onlineScene);
        Transform level2 = GameObject.Find("LevelsHolder").transform.Find("Level Button (2)");
        Assert.True(level2.Find("CheckMark (2)").gameObject.activeSelf);
        Assert.False(level2.Find("CheckMark (3)").gameObject.activeSelf);
    }

    [Fact]
    public void TheStartWaitsForALevelVoteAndForAMemberWhoseReadyIsNotWrittenYet()
    {
        CSteamID lobby = HostLobby();
        GameHost.Execute("member Bob Toddler");
        GameHost.Click("ReadyButton");
        // Both sides are ready, but no level has a vote yet, so the lobby stays up.
        GameHost.Wait(1.2f);
        Assert.True(Panel("LobbyScreen"));

        GameHost.Click("Level Button (2)");
        // A member who joins without writing ready holds the start even though a level now has a
        // vote. Once that member writes ready, the match starts on the voted level 2.
        CSteamID carl = SteamStandIn.AddUser("Carl");
        SteamStandIn.JoinAs(carl, lobby);
        GameHost.Wait(1.2f);
        Assert.True(Panel("LobbyScreen"));

        SteamStandIn.SetMemberDataAs(carl, lobby, "ready", "true");
        GameHost.Wait(3.2f);
        Assert.Equal(2, Scene);
    }

    [Fact]
    public void TheBrowserListsOnlyThisGamesLobbiesAndJoinsAListedOne()
    {
        GameRun.Start();
        GameHost.Execute("lobby Bob");
        // This lobby's "game" value differs from GAME_ID, so the browser must leave it out.
        OthersLobby("Eve", "SomeOtherGame");
        GameHost.Click("JoinLobbyButton");
        GameHost.Wait(0.1f);

        TextMeshProUGUI[] entries = GSimMainMenu.instance.LobbyHolder.GetComponentsInChildren<TextMeshProUGUI>();
        Assert.Equal(new[] { "Bob" }, entries.Select(e => e.text));
        // Each browser entry is named after its lobby ID, which the console output also prints.
        Assert.Contains("[steam lobby] " + entries[0].name + " hosted by Bob", GameRun.Output.ToString());
        Assert.Equal("Page: 1/1", GSimMainMenu.instance.currentPageText.text);

        // Clicking an entry joins that lobby, which then has its owner plus the local "Player"
        // row.
        GameHost.Click(entries[0].name);
        GameHost.Wait(0.1f);
        Assert.True(Panel("LobbyScreen"));
        Assert.Equal(entries[0].name, GSimSteamLobby.instance.LobbyID.ToString());
        Assert.Equal(2, SteamMatchmaking.GetNumLobbyMembers(GSimSteamLobby.instance.LobbyID));
        Assert.Equal("Player", Row(Me).GetComponent<TextMeshProUGUI>().text);
    }

    [Fact]
    public void AListedLobbyThatIsFullWhenClickedLeavesTheMenuAsItWas()
    {
        GameRun.Start();
        CSteamID lobby = OthersLobby("Bob", GSimSteamLobby.instance.GAME_ID);
        GameHost.Click("JoinLobbyButton");
        GameHost.Wait(0.1f);
        // The list is built while the lobby has only its owner; seven joins then fill its 8 slots.
        for (int i = 0; i < 7; i++)
        {
            SteamStandIn.JoinAs(SteamStandIn.AddUser("Other" + i), lobby);
        }
        // Joining a full lobby leaves the main buttons up with no lobby screen, and the member
        // count stays at 8.
        GameHost.Click(lobby.ToString());
        GameHost.Wait(0.1f);

        Assert.True(Panel("MainButtonsHolder"));
        Assert.False(Panel("LobbyScreen"));
        Assert.Equal(8, SteamMatchmaking.GetNumLobbyMembers(lobby));
        GameRun.NoExceptions();
    }

    [Fact]
    public void TwentyThreeLobbiesMakePagesOfTenTenAndThreeThatWrapBothWays()
    {
        GameRun.Start();
        for (int i = 0; i < 23; i++)
        {
            GameHost.Execute("lobby Owner " + i);
        }
        Transform holder = GSimMainMenu.instance.LobbyHolder;
        // Checks the page text and that exactly the given page, and no other, is active.
        void Shows(string text, int page)
        {
            Assert.Equal(text, GSimMainMenu.instance.currentPageText.text);
            Assert.Equal(new[] { page }, Enumerable.Range(0, holder.childCount).Where(i => holder.GetChild(i).gameObject.activeSelf));
        }
        GameHost.Click("JoinLobbyButton");
        GameHost.Wait(0.1f);

        // 23 lobbies make three page objects of 10, 10 and 3. Previous on page 1 wraps to page 3,
        // and Next on page 3 wraps to page 1.
        Assert.Equal(new[] { 10, 10, 3 }, holder.Cast<Transform>().Select(p => p.childCount));
        Shows("Page: 1/3", 0);
        GameHost.Click("PreviousPageButton");
        Shows("Page: 3/3", 2);
        GameHost.Click("NextPageButton");
        Shows("Page: 1/3", 0);
        // After moving to page 2, a refresh rebuilds the pages and stays on page 2.
        GameHost.Click("NextPageButton");
        GameHost.Click("RefreshLobbiesButton");
        GameHost.Wait(0.1f);
        Assert.Equal(3, holder.childCount);
        Shows("Page: 2/3", 1);
    }

    [Fact]
    public void ThePageFitsTheListWhenLobbiesGoAndPagingWithNoneStaysOnOne()
    {
        GameRun.Start();
        CSteamID[] lobbies = Enumerable.Range(0, 23).Select(i => OthersLobby("Owner " + i, GSimSteamLobby.instance.GAME_ID)).ToArray();
        GameHost.Click("JoinLobbyButton");
        GameHost.Wait(0.1f);
        GameHost.Click("PreviousPageButton");
        Assert.Equal("Page: 3/3", GSimMainMenu.instance.currentPageText.text);

        // Removing 18 of the 23 lobbies while page 3 is open leaves one page. Reopening the
        // browser must move to page 1 of 1.
        foreach (CSteamID lobby in lobbies.Skip(5))
        {
            SteamStandIn.LeaveAs(SteamMatchmaking.GetLobbyOwner(lobby), lobby);
        }
        GameHost.Click("JoinableLobbiesBackButton");
        GameHost.Click("JoinLobbyButton");
        GameHost.Wait(0.1f);
        Assert.Equal("Page: 1/1", GSimMainMenu.instance.currentPageText.text);
        Assert.True(GSimMainMenu.instance.LobbyHolder.GetChild(0).gameObject.activeSelf);

        // With no lobbies left, paging both ways still shows one page, and the text is "1/1"
        // without the "Page: " prefix.
        foreach (CSteamID lobby in lobbies.Take(5))
        {
            SteamStandIn.LeaveAs(SteamMatchmaking.GetLobbyOwner(lobby), lobby);
        }
        GameHost.Click("RefreshLobbiesButton");
        GameHost.Wait(0.1f);
        GameHost.Click("NextPageButton");
        GameHost.Click("PreviousPageButton");
        Assert.Equal("1/1", GSimMainMenu.instance.currentPageText.text);
        GameRun.NoExceptions();
    }

    /// <summary>
    /// Counts log lines that equal line after trimming.
    /// </summary>
    static int Count(string text, string line) => text.Split('\n').Count(l => l.Trim() == line);

    [Fact]
    public void AMemberConnectsToTheOwnerAndAfterFourRetriesFailsBackToTheMenu()
    {
        GameRun.Start();
        GameHost.Execute("lobby Bob");
        // The lobby ID is the third space-separated word of the "[steam lobby]" log line, "[steam
        // lobby] <id> hosted by ...".
        CSteamID lobby = new CSteamID(ulong.Parse(GameRun.Output.ToString().Split('\n').Single(l => l.StartsWith("[steam lobby]")).Split(' ')[2]));
        CSteamID bob = SteamMatchmaking.GetLobbyOwner(lobby);
        SteamStandIn.SetMemberDataAs(bob, lobby, "ready", "true");
        // The owner is already ready, so once the local member picks a side, votes and readies,
        // the start begins. The member connects to the owner's Steam ID.
        SteamStandIn.AcceptInvite(lobby);
        GameHost.Wait(0.1f);
        Assert.Equal("Bob", Row(bob).GetComponent<TextMeshProUGUI>().text);
        GameHost.Click("ToddlerButton");
        GameHost.Click("Level Button (1)");
        GameHost.Click("ReadyButton");
        GameHost.Wait(1.2f);
        Assert.Equal(bob.ToString(), GSimNetworkManager.instance.networkAddress);
        Assert.True(Panel("LoadingScreen"));

        // Nothing answers at that address. Five cancellations and five "Try again" lines mean the
        // first attempt plus four retries before failedLoad is set on the lobby.
        GameRun.WaitUntil(() => Panel("FailedToConnectScreen"), 40f);
        string log = GameRun.Output.ToString();
        Assert.Equal(5, Count(log, "[error] The connection attempt was cancelled."));
        Assert.Equal(5, Count(log, "[error] Try again"));
        Assert.Equal("true", SteamMatchmaking.GetLobbyData(lobby, "failedLoad"));
        // That failedLoad reaches this member's lobby too, which leaves and resets the menu in the
        // next frame: the failure shows for one frame, not the second of its own timer.
        GameHost.Frame();
        Assert.False(Panel("FailedToConnectScreen"));
        Assert.True(Panel("MainButtonsHolder"));
        // The local member has left, so only the owner remains, and the menu is still up a second
        // later.
        Assert.Equal(1, SteamMatchmaking.GetNumLobbyMembers(lobby));
        GameHost.Wait(1.1f);
        Assert.True(Panel("MainButtonsHolder"));
        GameRun.NoExceptions();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AMemberMissingAfterTheStartEndsTheMatchWithNotAllPlayersCouldConnect(bool markedFailedLoad)
    {
        CSteamID lobby = HostLobby();
        CSteamID bob = Join(lobby, "Bob", "Toddler", "true");
        // The member is ready but has not loaded in, and the host votes level 1, so the match
        // starts without that member.
        SteamStandIn.SetMemberDataAs(bob, lobby, "loadedIn", "false");
        GameHost.Click("Level Button (1)");
        GameHost.Click("ReadyButton");
        GameHost.Wait(3.2f);
        Assert.Equal(1, Scene);

        // Writing failedLoad and leaving must both end the match: the notice appears within 10 s,
        // the menu scene returns within 6 s more, and the server is stopped.
        if (markedFailedLoad)
        {
            SteamStandIn.SetLobbyDataAs(bob, lobby, "failedLoad", "true");
        }
        else
        {
            SteamStandIn.LeaveAs(bob, lobby);
        }
        GameRun.WaitUntil(() => Panel("NotAllPlayersCouldConnect"), 10f);
        GameRun.WaitUntil(() => Scene == 0, 6f);
        Assert.True(Panel("MainButtonsHolder"));
        Assert.False(Mirror.NetworkServer.active);
        GameRun.NoExceptions();
    }
}

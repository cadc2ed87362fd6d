/*
 * Checks the main menu scene: which panel each button shows, the skin chooser with its locks and
 * saved choices, the credits link and quitting. ShownPanels counts a menu child as shown when it
 * has children and its first child is active, so the checks compare panel names, not objects. The
 * tests write PlayerPrefs directly, so an unlock set before a click is what the skin chooser sees.
 */
using System.Linq;
using Steamworks;
using UnityEngine;
using Xunit;

public class MenuTests
{
    static string[] ShownPanels() => GSimMainMenu.instance.transform.Cast<Transform>()
        .Where(t => t.childCount > 0 && t.GetChild(0).gameObject.activeSelf).Select(t => t.name).ToArray();

    [Fact]
    public void EachMenuButtonShowsOnlyItsPanelAndBackReturnsToTheMainButtonsLeavingTheLobby()
    {
        GameRun.Start();
        Assert.Equal(new[] { "MainButtonsHolder" }, ShownPanels());
        // The host button is in the list too, so after its back button the lobby must be left with
        // no members.
        foreach ((string button, string panel, string back) in new[]
        {
            ("CreditsButton", "Credits", "CreditsBackButton"),
            ("SettingsButton", "Settings Canvas", "SettingsBackButton"),
            ("SkinsButton", "SkinMenu", "SkinBackButton"),
            ("SinglePlayerButton", "SinglePlayerHolder", "SinglePlayerBackButton"),
            ("JoinLobbyButton", "JoinableLobbies", "JoinableLobbiesBackButton"),
            ("HostFriendsButton", "LobbyScreen", "LobbyBackButton"),
        })
        {
            GameHost.Click(button);
            GameHost.Wait(0.1f);
            Assert.Equal(new[] { panel }, ShownPanels());
            GameHost.Click(back);
            Assert.Equal(new[] { "MainButtonsHolder" }, ShownPanels());
        }
        Assert.Equal(0, SteamMatchmaking.GetNumLobbyMembers(GSimSteamLobby.instance.LobbyID));
        GameRun.NoExceptions();
    }

    [Fact]
    public void LockedSkinsShowTheLockAndHintAndAnUnlockedChoiceDressesTheToddlerInTheMatch()
    {
        GameRun.Start();
        // NinjaSkin is set to 1 before the chooser opens, so it counts as unlocked.
        PlayerPrefs.SetInt("NinjaSkin", 1);
        SkinController skins = Object.FindObjectOfType<SkinController>();
        GameHost.Click("SkinsButton");
        // The granny's next skin is the pumpkin head, locked and showing its hint, and the saved
        // granny choice stays DefaultSkin.
        GameHost.Click("NextSkinButton");
        Assert.True(skins.grannyLock.activeSelf);
        Assert.True(skins.pumkinHead.activeSelf);
        Assert.Equal("Find one of the alternate endings on the Halloween map", skins.grannyLockText.text);
        Assert.Equal("DefaultSkin", PlayerPrefs.GetString("ChosenGrannySkin"));

        GameHost.Click("ToddlerSkinsButton");
        // The first toddler step reaches BabyDollSkin, which is locked; the second reaches
        // NinjaSkin, which is unlocked, has no hint and is saved as ChosenToddlerSkin.
        GameHost.Click("NextSkinButton");
        Assert.True(skins.toddlerLock.activeSelf);
        Assert.True(skins.toddlerSkinHolder.Find("BabyDollSkin").gameObject.activeSelf);
        GameHost.Click("NextSkinButton");
        Assert.False(skins.toddlerLock.activeSelf);
        Assert.Equal("", skins.toddlerLockText.text);
        Assert.True(skins.toddlerSkinHolder.Find("NinjaSkin").gameObject.activeSelf);
        Assert.Equal("NinjaSkin", PlayerPrefs.GetString("ChosenToddlerSkin"));

        GameHost.Click("SkinBackButton");
        GameHost.Click("SinglePlayerButton");
        GameHost.Click("Level Button (1)");
        // After 3.2 seconds plus up to ten for the fade, the worn skin shows the Ninja mesh and
        // hides the default Shirt mesh.
        GameHost.Wait(3.2f);
        GameRun.WaitUntil(() => !GameStartManager.instance.fadeScreen.gameObject.activeSelf, 10f);
        Transform worn = GameManager.GetLocalPlayer().skinController.skinHolder;
        Assert.True(worn.Find("NinjaSkin").GetComponent<SkinnedMeshRenderer>().enabled);
        Assert.False(worn.Find("Shirt").GetComponent<SkinnedMeshRenderer>().enabled);
    }

    [Fact]
    public void BackFromTheLastToddlerSkinLeavesTheGrannyChooserInRange()
    {
        GameRun.Start();
        SkinController skins = Object.FindObjectOfType<SkinController>();
        GameHost.Click("SkinsButton");
        GameHost.Click("ToddlerSkinsButton");
        // Three steps go past the last toddler skin; stepping back among the granny skins must
        // still land on PumkinHead, locked, with no exception raised.
        for (int i = 0; i < 3; i++)
        {
            GameHost.Click("NextSkinButton");
        }
        GameHost.Click("SkinBackButton");
        GameHost.Click("SkinsButton");
        GameHost.Click("PreviousSkinButton");

        Assert.True(skins.grannySkinHolder.Find("PumkinHead").gameObject.activeSelf);
        Assert.True(skins.grannyLock.activeSelf);
        GameRun.NoExceptions();
    }

    [Fact]
    public void TheCreditsLinkOpensItsUrlAndExitQuits()
    {
        GameRun.Start();
        GameHost.Click("CreditsButton");
        GameHost.Click("CreditsLinkButton");
        // The link is written to GameRun.Output rather than opened, so the test reads it from
        // there.
        Assert.Contains("[url] https://example.com/credits", GameRun.Output.ToString());
        GameHost.Click("CreditsBackButton");
        // Going back from the credits doesn't quit; only ExitButton sets HasQuit.
        Assert.False(GameHost.HasQuit);
        GameHost.Click("ExitButton");
        Assert.True(GameHost.HasQuit);
    }
}

/*
 * Drives scene 0, the main menu. The tests check that the music, sound and shake toggles start
 * light and write UnMusic, UnVoise and UnShake to the save, and that they come back after a full
 * reboot. They also check that Start and Help switch scenes, and that the leaderboard and
 * ad-removal buttons lock for about three seconds without marking ads as removed.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// M1-M4: the main menu, scene 0.
/// </summary>
public class MenuTests
{
    [Fact]
    public void M1_MenuShowsSettingsAndPlaysMusic()
    {
        TestGame.Start();
        Assert.Equal("musicLight", TestGame.SpriteName("Canvas/MusicButton"));
        Assert.Equal("soundLight", TestGame.SpriteName("Canvas/VosieButton"));
        Assert.Equal("shakeLight", TestGame.SpriteName("Canvas/ShakeButton"));
        Assert.True(TestGame.Playing("BGM"));
    }

    [Fact]
    public void M2_TogglesAreSavedAndHoldAfterARestart()
    {
        TestGame.Start();
        TestGame.Run("click Canvas/MusicButton", "click Canvas/VosieButton", "click Canvas/ShakeButton");
        Assert.Equal("musicDark", TestGame.SpriteName("Canvas/MusicButton"));
        Assert.False(TestGame.Playing("BGM"));
        Assert.Contains("<UnMusic>True</UnMusic>", TestGame.Save);
        Assert.Contains("<UnVoise>True</UnVoise>", TestGame.Save);
        Assert.Contains("<UnShake>True</UnShake>", TestGame.Save);

        // Engine.Reset and Program.Boot rerun the program on the saved file, so the dark sprites
        // and silent BGM must come from the save.
        Engine.Reset();
        Program.Boot();
        Assert.Equal("musicDark", TestGame.SpriteName("Canvas/MusicButton"));
        Assert.Equal("soundDark", TestGame.SpriteName("Canvas/VosieButton"));
        Assert.Equal("shakeDark", TestGame.SpriteName("Canvas/ShakeButton"));
        Assert.False(TestGame.Playing("BGM"));
        TestGame.Run("click Canvas/MusicButton");
        Assert.True(TestGame.Playing("BGM"));

        // Sound is still off, so entering the game must not play EnterGameSound, even though music
        // was turned back on.
        TestGame.EnterGame();
        Assert.False(TestGame.Playing("EnterGameSound"));
    }

    [Fact]
    public void M3_StartAndHelpOpenTheirScenes()
    {
        TestGame.Start();
        TestGame.Run("click Canvas/HelpButton");
        Assert.NotNull(GameObject.Find("Canvas/BackButton"));
        Assert.Null(GameObject.Find("Canvas/StartButton"));
        TestGame.Run("click Canvas/BackButton");
        TestGame.Run("click Canvas/StartButton");
        Assert.NotNull(GameObject.Find("LevelManager"));
        Assert.NotNull(GameObject.Find("Grid/Chessboard"));
    }

    [Fact]
    public void M4_LeaderBoardAndUnAdvertCoolDownAndStayUnpaid()
    {
        TestGame.Start();
        TestGame.Run("click Canvas/LeaderBoardButton", "click Canvas/UnAdvertButton");
        Assert.False(TestGame.Find<Button>("Canvas/LeaderBoardButton").interactable);
        Assert.False(TestGame.Find<Button>("Canvas/UnAdvertButton").interactable);
        Assert.False(XmlOperation.IsUnAvert());
        Assert.Contains("<UnAdvert>False</UnAdvert>", TestGame.Save);
        // Both buttons must be enabled again within 3.1 s of the click.
        TestGame.Run("wait 3.1");
        Assert.True(TestGame.Find<Button>("Canvas/LeaderBoardButton").interactable);
        Assert.True(TestGame.Find<Button>("Canvas/UnAdvertButton").interactable);
    }
}

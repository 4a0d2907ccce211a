/*
 * Plays scene 1 end to end. Each test boots a fresh game, enters the board and drives it with
 * scripted clicks, taps, key presses and waits. It then checks HUD texts and sprites, the tower
 * and enemy lists, Time.timeScale and the saved XML text. Cells are named x,y; the cells 1,9, 0,8,
 * 9,1 and 8,0 border the path ends at 0,9 and 9,0 (see RuleTests). Place sets towers down by name,
 * as in Red1@4,4, so a test can start from ranks that would otherwise take several merges before
 * it calls Build.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// G1-G14: the game, scene 1.
/// </summary>
public class GameTests
{
    /// <summary>
    /// In a first game, guide canvas 0 opens with time stopped. The guides then advance on taps,
    /// and time only runs once the third tap has had 1.1 s. The wave stays 0 and FirstGame is
    /// written as False, so the guides will not show again.
    /// </summary>
    [Fact]
    public void G1_FirstGameShowsFourGuidesWithTimeStopped()
    {
        TestGame.Start(true);
        TestGame.EnterGame();
        Assert.Equal(0f, Time.timeScale);
        Assert.NotNull(GameObject.Find("Canvas/FirstGameCanves0(Clone)"));
        // These clicks land on buttons behind the guide. The checks after the wait show none of
        // them took effect: no speed change, no pause panel, no stored tower.
        TestGame.Run("click Canvas/FastButton", "click Canvas/PauseButton", "click Canvas/NextWaveButton", "click Canvas/TowerChangeButton", "wait 1");
        Assert.Equal(0f, Time.timeScale);
        Assert.False(GameObject.Find("Canvas/PausePanel"));
        Assert.Equal(TowerType.Null, BuildManager.instance.changeTowerType);
        Assert.NotNull(GameObject.Find("Canvas/FirstGameCanves1(Clone)"));
        TestGame.Run("tap 0 0", "wait 1", "tap 0 0", "wait 1");
        Assert.Equal(0f, Time.timeScale);
        TestGame.Run("tap 0 0", "wait 1.1");
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0, LevelManager.instance.Wave);
        Assert.False(XmlOperation.IsFirstGame());
        Assert.Contains("<FirstGame>False</FirstGame>", TestGame.Save);
    }

    /// <summary>
    /// The HUD starts at health 20 and wave 0. The countdown is read as whole seconds, so 2.1 s
    /// takes it from, say, 30 to 28. The next-tower preview shows the drawn type's Base0 sprite,
    /// and a mask fill at or below 0 means no build cooldown is running.
    /// </summary>
    [Fact]
    public void G2_HudShowsHealthCountdownWaveAndNextTower()
    {
        TestGame.Start();
        TestGame.EnterGame();
        Assert.Equal("20", TestGame.Text("Canvas/HealthText"));
        Assert.Equal("0", TestGame.Text("Canvas/WaveText"));
        int countDown = int.Parse(TestGame.Text("Canvas/WaveCountDownText"));
        TestGame.Run("wait 2.1");
        Assert.Equal(countDown - 2, int.Parse(TestGame.Text("Canvas/WaveCountDownText")));
        Assert.Equal(BuildManager.instance.currTowerType + "Base0", TestGame.SpriteName("Canvas/TowerNext/TowerNextBaseImage"));
        Assert.True(TestGame.Find<Image>("Canvas/TowerNext/TowerNextMaskImage").fillAmount <= 0f);
    }

    /// <summary>
    /// Wave 1 brings 10 Normal enemies, the first with the wave-1 enemy value as health, and each
    /// one reaching the end costs one health. Afterwards health must be 20 - (10 - left) = 10 +
    /// left; with 3 left, 7 got through and health reads 13.
    /// </summary>
    [Fact]
    public void G3_AWaveWalksToTheEndAndCostsHealth()
    {
        TestGame.Start();
        TestGame.EnterGame();
        TestGame.Run("click Canvas/NextWaveButton", "wait 1.1");
        Assert.Equal("1", TestGame.Text("Canvas/WaveText"));
        Assert.Equal(XmlOperation.GetEnemyValueData(EnemyType.Normal, 1), LevelManager.instance.enemyList[0].GetComponent<Combat>().Health);
        // Two clicks take the speed to 3 (see G11).
        TestGame.Run("click Canvas/FastButton", "click Canvas/FastButton", "wait 9");
        Assert.Equal("1", TestGame.Text("Canvas/WaveText"));
        int left = LevelManager.instance.enemyList.Count;
        // At least one enemy must still be on the board and at least one must have got through.
        Assert.InRange(left, 1, 9);
        Assert.Equal((10 + left).ToString(), TestGame.Text("Canvas/HealthText"));
    }

    /// <summary>
    /// A Red on 1,9, next to the path start at 0,9, is allowed, and the mask fill above 0.5 shows
    /// the build cooldown has begun. After the 0.6 s wait, a Yellow on 0,8 would wall the start in,
    /// so it is refused with the Error sound and the list keeps one tower.
    /// </summary>
    [Fact]
    public void G4_ATapBuildsUnlessItClosesTheLastPath()
    {
        TestGame.Start();
        TestGame.EnterGame();
        BuildManager.instance.currTowerType = TowerType.Red;
        TestGame.Run("tap " + TestGame.At(1, 9));
        Assert.Equal("Red0", TestGame.TowerAt(1, 9).name);
        Assert.True(TestGame.Find<Image>("Canvas/TowerNext/TowerNextMaskImage").fillAmount > 0.5f);
        TestGame.Run("wait 0.6");
        TestGame.Build(TowerType.Yellow, 0, 8);
        Assert.Null(TestGame.TowerAt(0, 8));
        Assert.True(TestGame.Playing("Error"));
        Assert.Single(BuildManager.instance.towerList);
    }

    /// <summary>
    /// Building a third Red0 between two others merges all three. The new cell gets Red1 and both
    /// neighbours are cleared, so the tower list and the Grid/Tower parent each hold one tower.
    /// </summary>
    [Fact]
    public void G5_ThreeOfANameMergeIntoTheNextRank()
    {
        TestGame.Start();
        TestGame.EnterGame();
        TestGame.Build(TowerType.Red, 3, 4);
        TestGame.Build(TowerType.Red, 5, 4);
        TestGame.Build(TowerType.Red, 4, 4);
        Assert.Equal("Red1", TestGame.TowerAt(4, 4).name);
        Assert.Null(TestGame.TowerAt(3, 4));
        Assert.Null(TestGame.TowerAt(5, 4));
        Assert.Single(BuildManager.instance.towerList);
        Assert.Equal(1, GameObject.Find("Grid/Tower").transform.childCount);
    }

    /// <summary>
    /// A CommonTower takes the name of an adjacent pair, here turning two Yellow0 into Yellow1 at
    /// its own cell. At 8,8, with no pair next to it, it is used up and nothing is placed.
    /// </summary>
    [Fact]
    public void G6_CommonTowerJoinsAGroupOrIsLost()
    {
        TestGame.Start();
        TestGame.EnterGame();
        TestGame.Place("Yellow0@3,4", "Yellow0@5,4");
        TestGame.Build(TowerType.CommonTower, 4, 4);
        Assert.Equal("Yellow1", TestGame.TowerAt(4, 4).name);
        TestGame.Build(TowerType.CommonTower, 8, 8);
        Assert.Null(TestGame.TowerAt(8, 8));
        Assert.Single(BuildManager.instance.towerList);
    }

    /// <summary>
    /// Bombing 1,9 removes the Red0 and frees the cell. A Yellow on 0,8, refused in G4 while 1,9
    /// was taken, now builds.
    /// </summary>
    [Fact]
    public void G7_BombRemovesATowerAndOpensItsCell()
    {
        TestGame.Start();
        TestGame.EnterGame();
        TestGame.Build(TowerType.Red, 1, 9);
        TestGame.Build(TowerType.Bomb, 1, 9);
        Assert.Null(TestGame.TowerAt(1, 9));
        TestGame.Build(TowerType.Yellow, 0, 8);
        Assert.Equal("Yellow0", TestGame.TowerAt(0, 8).name);
    }

    /// <summary>
    /// At wave 1 each kill scores 1 (see RuleTests). A bomb on the enemy's cell must therefore
    /// raise the score to exactly the number of enemies standing on that cell.
    /// </summary>
    [Fact]
    public void G7_BombKillsTheEnemiesOnACell()
    {
        TestGame.Start();
        TestGame.EnterGame();
        GameObject enemy = TestGame.StartWave(1);
        TestGame.Run("wait 1.5");
        CellInfo cell = TestGame.CellOf(enemy);
        int onCell = cell.enemyList.Count;
        TestGame.Build(TowerType.Bomb, cell.x, cell.y);
        Assert.False(enemy);
        Assert.Equal(onCell.ToString(), TestGame.Text("Canvas/ScoreText"));
    }

    /// <summary>
    /// The first change press parks the current type in the store slot and draws a new current
    /// type. The second press swaps them, so Red is current again and the drawn type is stored.
    /// </summary>
    [Fact]
    public void G8_ChangeStoresThenSwapsTheTowerType()
    {
        TestGame.Start();
        TestGame.EnterGame();
        BuildManager.instance.currTowerType = TowerType.Red;
        TestGame.Run("click Canvas/TowerChangeButton");
        Assert.Equal(TowerType.Red, BuildManager.instance.changeTowerType);
        Assert.Equal("RedBase0", TestGame.SpriteName("Canvas/TowerStore/TowerStoreBaseImage"));
        TowerType drawn = BuildManager.instance.currTowerType;
        TestGame.Run("click Canvas/TowerChangeButton");
        Assert.Equal(TowerType.Red, BuildManager.instance.currTowerType);
        Assert.Equal(drawn, BuildManager.instance.changeTowerType);
    }

    /// <summary>
    /// A Build on a taken cell brings up that tower's panel. Red1 shows rank 2, one above its
    /// name's digit, damage 80 and range 17, and the attack-range marker moves onto the tower.
    /// </summary>
    [Fact]
    public void G9_ATapOnATowerShowsItsInformation()
    {
        TestGame.Start();
        TestGame.EnterGame();
        TestGame.Place("Red1@4,4");
        TestGame.Build(TowerType.Yellow, 4, 4);
        Assert.Equal("2", TestGame.Text("Canvas/TowerInfomation/TowerRankText"));
        Assert.Equal("80", TestGame.Text("Canvas/TowerInfomation/TowerDamageText"));
        Assert.Equal("17", TestGame.Text("Canvas/TowerInfomation/TowerAttackRangeText"));
        Assert.Equal("RedTowerName", TestGame.SpriteName("Canvas/TowerNameImage"));
        Assert.Equal(TestGame.TowerAt(4, 4).transform.position, GameObject.Find("Grid/Range/AttackRange").transform.position);
    }

    /// <summary>
    /// A Yellow2 beside the start must kill at least three wave-1 enemies, and the score text must
    /// match LevelManager.Score.
    /// </summary>
    [Fact]
    public void G10_ATowerKillsEnemiesForScore()
    {
        TestGame.Start();
        TestGame.EnterGame();
        TestGame.Place("Yellow2@1,8");
        TestGame.Run("click Canvas/NextWaveButton", "wait 9");
        Assert.True(int.Parse(TestGame.Text("Canvas/ScoreText")) >= 3);
        Assert.Equal(int.Parse(TestGame.Text("Canvas/ScoreText")), LevelManager.instance.Score);

        // with the first enemy in range gone, the tower shoots the next one, not the one after it
        TestGame.Start();
        TestGame.EnterGame();
        TestGame.StartWave(1);
        while (LevelManager.instance.enemyList.Count < 3)
        {
            Engine.Frame();
        }
        // The first three enemies, in spawn order, are taken while all three are alive.
        Combat[] enemies = LevelManager.instance.enemyList.ConvertAll(e => e.GetComponent<Combat>()).ToArray();
        TestGame.Place("Yellow0@1,8");
        TestGame.Run("wait 0.1");
        // Enemy 0 dies after the tower has had 0.1 s with all three in play. With
        // CurrAttackDeltaTime set to 1 and a 0.3 s run, enemy 1 must lose health and enemy 2 must
        // stay whole.
        enemies[0].Die(BuildManager.instance.gameObject);
        TestGame.TowerAt(1, 8).GetComponent<Combat>().CurrAttackDeltaTime = 1f;
        TestGame.Run("wait 0.3");
        Assert.True(enemies[1].Health < enemies[1].OrigiHealth);
        Assert.Equal(enemies[2].OrigiHealth, enemies[2].Health);
    }

    /// <summary>
    /// FastButton cycles the speed 1, 2, 3 and back to 1, with the NormalSpeed and FastestSpeed
    /// sprites at the two ends. Pausing and continuing must bring back the speed in force, here 2,
    /// not reset it to 1.
    /// </summary>
    [Fact]
    public void G11_SpeedButtonCyclesOneTwoThree()
    {
        TestGame.Start();
        TestGame.EnterGame();
        Assert.Equal("NormalSpeed", TestGame.SpriteName("Canvas/FastButton"));
        TestGame.Run("click Canvas/FastButton");
        Assert.Equal(2f, Time.timeScale);
        TestGame.Run("click Canvas/PauseButton", "wait 0.6", "click Canvas/PausePanel/ContinueButton", "wait 0.6");
        Assert.Equal(2f, Time.timeScale);
        TestGame.Run("click Canvas/FastButton");
        Assert.Equal(3f, Time.timeScale);
        Assert.Equal("FastestSpeed", TestGame.SpriteName("Canvas/FastButton"));
        TestGame.Run("click Canvas/FastButton");
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void G12_PauseContinueSoundAndRestart()
    {
        TestGame.Start();
        TestGame.EnterGame();
        TestGame.Build(TowerType.Red, 4, 4);
        TestGame.Place("Yellow2@1,8");
        LevelManager.instance.Health = 5;
        TestGame.Run("click Canvas/NextWaveButton", "click Canvas/FastButton", "wait 3", "click Canvas/PauseButton", "wait 0.6");
        Assert.Equal(0f, Time.timeScale);
        // Once the 0.6 s has run, the open pause panel sits at local y 450.
        Assert.Equal(450f, GameObject.Find("Canvas/PausePanel").transform.localPosition.y);
        TestGame.Run("click Canvas/PausePanel/ContinueButton", "wait 0.6");
        Assert.Equal(2f, Time.timeScale);
        Assert.False(GameObject.Find("Canvas/PausePanel"));

        // Escape opens the same pause panel as the button. The three toggles then turn dark, and
        // with sound off the build after the restart must play no TowerBuildSound.
        TestGame.Run("wait 3", "key Escape", "wait 0.6", "click Canvas/PausePanel/SoundButton", "click Canvas/PausePanel/MusicButton", "click Canvas/PausePanel/ShakeButton");
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("soundDark", TestGame.SpriteName("Canvas/PausePanel/SoundButton"));
        Assert.False(TestGame.Playing("TowerBuildSound"));
        Assert.Equal("musicDark", TestGame.SpriteName("Canvas/PausePanel/MusicButton"));
        Assert.Equal("shakeDark", TestGame.SpriteName("Canvas/PausePanel/ShakeButton"));
        // Score and countdown are checked to have moved first, so that the restart below visibly
        // resets them.
        Assert.NotEqual("0", TestGame.Text("Canvas/ScoreText"));
        Assert.NotEqual("30", TestGame.Text("Canvas/WaveCountDownText"));
        // Restart must give a fresh board: no towers or enemies, health back to 20 from the 5 set
        // above, wave 0, countdown 30, score 0, speed 1. Building must still work afterwards.
        TestGame.Run("click Canvas/PausePanel/RestartButton", "wait 0.6");
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(TestGame.TowerAt(4, 4));
        Assert.Null(TestGame.TowerAt(1, 8));
        Assert.Empty(LevelManager.instance.enemyList);
        Assert.Equal("20", TestGame.Text("Canvas/HealthText"));
        Assert.Equal("0", TestGame.Text("Canvas/WaveText"));
        Assert.Equal("30", TestGame.Text("Canvas/WaveCountDownText"));
        Assert.Equal("0", TestGame.Text("Canvas/ScoreText"));
        Assert.Equal("NormalSpeed", TestGame.SpriteName("Canvas/FastButton"));
        Assert.Equal(0, LevelManager.instance.Wave);
        TestGame.Build(TowerType.Red, 5, 5);
        Assert.Equal("Red0", TestGame.TowerAt(5, 5).name);
        Assert.False(TestGame.Playing("TowerBuildSound"));
    }

    /// <summary>
    /// With health 1 at wave 3, the killed enemy scores 3. The next enemy to reach the end takes
    /// health to 0, which stops time and shows the game-over window with that score. Its restart
    /// button refills health to 20 and clears the score.
    /// </summary>
    [Fact]
    public void G13_NoHealthEndsTheGameUnsaved()
    {
        TestGame.Start();
        TestGame.EnterGame();
        LevelManager.instance.Health = 1;
        TestGame.StartWave(3).GetComponent<Combat>().Die(BuildManager.instance.gameObject);
        TestGame.Run("click Canvas/FastButton", "click Canvas/FastButton", "wait 5");
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("3", TestGame.Text("Canvas/GameOverWindow/Score"));
        TestGame.Run("click Canvas/GameOverWindow/RestarButton", "wait 0.1");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(GameObject.Find("Canvas/GameOverWindow"));
        Assert.Equal(20, LevelManager.instance.Health);
        Assert.Equal("0", TestGame.Text("Canvas/ScoreText"));

        LevelManager.instance.Health = 1;
        TestGame.StartWave(3);
        // After a second loss, quitting must leave Wave 0 in the save, so a lost game is not kept
        // to resume.
        TestGame.Run("click Canvas/FastButton", "click Canvas/FastButton", "wait 5", "quit");
        Assert.Contains("<Wave>0</Wave>", TestGame.Save);
        TestGame.Run("click Canvas/GameOverWindow/MenuButton");
        Assert.NotNull(GameObject.Find("Canvas/StartButton"));
    }

    [Fact]
    public void G14_MenuSavesTheGameAndContinueBringsItBack()
    {
        TestGame.Start();
        TestGame.EnterGame();
        TestGame.Build(TowerType.Red, 4, 4);
        BuildManager.instance.currTowerType = TowerType.Blue;
        // Wave 1 health is 110, so taking off 50 gives the 60 searched for after Continue. This
        // shows an enemy's health survives the save.
        TestGame.StartWave(1).GetComponent<Combat>().TakeDamage(BuildManager.instance.gameObject, 50);
        TestGame.Run("wait 1", "click Canvas/PauseButton", "wait 0.6");
        int enemies = LevelManager.instance.enemyList.Count;
        // Visiting Help and coming Back in the menu must not disturb the game saved by the pause
        // menu.
        TestGame.Run("click Canvas/PausePanel/MenuButton", "wait 0.1", "click Canvas/HelpButton", "click Canvas/BackButton");
        Assert.NotNull(GameObject.Find("Canvas/StartButton"));
        Assert.Contains("<Wave>1</Wave>", TestGame.Save);

        // Start with a saved game opens the RestartWindow with time stopped. Continue brings back
        // the wave, the selected type, the towers and the enemies.
        TestGame.Run("click Canvas/StartButton", "wait 1");
        Assert.Equal(0f, Time.timeScale);
        TestGame.Run("click Canvas/RestartWindow/Continue", "wait 0.1");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(GameObject.Find("Canvas/RestartWindow"));
        Assert.Equal("1", TestGame.Text("Canvas/WaveText"));
        Assert.Equal(TowerType.Blue, BuildManager.instance.currTowerType);
        Assert.Equal("Red0", TestGame.TowerAt(4, 4).name);
        Assert.Equal(enemies + 1, LevelManager.instance.enemyList.Count);
        Assert.Contains(LevelManager.instance.enemyList, e => e.GetComponent<Combat>().Health == 60);

        // a restart stops the rest of the resumed wave
        TestGame.Run("click Canvas/PauseButton", "wait 0.6", "click Canvas/PausePanel/RestartButton", "wait 2");
        Assert.Empty(LevelManager.instance.enemyList);
    }

    [Fact]
    public void G14_QuitSavesTheGameAndRestartStartsFresh()
    {
        TestGame.Start();
        TestGame.EnterGame();
        TestGame.Build(TowerType.Red, 4, 4);
        BuildManager.instance.currTowerType = TowerType.Blue;
        TestGame.StartWave(1);
        TestGame.Run("quit");
        string save = TestGame.Save;
        Assert.Contains("<Wave>1</Wave>", save);
        Assert.Contains("<SelectionTower>Blue</SelectionTower>", save);
        Assert.Contains("Name=\"Red0\" Pos=\"44\"", save);
        // Each of the wave's 10 enemies is saved either as spawned (Enemy entries) or as still to
        // come (CreateEnemy entries), so the two kinds add up to 10 whatever the split.
        Assert.Equal(10, Regex.Matches(save, "<Enemy\\d|<CreateEnemy\\d").Count);

        // Engine.Reset followed by Program.Boot starts the program over on the same save. There,
        // Restart discards the saved game and begins again at wave 0.
        Engine.Reset();
        Program.Boot();
        TestGame.Run("click Canvas/StartButton", "wait 1", "click Canvas/RestartWindow/Restart", "wait 0.1");
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0, LevelManager.instance.Wave);
        Assert.Null(TestGame.TowerAt(4, 4));
        Assert.Empty(LevelManager.instance.enemyList);
        TestGame.Run("quit");
        Assert.Contains("<Wave>0</Wave>", TestGame.Save);
    }
}

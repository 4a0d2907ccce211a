/*
 * Pins the rules the game logic rests on, mostly below the UI: enemy value and type per wave, path
 * finding around blocked cells, building while enemies walk, tower merges, kill scores, health
 * bounds, slows, save round trips and the message dispatcher. Pathfinder points are world
 * positions 6.25 units a cell, so column 5 is x 31.25 and row 4 is y 25. The start 0, 56.25 is
 * therefore cell 0,9 and the end 56.25, 0 is cell 9,0.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the jobs rest on.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// A plain object that receives and sends through the dispatcher; count records its handler
    /// calls.
    /// </summary>
    private class Probe : IMsgReceiver, IMsgSender
    {
        public int count;
    }

    /// <summary>
    /// A MonoBehaviour receiver, so the object holding it can be destroyed.
    /// </summary>
    private class ProbeBehaviour : MonoBehaviour, IMsgReceiver
    {
        public int count;
    }

    /// <summary>
    /// The value rises with the wave, 110 at 1 and 137 at 25, and stops rising by wave 150: wave
    /// 250 gives the same 632.
    /// </summary>
    [Fact]
    public void EnemyValueScalesByWave()
    {
        Assert.Equal(110, XmlOperation.GetEnemyValueData(EnemyType.Normal, 1));
        Assert.Equal(137, XmlOperation.GetEnemyValueData(EnemyType.Normal, 25));
        Assert.Equal(632, XmlOperation.GetEnemyValueData(EnemyType.Normal, 150));
        Assert.Equal(632, XmlOperation.GetEnemyValueData(EnemyType.Normal, 250));
    }

    /// <summary>
    /// Waves 3, 6 and 10 spawn Speed, FissionBig and Boss. Each has health equal to its type's
    /// value times the wave number.
    /// </summary>
    [Fact]
    public void WavesSpawnTheirTypeByWaveNumberModTen()
    {
        Dictionary<int, EnemyType> table = new Dictionary<int, EnemyType> { { 3, EnemyType.Speed }, { 6, EnemyType.FissionBig }, { 10, EnemyType.Boss } };
        foreach (KeyValuePair<int, EnemyType> wave in table)
        {
            TestGame.Start();
            TestGame.EnterGame();
            GameObject enemy = TestGame.StartWave(wave.Key);
            Assert.Equal(wave.Value.ToString(), enemy.name);
            Assert.Equal(XmlOperation.GetEnemyValueData(wave.Value, wave.Key) * wave.Key, enemy.GetComponent<Combat>().Health);
        }
    }

    [Fact]
    public void PathGoesAroundBlockedCellsAndIsEmptyWhenWalledOff()
    {
        TestGame.Start();
        TestGame.EnterGame();
        Pathfinder2D finder = Pathfinder2D.Instance;
        Vector3 start = new Vector3(0f, 56.25f, 0f);
        Vector3 end = new Vector3(56.25f, 0f, 0f);
        Assert.Equal(20, finder.FindPath(start, end).Count);
        // Blocking column 5 in rows 1 to 9 leaves row 0 as the only crossing. A path that drops to
        // row 0 first is still a shortest one, so the detour keeps 20 points and crosses column 5
        // only at 31.25, 0.
        for (int y = 1; y < 10; y++)
        {
            finder.DynamicFindClosestNodes(5, y, false);
        }
        List<Vector3> around = finder.FindPath(start, end);
        Assert.Equal(20, around.Count);
        Assert.Contains(new Vector3(31.25f, 0f, 0f), around);
        Assert.DoesNotContain(around, p => p.x == 31.25f && p.y > 0f);
        Assert.Equal(end, around[around.Count - 1]);
        // Blocking 5,0 closes the last crossing, so FindPath returns an empty list.
        finder.DynamicFindClosestNodes(5, 0, false);
        Assert.Empty(finder.FindPath(start, end));
        // Reopening 5,4 makes it the only crossing, so the path must pass 31.25, 25.
        finder.DynamicFindClosestNodes(5, 4, true);
        Assert.Contains(new Vector3(31.25f, 25f, 0f), finder.FindPath(start, end));
        // After DynamicRedoMapEdit the path must no longer pass through 5,4.
        finder.DynamicRedoMapEdit();
        Assert.DoesNotContain(new Vector3(31.25f, 25f, 0f), finder.FindPath(start, end));
    }

    [Fact]
    public void BuildingWithEnemiesOnTheBoardWaitsForTheirNewPaths()
    {
        TestGame.Start();
        TestGame.EnterGame();
        TestGame.Run("click Canvas/NextWaveButton");
        while (LevelManager.instance.ecList.Count == 0)
        {
            Engine.Frame();
        }
        // the tap falls in the frame before the next enemy spawns, while the build waits for the paths
        TestGame.Run("wait 0.7");
        // A build goes through while an enemy is walking.
        TestGame.Build(TowerType.Red, 5, 5);
        Assert.Equal("Red0", TestGame.TowerAt(5, 5).name);
        // Cells 9,1 and 8,0 are the two neighbours of the end cell 9,0. Once 9,1 holds a Yellow, a
        // Green on 8,0 would wall the end in, so it is refused and a path still exists.
        TestGame.Build(TowerType.Yellow, 9, 1);
        TestGame.Build(TowerType.Green, 8, 0);
        Assert.Null(TestGame.TowerAt(8, 0));
        Assert.NotEmpty(Pathfinder2D.Instance.FindPath(new Vector3(0f, 56.25f, 0f), new Vector3(56.25f, 0f, 0f)));
        TestGame.Run("click Canvas/FastButton", "click Canvas/FastButton", "wait 8");
        Assert.True(LevelManager.instance.enemyList.Count < 10);
        // Each of the 10 enemies is still on the board, has cost a health or has scored 1 point.
        // Gone = (20 - health) + score; with 3 left, 4 through and 3 killed, 7 = 4 + 3.
        Assert.Equal(10 - LevelManager.instance.enemyList.Count, 20 - LevelManager.instance.Health + LevelManager.instance.Score);

        // an enemy that splits while the build waits leaves the paths unreported: the build gives up and frees its cell
        TestGame.Start();
        TestGame.EnterGame();
        GameObject big = TestGame.StartWave(6);
        // Column 5 is walled except rows 2 and 7, and the tap then claims 5,2, leaving 5,7 as the
        // only crossing.
        for (int y = 0; y < 10; y++)
        {
            Pathfinder2D.Instance.DynamicFindClosestNodes(5, y, y == 2 || y == 7);
        }
        BuildManager.instance.currTowerType = TowerType.Yellow;
        TestGame.Run("tap " + TestGame.At(5, 2));
        big.GetComponent<Combat>().Die(BuildManager.instance.gameObject);
        TestGame.Run("wait 4");
        // No tower stands on 5,2. Closing 5,7 must still leave a path, which can only cross at
        // 5,2, so the cell was freed.
        Assert.Null(TestGame.TowerAt(5, 2));
        Pathfinder2D.Instance.DynamicFindClosestNodes(5, 7, false);
        Assert.NotEmpty(Pathfinder2D.Instance.FindPath(new Vector3(0f, 56.25f, 0f), new Vector3(56.25f, 0f, 0f)));
    }

    [Fact]
    public void MergesTakeSameNamesChainAndTheCommonTowersBestGroup()
    {
        TestGame.Start();
        TestGame.EnterGame();
        TestGame.Place("Red0@3,4", "Yellow0@5,4",
            "Red0@3,7", "Red0@5,7", "Red1@4,8", "Red1@4,6",
            "Red0@0,1", "Red0@2,1", "Red0@1,0", "Red0@1,2",
            "Red5@7,1", "Red5@7,3",
            "Yellow0@7,5", "Yellow0@7,6", "Blue1@9,6", "Blue1@9,7");
        // The new Red has one Red0 and one Yellow0 beside it and no pair, so it stays Red0.
        TestGame.Build(TowerType.Red, 4, 4);
        Assert.Equal("Red0", TestGame.TowerAt(4, 4).name);
        Assert.Equal("Red0", TestGame.TowerAt(3, 4).name);

        // Red0 at 3,7 and 5,7 merge with the new Red into Red1 at 4,7. That Red1 then joins the
        // Red1s at 4,6 and 4,8 into Red2.
        TestGame.Build(TowerType.Red, 4, 7);
        Assert.Equal("Red2", TestGame.TowerAt(4, 7).name);
        Assert.Null(TestGame.TowerAt(4, 8));

        // Four Red0 around 1,1 give Red1 with a 0.2 buff. Red1 deals 80 (see G9), and 80 × 1.2 =
        // 96.
        TestGame.Build(TowerType.Red, 1, 1);
        TowerControl merged = TestGame.TowerAt(1, 1).GetComponent<TowerControl>();
        Assert.Equal("Red1", merged.name);
        Assert.Equal(0.2f, merged.BuffPercent, 3);
        Assert.Equal(96, merged.realDamage);

        // A CommonTower between two Red5 is used up and both Red5 stay, so Red5 does not merge
        // further.
        TestGame.Build(TowerType.CommonTower, 7, 2);
        Assert.Null(TestGame.TowerAt(7, 2));
        Assert.Equal("Red5", TestGame.TowerAt(7, 1).name);

        // The CommonTower is beside both the Yellow0 pair and the Blue1 pair. It takes the
        // higher-ranked Blue1 pair into Blue2 and leaves the Yellow0 alone.
        TestGame.Build(TowerType.CommonTower, 8, 6);
        Assert.Equal("Blue2", TestGame.TowerAt(8, 6).name);
        Assert.Equal("Yellow0", TestGame.TowerAt(7, 6).name);

        TestGame.Place("Red4@2,9", "Red4@3,9", "Red5@5,9", "Red5@6,9");
        // With Red4s on one side and Red5s on the other, the CommonTower turns the Red4 pair into
        // Red5 and the Red5 pair stays.
        TestGame.Build(TowerType.CommonTower, 4, 9);
        Assert.Equal("Red5", TestGame.TowerAt(4, 9).name);
        Assert.Equal("Red5", TestGame.TowerAt(5, 9).name);
        Assert.Equal("Red5", TestGame.TowerAt(6, 9).name);
    }

    /// <summary>
    /// The wave-10 boss dies for 100 points, ten times the wave. The wave-6 FissionBig scores 6 and
    /// is replaced by two FissionSmall, so the list grows by one.
    /// </summary>
    [Fact]
    public void KillsScoreTheWaveBossTenfoldAndFissionSplits()
    {
        TestGame.Start();
        TestGame.EnterGame();
        TestGame.StartWave(10).GetComponent<Combat>().Die(BuildManager.instance.gameObject);
        Assert.Equal(100, LevelManager.instance.Score);

        TestGame.Start();
        TestGame.EnterGame();
        GameObject big = TestGame.StartWave(6);
        int before = LevelManager.instance.enemyList.Count;
        big.GetComponent<Combat>().Die(BuildManager.instance.gameObject);
        Assert.Equal(6, LevelManager.instance.Score);
        Assert.Equal(before + 1, LevelManager.instance.enemyList.Count);
        Assert.Equal(2, LevelManager.instance.enemyList.FindAll(e => e.name == "FissionSmall").Count);
    }

    [Fact]
    public void CombatHealthStaysInBoundsAndDiesOnce()
    {
        TestGame.Start();
        TestGame.EnterGame();
        GameObject enemy = TestGame.StartWave(1);
        Combat combat = enemy.GetComponent<Combat>();
        GameObject tower = BuildManager.instance.gameObject;
        // Wave 1 health is 110: 109 damage leaves 1, and 10 more stops at 0 rather than -9. After
        // a further hit the score is exactly 1 and the enemy is out of the list, so the death
        // counts once.
        combat.TakeDamage(tower, 109);
        Assert.Equal(1, combat.Health);
        Assert.Equal(0, LevelManager.instance.Score);
        combat.TakeDamage(tower, 10);
        Assert.Equal(0, combat.Health);
        combat.TakeDamage(tower, 10);
        Assert.Equal(1, LevelManager.instance.Score);
        Assert.DoesNotContain(enemy, LevelManager.instance.enemyList);

        TestGame.Start();
        TestGame.EnterGame();
        TestGame.StartWave(10);
        Combat bossCombat = LevelManager.instance.enemyList.Find(e => e.name == "Boss").GetComponent<Combat>();
        for (int i = 0; i < 200; i++)
        {
            bossCombat.TakeDamage(BuildManager.instance.gameObject, 1);
        }
        // 200 one-point hits must take off between 170 and 199, so some hits on the boss are not
        // taken in full.
        Assert.InRange(bossCombat.OrigiHealth - bossCombat.Health, 170, 199);
    }

    [Fact]
    public void RedGreenAndBlueTowersHurtTheEnemiesInRange()
    {
        // Each tower beside the start must, within 4 s of wave 1, have scored or left an enemy
        // below full health. The tower string labels a failure.
        foreach (string tower in new[] { "Red2@1,8", "Green2@1,8", "Blue2@1,8" })
        {
            TestGame.Start();
            TestGame.EnterGame();
            TestGame.Place(tower);
            TestGame.Run("click Canvas/NextWaveButton", "wait 4");
            Assert.True(LevelManager.instance.Score > 0 || LevelManager.instance.enemyList.Exists(e => e.GetComponent<Combat>().Health < e.GetComponent<Combat>().OrigiHealth), tower);
        }
    }

    /// <summary>
    /// Unslowed, this enemy moves at 5; the Blue0 field brings it to 3.75, a quarter slower. A 0.5
    /// slow from another caster gives 2.5, half of 5, so only the stronger slow counts. Removing
    /// that slow returns 3.75, and bombing the Blue0 restores 5 and removes the BlueHit effect.
    /// </summary>
    [Fact]
    public void BlueFieldSlowsAndReleasesEnemiesAndTheStrongestSlowWins()
    {
        TestGame.Start();
        TestGame.EnterGame();
        TestGame.Place("Blue0@1,8");
        GameObject enemy = TestGame.StartWave(1);
        EnemyControl control = enemy.GetComponent<EnemyControl>();
        Combat combat = enemy.GetComponent<Combat>();
        Assert.Equal(3.75f, control.realMoveSpeed);
        Assert.NotNull(enemy.transform.Find("BlueHit"));

        GameObject caster = new GameObject("Caster");
        combat.AddSlowlyDebuff(new SlowlyDebuffInfo(15, 0.5f, "Other", caster));
        TestGame.Run("wait 0.1");
        Assert.Equal(2.5f, control.realMoveSpeed);
        combat.RemoveSlowlyDebuff(caster);
        TestGame.Run("wait 0.1");
        Assert.Equal(3.75f, control.realMoveSpeed);

        TestGame.Build(TowerType.Bomb, 1, 8);
        Assert.Equal(5f, control.realMoveSpeed);
        Assert.Null(enemy.transform.Find("BlueHit"));
    }

    [Fact]
    public void SavedGameRoundTripsAndStaysInTheFileOnLoad()
    {
        TestGame.Start();
        // Saving twice must leave one tower, one enemy and one to-come entry, not two.
        for (int i = 0; i < 2; i++)
        {
            XmlOperation.SaveXml(new XmlInfomation(4, 12.5f, 30, 17, "Red", "Blue"),
                new List<XmlTowerData> { new XmlTowerData("Red2", 45, 0.1f) },
                new List<XmlEnemyData> { new XmlEnemyData("Speed", 10.5f, 56.25f, 40, 4) },
                new List<EnemyType> { EnemyType.Boss });
        }
        XmlOperation.StartLoad();
        XmlInfomation info;
        List<XmlTowerData> towers;
        List<XmlEnemyData> enemies;
        List<EnemyType> toCome;
        XmlOperation.LoadXML(out info, out towers, out enemies, out toCome);
        Assert.Equal(4, info.wave);
        Assert.Equal(12.5f, info.waveCountDown);
        Assert.Equal("Blue", info.selectionTower);
        Assert.Equal(0.1f, towers[0].buff);
        Assert.Equal(45, towers[0].pos);
        Assert.Equal(40, enemies[0].health);
        Assert.Equal(10.5f, enemies[0].vecX);
        Assert.Equal(new[] { EnemyType.Boss }, toCome);
        Assert.Contains("<Wave>4</Wave>", TestGame.Save);

        // Loading leaves the saved game in the file, so a second load reads the same single
        // entries.
        XmlOperation.StartLoad();
        XmlOperation.LoadXML(out info, out towers, out enemies, out toCome);
        Assert.Equal(4, info.wave);
        Assert.Single(towers);
        Assert.Single(enemies);
        Assert.Single(toCome);
    }

    [Fact]
    public void MessageBusCallsTheHandlersOfTheMomentAndDropsDestroyedReceivers()
    {
        Engine.Reset();
        Probe first = new Probe();
        Probe second = new Probe();
        // first's handler registers second and unregisters first during the dispatch. second must
        // not run in that same send; the next send reaches second alone, which adds the argument
        // 5.
        QMsgDispatcher.RegisterGlobalMsg(first, MsgName.ReplenishTowerSound, p =>
        {
            first.count++;
            QMsgDispatcher.RegisterGlobalMsg(second, MsgName.ReplenishTowerSound, q => second.count += (int)q[0]);
            QMsgDispatcher.UnRegisterGlobalMsg(first, MsgName.ReplenishTowerSound);
        });
        QMsgDispatcher.SendGlobalMsg(first, MsgName.ReplenishTowerSound, 5);
        Assert.Equal(1, first.count);
        Assert.Equal(0, second.count);
        QMsgDispatcher.SendGlobalMsg(first, MsgName.ReplenishTowerSound, 5);
        Assert.Equal(1, first.count);
        Assert.Equal(5, second.count);

        ProbeBehaviour behaviour = new GameObject("Probe").AddComponent<ProbeBehaviour>();
        QMsgDispatcher.RegisterGlobalMsg(behaviour, MsgName.ReplenishTowerSound, p => behaviour.count++);
        // After the frame, the handler of the destroyed MonoBehaviour must not be called. Once
        // UnRegisterAllGlobalMsg(second) has run, the send calls neither handler, so both counts
        // stay.
        Object.Destroy(behaviour.gameObject);
        Engine.Frame();
        QMsgDispatcher.UnRegisterAllGlobalMsg(second);
        QMsgDispatcher.SendGlobalMsg(first, MsgName.ReplenishTowerSound, 5);
        Assert.Equal(0, behaviour.count);
        Assert.Equal(5, second.count);
    }
}

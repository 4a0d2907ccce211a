/*
 * Runs single game parts on bare GameObjects: the loading scene, the per-character text spacing
 * mesh effect, the bobbing cell effect, the green laser's trigger list, the save reset and the
 * desktop SDK branches. O2 to O4 start from Engine.Reset rather than a full boot, so only the
 * objects those tests build exist.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// O1-O6: parts that the scene files would place, each run directly.
/// </summary>
public class PartTests
{
    [Fact]
    public void O1_LoadingSceneOpensTheGame()
    {
        TestGame.Start();
        new GameObject("Loading").AddComponent<LoadingScene>();
        TestGame.Run("wait 0.1");
        Assert.NotNull(GameObject.Find("LevelManager"));
    }

    [Fact]
    public void O2_TextSpacingShiftsEachCharacterAfterALinesFirst()
    {
        Engine.Reset();
        GameObject label = new GameObject("Label");
        label.AddComponent<Text>().text = "ab\ncd";
        TextSpacing spacing = label.AddComponent<TextSpacing>();
        spacing._textSpacing = 2f;
        VertexHelper vh = new VertexHelper();
        // Five quads stand for the five characters of "ab\ncd", the line break included. Corner k
        // of quad i sits at x = 10i + k.
        for (int i = 0; i < 5; i++)
        {
            UIVertex[] quad = new UIVertex[4];
            for (int k = 0; k < 4; k++)
            {
                quad[k].position = new Vector3(i * 10f + k, 0f, 0f);
            }
            vh.AddUIVertexQuad(quad);
        }
        spacing.ModifyMesh(vh);
        // The shift is spacing times the character's index within its line: a 0, b 2, the break 4,
        // then c 0 and d 2 as the next line starts. Vertex 6, for example, is quad 1, corner 2, so
        // x = 10 + 2 + 2 = 14.
        float[] shift = { 0f, 2f, 4f, 0f, 2f };
        for (int i = 0; i < 20; i++)
        {
            UIVertex vertex = new UIVertex();
            vh.PopulateUIVertex(ref vertex, i);
            Assert.Equal(i / 4 * 10f + i % 4 + shift[i / 4], vertex.position.x);
        }
    }

    /// <summary>
    /// Run keeps the renderer shown and disables the collider. With timeScale at 0 the cell must
    /// still rise to between 0.04 and 0.08 in 0.5 s, so the bob does not stop with game time. Stop
    /// puts y back to 0, hides the renderer, enables the collider and clears running.
    /// </summary>
    [Fact]
    public void O3_EffectBobsWhileRunningAndHidesWhenStopped()
    {
        Engine.Reset();
        GameObject cell = new GameObject("Effect");
        Renderer cube = cell.AddComponent<SpriteRenderer>();
        Collider box = cell.AddComponent<BoxCollider>();
        Effect effect = cell.AddComponent<Effect>();
        effect.Run();
        Time.timeScale = 0f;
        TestGame.Run("wait 0.5");
        Assert.True(cube.enabled);
        Assert.False(box.enabled);
        Assert.InRange(cell.transform.localPosition.y, 0.04f, 0.08f);
        effect.Stop();
        Assert.Equal(0f, cell.transform.localPosition.y);
        Assert.False(cube.enabled);
        Assert.True(box.enabled);
        Assert.False(effect.running);
    }

    /// <summary>
    /// Only the object tagged Enemy enters triggerList; the untagged Cell collider stays out. After
    /// the laser is deactivated, the list is empty on reactivation and refills on the next frame.
    /// Moving the enemy 50 units away removes it.
    /// </summary>
    [Fact]
    public void O4_GreenLaserColliderHoldsEnemiesInsideIt()
    {
        Engine.Reset();
        GameObject laser = new GameObject("Laser");
        laser.AddComponent<BoxCollider>().isTrigger = true;
        GreenLaserCollider holder = laser.AddComponent<GreenLaserCollider>();
        GameObject enemy = new GameObject("Normal");
        enemy.tag = "Enemy";
        enemy.AddComponent<SphereCollider>().isTrigger = true;
        new GameObject("Cell").AddComponent<BoxCollider>().isTrigger = true;
        Engine.Frame();
        Assert.Equal(new[] { enemy }, holder.triggerList);
        laser.SetActive(false);
        Engine.Frame();
        laser.SetActive(true);
        Assert.Empty(holder.triggerList);
        Engine.Frame();
        Assert.Single(holder.triggerList);
        enemy.transform.position = new Vector3(50f, 0f, 0f);
        Engine.Frame();
        Assert.Empty(holder.triggerList);
    }

    /// <summary>
    /// RestoreXml wipes the game part of the save: the wave, the stored tower, the towers and both
    /// enemy lists. It keeps the settings, so UnMusic stays True and FirstGame stays False.
    /// </summary>
    [Fact]
    public void O5_RestoreXmlClearsTheGameAndKeepsSettings()
    {
        TestGame.Start(false, "UnMusic");
        XmlOperation.SaveXml(new XmlInfomation(3, 12f, 40, 15, "Red", "Blue"),
            new System.Collections.Generic.List<XmlTowerData> { new XmlTowerData("Red1", 44, 0f) },
            new System.Collections.Generic.List<XmlEnemyData> { new XmlEnemyData("Speed", 1f, 2f, 30, 3) },
            new System.Collections.Generic.List<EnemyType> { EnemyType.Speed });
        Assert.Contains("<Wave>3</Wave>", TestGame.Save);
        XmlOperation.RestoreXml();
        string save = TestGame.Save;
        Assert.Contains("<Wave>0</Wave>", save);
        Assert.Contains("<StoreTower>Null</StoreTower>", save);
        Assert.DoesNotContain("Red1", save);
        Assert.DoesNotContain("<Enemy0", save);
        Assert.DoesNotContain("<CreateEnemy0", save);
        Assert.Contains("<UnMusic>True</UnMusic>", save);
        Assert.Contains("<FirstGame>False</FirstGame>", save);
    }

    /// <summary>
    /// Off-device, Purchase leaves ads not removed and HasNativeAd is true. ShowVideoAd stores the
    /// time in PlayerPrefs as total hours of DateTime.Now.Ticks.
    /// </summary>
    [Fact]
    public void O6_SdkCallsTakeTheDesktopBranches()
    {
        TestGame.Start();
        SDKInterface sdk = SDKInterface.Instance();
        sdk.Purchase("com.infinity.defense.removead");
        Assert.False(XmlOperation.IsUnAvert());
        sdk.ShowLeaderboard();
        sdk.ShowBannerAd();
        sdk.ShowNativeAd(1, 1, 0, 0);
        sdk.ExitGameAd();
        Assert.True(sdk.HasNativeAd());
        sdk.ShowVideoAd();
        // hours is read after the call, so the stored value must be at most hours and within 0.01
        // h (36 s) of it.
        double hours = new System.TimeSpan(System.DateTime.Now.Ticks).TotalHours;
        Assert.InRange(double.Parse(PlayerPrefs.GetString("ShowVideoAdTime", "0")), hours - 0.01, hours);
    }
}

using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the program as Main does, on a fresh save file, and drives it by the player's commands.
/// </summary>
public static class TestGame
{
    public static string SavePath
    {
        get { return Path.Combine(Application.persistentDataPath, "SaveData.xml"); }
    }

    public static string Save
    {
        get { return File.ReadAllText(SavePath); }
    }

    /// <summary>
    /// A fresh save (the first game done unless firstGame), each named setting True, then the menu.
    /// </summary>
    public static void Start(bool firstGame = false, params string[] settingsOn)
    {
        Engine.Reset();
        Random.InitState(1);
        string save = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "SaveData.xml"));
        if (!firstGame)
        {
            save = save.Replace("<FirstGame>True", "<FirstGame>False");
        }
        foreach (string setting in settingsOn)
        {
            save = save.Replace("<" + setting + ">False", "<" + setting + ">True");
        }
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(SavePath, save);
        Program.Boot();
    }

    public static void EnterGame()
    {
        Run("click Canvas/StartButton", "wait 1");
    }

    public static void Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            Engine.Execute(command);
        }
    }

    public static string At(int x, int y)
    {
        return (x * 6.25f).ToString(CultureInfo.InvariantCulture) + " " + (y * 6.25f).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Taps cell (x, y) with the given tower type shown, then waits out the cool-down.
    /// </summary>
    public static void Build(TowerType type, int x, int y)
    {
        BuildManager.instance.currTowerType = type;
        Run("tap " + At(x, y), "wait 0.6");
    }

    /// <summary>
    /// Puts towers such as "Red1@4,4" on the board as a resumed game does.
    /// </summary>
    public static void Place(params string[] towers)
    {
        List<XmlTowerData> list = new List<XmlTowerData>();
        foreach (string tower in towers)
        {
            string[] parts = tower.Split('@', ',');
            list.Add(new XmlTowerData(parts[0], int.Parse(parts[1]) * 10 + int.Parse(parts[2]), 0f));
        }
        BuildManager.instance.ResetTower(list);
    }

    public static GameObject TowerAt(int x, int y)
    {
        return Chessboard.Instance.GetCellByXY(x, y).tower;
    }

    public static CellInfo CellOf(GameObject enemy)
    {
        for (int y = 0; y < 10; y++)
        {
            for (int x = 0; x < 10; x++)
            {
                if (Chessboard.Instance.GetCellByXY(x, y).enemyList.Contains(enemy))
                {
                    return Chessboard.Instance.GetCellByXY(x, y);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Starts wave number `wave` at once and waits for its first enemy.
    /// </summary>
    public static GameObject StartWave(int wave)
    {
        int before = LevelManager.instance.enemyList.Count;
        LevelManager.instance.Wave = wave - 1;
        Run("click Canvas/NextWaveButton", "wait 1.1");
        return LevelManager.instance.enemyList[before];
    }

    public static T Find<T>(string path) where T : Component
    {
        return GameObject.Find(path).GetComponent<T>();
    }

    public static string Text(string path)
    {
        return Find<Text>(path).text;
    }

    public static string SpriteName(string path)
    {
        return Find<Image>(path).sprite.name;
    }

    public static bool Playing(string clip)
    {
        return new List<AudioSource>(GameObject.Find("AudioController").GetComponents<AudioSource>()).Exists(s => s.clip.name == clip && s.isPlaying);
    }
}

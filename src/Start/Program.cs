/*
 * Start-up. Boot registers the builders for scenes 0 to 2 and all prefabs once, loads scene 0 and
 * runs one Engine frame. Main then hands standard input to Engine.Run.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 启动: 注册场景和预制体, 打开主菜单, 执行玩家输入的命令
/// </summary>
public static class Program
{
    private static bool registered;

    public static void Main(string[] args)
    {
        Boot();
        Engine.Run(Console.In);
    }

    /// <summary>
    /// 注册场景和预制体, 载入场景0
    /// </summary>
    public static void Boot()
    {
        // The registered flag lets Boot run again to reload scene 0 without registering scenes and
        // prefabs a second time.
        if (!registered)
        {
            Engine.RegisterScene(0, Scenes.BuildMainMenu);
            Engine.RegisterScene(1, Scenes.BuildGame);
            Engine.RegisterScene(2, Scenes.BuildHelp);
            Prefabs.Register();
            registered = true;
        }
        SceneManager.LoadScene(0);
        Engine.Frame();
    }
}

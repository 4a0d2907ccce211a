/*
 * Builds the objects of the main menu, help and game scenes in code and wires UI elements and
 * sprites into the fields of each scene's controller components. Make creates a named object at a
 * local position under an optional parent, and Make<T> adds one component to it. BuildGame lays
 * out a 10 × 10 board of trigger cells, spaced CellSize apart under a Grid that also carries
 * Pathfinder2D, then adds the managers. BuildCanvas fills UIController and the pause panel, and
 * creates the game-over and restart windows hidden.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 三个场景的物体, 如场景文件所存
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Equal to the default Pathfinder2D.cellSize, so cell positions match the points FindPath
    /// returns when the Grid sits at the origin.
    /// </summary>
    public const float CellSize = 6.25f;

    public static GameObject Make(string name, Transform parent = null, float x = 0f, float y = 0f, bool active = true)
    {
        GameObject go = new GameObject(name);
        // The parent is set before localPosition so the position is taken relative to it. With no
        // parent, local and world position are the same.
        go.transform.parent = parent;
        go.transform.localPosition = new Vector3(x, y, 0f);
        // An object made inactive does not run Awake on components added to it until it is
        // activated.
        go.SetActive(active);
        return go;
    }

    public static T Make<T>(string name, Transform parent, float x = 0f, float y = 0f) where T : Component
    {
        // The object made here is always active. The component is added to the object and returned
        // instead of the object.
        return Make(name, parent, x, y).AddComponent<T>();
    }

    public static Sprite LoadSprite(string name)
    {
        return Resources.Load<Sprite>("Sprite/UI/" + name);
    }

    private static Button MakeButton(string name, Transform parent)
    {
        GameObject go = Make(name, parent);
        // Each button's own Image is what the scene controllers later fetch with
        // GetComponent<Image>() to swap sprites.
        go.AddComponent<Image>();
        return go.AddComponent<Button>();
    }

    private static Text MakeText(string name, Transform parent, string text)
    {
        Text t = Make<Text>(name, parent);
        t.text = text;
        return t;
    }

    public static void BuildMainMenu()
    {
        Make("SDKInterface").AddComponent<SDKInterface>();
        GameObject canvas = Make("Canvas");
        MainMenuUI menu = canvas.AddComponent<MainMenuUI>();
        Transform c = canvas.transform;
        menu.LeaderBoardButton = MakeButton("LeaderBoardButton", c);
        menu.UnAdvertButton = MakeButton("UnAdvertButton", c);
        menu.MusicButton = MakeButton("MusicButton", c);
        menu.VosieButton = MakeButton("VosieButton", c);
        menu.ShakeButton = MakeButton("ShakeButton", c);
        menu.StartButton = MakeButton("StartButton", c);
        menu.HelpButton = MakeButton("HelpButton", c);
        // The toggle images are the buttons' own Image components, so changing their sprite
        // changes the face of each button.
        menu.MusicImage = menu.MusicButton.GetComponent<Image>();
        menu.SoundImage = menu.VosieButton.GetComponent<Image>();
        menu.ShakeImage = menu.ShakeButton.GetComponent<Image>();
        // The light and dark sprite pairs load from Resources under "Sprite/UI/".
        menu.musicLight = LoadSprite("musicLight");
        menu.musicDark = LoadSprite("musicDark");
        menu.soundLight = LoadSprite("soundLight");
        menu.soundDark = LoadSprite("soundDark");
        menu.shakeLight = LoadSprite("shakeLight");
        menu.shakeDark = LoadSprite("shakeDark");
    }

    public static void BuildHelp()
    {
        GameObject canvas = Make("Canvas");
        canvas.AddComponent<HelpScene>().backButton = MakeButton("BackButton", canvas.transform);
    }

    public static void BuildGame()
    {
        GameObject camera = Make("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();

        BuildCanvas();

        Make("InputManager").AddComponent<InputManager>();

        GameObject grid = Make("Grid");
        // The Grid is active, so Pathfinder2D's Awake runs during AddComponent. That sets Instance
        // and resets the walkable map before any later object is built.
        grid.AddComponent<Pathfinder2D>();
        Transform g = grid.transform;
        // The enemy start point is at cell (0, 9) and the end point at cell (9, 0). Example: 9 *
        // 6.25 = 56.25.
        Make<StartPointFindding>("EnemyStartPoint", g, 0f, 9 * CellSize);
        Make("EnemyEndPoint", g, 9 * CellSize, 0f);
        // These are empty container objects under the Grid.
        foreach (string child in new[] { "Tower", "Enemy", "Range", "Effect", "Bullet" })
        {
            Make(child, g);
        }
        GameObject chessboard = Make("Chessboard", g);
        chessboard.AddComponent<Chessboard>();
        // Row y holds Cell0 to Cell9, each at local (x * CellSize, y * CellSize), for 100 cells.
        // Example: Cell3 in Row2 sits at (18.75, 12.5). Each box is CellSize on a side, so
        // neighbouring triggers touch without gaps.
        for (int y = 0; y < 10; y++)
        {
            Transform row = Make("Row" + y, chessboard.transform).transform;
            for (int x = 0; x < 10; x++)
            {
                GameObject cell = Make("Cell" + x, row, x * CellSize, y * CellSize);
                cell.tag = "Cell";
                cell.layer = LayerMask.NameToLayer("Cell");
                BoxCollider box = cell.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(CellSize, CellSize, CellSize);
            }
        }

        // The managers are added last, so any Awake they run during AddComponent already finds the
        // camera, canvas, input manager and grid.
        Make("LevelManager").AddComponent<LevelManager>();
        Make("BuildManager").AddComponent<BuildManager>();
    }

    private static void BuildCanvas()
    {
        GameObject canvas = Make("Canvas");
        UIController ui = canvas.AddComponent<UIController>();
        Transform c = canvas.transform;

        // The texts start at 20 health, score 0, wave 0 and a countdown of 30.
        ui.HealthText = MakeText("HealthText", c, "20");
        ui.ScoreText = MakeText("ScoreText", c, "0");
        ui.WaveText = MakeText("WaveText", c, "0");
        ui.WaveCountDownText = MakeText("WaveCountDownText", c, "30");
        ui.FastButton = MakeButton("FastButton", c);
        ui.PauseButton = MakeButton("PauseButton", c);
        ui.NextWaveButton = MakeButton("NextWaveButton", c);
        ui.TowerChangeButton = MakeButton("TowerChangeButton", c);
        ui.NormalSpeed = LoadSprite("NormalSpeed");
        // FastButton starts with the NormalSpeed sprite. FastSpeed and FastestSpeed are loaded for
        // later swaps.
        ui.FastButton.GetComponent<Image>().sprite = ui.NormalSpeed;
        ui.FastSpeed = LoadSprite("FastSpeed");
        ui.FastestSpeed = LoadSprite("FastestSpeed");

        Transform towerNext = Make("TowerNext", c).transform;
        ui.TowerNextBaseImage = Make<Image>("TowerNextBaseImage", towerNext);
        ui.TowerNextHeadImage = Make<Image>("TowerNextHeadImage", towerNext);
        ui.TowerNextMaskImage = Make<Image>("TowerNextMaskImage", towerNext);
        Transform towerStore = Make("TowerStore", c).transform;
        ui.TowerStoreBaseImage = Make<Image>("TowerStoreBaseImage", towerStore);
        ui.TowerStoreHeadImage = Make<Image>("TowerStoreHeadImage", towerStore);
        // The two store images are hidden in different ways: the base image's whole object is
        // deactivated, while the head image only has its component disabled.
        ui.TowerStoreBaseImage.gameObject.SetActive(false);
        ui.TowerStoreHeadImage.enabled = false;

        // TowerInfomation starts inactive, so everything built under it stays hidden until it is
        // activated.
        GameObject infomation = Make("TowerInfomation", c, 0f, 0f, false);
        ui.TowerInfomationBase = Make<Image>("TowerInfomationBase", infomation.transform);
        ui.TowerInfomationHead = Make<Image>("TowerInfomationHead", infomation.transform);
        ui.TowerRankText = MakeText("TowerRankText", infomation.transform, "");
        ui.TowerDamageText = MakeText("TowerDamageText", infomation.transform, "");
        ui.TowerAttackRangeText = MakeText("TowerAttackRangeText", infomation.transform, "");
        ui.TowerNameImage = Make<Image>("TowerNameImage", c);
        ui.TowerNameImage.gameObject.SetActive(false);
        ui.RedTowerName = LoadSprite("RedTowerName");
        ui.YellowTowerName = LoadSprite("YellowTowerName");
        ui.GreenTowerName = LoadSprite("GreenTowerName");
        ui.BlueTowerName = LoadSprite("BlueTowerName");

        // The pause panel starts inactive at local y 850.
        GameObject pausePanel = Make("PausePanel", c, 0f, 850f, false);
        pausePanel.AddComponent<Image>();
        // Because the panel is inactive, this controller's Awake waits until the panel is first
        // shown. By then every field set below is already assigned.
        PausePanelController pause = pausePanel.AddComponent<PausePanelController>();
        Transform p = pausePanel.transform;
        pause.uiController = ui;
        pause.MenuButton = MakeButton("MenuButton", p);
        pause.RestartButton = MakeButton("RestartButton", p);
        pause.ContinueButton = MakeButton("ContinueButton", p);
        pause.MusicButton = MakeButton("MusicButton", p);
        pause.SoundButton = MakeButton("SoundButton", p);
        pause.ShakeButton = MakeButton("ShakeButton", p);
        pause.MusicImage = pause.MusicButton.GetComponent<Image>();
        pause.SoundImage = pause.SoundButton.GetComponent<Image>();
        pause.ShakeImage = pause.ShakeButton.GetComponent<Image>();
        pause.musicLight = LoadSprite("musicLight");
        pause.musicDark = LoadSprite("musicDark");
        pause.soundLight = LoadSprite("soundLight");
        pause.soundDark = LoadSprite("soundDark");
        pause.shakeLight = LoadSprite("shakeLight");
        pause.shakeDark = LoadSprite("shakeDark");
        pause.AdBackground = LoadSprite("AdBackground");
        ui.PausePanel = pausePanel;

        GameObject lose = Make("GameOverWindow", c, 0f, 0f, false);
        // These children are not stored in any field, so code that uses them has to find them by
        // name.
        MakeButton("MenuButton", lose.transform);
        MakeButton("RestarButton", lose.transform);
        Make<Image>("Background", lose.transform);
        MakeText("Score", lose.transform, "0");
        ui.LosePanel = lose;
        ui.AdLosePanelBackgound = LoadSprite("AdLosePanelBackgound");

        // RestartWindow is added while the window is inactive, and its two buttons are likewise
        // left for it to find by name.
        GameObject restart = Make("RestartWindow", c, 0f, 0f, false);
        restart.AddComponent<RestartWindow>();
        MakeButton("Restart", restart.transform);
        MakeButton("Continue", restart.transform);

        // The marker objects sit at fixed canvas-local positions, for example PauseADStart at
        // (-300, 200) and PauseADEnd at (300, 700).
        ui.PauseADStart = Make<RectTransform>("PauseADStart", c, -300f, 200f);
        ui.PauseADEnd = Make<RectTransform>("PauseADEnd", c, 300f, 700f);
        ui.LoseADStart = Make<RectTransform>("LoseADStart", c, -300f, -400f);
        ui.LoseADEnd = Make<RectTransform>("LoseADEnd", c, 300f, 100f);
    }
}

/*
 * Sets up the main menu. It sets logging from two Inspector flags, keeps the screen awake, loads
 * saved settings, wires the buttons, and sets the toggle icons and background music from those
 * settings. Each toggle flips its stored flag, then reads it back to pick the light or dark sprite
 * and apply the audio change. Leaderboard and purchase clicks disable their button for three
 * seconds.
 */
using System.Collections;
using System.Collections.Generic;
using Game.Client.Base;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenuUI : MonoBehaviour,IMsgReceiver
{
    public Button LeaderBoardButton;
    public Button UnAdvertButton;
    public Button MusicButton;
    public Button VosieButton;
    public Button ShakeButton;

    public Button StartButton;
    public Button HelpButton;

    public Image MusicImage;
    public Image SoundImage;
    public Image ShakeImage;

    public Sprite musicLight;
    public Sprite musicDark;

    public Sprite soundLight;
    public Sprite soundDark;

    public Sprite shakeLight;
    public Sprite shakeDark;

    void Start()
    {
        Debuger.DebugEnable = isOpenConsoleLog;
        LogManager.Init(isOpenFileLog, isOpenConsoleLog);

        // 保持屏幕常亮
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        XmlOperation.StartLoad();

        LeaderBoardButton.onClick.AddListener(OnLeaderBoardClick);
        // Once ad removal is owned, the button stays disabled and gets no listener.
        if (XmlOperation.IsUnAvert())
        {
            UnAdvertButton.interactable = false;
        }
        else
        {
            UnAdvertButton.onClick.AddListener(OnUnAdvertClick);
        }

        MusicButton.onClick.AddListener(OnMusicClick);
        VosieButton.onClick.AddListener(OnVosieClick);
        ShakeButton.onClick.AddListener(OnShakeClick);
        StartButton.onClick.AddListener(OnStartClick);
        HelpButton.onClick.AddListener(OnHelpButtonClick);


        ShakeImage.sprite = XmlOperation.IsUnShake() ? shakeDark : shakeLight;
        SoundImage.sprite = XmlOperation.IsUnVoise() ? soundDark : soundLight;
        MusicImage.sprite = XmlOperation.IsUnMusic() ? musicDark : musicLight;

        PoolManager pool = PoolManager.Instance;


        if (XmlOperation.IsUnMusic())
        {
            AudioController.Instance.BGMStop();
        }
        else
        {
            AudioController.Instance.BGMPlay("BGM");
        }

        if (XmlOperation.IsUnVoise())
        {
            AudioController.Instance.SoundAllPause();
        }

		// Drops any global message registrations held for this menu.
		QMsgDispatcher.UnRegisterAllGlobalMsg (this);
    }

    void Update()
    {
        // Escape, also the Android back key, calls ExitGameAd on every press.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            SDKInterface.Instance().ExitGameAd();
        }
    }

    private void OnStartClick()
    {
        // Loads by build index, so scene order in the build settings matters.
        SceneManager.LoadScene(1);
        if (!XmlOperation.IsUnAvert())
        {
            SDKInterface.Instance().HideNativeAd();
        }
    }

    private void OnShakeClick()
    {
        XmlOperation.SaveSettingUnShake(!XmlOperation.IsUnShake());
        ShakeImage.sprite = XmlOperation.IsUnShake() ? shakeDark : shakeLight;
    }

    private void OnVosieClick()
    {
        XmlOperation.SaveSettingUnVoise(!XmlOperation.IsUnVoise());
        SoundImage.sprite = XmlOperation.IsUnVoise() ? soundDark : soundLight;

        // Only muting acts on audio here; turning sound back on makes no AudioController call.
        if (XmlOperation.IsUnVoise())
        {
            AudioController.Instance.SoundAllPause();
        }
    }

    private void OnMusicClick()
    {
        XmlOperation.SaveSettingUnMusic(!XmlOperation.IsUnMusic());
        MusicImage.sprite = XmlOperation.IsUnMusic() ? musicDark : musicLight;

        if (XmlOperation.IsUnMusic())
        {
            AudioController.Instance.BGMStop();
        }
        else
        {
            AudioController.Instance.BGMPlay("BGM");
        }
    }

    private void OnUnAdvertClick()
    {
        Debug.Log("OnUnAdvertClick");
        if (XmlOperation.IsUnAvert()) return;
        SDKInterface.Instance().Purchase("com.infinity.defense.removead");
        StartCoroutine(UnAdvertButtonCoolDowen());
    }

    private void OnHelpButtonClick()
    {
        SceneManager.LoadScene(2);
    }

    private void OnLeaderBoardClick()
    {
        SDKInterface.Instance().ShowLeaderboard();
        StartCoroutine(LeaderBoardButtonCoolDowen());
    }

    // 防止按钮被多次按下
    private IEnumerator LeaderBoardButtonCoolDowen()
    {
        // Disabled for three seconds so repeated taps can't reopen the leaderboard.
        LeaderBoardButton.interactable = false;
        yield return Yielders.GetWaitForSeconds(3f);
        LeaderBoardButton.interactable = true;
    }

    private IEnumerator UnAdvertButtonCoolDowen()
    {
        UnAdvertButton.interactable = false;
        yield return Yielders.GetWaitForSeconds(3f);
        UnAdvertButton.interactable = true;
    }

    /// <summary>
    /// Both flags are read in Start to turn file and console logging on, so they must be set in the
    /// Inspector before play.
    /// </summary>
    public bool isOpenFileLog = true;
    public bool isOpenConsoleLog = true;
}

/*
 * Runs the pause panel. Start wires its six buttons, shows each toggle's light or dark sprite from
 * the settings stored through XmlOperation, and swaps in the ad background when IsUnAvert is
 * false. Each toggle handler flips its stored flag and then reads it back to pick the sprite, so
 * the icon matches what was saved. Continue and Restart hand the resume back to UIController,
 * which slides the panel away and sets the time scale; Restart also broadcasts RestartGame. The
 * menu button saves, resets time and loads scene 0.
 */
using System;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class PausePanelController : MonoBehaviour, IMsgSender
{
    public UIController uiController;
    public Button MenuButton;
    public Button RestartButton;
    public Button ContinueButton;
    public Button MusicButton;
    public Button SoundButton;
    public Button ShakeButton;

    public Image MusicImage;
    public Image SoundImage;
    public Image ShakeImage;
    public Sprite musicLight;
    public Sprite musicDark;
    public Sprite soundLight;
    public Sprite soundDark;
    public Sprite shakeLight;
    public Sprite shakeDark;
    public Sprite AdBackground;

    private void Start()
    {
        MenuButton.onClick.AddListener(OnMenuButtonClick);
        RestartButton.onClick.AddListener(OnRestartButtonClick);
        ContinueButton.onClick.AddListener(OnContinueButtonClick);
        MusicButton.onClick.AddListener(OnMusicButtonClick);
        SoundButton.onClick.AddListener(OnSoundButtonClick);
        ShakeButton.onClick.AddListener(OnShakeButtonClick);

        MusicImage.sprite = XmlOperation.IsUnMusic() ? musicDark : musicLight;
        SoundImage.sprite = XmlOperation.IsUnVoise() ? soundDark : soundLight;
        ShakeImage.sprite = XmlOperation.IsUnShake() ? shakeDark : shakeLight;

        if (!XmlOperation.IsUnAvert())
        {
            // Assumes this GameObject carries an Image whose sprite can be replaced.
            gameObject.GetComponent<Image>().sprite = AdBackground;    
        }
    }

    void OnMenuButtonClick()
    {
        // The ads are hidden only when Instance() converts to true, so a missing SDK object skips
        // this step instead of failing.
        if (SDKInterface.Instance())
        {
            SDKInterface.Instance().HideNativeAd();
            SDKInterface.Instance().HideBannerAd();
        }

        // Saves before the scene load, while the current level's objects still exist.
        LevelManager.instance.SaveGame();
        // Time.timeScale is global and survives scene loads, and pausing left it at 0, so it is
        // reset before leaving.
        Time.timeScale = 1f;

        SceneManager.LoadScene(0);
        System.GC.Collect();
    }

    void OnShakeButtonClick()
    {
        XmlOperation.SaveSettingUnShake(!XmlOperation.IsUnShake());
        ShakeImage.sprite = XmlOperation.IsUnShake() ? shakeDark : shakeLight;
    }

    void OnSoundButtonClick()
    {
        XmlOperation.SaveSettingUnVoise(!XmlOperation.IsUnVoise());
        SoundImage.sprite = XmlOperation.IsUnVoise() ? soundDark : soundLight;
        // Turning sound off pauses sounds that are playing. Turning it back on starts nothing
        // here, unlike the music toggle, which restarts the BGM.
        if (XmlOperation.IsUnVoise())
            AudioController.Instance.SoundAllPause();

    }

    void OnMusicButtonClick()
    {
        XmlOperation.SaveSettingUnMusic(!XmlOperation.IsUnMusic());
        MusicImage.sprite = XmlOperation.IsUnMusic() ? musicDark : musicLight;
        if (XmlOperation.IsUnMusic())
            AudioController.Instance.BGMStop();
        else
            AudioController.Instance.BGMPlay("BGM",1f);
    }

    void OnContinueButtonClick()
    {
        uiController.OnContinueClick();
    }

    void OnRestartButtonClick()
    {
        // Passing 1f resumes at normal speed rather than the speed saved before pausing.
        // RestartGame is sent at once, before the panel's slide-out finishes.
        uiController.OnContinueClick(1f);
        QMsgDispatcher.SendGlobalMsg(this, MsgName.RestartGame);
    }
}

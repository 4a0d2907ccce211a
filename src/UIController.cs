/*
 * Runs the in-game HUD. It registers for global messages in Awake, and its handlers turn score,
 * health, wave, countdown and tower-queue messages into text and sprite updates. Input flows the
 * other way: the speed, pause, next-wave and change buttons act locally or broadcast messages, and
 * these buttons are ignored while IsFirstGame is true. Pausing sets timeScale to 0 and slides the
 * pause panel in with a tween that runs on unscaled time; continuing slides it back and restores
 * either the saved speed or a given one. Native ads are placed over rectangles taken from marker
 * transforms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UIController : MonoBehaviour, IMsgReceiver, IMsgSender {
    public Button FastButton;
    private Image FastImage;
    public Sprite NormalSpeed;
    public Sprite FastSpeed;
    public Sprite FastestSpeed;

    public Button PauseButton;
    public GameObject PausePanel;
    public GameObject LosePanel;
    public Sprite AdLosePanelBackgound;
    public RectTransform PauseADStart;
    public RectTransform PauseADEnd;
    public RectTransform LoseADStart;
    public RectTransform LoseADEnd;
    public Text HealthText;
    public Text ScoreText;
    public Text WaveText;
    public Text WaveCountDownText;

    public Text TowerRankText;
    public Text TowerDamageText;
    public Text TowerAttackRangeText;
    public Image TowerNameImage;
    public Sprite YellowTowerName;
    public Sprite RedTowerName;
    public Sprite BlueTowerName;
    public Sprite GreenTowerName;
    public Image TowerInfomationBase;
    public Image TowerInfomationHead;
    public Button NextWaveButton;

    public Button TowerChangeButton;
    public Image TowerNextBaseImage;
    public Image TowerNextHeadImage;
    public Image TowerStoreBaseImage;
    public Image TowerStoreHeadImage;
    public Image TowerNextMaskImage;

    Transform towerNext;

    Transform towerStore;

    private Sprite RedHead0;
    private Sprite RedBase0;

    private Sprite YellowHead0;
    private Sprite YellowBase0;

    private Sprite GreenHead0;
    private Sprite GreenBase0;

    private Sprite BlueHead0;
    private Sprite BlueBase0;

    private Sprite CommonTower;
    private Sprite MiniNuke;

    /// <summary>
    /// Last speed chosen with the fast button (1, 2 or 3). It is restored when the pause panel
    /// closes, unless a specific scale is passed.
    /// </summary>
    private float oriTimeScale = 1f;
    /// <summary>
    /// The pause panel slides between these two local positions: Display moves it to the display
    /// position, and OnContinueClick moves it back before deactivating it.
    /// </summary>
    private Vector3 pausePanelOriPosition = new Vector3(0f, 850f, 0f);
    private Vector3 pausePanelDisplayPosition = new Vector3(0f, 450f, 0f);

    /// <summary>
    /// Non-null while a pause-panel slide is running; OnClickEscape checks it so that a close
    /// cannot start while the panel is still moving.
    /// </summary>
    private Tweener tween;

    private void Awake()
    {
        // Every Awake in a loaded scene runs before any Start, so messages sent from other
        // objects' Start methods already find these handlers.
        ReceiveMsg();
    }

    void Start()
    {
        // Resources.Load returns null for a missing path, which would leave the matching tower
        // slot without a sprite.
        RedHead0 = Resources.Load<Sprite>("Sprite/Tower/RedHead0");
        RedBase0 = Resources.Load<Sprite>("Sprite/Tower/RedBase0");

        YellowHead0 = Resources.Load<Sprite>("Sprite/Tower/YellowHead0");
        YellowBase0 = Resources.Load<Sprite>("Sprite/Tower/YellowBase0");

        GreenHead0 = Resources.Load<Sprite>("Sprite/Tower/GreenHead0");
        GreenBase0 = Resources.Load<Sprite>("Sprite/Tower/GreenBase0");

        BlueHead0 = Resources.Load<Sprite>("Sprite/Tower/BlueHead0");
        BlueBase0 = Resources.Load<Sprite>("Sprite/Tower/BlueBase0");

        CommonTower = Resources.Load<Sprite>("Sprite/Tower/CommonTower");
        MiniNuke = Resources.Load<Sprite>("Sprite/Tower/MiniNuke");


        TowerChangeButton.onClick.AddListener(ChangeButtonClick);
        NextWaveButton.onClick.AddListener(NextWave);
        towerNext = TowerNextBaseImage.transform.parent;
        towerStore = TowerStoreBaseImage.transform.parent;

        FastButton.onClick.AddListener(OnFastButtonClick);
        PauseButton.onClick.AddListener(OnPauseButtonClick);

        // The lose panel buttons are found by child name, so renaming either child breaks this
        // lookup.
        LosePanel.transform.Find("MenuButton").GetComponent<Button>().onClick.AddListener(OnMenuButtonClick);
        LosePanel.transform.Find("RestarButton").GetComponent<Button>().onClick.AddListener(OnRestartButtonClick);

        if (!XmlOperation.IsUnAvert()) {
            LosePanel.transform.Find("Background").GetComponent<Image>().sprite = AdLosePanelBackgound;
        }
    }

    private void Display()
    {
        PausePanel.gameObject.SetActive(true);

        // SetUpdate(true) makes the tween run on unscaled time. This is required because
        // OnPauseButtonClick has just set timeScale to 0.
        tween = PausePanel.transform.DOLocalMove(pausePanelDisplayPosition, 0.5f).SetUpdate(true).OnComplete(() =>
        {
            tween = null;
            // The ad rectangle is the end marker's world position minus the start marker's,
            // truncated to int. For example, start (100, 200) and end (500, 600) give width 400
            // and height 400 at x 100, y 200. It is read only after the slide completes.
            int width = (int)(PauseADEnd.position.x - PauseADStart.position.x);
            int height = (int)(PauseADEnd.position.y - PauseADStart.position.y);
            int x = (int)(PauseADStart.position.x);
            int y = (int)(PauseADStart.position.y);
            SDKInterface.Instance().ShowNativeAd(width, height, x, y);
        });
    }

    void OnFastButtonClick()
    {
        if (XmlOperation.IsFirstGame())
            return;

        if (FastImage == null)
        {
            FastImage = FastButton.gameObject.GetComponent<Image>();
        }
        // Cycles the speed from 1 to 2 to 3 and back to 1: at 3, adding 1 gives 4, which exceeds 3
        // and wraps to 1.
        float timeScale = (oriTimeScale + 1f) > 3f ? 1f : (oriTimeScale + 1f);

        // The exact float comparisons hold because oriTimeScale only ever holds 1, 2 or 3, so
        // timeScale here is always one of those.
        if (timeScale == 1f)
        {
            FastImage.sprite = NormalSpeed;
        }
        else if (timeScale == 2f)
        {
            FastImage.sprite = FastSpeed;
        }
        else if(timeScale == 3f)
        {
            FastImage.sprite = FastestSpeed;
        }

        // Pausing writes nothing to oriTimeScale, so this value is what OnContinueClick restores
        // by default.
        Time.timeScale = timeScale;
        oriTimeScale = timeScale;
        AudioController.Instance.SoundPlay(AudioName.PressButtonSound);
    }

    void OnPauseButtonClick()
    {
        if (XmlOperation.IsFirstGame())
            return;
     
        // Freezing time first stops gameplay; the panel still animates because Display's tween
        // ignores timeScale.
        Time.timeScale = 0f;
        Display();
        AudioController.Instance.SoundPlay(AudioName.PressButtonSound);

        // The interstitial is requested without the null check that OnContinueClick uses, so this
        // path needs an SDK instance.
        SDKInterface.Instance().ShowInterstitialAdPause();
    }

    /// <summary>
    /// A timeScale of -1 means restore oriTimeScale; any other value is applied as given, as the
    /// pause panel's restart does with 1.
    /// </summary>
    public void OnContinueClick(float timeScale = -1)
    {
        if (SDKInterface.Instance())
        {
            SDKInterface.Instance().HideNativeAd();
        }

        // Time stays frozen until the slide-out completes. Only then is the speed applied and the
        // panel deactivated.
        tween = PausePanel.transform.DOLocalMove(pausePanelOriPosition, 0.5f).SetUpdate(true).OnComplete(() =>
        {
            Time.timeScale = timeScale == -1 ? oriTimeScale : timeScale;
            PausePanel.SetActive(false);
            tween = null;
        });
    }

    void OnMenuButtonClick()
    {
        // timeScale survives scene loads, so it is reset to 1 before returning to scene 0 from the
        // lose panel.
        Time.timeScale = 1f;
        SDKInterface.Instance().HideNativeAd();
        SceneManager.LoadScene(0);
        System.GC.Collect();
    }

    void OnRestartButtonClick()
    {
        // Restores normal speed and hides the lose panel locally. RestartGame then lets each
        // registered receiver, including this object's OnRestartGame, reset its own state.
        Time.timeScale = 1f;
        LosePanel.SetActive(false);
        SDKInterface.Instance().HideNativeAd();
        QMsgDispatcher.SendGlobalMsg(this, MsgName.RestartGame);

    }

    void NextWave()
    {
        if (XmlOperation.IsFirstGame())
            return;
        AudioController.Instance.SoundPlay(AudioName.PressButtonSound);
        QMsgDispatcher.SendGlobalMsg(this, MsgName.NextWaveButtonClick);
    }

    void ChangeButtonClick()
    {
        if (XmlOperation.IsFirstGame())
            return;
        AudioController.Instance.SoundPlay(AudioName.PressButtonSound);
        QMsgDispatcher.SendGlobalMsg(this, MsgName.ChangeTowerButtonClick);
    }

    void DisplayTowerInformation(object[] paramList)
    {
        GameObject tower = (GameObject)paramList[0];
        // The tower's name encodes its type and a zero-based rank: all but the last character must
        // be a TowerType name, and the last character a digit. For example, "Yellow2" gives type
        // Yellow and displayed rank 3. Any other name form throws from int.Parse or Enum.Parse.
        string rank = (int.Parse(tower.name.Substring(tower.name.Length - 1)) + 1).ToString();
        string typeString = tower.name.Substring(0, tower.name.Length - 1);
        TowerType type = (TowerType)Enum.Parse(typeof(TowerType), typeString);

        TowerControl towerControl = tower.GetComponent<TowerControl>();
        int levelDamage = towerControl.realDamage;
        int levelAttackRange = (int)towerControl.realAttackRange;

        // OnRestartGame hides the info panel and the name image, so the first tower selection
        // after a restart shows them again.
        if (!TowerInfomationBase.transform.parent.gameObject.activeInHierarchy)
        {
            TowerInfomationBase.transform.parent.gameObject.SetActive(true);
        }
        if (!TowerNameImage.gameObject.activeInHierarchy)
        {
            TowerNameImage.gameObject.SetActive(true);
        }

        TowerInfomationBase.sprite = tower.GetComponent<SpriteRenderer>().sprite;
        // Expects a child named Head whose first child has a SpriteRenderer holding the head
        // sprite.
        TowerInfomationHead.sprite = tower.transform.Find("Head").GetChild(0).GetComponent<SpriteRenderer>().sprite;
        
        // Only the four coloured types fill the texts and the name sprite. Any other parsed type
        // keeps the previous texts and name, although the base and head images above are still
        // updated.
        switch (type)
        {
            case TowerType.Red:
                {
                    TowerDamageText.text = levelDamage.ToString();
                    TowerAttackRangeText.text = levelAttackRange.ToString();
                    TowerRankText.text = rank;
                    TowerNameImage.sprite = RedTowerName;
                    break;
                }
            case TowerType.Yellow:
                {
                    TowerDamageText.text = levelDamage.ToString();
                    TowerAttackRangeText.text = levelAttackRange.ToString();
                    TowerRankText.text = rank;
                    TowerNameImage.sprite = YellowTowerName;
                    break;
                }
            case TowerType.Blue:
                {
                    TowerDamageText.text = levelDamage.ToString();
                    TowerAttackRangeText.text = levelAttackRange.ToString();
                    TowerRankText.text = rank;
                    TowerNameImage.sprite = BlueTowerName;
                    break;
                }
            case TowerType.Green:
                {
                    TowerDamageText.text = levelDamage.ToString();
                    TowerAttackRangeText.text = levelAttackRange.ToString();
                    TowerRankText.text = rank;
                    TowerNameImage.sprite = GreenTowerName;
                    break;
                }
        }
    }

    /// <summary>
    /// Remaining fraction of the next-tower cooldown, counting down from 1 to 0 and drawn as the
    /// mask's fill amount.
    /// </summary>
    float coolTime;
    IEnumerator CoolDown(float readyTime)
    {
        coolTime = 1;
        // Scaling deltaTime by 1/readyTime empties the mask in readyTime seconds of scaled time.
        // For example, readyTime 4 subtracts 0.25 per second, so at speed 2 it finishes in 2 real
        // seconds. A readyTime of 0 makes multiple infinite, so the first frame with a nonzero
        // deltaTime ends the loop.
        float multiple = 1 / readyTime;
        while (true)
        {
            // While timeScale is 0, deltaTime is 0 and the mask stops shrinking until play
            // resumes.
            coolTime -= Time.deltaTime * multiple;
            TowerNextMaskImage.fillAmount = coolTime;
            // The loop breaks after writing the last value, so the final fill written is at or
            // below zero and no sliver remains.
            if (coolTime <= 0)
            {
                break;
            }
            yield return null;
        }

    }

    void OnClickEscape(object[] paramList) 
    {
        // Escape does nothing while the lose panel is shown or during the first game.
        if (LosePanel.activeInHierarchy)
            return;
        if (XmlOperation.IsFirstGame())
            return;

        if (!PausePanel.activeInHierarchy) {
            OnPauseButtonClick();
        } 
        else if (tween == null && PausePanel.activeInHierarchy) {
            OnContinueClick();
        }
    }

    void OnCreateOver(object[] paramList)
    {
        // OnCreateing disables the Button component while a wave is being created, and this
        // re-enables it. Clicks stop in between, but the button stays drawn.
        NextWaveButton.enabled = true;
    }

    void OnCreateing(object[] paramList)
    {
        NextWaveButton.enabled = false;
    }

    void OnWaveCountDown(object[] paramList)
    {
        // Each update handler unboxes paramList[0] to the exact type the sender boxed; a mismatch,
        // such as an int sent for the countdown, throws InvalidCastException.
        WaveCountDownText.text = ((float)paramList[0]).ToString();
    }

    void OnUpdateScore(object[] paramList)
    {
        ScoreText.text = ((int)paramList[0]).ToString();
    }

    void OnUpdateHealth(object[] paramList)
    {
        HealthText.text = ((int)paramList[0]).ToString();
    }

    void OnWave(object[] paramList)
    {
        WaveText.text = ((int)paramList[0]).ToString();
    }

    void OnTowerNext(object[] paramList)
    {
        // Bomb and CommonTower use one combined sprite, so the head image is hidden; the coloured
        // types show matching head and base sprites. A type not listed keeps the previous sprites
        // but still restarts the cooldown.
        TowerType type = (TowerType)paramList[0];
        switch (type)
        {
            case TowerType.Blue:
                TowerNextHeadImage.sprite = BlueHead0;
                TowerNextBaseImage.sprite = BlueBase0;
                TowerNextHeadImage.enabled = true;
                break;
            case TowerType.Red:
                TowerNextHeadImage.sprite = RedHead0;
                TowerNextBaseImage.sprite = RedBase0;
                TowerNextHeadImage.enabled = true;
                break;
            case TowerType.Yellow:
                TowerNextHeadImage.sprite = YellowHead0;
                TowerNextBaseImage.sprite = YellowBase0;
                TowerNextHeadImage.enabled = true;
                break;
            case TowerType.Green:
                TowerNextHeadImage.sprite = GreenHead0;
                TowerNextBaseImage.sprite = GreenBase0;
                TowerNextHeadImage.enabled = true;
                break;
            case TowerType.Bomb:
                TowerNextHeadImage.enabled = false;
                TowerNextBaseImage.sprite = MiniNuke;
                break;
            case TowerType.CommonTower:
                TowerNextHeadImage.enabled = false;
                TowerNextBaseImage.sprite = CommonTower;
                break;
        }

        // The second argument is the cooldown in seconds; the mask starts full again and drains
        // over that time.
        float coolDown = (float)paramList[1];
        StartCoroutine(CoolDown(coolDown));
    }

    void OnTowerChange(object[] paramList)
    {
        // type0 fills the store slot and type1 fills the next slot.
        TowerType type0 = (TowerType)paramList[0];
        TowerType type1 = (TowerType)paramList[1];

        if (type0 == TowerType.CommonTower)
        {
            if (!TowerStoreBaseImage.gameObject.activeInHierarchy)
            {
                TowerStoreBaseImage.gameObject.SetActive(true);
            }
            TowerStoreHeadImage.enabled = false;
            TowerStoreBaseImage.sprite = CommonTower;
            
        }
        else if (type0 == TowerType.Bomb)
        {
            if (!TowerStoreBaseImage.gameObject.activeInHierarchy)
            {
                TowerStoreBaseImage.gameObject.SetActive(true);
            }
            TowerStoreHeadImage.enabled = false;
            TowerStoreBaseImage.sprite = MiniNuke;
        }
        else if(type0 == TowerType.Null)
        {
            TowerStoreHeadImage.enabled = false;
            TowerStoreBaseImage.gameObject.SetActive(false);
        }
        else
        {
            if (!TowerStoreBaseImage.gameObject.activeInHierarchy)
            {
                TowerStoreBaseImage.gameObject.SetActive(true);
            }
            switch (type0)
            {
                case TowerType.Blue:
                    TowerStoreHeadImage.sprite = BlueHead0;
                    TowerStoreBaseImage.sprite = BlueBase0;
                    break;
                case TowerType.Red:
                    TowerStoreHeadImage.sprite = RedHead0;
                    TowerStoreBaseImage.sprite = RedBase0;
                    break;
                case TowerType.Yellow:
                    TowerStoreHeadImage.sprite = YellowHead0;
                    TowerStoreBaseImage.sprite = YellowBase0;
                    break;
                case TowerType.Green:
                    TowerStoreHeadImage.sprite = GreenHead0;
                    TowerStoreBaseImage.sprite = GreenBase0;
                    break;
            }
            TowerStoreHeadImage.enabled = true;
        }

        // Same mapping as OnTowerNext for the next slot, but the cooldown mask is not restarted.
        switch (type1)
        {
            case TowerType.Blue:
                TowerNextHeadImage.sprite = BlueHead0;
                TowerNextBaseImage.sprite = BlueBase0;
                TowerNextHeadImage.enabled = true;
                break;
            case TowerType.Red:
                TowerNextHeadImage.sprite = RedHead0;
                TowerNextBaseImage.sprite = RedBase0;
                TowerNextHeadImage.enabled = true;
                break;
            case TowerType.Yellow:
                TowerNextHeadImage.sprite = YellowHead0;
                TowerNextBaseImage.sprite = YellowBase0;
                TowerNextHeadImage.enabled = true;
                break;
            case TowerType.Green:
                TowerNextHeadImage.sprite = GreenHead0;
                TowerNextBaseImage.sprite = GreenBase0;
                TowerNextHeadImage.enabled = true;
                break;
            case TowerType.Bomb:
                TowerNextHeadImage.enabled = false;
                TowerNextBaseImage.sprite = MiniNuke;
                break;
            case TowerType.CommonTower:
                TowerNextHeadImage.enabled = false;
                TowerNextBaseImage.sprite = CommonTower;
                break;
        }
    }

    void OnRestartGame(object[] paramList)
    {
        // Resetting the remembered speed to 1 means the next fast click goes to 2, matching the
        // NormalSpeed sprite set below. Time.timeScale itself is not changed here.
        oriTimeScale = 1;

        TowerDamageText.text = string.Empty;
        TowerAttackRangeText.text = string.Empty;
        TowerRankText.text = string.Empty;
        TowerNameImage.gameObject.SetActive(false);

        // Writes fixed starting values straight into the texts rather than waiting for update
        // messages.
        WaveCountDownText.text = 30.ToString();
        WaveText.text = "0";
        HealthText.text = "20";
        ScoreText.text = "0";
        FastButton.gameObject.GetComponent<Image>().sprite = NormalSpeed;

        NextWaveButton.enabled = true;
        TowerInfomationBase.transform.parent.gameObject.SetActive(false);
    }

    void OnGameLose(object[] paramList)
    {
        // The score arrives as the first argument. Unlike the pause panel, the lose panel appears
        // at once without a tween, so the native ad is placed immediately from the marker
        // positions.
        SDKInterface.Instance().ShowInterstitialAdFail();

        int score = (int)paramList[0];
        LosePanel.SetActive(true);

        int width = (int)(LoseADEnd.position.x - LoseADStart.position.x);
        int height = (int)(LoseADEnd.position.y - LoseADStart.position.y);
        int x = (int)(LoseADStart.position.x);
        int y = (int)(LoseADStart.position.y);
        if (SDKInterface.Instance())
        {
            SDKInterface.Instance().ShowNativeAd(width, height, x, y);
            
        }


        Text text = LosePanel.transform.Find("Score").GetComponent<Text>();
        text.text = score.ToString();
    }

    /// <summary>
    /// Each registration here has a matching UnRegister in UnReceiveMsg, so a message added to one
    /// list needs an entry in the other.
    /// </summary>
    private void ReceiveMsg() {
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.UpdateHealth, OnUpdateHealth);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.UpdateScore, OnUpdateScore);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.UpdateWaveCountDown, OnWaveCountDown);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.UpdateWave, OnWave);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.UpdateUITowerChange, OnTowerChange);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.UpdateUITowerNext, OnTowerNext);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.RestartGame, OnRestartGame);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.DisplayTowerInfomation, DisplayTowerInformation);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.Createing, OnCreateing);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.CreateOver, OnCreateOver);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.GameLose, OnGameLose);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.ClickEscape, OnClickEscape);
    }

    private void UnReceiveMsg() {
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.UpdateHealth);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.UpdateWaveCountDown);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.UpdateScore);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.UpdateWave);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.RestartGame);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.DisplayTowerInfomation);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.Createing);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.CreateOver);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.UpdateUITowerChange);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.UpdateUITowerNext);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.GameLose);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.ClickEscape);
        
    }
}

/*
 * Runs a tower-defense level. A countdown coroutine ticks once per wait and advances the wave, a
 * spawn coroutine pulls enemies from the pool onto the start-to-end path, and global message
 * handlers track deaths, leaks, score and health. enemyList and ecList are added to and removed
 * from together as enemies spawn, reach the end, die or are recycled. On start a saved game is
 * read; if it holds a wave, time pauses until a message picks resume or discard, and resume
 * rebuilds towers, enemies and the unspawned queue. SaveGame, called on quit, writes counters,
 * enemies, towers and the remaining spawn queue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelManager : MonoBehaviour, IMsgSender,IMsgReceiver
{


    // 存储的关卡实体
    public static LevelManager instance;

    /// <summary>
    /// Each time a wave starts, WaveCountDown sets this to 30 before copying it into waveTime, so
    /// an Inspector value does not change the gap between waves.
    /// </summary>
    [Tooltip("每一波间隔时间")]
    public float waveIntervalTime = 30;

    /// <summary>
    /// Set by the next-wave button message; WaveCountDown starts a wave on its next tick and clears
    /// the flag.
    /// </summary>
    [Tooltip("立即下一波敌人")]
    public bool nextWave = false;

    /// <summary>
    /// Seconds between spawns within a wave; the wait is halved when the next enemy is a Speed
    /// type.
    /// </summary>
    [Tooltip("敌人刷新间隔时间")]
    public float enemyIntervalTime = 0.75f;

    /// <summary>
    /// Backing field for Health; writing it directly skips the clamp at zero.
    /// </summary>
    [Tooltip("起始生命值")]
    public int health = 20;
    /// <summary>
    /// -1 means not captured yet: the first read of MaxHealth copies the current health, so that
    /// read must come before any damage.
    /// </summary>
    private int maxHealth = -1;

    // 波间歇时间
    private float waveTime = 30;
    /// <summary>
    /// Period of the frame gate kept by UpdateIntervalFrame and read by GetFrame.
    /// </summary>
    private int interval = 4;

    // 分数
    public int Score { get; set; }
    public int Wave { get; set; }
    /// <summary>
    /// Negative writes clamp to 0, so TakeEnemyDamage can test for exactly 0 to detect the loss.
    /// </summary>
    public int Health
    {
        get
        {
            return health;
        }

        set
        {
            if (value < 0)
            {
                health = 0;
            }
            else
            {
                health = value;
            }
        }
    }
    public int MaxHealth
    {
        get
        {
            if (maxHealth == -1)
            {
                maxHealth = health;
            }
            return maxHealth;
        }
    }

    // 存储场景中的敌人对象
    public List<GameObject> enemyList;
    // 存储场景中的敌人控制类
    public List<EnemyControl> ecList;
    /// <summary>
    /// Unspawned part of the current wave: NextWave removes each entry as it spawns, and SaveGame
    /// stores what is left.
    /// </summary>
    private List<EnemyType> createEnemyList;



    private PoolManager pool;

    private Transform grid;
    private Transform gridEnemy;
    private Transform startPoint;
    private Transform endPoint;

    private GameObject restartWindow;
    /// <summary>
    /// Loaded save data kept between LoadGame and the player's resume or discard choice; DontLoad
    /// nulls the three lists.
    /// </summary>
    private XmlInfomation saveInfomation;
    private List<XmlEnemyData> saveEnemyData;
    private List<XmlTowerData> saveTowerData;
    private List<EnemyType> saveCreateData;


    /// <summary>
    /// Handlers are registered here rather than in Start, so they exist before any other object's
    /// Start can send a message.
    /// </summary>
    private void Awake()
    {
        instance = this;
        ReceiveMsg();
    }

    // Use this for initialization
    private void Start()
    {
        pool = PoolManager.Instance;

        // Needs objects named Grid, Enemy, EnemyStartPoint and EnemyEndPoint in the scene; Enemy
        // is dereferenced at once, so a missing one throws.
        grid = GameObject.Find("Grid").transform;
        gridEnemy = grid.Find("Enemy").transform;

        startPoint = grid.Find("EnemyStartPoint");
        endPoint = grid.Find("EnemyEndPoint");

        enemyList = new List<GameObject>();
        ecList = new List<EnemyControl>();
        QMsgDispatcher.SendGlobalMsg(this, MsgName.UpdateHealth, Health);

        // The countdown starts before LoadGame; a restored save later overwrites Wave and
        // waveTime.
        StartCoroutine(WaveCountDown());

        LoadGame();
        AudioController.Instance.SoundPlay(AudioName.EnterGameSound, ignoreStop : true);
        if (SDKInterface.Instance())
        {
            SDKInterface.Instance().ShowBannerAd();
        }
    }

    /// <summary>
    /// With interval 4 the counter after each call runs 1, 2, 3, 4, 0, 1, ..., so GetFrame is true
    /// on every fifth frame.
    /// </summary>
    private void UpdateIntervalFrame()
    {
        bool intervalEnd = (intervalFrame % interval == 0 && intervalFrame != 0);
        intervalFrame = intervalEnd ? 0 : intervalFrame + 1;
    }
    public bool GetFrame()
    {
        return intervalFrame == 0;
    }
    private int intervalFrame = 0;
    // Update is called once per frame
    private void Update()
    {
        UpdateIntervalFrame();
        if (GetFrame() == true)
        {
        }
    }

    private void OnApplicationQuit()
    {
        SaveGame();
    }

    /// <summary>
    /// waveTime counts down by one per tick from 30; the tick after it reaches 0, or any tick with
    /// nextWave set, raises Wave and starts a spawn run. Starting from 30, the first wave begins on
    /// the 31st tick.
    /// </summary>
    private IEnumerator WaveCountDown()
    {
        while (true)
        {
            if (waveTime <= 0 || nextWave)
            {
                waveIntervalTime = 30;
                waveTime = waveIntervalTime;
                nextWave = false;
                Wave++;

                // Started by name so OnRstartGame can stop it with StopCoroutine using the same
                // name.
                StartCoroutine("NextWave");
                QMsgDispatcher.SendGlobalMsg(this, MsgName.UpdateWaveCountDown, waveTime);
                QMsgDispatcher.SendGlobalMsg(this, MsgName.UpdateWave, Wave);
                yield return Yielders.GetWaitForSeconds(1f);
            }
            else
            {
                waveTime--;
                QMsgDispatcher.SendGlobalMsg(this, MsgName.UpdateWaveCountDown, waveTime);
                yield return Yielders.GetWaitForSeconds(1f);
            }
        }
    }

    /// <summary>
    /// Spawns this wave's enemies in order. It loops over a copy because each spawned type is
    /// removed from createEnemyList, which must hold only the unspawned remainder for SaveGame.
    /// </summary>
    private IEnumerator NextWave()
    {
        List<EnemyType> list = GetEnemyListWithWave(Wave);
        createEnemyList = list;
        List<EnemyType> copy = new List<EnemyType>(createEnemyList);

        AudioController.Instance.SoundPlay(AudioName.RoundStartSound, ignoreStop : true);
        QMsgDispatcher.SendGlobalMsg(this, MsgName.Createing);

        for (int i = 0; i < copy.Count; ++i)
        {
            GameObject enemy = pool.GetEnemy(copy[i]);
            enemy.transform.parent = gridEnemy;
            enemy.transform.position = startPoint.position;
            enemyList.Add(enemy);

            // Enemy health comes from the data table for this type at the current Wave.
            int healthValue = XmlOperation.GetEnemyValueData(copy[i], Wave);


            EnemyControl ec = enemy.GetComponent<EnemyControl>();

            ec.Reset(healthValue,Wave, startPoint, endPoint);
            ecList.Add(ec);

            list.Remove(copy[i]);

            // A shorter wait precedes a Speed enemy: with 0.75, the gap before it is 0.375 s.
            if (i < copy.Count - 1 && copy[i + 1] == EnemyType.Speed)
            {
                yield return Yielders.GetWaitForSeconds(enemyIntervalTime / 2);
            }
            else
            {
                yield return Yielders.GetWaitForSeconds(enemyIntervalTime);
            }
        }
        QMsgDispatcher.SendGlobalMsg(this, MsgName.CreateOver);
    }

    /// <summary>
    /// Same spawn loop over a given list, used to resume the queue restored from a save.
    /// </summary>
    private IEnumerator NextWave(List<EnemyType> list)
    {
        createEnemyList = list;
        List<EnemyType> copy = new List<EnemyType>(createEnemyList);

        AudioController.Instance.SoundPlay(AudioName.RoundStartSound, ignoreStop : true);
        QMsgDispatcher.SendGlobalMsg(this, MsgName.Createing);

        for (int i = 0; i < copy.Count; ++i)
        {
            GameObject enemy = pool.GetEnemy(copy[i]);
            enemy.transform.parent = gridEnemy;
            enemy.transform.position = startPoint.position;
            enemyList.Add(enemy);

            int healthValue = XmlOperation.GetEnemyValueData(copy[i], Wave);
            EnemyControl ec = enemy.GetComponent<EnemyControl>();

            ec.Reset(healthValue,Wave, startPoint, endPoint);
            ecList.Add(ec);

            list.Remove(copy[i]);

            if (i < copy.Count - 1 && copy[i + 1] == EnemyType.Speed)
            {
                yield return Yielders.GetWaitForSeconds(enemyIntervalTime / 2);
            }
            else
            {
                yield return Yielders.GetWaitForSeconds(enemyIntervalTime);
            }
        }
        QMsgDispatcher.SendGlobalMsg(this, MsgName.CreateOver);
    }

    /// <summary>
    /// Chooses enemies by Wave mod 10: wave 13 gives 3 and ten Speed enemies, while wave 20 gives 0
    /// and a single Boss.
    /// </summary>
    private List<EnemyType> GetEnemyListWithWave(int wave)
    {
        List<EnemyType> list = new List<EnemyType>();
        switch (wave % 10)
        {
            case 1:
            case 2:
            case 4:
            case 5:
                {
                    for (int i = 0; i < 10; ++i)
                    {
                        list.Add(EnemyType.Normal);
                    }
                    break;
                }

            case 3:
                {
                    for (int i = 0; i < 10; ++i)
                    {
                        list.Add(EnemyType.Speed);
                    }
                    break;
                }

            case 7:
                {
                    for (int i = 0; i < 10; ++i)
                    {
                        list.Add(EnemyType.Speed);
                    }
                    break;
                }

            case 6:
                {
                    for (int i = 0; i < 10; ++i)
                    {
                        list.Add(EnemyType.FissionBig);
                    }
                    break;
                }

            case 8:
                {
                    for (int i = 0; i < 5; ++i)
                    {
                        list.Add(EnemyType.FissionBig);
                    }

                    for (int i = 0; i < 5; ++i)
                    {
                        list.Add(EnemyType.Speed);
                    }
                    break;
                }

            case 9:
                {
                    for (int i = 0; i < 5; ++i)
                    {
                        // Five random pairs: int Random.Range excludes the upper bound, so each
                        // type is enum value 0, 1 or 2 and appears twice in a row.
                        int enNum = Random.Range(0, 3);
                        EnemyType enemyType = (EnemyType)enNum;
                        list.Add(enemyType);
                        list.Add(enemyType);
                    }
                    break;
                }

            case 0:
                {
                    list.Add(EnemyType.Boss);
                    break;
                }
        }

        return list;
    }

    /// <summary>
    /// Recreates saved enemies at their saved positions with saved buff and health, using table
    /// health for the current Wave.
    /// </summary>
    private void ResetEnemy()
    {
        for (int i = 0; i < saveEnemyData.Count; ++i)
        {
            // Saved names are the GameObject names written by SaveGame, so a pooled object's name
            // must match an EnemyType member or Enum.Parse throws.
            EnemyType enemyType = (EnemyType)System.Enum.Parse(typeof(EnemyType), saveEnemyData[i].name);
            GameObject enemy = pool.GetEnemy(enemyType);
            enemy.transform.parent = gridEnemy;
            // The two-argument Vector3 sets z to 0.
            enemy.transform.position = new Vector3(saveEnemyData[i].vecX, saveEnemyData[i].vecY);
            enemyList.Add(enemy);
            int healthValue = XmlOperation.GetEnemyValueData(enemyType, Wave);
            EnemyControl ec = enemy.GetComponent<EnemyControl>();
            ec.Reset(healthValue, saveEnemyData[i].buff, startPoint, endPoint, saveEnemyData[i].health);
            ecList.Add(ec);
        }
    }


    /// <summary>
    /// Costs one life per enemy that reaches the end; at zero it freezes time, submits the score
    /// and sends GameLose.
    /// </summary>
    private void TakeEnemyDamage(GameObject enemy)
    {
        Health--;

        AudioController.Instance.SoundPlay(AudioName.HealthDownSound, ignoreStop : true);

        // Vibrates only when the shake setting is on and the SDK object exists.
        if (!XmlOperation.IsUnShake() && SDKInterface.Instance())
        {
            SDKInterface.Instance().Vibrate(1L);
        }
        QMsgDispatcher.SendGlobalMsg(this, MsgName.UpdateHealth, Health);

        if (Health == 0)
        {
            Time.timeScale = 0;
            if (SDKInterface.Instance())
            {
                SDKInterface.Instance().HideBannerAd();
                SDKInterface.Instance().SubmitScore(Score);
            }

            QMsgDispatcher.SendGlobalMsg(this, MsgName.GameLose, Score);
        }
    }

    /// <summary>
    /// A first run adds FirstGame; otherwise a save with a non-zero wave pauses time, shows
    /// RestartWindow and keeps the data in fields for LoadAndRestart.
    /// </summary>
    private void LoadGame()
    {
        XmlInfomation saveInfomation;

        List<XmlTowerData> saveTowers;
        List<XmlEnemyData> saveEnemyList;
        List<EnemyType> createList;
        XmlOperation.LoadXML(out saveInfomation, out saveTowers, out saveEnemyList, out createList);
        XmlOperation.RestoreXml();

        if (XmlOperation.IsFirstGame())
        {
            gameObject.AddComponent<FirstGame>();
        }
        else if (saveInfomation.wave != 0)
        {
            Time.timeScale = 0;

            restartWindow = GameObject.Find("Canvas").transform.Find("RestartWindow").gameObject;
            restartWindow.SetActive(true);

            // save
            this.saveInfomation = saveInfomation;
            this.saveEnemyData = saveEnemyList;
            this.saveTowerData = saveTowers;
            this.saveCreateData = createList;
        }
    }

    /// <summary>
    /// Runs on the LoadSaveAndRestartGame message; both saved tower strings must parse as TowerType
    /// members.
    /// </summary>
    private void LoadAndRestart()
    {
        // save
        Wave = saveInfomation.wave;
        waveTime = saveInfomation.waveCountDown;
        Score = saveInfomation.waveScore;
        Health = saveInfomation.health;

        TowerType storeTower = (TowerType)System.Enum.Parse(typeof(TowerType), saveInfomation.storeTower);
        TowerType selectionTower = (TowerType)System.Enum.Parse(typeof(TowerType), saveInfomation.selectionTower);

        BuildManager.instance.currTowerType = selectionTower;
        BuildManager.instance.changeTowerType = storeTower;

        // Wave is restored above, before ResetChessboard, because ResetEnemy computes enemy health
        // from it.
        ResetUI(storeTower, selectionTower);
        ResetChessboard();

        Time.timeScale = 1;
    }

    /// <summary>
    /// Discarding keeps the fresh state begun in Start and resumes time.
    /// </summary>
    private void DontLoad()
    {
        restartWindow.SetActive(false);

        saveEnemyData = null;
        saveTowerData = null;
        saveCreateData = null;

        Time.timeScale = 1;
    }

    /// <summary>
    /// Skipped before the first wave and while an active GameOverWindow exists, since
    /// GameObject.Find only sees active objects.
    /// </summary>
    public void SaveGame()
    {
        Debug.Log("Save0");
        if (Wave == 0 || GameObject.Find("GameOverWindow"))
        {
            return;
        }
        Debug.Log("Save1");
        XmlInfomation saveInfomation;

        //保存信息
        saveInfomation = new XmlInfomation();
        saveInfomation.wave = Wave;
        saveInfomation.waveCountDown = waveTime;
        saveInfomation.waveScore = Score;
        saveInfomation.health = Health;
        saveInfomation.selectionTower = BuildManager.instance.currTowerType.ToString();
        saveInfomation.storeTower = BuildManager.instance.changeTowerType.ToString();

        List<XmlEnemyData> saveEnemyData = new List<XmlEnemyData>();
        //保存敌人
        for (int i = 0; i < enemyList.Count; ++i)
        {
            // Each live enemy is saved with its name, 2D position, current Combat health and buff
            // percent.
            EnemyControl ec = enemyList[i].GetComponent<EnemyControl>();
            Combat combat = enemyList[i].GetComponent<Combat>();

            string name = enemyList[i].name;
            float vecX = enemyList[i].transform.position.x;
            float vecY = enemyList[i].transform.position.y;
            int health = combat.Health;
            int buff = ec.buffPercent;
             
            XmlEnemyData ed = new XmlEnemyData(name, vecX, vecY, health, buff);
            saveEnemyData.Add(ed);
        }

        List<GameObject> towerList = BuildManager.instance.towerList;
        List<XmlTowerData> saveTowerData = new List<XmlTowerData>();
        for (int i = 0; i < towerList.Count; ++i)
        {
            string name = towerList[i].name;
            TowerControl tc = towerList[i].GetComponent<TowerControl>();
            // A cell packs as x*10 + y, so cell (3,7) becomes 37; the index stays unique only
            // while y is below 10.
            int arrayPosX = tc.parentCell.x * 10;
            int arrayPosY = tc.parentCell.y;
            int arrayNumIndex = arrayPosX + arrayPosY;
            float buff = tc.BuffPercent;
            XmlTowerData td = new XmlTowerData(name, arrayNumIndex, buff);
            saveTowerData.Add(td);
        }

        // createEnemyList here is the unspawned remainder of the current wave.
        XmlOperation.SaveXml(saveInfomation, saveTowerData, saveEnemyData, createEnemyList);
    }

    /// <summary>
    /// Resumes spawning the saved queue, rebuilds towers and enemies, then closes the window and
    /// resumes time.
    /// </summary>
    private void ResetChessboard()
    {
        StartCoroutine("NextWave", saveCreateData);

        

        BuildManager.instance.ResetTower(saveTowerData);
        ResetEnemy();
        restartWindow.SetActive(false);
        Time.timeScale = 1;
    }

    /// <summary>
    /// Pushes the restored values to the UI listeners.
    /// </summary>
    private void ResetUI(TowerType storeTower, TowerType selectionTower)
    {
        QMsgDispatcher.SendGlobalMsg(this, MsgName.UpdateHealth, saveInfomation.health);
        QMsgDispatcher.SendGlobalMsg(this, MsgName.UpdateScore, saveInfomation.waveScore);
        QMsgDispatcher.SendGlobalMsg(this, MsgName.UpdateWave, saveInfomation.wave);
        QMsgDispatcher.SendGlobalMsg(this, MsgName.UpdateWaveCountDown, saveInfomation.waveCountDown);
        QMsgDispatcher.SendGlobalMsg(this, MsgName.UpdateUITowerChange, storeTower, selectionTower);
    }



    #region MsgAction
    private void OnDontLoadSave(object[] paramList)
    {
        DontLoad();
    }

    private void OnLoadSaveRestart(object[] paramList)
    {
        LoadAndRestart();
    }

    /// <summary>
    /// An enemy reaching the end costs health and leaves both tracking lists.
    /// </summary>
    private void OnEnemyReached(object[] paramList)
    {
        GameObject enemyObj = (GameObject)paramList[0];
        TakeEnemyDamage(enemyObj);
        enemyList.Remove(enemyObj);
        ecList.Remove(enemyObj.GetComponent<EnemyControl>());
    }

    private void OnEnemyDead(object[] paramList)
    {
        GameObject enemyObj = (GameObject)paramList[0];
        EnemyType enemyType = (EnemyType)paramList[1];
        enemyList.Remove(enemyObj);
        ecList.Remove(enemyObj.GetComponent<EnemyControl>());
        // Kill score scales with wave: a Boss gives 10 * Wave, 100 at wave 10; any other enemy
        // gives Wave.
        Score += enemyType == EnemyType.Boss ? 10 * Wave : Wave;

        AudioController.Instance.SoundPlay(AudioName.EnemyDeadSound, ignoreStop : true);
        QMsgDispatcher.SendGlobalMsg(this, MsgName.UpdateScore, Score);
    }

    private void OnNextWaveButtonClick(object[] paramList)
    {
        nextWave = true;
    }

    /// <summary>
    /// Stops spawning, resets counters to their start values and returns every tracked enemy to the
    /// pool before clearing both lists.
    /// </summary>
    private void OnRstartGame(object[] paramList)
    {
        StopCoroutine("NextWave");

        nextWave = false;
        health = 20;

        Score = 0;
        Wave = 0;
        // Sets maxHealth so MaxHealth reports 20 after a restart.
        maxHealth = health;

        waveTime = 30;

        BuildManager.instance.OnRestartGame();

        for (int i = 0; i < enemyList.Count; i++)
        {
            PoolManager.Instance.RecycleEnemy(enemyList[i]);
        }

        enemyList.Clear();
        ecList.Clear();
        if (SDKInterface.Instance())
        {
            SDKInterface.Instance().ShowBannerAd();
        }
    }
    #endregion



    #region QMaUI
    /// <summary>
    /// UnReceiveMsg undoes these same six registrations on destroy.
    /// </summary>
    private void ReceiveMsg()
    {
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.EnemyReached, OnEnemyReached);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.EnemyDead, OnEnemyDead);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.RestartGame, OnRstartGame);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.NextWaveButtonClick, OnNextWaveButtonClick);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.LoadSaveAndRestartGame, OnLoadSaveRestart);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.DontLoadSaveAndContinueGame, OnDontLoadSave);
    }

    private void UnReceiveMsg()
    {
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.EnemyReached);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.EnemyDead);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.RestartGame);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.NextWaveButtonClick);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.LoadSaveAndRestartGame);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.DontLoadSaveAndContinueGame);
    }

    private void OnDestroy()
    {
        UnReceiveMsg();
    }
    #endregion
}

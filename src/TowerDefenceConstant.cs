/*
 * Declares the shared enums for enemies, towers, bullets, sounds, pathfinding and the message
 * names sent over the global QMsgDispatcher channel, plus the OnReached callback type.
 */
using UnityEngine;

public enum EnemyType
{
    Normal,
    FissionBig,//分裂为小的怪物
    Speed,//加速
    Boss,
    FissionSmall
}

public enum EnemyState
{
    Idle,
    Moving
}

public enum TowerType
{
    Red,
    Yellow,
    Green,
    Blue,
    /// <summary>
    /// CommonTower and Bomb are drawn by UIController with one combined sprite and no head image.
    /// </summary>
    CommonTower,
    Bomb,
    /// <summary>
    /// Null marks an empty store slot; UIController deactivates the store image when it receives
    /// this value.
    /// </summary>
    Null
}

public enum BuildState
{
    Broken,
    Running,//运行
    Freeze,
}

public enum ArmorValueType
{
    None,
    Low,
    Medium,
    Hight
}

public enum MsgName
{
    ClickEscape,
    /// <summary>
    /// 波次倒计时 第一个参数float倒计时数
    /// </summary>
    UpdateWaveCountDown,
    /// <summary>
    /// 第一个参数int 波次
    /// </summary>
    UpdateWave,
    /// <summary>
    /// 第一个参数int 分数值
    /// </summary>
    UpdateScore,
    /// <summary>
    /// 第一个参数int 生命值
    /// </summary>
    UpdateHealth,
    /// <summary>
    /// 第一个参数TowerType 类型，第二个参数float 冷却时间
    /// </summary>
    UpdateUITowerNext,
    /// <summary>
    /// UIController reads two TowerType arguments: first the stored tower, then the next tower.
    /// </summary>
    UpdateUITowerChange,
    /// <summary>
    /// Carries the tower GameObject, whose name must be a TowerType name followed by one rank
    /// digit.
    /// </summary>
    DisplayTowerInfomation,
    ChangeTowerButtonClick,
    NextWaveButtonClick,
    /// <summary>
    ///  波次开始
    /// </summary>
    Createing,
    /// <summary>
    /// 波次结束
    /// </summary>
    CreateOver,
    EnemyReached,
    EnemyDead,

    CantReached,//不能到达目的地
    CanReached,//可以
    StartPointFindPath,
    ReScan,
    UpdatePath,

    /// <summary>
    /// UIController reads the first argument as the int score shown on the lose panel.
    /// </summary>
    GameLose,
    RestartGame,
    LoadSaveAndRestartGame,
    DontLoadSaveAndContinueGame,
    ReplenishTowerSound
}

public enum QMsgChannel
{
    Global
}

public enum PathfinderType 
{
    GridBased,
    WaypointBased
}

public enum BulletType
{
    Red,
    RedHit,
    Yellow,
    YellowHit,
    Green,
    GreenHit,
    Blue,
    BlueHit

}

public enum AudioName
{
    EnterGameSound,
    GameStartSound,
    RoundStartSound,
    PressButtonSound,
    HealthDownSound,
    TowerBuildSound,
    TowerCoolDownSound,
    TowerMergeSound,
    Error,
    YellowTowerSound,
    BlueTowerSound,
    RedTowerSound,
    GreenTowerSound,
    EnemyDeadSound,
    EnemyTakeDamageSound
}

public delegate void OnReached();

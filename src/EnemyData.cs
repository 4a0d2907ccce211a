using System.Collections.Generic;
using UnityEngine;

public class EnemyData
{
    /// <summary>
    /// 怪物可以逃跑的话，红心数量减一
    /// </summary>
    public int escapeValue;
    /// <summary>
    /// 钻石的出现的几率
    /// </summary>
    public float diamondChance;
    /// <summary>
    /// 拥有的钻石的数量
    /// </summary>
    public int diamond;
    /// <summary>
    /// 死亡时间
    /// </summary>
    public float deadTime;
    /// <summary>
    /// 移动路径
    /// </summary>
    public List<Vector3> path;
    /// <summary>
    /// 生命值
    /// </summary>
    public int health;
    /// <summary>
    /// 防止爆炸去扣多处血
    /// </summary>
    public int origiHealth;
    /// <summary>
    /// 警惕距离 (发现防御塔的距离)
    /// </summary>
    public float alertDistance;
    /// <summary>
    /// 攻击距离 (攻击防御塔的距离)
    /// </summary>
    public float attackDistance;
    /// <summary>
    /// 攻击速度
    /// </summary>
    public float attackSpeed;
    /// <summary>
    /// 攻击下限
    /// </summary>
    public int attackMin;
    /// <summary>
    /// 攻击上限
    /// </summary>
    public int attackMax;
    /// <summary>
    /// 当前坐标所处下标 (GameLevelControl.path[currPointIndex])
    /// </summary>
    public int currPointIndex;
}

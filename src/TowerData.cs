using UnityEngine;

public class TowerData
{
    public int damage;//攻击伤害
    public float range;//攻击范围
    public float type;//攻击类型
}

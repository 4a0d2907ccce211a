/*
 * A boss enemy that registers a hit callback so each incoming hit has a skillPercent chance (0.05,
 * about 5%) of dealing zero damage.
 */
using UnityEngine;

//方块类小怪控制脚本
public class BossControl : EnemyControl
{

    public BossControl()
    {

    }


    //几率免伤几率
    public float skillPercent = 0.05f;

    protected override void Init()
    {
        base.Init();
        combat.AddBeHittedCallBack(parry);
    }
    void parry(GameObject sender, GameObject attacker, ref int damage)
    {
        float percent = Random.Range(0f, 1f);
        if (percent < skillPercent)
        {
            damage = 0;
        }
    }
}

/*
 * On death, spawns two FissionSmall enemies from the pool at the parent's local position and
 * rotation. They get the parent's path state and a health value read for FissionSmall at the same
 * buffPercent, and are added to LevelManager's lists before the parent's own death handling runs.
 */
using UnityEngine;

//分裂大怪控制脚本，继承移动小怪的控制脚本，调用方式相同
public class FissionBigControl : EnemyControl
{

    public FissionBigControl()
    {

    }

    /// <summary>
    /// 两个分裂的预制体对象
    /// </summary>
    public GameObject fissionSmallPrefab;

    protected override void DeadCb(GameObject sender, GameObject attacker)
    {
        GameObject small1 = PoolManager.Instance.GetEnemy(EnemyType.FissionSmall, true);
        GameObject small2 = PoolManager.Instance.GetEnemy(EnemyType.FissionSmall, true);
        int healthValue = XmlOperation.GetEnemyValueData(EnemyType.FissionSmall, buffPercent);

        small1.transform.parent = this.transform.parent;
        small1.transform.localPosition = this.transform.localPosition;
        small1.transform.localRotation = this.transform.localRotation;
        small2.transform.parent = this.transform.parent;
        small2.transform.localPosition = this.transform.localPosition;
        small2.transform.localRotation = this.transform.localRotation;
        FissionSmallControl c1 = small1.GetComponent<FissionSmallControl>();
        FissionSmallControl c2 = small2.GetComponent<FissionSmallControl>();
        // Both children are given the same path list objects as the parent, not copies.
        c1.SetPath(path, newPath, currPointIndex, currMoveDirection, isReached);
        c2.SetPath(path, newPath, currPointIndex, currMoveDirection, isReached);

        // The child-state Reset starts no new path search, so both children carry on from the
        // parent's current waypoint.
        c1.Reset(healthValue, buffPercent, startPoint, endPoint, state);
        c2.Reset(healthValue, buffPercent, startPoint, endPoint, state);

        LevelManager.instance.enemyList.Add(small1);
        LevelManager.instance.enemyList.Add(small2);
        LevelManager.instance.ecList.Add(c1);
        LevelManager.instance.ecList.Add(c2);

        base.DeadCb(sender, attacker);
    }

}

/*
 * Applies a slow debuff to enemies inside this tower's trigger and damages the first active enemy
 * in its list. Each entering enemy gets a slow entry keyed to this tower and a pooled BlueHit
 * effect parented to it. While at least one slowed enemy remains, the tower's area effect object
 * ("bullet") stays visible and a looping sound coroutine runs. Trigger exit, the global dead and
 * reached messages, and OnRecycle each undo the debuff and return the effect to the pool. The
 * bullet object is only created in SetBuffpercent, so one of those overloads must run before the
 * trigger handlers or Attack use it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BlueTowerControl : TowerControl, IMsgReceiver
{
    /// 减速子弹
    ///1.命中子弹后：减速器减速等级+buff参数等级为减速效果
    ///2.12格半径、12*6.25格半径
    ///3.减速时间固定15s,需要协程和物体销毁提前取消debuff
    ///4.可在建建筑前怪不离开效果
    ///5.第一个炮台的时候有一次音效，所有炮台声音堆叠


    #region  属性
    private List<Combat> slowlyList;
    private List<GameObject> bulletHitList;
    /// <summary>
    /// This value is passed as the SlowlyDebuffInfo level, and Combat turns it into a speed factor
    /// of 1 - level, so 0.25 leaves enemies at 0.75 of their speed.
    /// </summary>
    [Tooltip("减速等级")]
    public float slowlyLevel = 0.25f;
    /// <summary>
    /// Degrees per second that the head turns around its z axis while a target exists.
    /// </summary>
    public float rotateSpeed = 120f;

    #endregion

    protected override void Init()
    {
        base.Init();
        // The trigger and message handlers use slowlyList, so Init must run before any enemy
        // enters.
        slowlyList = new List<Combat>();
    }
    public override void SetBuffpercent(float percent)
    {
        base.SetBuffpercent(percent);
        // The bullet is created only on the first call, so later buff changes keep the existing
        // object and its scale. The scale is realAttackRange / 12: a range of 12 gives scale 1 and
        // a range of 24 gives scale 2.
        if(bullet == null)
        {
            bullet = PoolManager.Instance.GetBullet(BulletType.Blue, true);
            bullet.transform.parent = this.transform;
            bullet.transform.position = this.transform.position;
            float value = realAttackRange/12;
            bullet.transform.localScale = new Vector3(value, value, value);
            // The bullet stays hidden until the first enemy is slowed.
            bullet.SetActive(false);
        }
        
    }

    
    /// <summary>
    /// This does the same one-time bullet setup as the single-argument overload.
    /// </summary>
    public override void SetBuffpercent(int towerCount, float percent)
    {
        base.SetBuffpercent(towerCount, percent);
        if(bullet == null)
        {
            bullet = PoolManager.Instance.GetBullet(BulletType.Blue, true);
            bullet.transform.parent = this.transform;
            bullet.transform.position = this.transform.position;
            float value = realAttackRange / 12;
            bullet.transform.localScale = new Vector3(value, value, value);
            bullet.SetActive(false);
        }
    }
    protected override void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Enemy"))
        {
            enemys.Add(other.gameObject);
            Combat c = other.GetComponent<Combat>();
            //减速Debuff
            c.AddSlowlyDebuff(new SlowlyDebuffInfo(15, slowlyLevel, name, this.gameObject));
            // The count is checked before the Add, so the effect is shown and the sound started
            // only when the first slowed enemy arrives.
            if (slowlyList.Count == 0)
            {
                bullet.SetActive(true);
                StartCoroutine("PlaySound");
            }
            slowlyList.Add(c);
            // Exit, death and recycle find this effect again by the child name "BlueHit".
            GameObject blueHit =  PoolManager.Instance.GetBullet(BulletType.BlueHit, true);
            blueHit.transform.parent = other.transform;
            blueHit.transform.localPosition = Vector3.zero;
        }
    }
	
    protected override void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Enemy"))
        {
            enemys.Remove(other.gameObject);
            Combat c = other.GetComponent<Combat>();
            c.RemoveSlowlyDebuff(this.gameObject);      
            // Because Remove comes after this check, a count of 1 means the last slowed enemy is
            // leaving, so the effect and sound stop.
            if (slowlyList.Count == 1)
            {
                bullet.SetActive(false);
                StopCoroutine("PlaySound");
            }
            slowlyList.Remove(c);
            GameObject o = other.transform.Find("BlueHit").gameObject;
            PoolManager.Instance.RecycleBullet(o);
        }
    }

    /// <summary>
    /// This handles both EnemyDead and EnemyReached, and paramList[0] is the enemy GameObject. The
    /// effect is recycled only if the enemy is still in enemys, and the debuff is removed only if
    /// it is still in slowlyList, so an enemy that already left the trigger is skipped.
    /// </summary>
    void OnEnemyDeadOrReached(params object[] paramList)
    {
        GameObject pObj = (GameObject)paramList[0];
        if (enemys.Contains(pObj))
        {
            enemys.Remove(pObj);
            //统一处理一下子弹的debuff
            GameObject o = pObj.transform.Find("BlueHit").gameObject;
            PoolManager.Instance.RecycleBullet(o);
        }
        Combat c = pObj.GetComponent<Combat>();
        if (slowlyList.Contains(c))
        {
            c.RemoveSlowlyDebuff(this.gameObject);
            if (slowlyList.Count == 1)
            {
                bullet.SetActive(false);
                StopCoroutine("PlaySound");
            }
            slowlyList.Remove(c);
        }
    }

    public override void Attack()
    {
        if (enemys != null && enemys.Count != 0 && running)
        {
            Combat lastCombat = null;
            // Inactive entries are removed as the loop goes, and i-- keeps the index on the
            // element that shifts into the freed slot. The first active enemy becomes the target
            // and the loop ends.
            for (int i = 0; i < enemys.Count; ++i)
            {
                if (!enemys[i].activeInHierarchy)
                {
                    enemys.RemoveAt(i--);
                }
                else
                {
                    lastCombat = enemys[i].GetComponent<Combat>();
                    combat.TargetObject = enemys[i];
                    break;
                }
            }
            // If every entry was inactive, TargetObject can still hold an earlier target, so it is
            // checked here again.
            if (combat.TargetObject == null || !combat.TargetObject.activeInHierarchy)
            {
                return;
            }
            
            // SendBullet ignores its argument and hits combat.TargetCombat.
            SendBullet(lastCombat);
            if (lastCombat != null && lastCombat.transform != null)
            { 
                 // The turn is scaled by deltaTime, so it happens at rotateSpeed degrees per
                 // second whatever the frame rate.
                 head.transform.Rotate(0, 0, Time.deltaTime * rotateSpeed);
            }
        }
        else
        {
            // With no enemies, the target is cleared and the visible effect and sound are stopped.
            combat.TargetObject = null;
            if (bullet.activeInHierarchy)
            {              
                bullet.SetActive(false);           
                StopCoroutine("PlaySound");
            }
        }       
    }

    public override void SendBullet(Combat tc)
    {
        // CheckCanAttack needs the attack interval to have passed and the target to be alive. The
        // timer is reset here because the SendDamage(int) overload does not reset it.
        if(combat.CheckCanAttack(combat.TargetCombat))
        {
            combat.CurrAttackDeltaTime = 0;
            combat.SendDamage(realDamage);
        }
    }
    /// <summary>
    /// This plays the tower sound every 1.5 seconds until it is stopped by name. The coroutine must
    /// be started and stopped by its string name, because StopCoroutine with a string only stops
    /// coroutines that were started by name.
    /// </summary>
    IEnumerator PlaySound()
    {
        while (true)
        {
            AudioController.Instance.SoundPlay(AudioName.BlueTowerSound, 1f, true);
            yield return Yielders.GetWaitForSeconds(1.5f);
        }
       
    }
    public override void OnRecycle()
    {
        // This check runs before base.OnRecycle, so it sees the enemy list as it was before
        // recycling.
        if(enemys.Count != 0)
        {
            AudioController.Instance.SoundStop(AudioName.BlueTowerSound);
        }
        base.OnRecycle();
        for (int i = 0; i < slowlyList.Count; ++i)
        {
            // Only enemies that are still active get the debuff removed and their BlueHit effect
            // recycled.
            if (slowlyList[i].gameObject.activeInHierarchy)
            {
                slowlyList[i].RemoveSlowlyDebuff(this.gameObject);
                GameObject o = slowlyList[i].transform.Find("BlueHit").gameObject;
                PoolManager.Instance.RecycleBullet(o);
            }
        }
        slowlyList.Clear();
        bullet.SetActive(false);
        StopCoroutine("PlaySound");
    }
    protected override void ReceiveMsg()
    {
        base.ReceiveMsg();        
        // One handler serves both messages, since death and reaching the end need the same
        // cleanup.
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.EnemyDead, OnEnemyDeadOrReached);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.EnemyReached, OnEnemyDeadOrReached);
    }

    protected override void UnReceiveMsg()
    {
        base.UnReceiveMsg();
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.EnemyDead);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.EnemyReached);
    }
}

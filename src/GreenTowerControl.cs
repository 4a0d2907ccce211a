/*
 * Laser tower built on TowerControl. Each frame, Attack picks the first live enemy in range.
 * DisplayLaser shows or hides one persistent pooled laser aimed at that target. SendBullet casts a
 * ray toward the target and damages every Enemy-layer object along it. A looping sound coroutine
 * runs while at least one enemy is tracked. It stops when the list empties, through trigger exits
 * or the dead and reached messages.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GreenTowerControl : TowerControl
{
    private LayerMask mask;
    public float width;
    public float LaserDistance = 25;
    protected override void Init()
    {
        base.Init();
        mask = LayerMask.GetMask("Enemy");

    }
    /// <summary>
    /// Replaces the base Update entirely, so the base countdown that recycles a stopped tower does
    /// not run here.
    /// </summary>
    protected override void Update()
    {
        Attack();
        DisplayLaser(combat.TargetObject!=null);
    }
    protected override void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Enemy"))
        {
            enemys.Add(other.gameObject);
            // The sound starts only when the first enemy enters, so one PlaySound coroutine runs
            // at a time. The string form lets StopCoroutine stop it by name.
            if (enemys.Count == 1)
            {
                StartCoroutine("PlaySound");
            }
        }
    }
    protected override void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Enemy"))
        {
            enemys.Remove(other.gameObject);
            // The sound stops only when the last tracked enemy leaves.
            if (enemys.Count == 0)
            {
                StopCoroutine("PlaySound");
            }
        }
    }
    public override void Attack()
    {
        if (enemys != null && enemys.Count > 0 && running)
        {
            Combat tc = null;
            for (int i = 0; i < enemys.Count; i++)
            {
                if (!enemys[i].activeInHierarchy)
                {
                    // i-- makes the item that shifts into slot i be checked next instead of
                    // skipped.
                    enemys.RemoveAt(i--);
                }
                else
                {
                    tc = enemys[i].GetComponent<Combat>();
                    combat.TargetObject = enemys[i];
                    break;
                }
            }
            if (combat.TargetObject == null || !combat.TargetObject.activeInHierarchy)
            {
                // Clearing the target makes the next DisplayLaser call hide the laser.
                combat.TargetObject = null;
                return;
            }
            SendBullet(tc);
            if (tc != null && tc.transform != null)
            {
                Vector3 targetV = tc.transform.position;
                LookAt(head.transform, targetV);
            }
        }
        else
        {
            combat.TargetObject = null;
        }
    }

    public override void OnRecycle()
    {
        // The tower sound plays only while enemies are tracked, so it is stopped only in that
        // case.
        if (enemys.Count > 0)
        {
            AudioController.Instance.SoundStop(AudioName.GreenTowerSound);
        }
        base.OnRecycle();
        // The laser is returned to the pool and nulled, so DisplayLaser fetches a fresh one next
        // time.
        PoolManager.Instance.RecycleBullet(this.bullet);
        bullet = null;
    }
    private void DisplayLaser(bool v)
    {
        if (bullet == null)
        {
            // The laser is fetched once and then only toggled and rotated each frame. Its particle
            // size is 0.2 of attackRange, so a range of 15 gives 3. This local width, not the
            // field, sets the size.
            bullet = PoolManager.Instance.GetBullet(BulletType.Green, true);
            bullet.transform.parent = gridBullet;
            bullet.transform.position = this.firePosition.position;
            ParticleSystem ps = bullet.transform.GetChild(0).GetComponent<ParticleSystem>();
            float width = this.attackRange*0.2f;
            ps.startSize = width;
        }
        bullet.gameObject.SetActive(v);
        if (v)
        {
            // The laser is rotated only about z, at the angle from LaserLookAt, to point from the
            // tower toward the target.
            Quaternion rot = Quaternion.Euler(0, 0, LaserLookAt(combat.TargetObject.transform.position));
            bullet.transform.localRotation = rot;
        }
    }
    protected float LaserLookAt(Vector3 targetV)
    {
        Vector3 dir = targetV - transform.position;
        dir.z = 0;
        // Vector3.Angle gives an unsigned 0 to 180 degrees. A downward direction (dot with up
        // below 0) is mapped to 360 minus the angle. Straight down gives 90, then 270. Straight
        // left gives 180 with dot 0, so it stays 180.
        float rotationZ = Vector3.Angle(dir, Vector3.right);
        dir = Vector3.Normalize(dir);
        float dot = Vector3.Dot(dir, Vector3.up);
        if (dot < 0)
        {
            rotationZ = 360 - rotationZ; 
        }
        return rotationZ;
    }
    /// <summary>
    /// 绿色防御塔 造成的是范围攻击
    /// </summary>
    /// <param name="tc"></param>
    public override void SendBullet(Combat tc)
    {
        if (combat.CheckCanAttack(combat.TargetCombat))
        {
            // The ray starts at the tower and points at the current target. It runs 100 units on
            // the Enemy layer, so it also hits enemies beyond the target.
            Ray ray = new Ray(transform.position, tc.transform.position - transform.position);
            RaycastHit[] hit = Physics.RaycastAll(ray, 100, mask);
            if (hit.Length > 0)
            {
                //重置攻击时间
                combat.CurrAttackDeltaTime = 0;
                for (int i = 0; i < hit.Length; i++)
                {
                    Combat tarCombat = hit[i].transform.GetComponent<Combat>();
                    tarCombat.TakeDamage(gameObject, this.realDamage);
                }
            }
        }
    }
    private IEnumerator PlaySound()
    {
        while (true)
        {
            AudioController.Instance.SoundPlay(AudioName.GreenTowerSound, 1f, true);
            // The sound is replayed every 1.5 seconds until the coroutine is stopped.
            yield return Yielders.GetWaitForSeconds(1.5f);
        }
    }
    /// <summary>
    /// 收到消息后的处理
    /// </summary>
    protected override void ReceiveMsg()
    {
        base.ReceiveMsg();
        // Both messages share one handler, which expects the enemy GameObject as the first
        // parameter.
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.EnemyDead, OnEnemyDeadOrReached);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.EnemyReached, OnEnemyDeadOrReached);
    }
    private void OnEnemyDeadOrReached(object[] paramList)
    {
        GameObject enemy = (GameObject)paramList[0];
        if (enemys.Contains(enemy))
        {
            enemys.Remove(enemy);
            // This covers enemies that die or reach the goal without a trigger exit, so the sound
            // still stops.
            if (enemys.Count == 0)
            {
                StopCoroutine("PlaySound");
            }
        }
    }
    protected override void UnReceiveMsg()
    {
        base.UnReceiveMsg();
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.EnemyDead);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.EnemyReached);
    }

}

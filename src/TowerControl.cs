/*
 * Base tower behaviour. A sphere trigger whose radius is the attack range tracks Enemy-tagged
 * objects. Each Update, Attack drops dead entries, targets the first live one through Combat,
 * calls SendBullet and turns the head toward it. SendBullet fires when Combat allows: it tweens a
 * pooled bullet to the target and applies damage on arrival. Init runs from SetBuffpercent, which
 * also sets realDamage and the trigger radius, so the cached references stay null until that is
 * called. A tower with running false is recycled after half a second.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
/// <summary>
/// 防御塔 和 技能 的 基本类
/// </summary>
public class TowerControl : MonoBehaviour , IMsgReceiver, IMsgSender
{
    [Tooltip("攻击力")]
    public float damage = 50;//攻击力
    [Tooltip("攻击距离")]
    public float attackRange = 15f;//攻击距离
    [Tooltip("子弹飞行时间")]
    public float bulletFlyTime = 0.1f;
    public float buffPercent = 0;
    public bool running = true;

    /// <summary>
    /// This stays 0 until SetBuffpercent computes it from damage and the buff.
    /// </summary>
    public int realDamage;
    public float realAttackRange;

    public CellInfo parentCell;
    private LevelManager levelManager;
    protected Combat combat;
    protected SphereCollider thisCollider;
    protected Transform head;
    protected Transform firePosition;
    protected Transform gridBullet;
    protected GameObject bullet;
    protected Sequence tween;
    protected List<GameObject> enemys;
    /// <summary>
    /// Time accumulated while not running. Update recycles the tower once it reaches destroy, 0.5
    /// seconds.
    /// </summary>
    private float destroyTime = 0;
    private float destroy = 0.5f;

    public float BuffPercent {
        get { return buffPercent;}
    }
    /// <summary>
    /// 初始化方法 主要初始化切换防御塔所用的 一些变量。
    /// </summary>
    protected virtual void Init()
    {
        running = true;

        // The subscription runs on every Init, which happens on each SetBuffpercent call.
        ReceiveMsg();

        // The one-time lookups are skipped when a pooled tower is initialised again.
        if (combat == null)
        {
            combat = GetComponent("Combat") as Combat;
            combat.AddDeadCallBack(DeadCb);
            thisCollider = GetComponent<SphereCollider>();
            // This is the unbuffed range. SetBuffpercent replaces it with realAttackRange right
            // after Init.
            thisCollider.radius = attackRange;
            levelManager = GameObject.Find("LevelManager").GetComponent<LevelManager>();
            gridBullet = GameObject.Find("Grid/Bullet").transform;
            firePosition = transform.Find("Head/FirePosition");
            head = transform.Find("Head");
            enemys = new List<GameObject>();
        }
    }
    protected virtual void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Enemy"))
        {
            enemys.Add(other.gameObject);
        }
    }

    protected virtual void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Enemy"))
        {
            enemys.Remove(other.gameObject);
        }
    }

    protected virtual void Update()
    {
        Attack();
        if (!running)
        {
            destroyTime += Time.deltaTime;
            if (destroyTime >= destroy) {
                PoolManager.Instance.RecycleTower(this.gameObject);
            }
        }
    }

    public virtual void OnRecycle()
    {
        buffPercent = 0;
        enemys.Clear();
        UnReceiveMsg();
    }

    public virtual void Attack()
    {
        if (enemys != null && enemys.Count > 0 && running)
        {
            Combat tc = null;
            for (int i = 0; i < enemys.Count; i++)
            {
                if (enemys[i] == null || !enemys[i].activeInHierarchy)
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
            // This returns without firing when every tracked enemy was removed and no valid target
            // remains.
            if (combat.TargetObject == null || !combat.TargetObject.activeInHierarchy)
            {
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
    /// <summary>
    /// 根据不同类型的防御塔实现不同的方法
    /// </summary>
    /// <param name="tc"></param>
    public virtual void SendBullet(Combat tc)
    {
        if (combat.CheckCanAttack(combat.TargetCombat))
        {
            // A new hit effect is taken from the pool on every shot. The bullet is reused if a
            // previous one has not yet been returned.
            GameObject bulletHit = PoolManager.Instance.GetBullet(BulletType.YellowHit, false);
            if (bullet == null) {
                bullet = PoolManager.Instance.GetBullet(BulletType.Yellow, true);
            }
            bullet.transform.parent = gridBullet;
            bullet.transform.position = firePosition.position;
            bullet.transform.LookAt(tc.transform.position);
            bulletHit.transform.parent = gridBullet;


            // The target point is fixed at firing, so the bullet flies to where the enemy was.
            Vector3 tarPo = tc.transform.position;
            combat.CurrAttackDeltaTime = 0;
            tween = DOTween.Sequence();
            tween.Append(bullet.transform.DOMove(tarPo, bulletFlyTime).OnComplete(() => {
                bulletHit.transform.position = bullet.transform.position;
                bulletHit.SetActive(true);
                // Damage is applied through Combat only when the bullet arrives, bulletFlyTime
                // after firing.
                combat.SendDamage(realDamage);
                PoolManager.Instance.RecycleBullet(bullet);
                bullet = null;
            }));
            // The hit effect is recycled 0.5 seconds after impact.
            tween.AppendInterval(0.5f).AppendCallback(() =>{
                PoolManager.Instance.RecycleBullet(bulletHit);
                bulletHit = null;
            });
            AudioController.Instance.SoundPlay(AudioName.YellowTowerSound, 1f, true);
        }
    }

    protected void LookAt(Transform head, Vector3 targetV)
    {
        Vector3 targetPos = targetV;//获取目标坐标
        Vector3 selfPos = head.position;//获取自身坐标
        Vector3 dir = targetPos - selfPos;
        // Z is dropped so the head turns only within the XY plane. Its local up axis then points
        // at the target.
        dir.z = 0;
        dir = dir.normalized;
        head.up = dir;
    }

    public virtual void SendDamage(Combat tc, bool igonreAttackSpeed = false)
    {
        if (combat.CheckCanAttack(tc))
        {
            combat.SendDamage(tc,realDamage, igonreAttackSpeed);
            Debug.Log(Time.time);
        }
    }

    private void DeadCb(GameObject sender, GameObject attacker)
    {
    }
    /// <summary>
    /// 受到Buff影响
    /// </summary>
    /// <param name="percent">加成百分比</param> 
    public virtual void SetBuffpercent(int towerCount, float percent)
    {
        this.Init();
        this.running = true;

        // Each tower beyond 3 adds 10%, plus the given percent. With 5 towers and 0.2, the result
        // is 0.4: damage 50 becomes 70 and range 15 becomes 18. With 1 tower and 0, it is -0.2,
        // which is clamped to 0.
        float realPercent = (towerCount - 3) / 10f + percent;
        if (realPercent <= 0)
        {
            realPercent = 0;
        }
        // The int cast truncates, so 50 × 1.15 = 57.5 becomes 57.
        realDamage =(int)( damage * (1 + realPercent));
        // Range grows at half the rate of damage.
        realAttackRange = attackRange * (1 + realPercent * 0.5f);
        thisCollider.radius = realAttackRange;
        buffPercent = realPercent;
    }

    /// <summary>
    /// Same as the other overload, but without the tower-count term, so only the given percent
    /// applies after clamping.
    /// </summary>
    public virtual void SetBuffpercent(float percent)
    {
        this.Init();
        this.running = true;

        if (percent <= 0)
        {
            percent = 0;
        }
        realDamage = (int)(damage * (1 + percent));
        realAttackRange = attackRange * (1 + percent * 0.5f);
        thisCollider.radius = realAttackRange;
        buffPercent = percent;
    }

    protected virtual void ReceiveMsg()
    {
    }
    protected virtual void UnReceiveMsg()
    {
    }
}

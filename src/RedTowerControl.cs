/*
 * Splash-damage tower built on TowerControl. Attack picks the first live enemy in range and aims
 * the head at it. ExplosionBullet tweens a pooled bullet to the target's position at firing time.
 * On arrival it shows a hit effect scaled to the explosion range and damages every Enemy-layer
 * collider within explosionRange of that point. The effect is returned to the pool half a second
 * later.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// 红塔
/// </summary>
public class RedTowerControl : TowerControl
{
    private LayerMask mask;
    [Tooltip("爆炸范围")]
    public float explosionRange = 12;

    protected override void Init()
    {
        base.Init();
        mask = LayerMask.GetMask("Enemy");
    }

    public override void Attack()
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
            if (combat.TargetObject == null || !combat.TargetObject.activeInHierarchy)
            {
                return;
            }
            ExplosionBullet(tc);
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
    
    public void ExplosionBullet(Combat tc)
    {
        // It fires only when Combat allows an attack this frame, so the attack rate comes from
        // Combat, not from this method.
        if (tc != null && combat.CheckCanAttack(combat.TargetCombat))
        {
            GameObject bulletHit = PoolManager.Instance.GetBullet(BulletType.RedHit, false);
            if (bullet == null)
            {
                bullet = PoolManager.Instance.GetBullet(BulletType.Red, true);
            }

            bullet.transform.parent = gridBullet;
            bullet.transform.position = firePosition.position;
            bullet.transform.LookAt(tc.transform.position);
            bulletHit.transform.parent = gridBullet;


            // The effect scale follows the explosion radius: the default 12 gives a scale of 3.
            float size = explosionRange / 4f;
            bulletHit.transform.localScale = new Vector3(size, size, size);
            // The target point is captured now, so the explosion lands where the enemy was when
            // fired, even if it has moved.
            Vector3 tarPo = tc.transform.position;
            // The attack timer resets at launch, not on impact.
            combat.CurrAttackDeltaTime = 0f;
            tween = DOTween.Sequence();
            tween.Append(bullet.transform.DOMove(tarPo, bulletFlyTime).OnComplete(() => {
                bulletHit.transform.position = bullet.transform.position;
                bulletHit.SetActive(true);
                PoolManager.Instance.RecycleBullet(bullet);
                bullet = null;
                // Damage goes to every enemy in the sphere, including the original target. Each
                // needs a Combat component.
                Collider[] hitColliders = Physics.OverlapSphere(tarPo, explosionRange, mask);
                for (int i = 0; i < hitColliders.Length; i++)
                {
                    Combat temp = hitColliders[i].GetComponent<Combat>();
                    temp.TakeDamage(gameObject, realDamage);
                }
            }));
            // The hit effect stays visible for 0.5 seconds after impact before returning to the
            // pool.
            tween.AppendInterval(0.5f).AppendCallback(() => {
                PoolManager.Instance.RecycleBullet(bulletHit);
                bulletHit = null;
            });
            AudioController.Instance.SoundPlay(AudioName.RedTowerSound, 1f, true);
        }
    }
}

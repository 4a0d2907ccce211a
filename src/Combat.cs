/*
 * Keeps one unit's combat state: its health, clamped between 0 and its maximum, an attack cooldown
 * timer advanced in Update, and a current target whose Combat component is cached. TakeDamage
 * first runs the take-damage callbacks, which may change the damage by ref, then subtracts the
 * damage, fires the after-damage callback, and finally fires either the dead callback or passes
 * the effect list on by SendMessage. Slow debuffs from several casters are kept one per caster,
 * and only the strongest one applies. Speed changes reach other components on the same GameObject
 * through SendMessage("SetMoveSpeed"). Plain data classes for the debuff kinds follow the
 * component.
 */
using System.Collections.Generic;
using UnityEngine;


public class Combat : MonoBehaviour
{
    
    /// <summary>
    /// Writing this field directly skips the clamping done by the Health property.
    /// </summary>
    [SerializeField, Tooltip("当前生命值")]
    public int health = 100;
    [SerializeField, Tooltip("最大生命值")]
    public int origiHealth = 100;
    [SerializeField, Tooltip("攻击间隔时间")]
    public float attackSpeed = 1f;

    /// <summary>
    /// Setting the target through TargetObject also caches its Combat component, so TargetCombat
    /// needs no lookup later.
    /// </summary>
    private GameObject targetObject;            // 目标对象，一旦赋值，从O元素中获取CombatControl，避免直接赋值CombatControl后，
                                                // 使用时Property获取元素
    private Combat targetCombat;

    /// <summary>
    /// Seconds since the last attack. Update increases it, and an attack is allowed once it reaches
    /// attackSpeed.
    /// </summary>
    private float currAttackDeltaTime;

    #region ====属性====
    public GameObject TargetObject
    {
        get
        {
            return targetObject;
        }
        set
        {
            targetObject = value;
            if (value == null)
            {
                targetCombat = null;
            }
            else
            {
                targetCombat = targetObject.GetComponent<Combat>();
            }
        }
    }

    public Combat TargetCombat
    {
        get
        {
            return targetCombat;
        }
    }

    public int Health
    {
        get
        {
            return this.health;
        }

        // The value is clamped to the range 0 to origiHealth. With a maximum of 100, setting 150
        // stores 100 and setting -20 stores 0.
        set
        {
            this.health = value;
            if (this.health < 0)
            {
                this.health = 0;
            }

            if (this.health > this.origiHealth)
            {
                this.health = this.origiHealth;
            }
        }
    }

    public int OrigiHealth
    {
        get
        {
            return origiHealth;
        }

        // The maximum is never set below the current health: with health at 80, setting 50 stores
        // 80.
        set
        {
            origiHealth = value;
            if (origiHealth < health)
            {
                origiHealth = health;
            }
        }
    }

    public float CurrAttackDeltaTime
    {
        get
        {
            return this.currAttackDeltaTime;
        }

        // Negative values are stored as 0.
        set
        {
            this.currAttackDeltaTime = value;
            if (this.currAttackDeltaTime < 0)
            {
                this.currAttackDeltaTime = 0;
            }
        }
    }
    #endregion

    /// <summary>
    /// The list is null until the first debuff is added or HaveSomeDebuff creates it. It holds at
    /// most one entry per caster.
    /// </summary>
    protected List<SlowlyDebuffInfo> SlowlyDebuffList;

    protected Camera cam;
    protected UnityEngine.AI.NavMeshAgent agent;
    /// <summary>
    /// The speed factor last sent to SetMoveSpeed, where 1 means full speed.
    /// </summary>
    private float currSlowlyLevel = 1f;

    #region ====事件集合====

    /// <summary>
    /// Damage is passed by ref so a handler can change it before it is applied; BossControl sets it
    /// to 0.
    /// </summary>
    public delegate void TakeDamageCallBack(GameObject sender, GameObject attacker, ref int damage);
    public virtual event TakeDamageCallBack takeDamageCallBack;

    public delegate void DeadCallBack(GameObject sender, GameObject attacker);
    public virtual event DeadCallBack deadCallBack;

    public delegate void AfterTakeDamageCallBack(GameObject sender, GameObject attacker, int damage);
    public virtual event AfterTakeDamageCallBack afterTakeDamageCallBack;

    public delegate void AfterHitCallBack(GameObject SenderObj, GameObject TargetObj);
    public virtual event AfterHitCallBack afterHitCallBack;

    public delegate void DodgeAttackCallBack(GameObject sender, GameObject attacker);
    public virtual event DodgeAttackCallBack dodgeCallBack;
    #endregion

    private void Start()
    {
        // Starting the timer at attackSpeed lets the first attack happen at once.
        CurrAttackDeltaTime = attackSpeed;
        cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        agent = gameObject.GetComponent<UnityEngine.AI.NavMeshAgent>();
    }

    private void Update()
    {
        // The cooldown grows every frame, and the slow factor is worked out again every frame.
        CurrAttackDeltaTime += Time.deltaTime;

        DebuffUpdate();
    }

    #region 外部调用Method
    /// <summary>
    /// 判断目标是否在攻击范围内
    /// </summary>
    /// <param name="targetCombat"></param>
    /// <returns></returns>
    public bool IsInAttackRange(Combat targetCombat)
    {
        // The result depends only on whether the target is null.
        if (targetCombat == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// 判断是否可以对目标发起攻击：攻击速度时间到 + 目标未死亡
    /// </summary>
    /// <param name="targetCombat"></param>
    /// <returns></returns>
    public bool CheckCanAttack(Combat targetCombat)
    {
        // All three conditions must hold: the target exists, the cooldown has passed and the
        // target is alive.
        if (targetCombat == null)
        {
            return false;
        }

        if (CurrAttackDeltaTime < attackSpeed)
        {
            return false;
        }

        if (TargetIsDead(targetCombat))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// 判断该目标是否已经死亡
    /// </summary>
    /// <param name="targetCombat"></param>
    /// <returns></returns>
    public bool TargetIsDead(Combat targetCombat)
    {
        if(targetCombat == null)
        {
            return true;
        }

        // A target counts as dead once its Health is 0 or below.
        if (targetCombat.Health <= 0)
        {
            return true;
        }
        return false;
    }
    #endregion
    #region 远程攻击
    /// <summary>
    /// 对攻击范围内攻击速度时间到的第一个敌人发起一次攻击【TN】,TN为玩家塔，防御塔
    /// </summary>
    /// <param name="attackMax"></param>
    public virtual void SendDamage(int attackMax, List<Effect> effectList = null)
    {
        // This overload hits the current target and does not reset the cooldown, so callers such
        // as BlueTowerControl reset it themselves.
        if (TargetObject != null)
        {
            Combat tc = TargetCombat;
            if (tc != null)
            {
                tc.TakeDamage(gameObject, attackMax, effectList);
            }

            if (afterHitCallBack != null)
            {
                afterHitCallBack(gameObject, TargetObject);
            }           
        }
    }

    /// <summary>
    /// 对传入combat单位发起一次攻击， 子弹类
    /// </summary>
    /// <param name="tc"></param>
    /// <param name="attackMax"></param>
    public virtual void SendDamage(Combat tc, int attackMax, bool ignoreAttackSpeed = false, List<Effect> effectList = null)
    {

        // afterHitCallBack fires even when tc is null, with a null target. The cooldown is reset
        // unless ignoreAttackSpeed is true.
        if (tc != null)
        {
            tc.TakeDamage(gameObject, attackMax, effectList);
        }

        if (afterHitCallBack != null)
        {
            afterHitCallBack(this.gameObject, tc != null ? tc.gameObject : null);
        }

        if (!ignoreAttackSpeed)
        {
            this.CurrAttackDeltaTime = 0;
        }
    }

    #endregion

    
    public void Die(GameObject attacker)
    {
        // Unlike TakeDamage, this calls deadCallBack even when attacker is null.
        this.Health = 0;
        if (deadCallBack != null)
        {
            deadCallBack(this.gameObject, attacker);
        }
    }

    #region 单位受击
    public bool IfWillDie(int damage)
    {
        // A hit that exactly empties health counts as lethal: 30 damage against 30 health returns
        // true.
        int result = Health;
        result -= damage;
        if (result <= 0)
        {
            return true;
        }
        return false;
    }

    public virtual void TakeDamage(GameObject attacker, int damage, List<Effect> effectList = null)
    {
        // A unit that is already dead ignores further damage, so this path fires its death
        // handling only once.
        if (Health <= 0)
        {
            return;
        }

        // The callbacks that can change damage run only when an attacker is given.
        if (takeDamageCallBack != null && attacker != null)
        {
            takeDamageCallBack(gameObject, attacker, ref damage);
        }

        // The Health setter clamps the result, so overkill leaves 0 and negative damage heals no
        // higher than the maximum.
        Health -= damage;

        if (afterTakeDamageCallBack != null)
        {
            afterTakeDamageCallBack(this.gameObject, attacker, damage);
        }

        if (Health <= 0)
        {
            if (deadCallBack != null && attacker != null)
            {
                deadCallBack(gameObject, attacker);
            }
        }
        else
        {
            if (effectList != null)
            {
                // Effects are passed only to units that survive the hit, through SendMessage to
                // components on this GameObject.
                SendMessage("ProcessNewEffect", effectList);
            }
        }
    }

    private void DodgeAttack(GameObject attacker)
    {
        if (dodgeCallBack != null)
        {
            dodgeCallBack(gameObject, attacker);
        }
    }
    #endregion

    private void OnDestroy()
    {
        
    }

    #region 加载事件

    public void AddBeHittedCallBack(TakeDamageCallBack cb)
    {
        // Removing before adding means repeated registration, such as Init running again, leaves a
        // single subscription.
        this.takeDamageCallBack -= cb;
        this.takeDamageCallBack += cb;
    }

    public void AddDeadCallBack(DeadCallBack cb)
    {
        this.deadCallBack -= cb;
        this.deadCallBack += cb;
    }

    public void AddAfterTakeDamageCallBack(AfterTakeDamageCallBack cb)
    {
        this.afterTakeDamageCallBack -= cb;
        this.afterTakeDamageCallBack += cb;
    }

    public void AddAfterHitCallBack(AfterHitCallBack cb)
    {
        this.afterHitCallBack -= cb;
        this.afterHitCallBack += cb;
    }

    public void AddDodgeCallBack(DodgeAttackCallBack cb)
    {
        this.dodgeCallBack -= cb;
        this.dodgeCallBack += cb;
    }

    public void RemoveAfterTakeDamageCallBack(AfterTakeDamageCallBack cb)
    {
        this.afterTakeDamageCallBack -= cb;
    }
    #endregion

    #region ====Debuff====
    #region 减速Debuff
    public void AddSlowlyDebuff(SlowlyDebuffInfo info)
    {
        if (SlowlyDebuffList == null)
            SlowlyDebuffList = new List<SlowlyDebuffInfo>();

        // Each caster has one entry, so a second add from the same tower replaces the first one
        // and resets it.
        SlowlyDebuffList.RemoveAll(p => p.caster == info.caster);
        SlowlyDebuffList.Add(info);
    }
    public void RemoveSlowlyDebuff(GameObject caster)
    {
        SlowlyDebuffList.RemoveAll(p => p.caster == caster);
        // When the last slow is removed the speed goes back to full at once. The next DebuffUpdate
        // then resets currSlowlyLevel to match.
        if(SlowlyDebuffList.Count == 0)
        {
            SendMessage("SetMoveSpeed", 1f);
        }
    }

    public void RemoveAllSlowlyDebuff()
    {
        if (SlowlyDebuffList == null)
            return;

        SlowlyDebuffList.Clear();
        currSlowlyLevel = 1f;
        SendMessage("SetMoveSpeed", 1f);
    }
    #endregion
    #region Debuff状态判断
    /// <summary>
    /// Only the "SlowlyDebuffInfo" type name is recognised; any other name returns false. Matching
    /// is by debuff name, not by caster.
    /// </summary>
    public bool HaveSomeDebuff(string Name, string typeName)
    {
        bool have = false;
        switch (typeName)
        {
            case "SlowlyDebuffInfo":
                if (SlowlyDebuffList == null)
                    SlowlyDebuffList = new List<SlowlyDebuffInfo>();

                have = SlowlyDebuffList.Find(p => p.name == Name) != null;
                break;
        }

        return have;
    }
    #endregion
    #region Debuff更新
    /// <summary>
    /// The strongest slow wins and slows are not stacked. Levels of 0.25 and 0.4 give factors of
    /// 0.75 and 0.6, so 0.6 is used. SendMessage is called only when the factor changes.
    /// </summary>
    private void DebuffUpdate()
    {
        if (SlowlyDebuffList != null)
        {
            if (SlowlyDebuffList.Count != 0)
            {
                float value = 1f;
                for (int i = 0; i < SlowlyDebuffList.Count; i++)
                {
                    if ((1f - SlowlyDebuffList[i].slowlyLevel) < value)
                    {
                        value = 1f - SlowlyDebuffList[i].slowlyLevel;
                    }
                }

                if (value != currSlowlyLevel)
                {
                    currSlowlyLevel = value;
                    SendMessage("SetMoveSpeed", value);
                }
            }
            else
            {
                currSlowlyLevel = 1f;
            }
        }
    }
    #endregion
    #endregion
}
#region ====Buff相关信息====

/// <summary>
/// The caster is the key used to replace and remove entries, and the name is what HaveSomeDebuff
/// matches.
/// </summary>
public class SlowlyDebuffInfo
{
    public SlowlyDebuffInfo(float Time, float Level, string Name, GameObject Caster)
    {
        slowlyTime = Time;
        slowlyLevel = Level;
        name = Name;
        caster = Caster;
    }
    public string name;
    public GameObject caster;
    public float currTime;
    public float slowlyTime;                //减速时间
    public float slowlyLevel;               //减速程度
}

/// <summary>
/// Like the other records below, this only holds constructor values together with a name and a
/// caster.
/// </summary>
public class DazedDebuffInfo
{
    public DazedDebuffInfo(float time, string Name, GameObject Caster)
    {
        dazedTime = time;
        name = Name;
        caster = Caster;
    }
    public string name;
    public GameObject caster;
    public float dazedTime;
}

public class DotDebuffInfo
{
    public DotDebuffInfo(float time, float interval, int damage, string Name, GameObject Caster, bool FirstDamage = true)
    {
        dotTime = time;
        dotInterval = interval;
        dotDamage = damage;
        name = Name;
        caster = Caster;
        firstDamage = FirstDamage;
    }
    public string name;
    public GameObject caster;
    public float dotTime;
    public float dotInterval;
    public int dotDamage;
    public bool firstDamage;
}

public class BodyTypeDebuffInfo
{
    public BodyTypeDebuffInfo(float time, float Level, string Name, GameObject Caster)
    {
        debuffTime = time;
        level = Level;
        name = Name;
        caster = Caster;
    }
    public string name;
    public GameObject caster;
    public float currTime;
    public float debuffTime;                //持续时间
    public float level;                     //等级程度
}

public class AttackDebuffInfo
{
    public AttackDebuffInfo(float time, float Level, string Name, GameObject Caster)
    {
        debuffTime = time;
        level = Level;
        name = Name;
        caster = Caster;
    }
    public string name;
    public GameObject caster;
    public float currTime;
    public float debuffTime;                //持续时间
    public float level;                     //等级程度
}

public class VulnerabilityDebuffInfo
{
    public VulnerabilityDebuffInfo(float time, float Level, string Name, GameObject Caster)
    {
        debuffTime = time;
        level = Level;
        name = Name;
        caster = Caster;
    }
    public string name;
    public GameObject caster;
    public float currTime;
    public float debuffTime;                //持续时间
    public float level;                     //等级程度
}

public class ArmorDebuffInfo
{
    public ArmorDebuffInfo(int Level, string Name, GameObject Caster)
    {
        level = Level;
        name = Name;
        caster = Caster;
    }
    public string name;
    public GameObject caster;
    public int level;       
}

public class InvincibleDebuffInfo
{
    public InvincibleDebuffInfo(string Name, GameObject Caster)
    {
       
        name = Name;
        caster = Caster;
    }
    public string name;
    public GameObject caster;

}
#endregion

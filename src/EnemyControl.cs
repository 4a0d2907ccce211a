/*
 * Moves an enemy along a waypoint path, reports when it dies or reaches the end through global
 * messages, and returns it to the pool. Reset (which runs Init if needed) sets its health and
 * starts a path search from the current position. The result arrives in SetList, and Update then
 * walks the points one at a time. OnGetEnemy and OnRecycle register and unregister the rescan and
 * path-update messages. Combat passes slow factors in through SendMessage to SetMoveSpeed. The
 * enemy also keeps itself listed in the board cell it is standing on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
//基类控制脚本
public class EnemyControl : Pathfinding2D ,IMsgSender, IMsgReceiver
{
    private LevelManager levelManager;

    protected Transform startPoint;        //走到尽头后的出生点
    protected Transform endPoint;          //最终目的地
    protected Combat combat;               //属性类
    protected EnemyState state;            //怪物状态枚举类
    protected SpriteSlider slider;         //显示血量的类

    protected Transform sprite;           //子物体

    private CellInfo currCell;      //当前所处CellInfo信息
    
    protected List<Vector3> path;         //当前路径
    protected List<Vector3> newPath;      //等待切换的新路径
    

    protected int currPointIndex;         //当前的路径点位置
    private float nextWaypointDistance;
    /// <summary>
    /// Distance within which a waypoint counts as reached. SetMoveSpeed scales it by the slow
    /// factor.
    /// </summary>
    private float oriNextWaypointDistance = 0.2f;
    protected bool isReached;             //是否到达终点或是死亡

    protected bool findding;              //GUI 中通过算法了解一次路线是否可达

    
    /// <summary>
    /// Multiplier for the base health in Reset, also passed on to the children that
    /// FissionBigControl spawns.
    /// </summary>
    public int buffPercent;               //当前的buff等级

    public float oriMoveSpeed = 1f;
    public float realMoveSpeed = 1f;
    protected Vector3 currMoveDirection = Vector3.zero;
    
    protected Vector3 lastRotateDirection = Vector3.zero;

    /// <summary>
    /// Delay in seconds before an enemy that reached the end is recycled.
    /// </summary>
    float DeadTime = 0.2f;


    #region Move
    /// <summary>
    /// Combat's Add methods remove before adding, so running Init again does not register the
    /// callbacks twice.
    /// </summary>
    protected virtual void Init()
    {
        combat = GetComponent<Combat>();

        levelManager = GameObject.Find("LevelManager").GetComponent<LevelManager>();
        sprite = this.transform.Find("Sprite");
        slider = transform.GetComponent<SpriteSlider>();
        combat = GetComponent<Combat>();
        combat.AddDeadCallBack(DeadCb);
        combat.AddBeHittedCallBack(DisplayHealth);

        nextWaypointDistance = oriNextWaypointDistance;
        
    }

    private void DisplayHealth(GameObject sender, GameObject attacker, ref int damage)
    {
        // This runs as a take-damage callback, before Health is reduced, so the bar shows the
        // health from before this hit. For example, 50 out of 100 gives 0.5.
        float value = (float)combat.Health / combat.OrigiHealth;
        slider.Value = value;
    }

    protected virtual void DeadCb(GameObject sender, GameObject attacker)
    {
        // Enum.Parse throws if the GameObject's name is not exactly an EnemyType member name.
        EnemyType eType = (EnemyType)System.Enum.Parse(typeof(EnemyType), this.gameObject.name);

        QMsgDispatcher.SendGlobalMsg(this, MsgName.EnemyDead, new object[] { this.gameObject, eType});
        // A death recycles the enemy at once, with no DeadTime delay.
        StartCoroutine(DestroyThis(true));
    }
    #endregion


    #region Main Function
    //获取该对象后：注册监听
    public void OnGetEnemy()
    {
        RegisterMsg();
    }

    private void OnDestroy()
    {
        
    }

    //销毁该对象后，注销监听
    public void OnRecycle()
    {
        // The enemy is taken off its cell's list so the cell does not keep a recycled object.
        if (currCell != null)
        {
            
            currCell.enemyList.Remove(this.gameObject);
            currCell = null;
        }
        combat.RemoveAllSlowlyDebuff();
        
        UnRegisterMsg();
    }

    void Update()
    {
        switch (state)
        {
            case EnemyState.Idle:
                break;
            case EnemyState.Moving:
                if (!isReached && path != null && path.Count > 0)
                {
                    // The enemy moves only while Moving, not yet reached, and holding a path that
                    // has points.
                    float distance = Vector3.Distance(transform.position, path[currPointIndex]);

                    if (distance <= nextWaypointDistance)
                    {
                        // Snapping onto the waypoint stops small position errors from building up
                        // before heading to the next one.
                        transform.position = path[currPointIndex];

                        // At the last point the recycle is scheduled, EnemyReached is sent, and
                        // isReached stops any further movement.
                        if (currPointIndex == path.Count - 1)
                        {
                            StartCoroutine(DestroyThis());
                            //玩家塔个数减少
                            QMsgDispatcher.SendGlobalMsg(this, MsgName.EnemyReached, new object[] { this.gameObject });
                            isReached = true;
                        }
                        else
                        {
                            SetPathPoint();
                        }
                    }
                    else
                    {
                        // MoveTowards never passes the waypoint, so the distance check above will
                        // succeed on a later frame.
                        transform.position = Vector3.MoveTowards(transform.position, path[currPointIndex], realMoveSpeed * Time.deltaTime);
                    }
                    LookAt();
                }
                break;
        }

        // An empty path sends CantReached again on every frame while it stays empty.
        if (path != null && path.Count == 0)
        {
            QMsgDispatcher.SendGlobalMsg(this, MsgName.CantReached, new object[] { });
        }
    }

    #endregion

    void OnTriggerEnter(Collider other)
    {
        if (other.transform.tag == "Cell")
        {
            SetCellEnemyList(other);
        }
    }

    void SetCellEnemyList(Collider other)
    {
        // A cell's world position divided by 6.25 and rounded gives its index: x = 12.4 gives
        // 1.98, which rounds to 2. Only indexes 0 to 9 on each axis are accepted.
        int otherX = (int)System.Math.Round(other.transform.position.x / 6.25f);
        int otherY = (int)System.Math.Round(other.transform.position.y / 6.25f);
        if (otherX >= 0 && otherX < 10 && otherY >= 0 && otherY < 10)
        {
            CellInfo temp = Chessboard.Instance.GetCellByXY(otherX, otherY);
            // The enemy is added to a cell on first contact, and on a change of cell it is moved
            // from the old list to the new one.
            if(currCell == null)
            {
                currCell = temp;
                currCell.enemyList.Add(this.gameObject);
            }
            else if (temp != currCell)
            {
                currCell.enemyList.Remove(this.gameObject);
                currCell = temp;
                currCell.enemyList.Add(this.gameObject);
            }
        }
    }

    IEnumerator DestroyThis( bool now = false)
    {
        // With now false, recycling waits DeadTime seconds.
        if(now == false)
        yield return Yielders.GetWaitForSeconds(DeadTime);

        PoolManager.Instance.RecycleEnemy(this.gameObject);
    }
    #region  寻路部分
    //激活切换后的新路径
    public void ActiveNewPath()
    {
        // Nothing happens when no path is pending.
        if (newPath == null)
            return;
        //路径跳转到下一个路径点  
        SetPathPoint(newPath);
        //置状态一般为Moving 
        state = EnemyState.Moving;
        //控制移动小怪腰部转向
        LookAt();
    }

    #endregion

    /// <summary>
    /// The maximum health is healthValue * setBuffPercent, so 10 and 3 give 30. A saveHealth of 0
    /// means full health. The path is cleared and a new search starts from the current position.
    /// </summary>
    public void Reset(int healthValue, int setBuffPercent, Transform start, Transform end, int saveHealth = 0)
    {
        if (combat == null)
        {
            Init();
        }

        combat.OrigiHealth = healthValue * (setBuffPercent);
        realMoveSpeed = oriMoveSpeed;

        buffPercent = setBuffPercent;
        if(saveHealth == 0)
        {
            combat.Health = combat.OrigiHealth;
        }
        else
        {
            combat.Health = saveHealth;
        }
        
        startPoint = start;
        endPoint = end;
        
        path = null;
        
        isReached = false;
        findding = true;

        FindPath(transform.position, endPoint.position);
    }

    /// <summary>
    /// 分裂小怪和分裂大怪专用
    /// </summary>
    /// <param name="healthValue"></param>
    /// <param name="setBuffPercent"></param>
    /// <param name="start"></param>
    /// <param name="end"></param>
    /// <param name="childState"></param>
    public void Reset(int healthValue, int setBuffPercent, Transform start, Transform end, EnemyState childState)
    {
        if (combat == null)
        {
            Init();
        }

        combat.OrigiHealth = healthValue * (setBuffPercent);
        realMoveSpeed = oriMoveSpeed;

        buffPercent = setBuffPercent;
        combat.Health = combat.OrigiHealth;
        
        startPoint = start;
        endPoint = end;

        state = childState;
    }

    //查找路径
    public void CheckScan(bool checkReached = false)
    {
        if (combat == null)
        {
            Init();
        }
        
        // findding makes the next non-empty result send CanReached.
        findding = true;
        
        FindPath(transform.position, endPoint.position);
    }

    //建造/摧毁玩家塔时，重新扫描路径
    void OnUpdatePath(params object[] paramList)
    {
        ActiveNewPath();
    }

    void OnReScan(params object[] paramList)
    {
        if (combat == null)
        {
            Init();
        }

        findding = true;
        FindPath(transform.position, endPoint.position);
    }

    /// <summary>
    /// A null list is ignored. An empty list means no route exists; otherwise movement switches to
    /// the new path.
    /// </summary>
    protected override void SetList(List<Vector3> path)
    {
        if (path == null)
        {
            return;
        }
        if (path.Count == 0)//判断该路径是否可达，若不可达则无路径点
        {
            QMsgDispatcher.SendGlobalMsg(this, MsgName.CantReached, new object[] { });
        }
        else
        {
            SetPathPoint(path);

            // CanReached is sent only once per search, the one started by Reset, CheckScan or
            // OnReScan.
            if (findding)//GUI显示路径可达
            {
                findding = false;
                QMsgDispatcher.SendGlobalMsg(this, MsgName.CanReached, new object[] { });
            }
        }
    }

    //从List的0号位置跳转到1号位置，1到2，2到3......
    private void SetPathPoint(List<Vector3> nextPath = null)
    {
        // A new path with more than 2 points has a repeated last point removed, so [a,b,c,c]
        // becomes [a,b,c]; this changes the list that was passed in. The index starts at 1 because
        // point 0 is the starting position.
        if (nextPath != null)
        {
            if (nextPath.Count > 2 && nextPath[nextPath.Count - 1] == nextPath[nextPath.Count - 2])
            {
                nextPath.Remove(nextPath[nextPath.Count - 1]);
            }
            path = nextPath;
            currPointIndex = 1;
        }
        else
        {
            currPointIndex++;
        }
        // LookAt uses this direction, taken from the current position to the next point.
        currMoveDirection = Vector3.Normalize(path[currPointIndex] - transform.position);
        state = EnemyState.Moving;
    }

    //移动小怪朝向控制
    private void LookAt()
    {
        Vector3 dir = currMoveDirection;

        // The angle between the move direction and the sprite's forward is turned into 0 to 360
        // degrees by the sign of its y component. The sprite is then rotated by that amount around
        // its local x axis, on top of its current rotation.
        float angle = Vector3.Angle(dir, sprite.transform.forward);
        dir = Vector3.Normalize(dir);//归一化

        //点乘
        float dot = Vector3.Dot(dir, Vector3.up);

        if (dot < 0)
        {
            angle = (360 - angle);
        }
        sprite.transform.Rotate(angle, 0, 0);
    }

    //被DebBuff时通过SendMessage将影响传到此脚本
    private void SetMoveSpeed(float level)
    {
        // A factor of 0.75 gives 0.75 times the base speed and a waypoint threshold of 0.15.
        realMoveSpeed = oriMoveSpeed * level;
        nextWaypointDistance = oriNextWaypointDistance * level;
    }


    #region  监听注册销毁部分
    protected virtual void RegisterMsg()
    {
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.ReScan, OnReScan);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.UpdatePath, OnUpdatePath);
    }

    protected virtual void UnRegisterMsg()
    {
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.ReScan);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.UpdatePath);
    }

    #endregion


}

/*
 * Runs tower placement on the grid. It keeps the type to place next and, on ReScan, gathers
 * adjacent towers of the same name so they can merge into the new one. A placement first blocks
 * the target cell and frees the merged cells in Pathfinder2D, then asks the start point to test
 * reachability. Once every live enemy has reported a path through CanReached, or at once when
 * there are none, CreateTower uses up the gathered cells. CantReached or a timeout undoes the
 * pathfinder edits. The merge state (currCell, sameTowerList, currTowerRank, currBuffPercent,
 * maxMergeCount) is shared across these steps and reset after each build, cancel or timeout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BuildManager : MonoBehaviour,IMsgReceiver, IMsgSender
{
    /// <summary>
    /// Set in Awake to the manager that woke last; other code reaches the manager through it.
    /// </summary>
    public static BuildManager instance;

    /// <summary>
    /// BuildType in InspectorPanel
    /// </summary>
    public TowerType currTowerType = TowerType.Null;
    /// <summary>
    /// Type held aside by the change-tower button; it stays Null until the first press, after which
    /// ChangeBuildType trades it with currTowerType.
    /// </summary>
    public TowerType changeTowerType = TowerType.Null;

    /// <summary>
    /// Seconds that CoolDown keeps isReady false after each new type is rolled; it is also sent to
    /// the UI with UpdateUITowerNext.
    /// </summary>
    public float readyTime = 0.5f;

    /// <summary>
    /// The obstacle GameObject in current frame
    /// </summary>
    private GameObject obs;

    /// <summary>
    /// The CellInfo list which GameObject has same grid index as currCell
    /// </summary>
    private List<CellInfo> sameTowerList;

    /// <summary>
    /// GridTower transform
    /// </summary>
    private Transform Grid;
    /// <summary>
    /// Child containers under the Grid object, found by name in Start; new towers, the range sprite
    /// and hit effects are parented to them.
    /// </summary>
    private Transform GridTower;
    private Transform GridRange;
    private Transform GridEnemy;
    private Transform GridEffect;

    /// <summary>
    /// Asked through StartPointFindPath() to test enemy routes once a cell has been blocked by
    /// SetObs.
    /// </summary>
    private StartPointFindding startPoint;
    private Transform endTransform;

    /// <summary>
    /// The center cell info for tower building
    /// </summary>
    private CellInfo currCell;

    /// <summary>
    /// Towers this manager has placed or restored; merges and bombs remove entries, and restart
    /// recycles all of them.
    /// </summary>
    public List<GameObject> towerList;

    /// <summary>
    /// The currTower Rank for the total tower building
    /// </summary>
    private int currTowerRank;

    /// <summary>
    /// To control total tower attack speed
    /// </summary>
    private float currBuffPercent;

    /// <summary>
    /// Number of towers in the last merge step, counting the new one (two neighbours give 3);
    /// passed to SetBuffpercent together with currBuffPercent.
    /// </summary>
    private int maxMergeCount;

    /// <summary>
    /// False while CoolDown runs; ReScan and CreateTower return at once during that window.
    /// </summary>
    private bool isReady = true;

    private Sequence tween;

    /// <summary>
    /// Pooled sprite showing a tower's attack range; it is fetched on first display, reused after
    /// that, and hidden after builds, bombs and restart.
    /// </summary>
    private GameObject AttackRangeSprite;

    /// <summary>
    /// The enemies that have found a path since the building cell was blocked
    /// </summary>
    private int pathFoundEnemyCount;
    /// <summary>
    /// Message handlers are registered here, before Start runs.
    /// </summary>
    private void Awake()
    {
        instance = this;
        RegisterMsg();
    }
    /// <summary>
    /// Looks up the grid children by name, so the scene needs a Grid with EnemyStartPoint,
    /// EnemyEndPoint, Tower, Enemy, Range and Effect children; then it rolls the first type with
    /// the even four-way pick.
    /// </summary>
    void Start()
    {
        Grid = GameObject.Find("Grid").transform;
        startPoint = Grid.Find("EnemyStartPoint").GetComponent<StartPointFindding>();
        endTransform = Grid.transform.Find("EnemyEndPoint");
        GridTower = Grid.transform.Find("Tower").transform;
        GridEnemy = Grid.transform.Find("Enemy").transform;
        GridRange = Grid.transform.Find("Range").transform;
        GridEffect = Grid.transform.Find("Effect").transform;

        sameTowerList = new List<CellInfo>();

        towerList = new List<GameObject>();

        GetBuildType(true);
    }
    private void OnDestroy()
    {
        UnRegisterMsg();
    }
    /// <summary>
    /// Starts a placement on cell with the current type, after resetting the counters. Bomb only
    /// rolls a new type. CommonTower picks a neighbour group to join. Other non-Null types look for
    /// at least two connected towers of the same type and rank. Every path that can build ends in
    /// SetObs plus a path test, whose answer arrives in OnStartPointFindPath.
    /// </summary>
    public void ReScan(CellInfo cell)
    {
        if (!isReady)
        {
            return;
        }
        pathFoundEnemyCount = 0;
        currBuffPercent = 0;
        maxMergeCount = 0;
        List<CellInfo> tempSameOpenList = new List<CellInfo>();
        currCell = cell;
        if (currTowerType == TowerType.CommonTower)
        {
            GetCommonTowerMerge();
        }
        else if (currTowerType == TowerType.Bomb)
        {
            GetBuildType(false);
        }
        else if (currTowerType != TowerType.Null)
        {
            // Towers are matched by GameObject name, built from type then rank; for example Red at
            // rank 0 gives "Red0".
            string towerName = currTowerType.ToString() + currTowerRank.ToString();
            GetSameTowerList(towerName, cell, cell, tempSameOpenList);
            // Fewer than two matching neighbours means a plain build: the cell is blocked with an
            // empty sameTowerList and the path test starts.
            if (tempSameOpenList.Count < 2)
            {
                SetObs(cell);
                startPoint.StartPointFindPath();
            }
            else
            {
                GetTowerMerge(tempSameOpenList);
            }
        }
    }

    /// <summary>
    /// Returns the tower to the pool, frees its node in the pathfinder (true frees, as in SetObs),
    /// asks enemies to rescan, rolls the next type and hides the range sprite.
    /// </summary>
    public void DestroyTowerWithBomb(CellInfo cell)
    {
        PoolManager.Instance.RecycleTower(cell.tower);
        Pathfinder2D.Instance.DynamicFindClosestNodes(cell.x, cell.y, true);
        towerList.Remove(cell.tower);
        cell.tower = null;
        QMsgDispatcher.SendGlobalMsg(this, MsgName.ReScan);
        GetBuildType(false);

        if(AttackRangeSprite != null &&AttackRangeSprite.activeInHierarchy)
        {
            AttackRangeSprite.SetActive(false);
        }
    }

    /// <summary>
    /// Kills each enemy listed on cell and shows a red hit effect that is recycled after 0.5 s. The
    /// loop runs from the end so it stays valid if Die removes the enemy from this list.
    /// </summary>
    public void DestroyEnemyWithBomb(CellInfo cell)
    {
        for (int i = cell.enemyList.Count - 1; i >= 0; i--)
        {
            Combat combat = cell.enemyList[i].GetComponent<Combat>();
            combat.Die(gameObject);

            GameObject eff = PoolManager.Instance.GetBullet(BulletType.RedHit);
            eff.transform.parent = GridEffect;
            eff.transform.position = cell.position;

            Sequence buildSeq = DOTween.Sequence();
            buildSeq.AppendInterval(0.5f)
            .AppendCallback(() =>
            {
                PoolManager.Instance.RecycleBullet(eff);
            });
            Debug.Log("消灭");
        }
        GetBuildType(false);
    }

    /// <summary>
    /// Rebuilds towers from saved data. pos packs the grid index as x * 10 + y, so 37 gives x = 3,
    /// y = 7, and y can only be 0..9. Each tower is parented, linked to its cell, given its saved
    /// buff, and its node is blocked.
    /// </summary>
    public void ResetTower(List<XmlTowerData> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            GameObject tower = PoolManager.Instance.GetTower(list[i].name);
            int x = list[i].pos / 10;
            int y = list[i].pos % 10;
            CellInfo cell = Chessboard.Instance.GetCellByXY(x, y);
            cell.tower = tower;
            tower.transform.parent = GridTower;
            tower.transform.position = cell.position;
            TowerControl tc = tower.GetComponent<TowerControl>();
            tc.SetBuffpercent(list[i].buff);
            tc.parentCell = cell;
            towerList.Add(tower);

            Pathfinder2D.Instance.DynamicFindClosestNodes(cell.x, cell.y, false);
        }
    }

    /// <summary>
    /// Resets build state for a new game: rolls among the first four types as Start does, clears
    /// the held type, calls DynamicRedoMapEdit, recycles every placed tower and refreshes the type
    /// UI. The RestartGame message handler further down only hides the range sprite.
    /// </summary>
    public void OnRestartGame()
    {
        int rndInt = UnityEngine.Random.Range(0, 4);
        currTowerType = (TowerType)rndInt;
        changeTowerType = TowerType.Null;
        sameTowerList.Clear();
        currTowerRank = 0;
        currBuffPercent = 0;
        maxMergeCount = 0;
        pathFoundEnemyCount = 0;
        Pathfinder2D.Instance.DynamicRedoMapEdit();
        for (int i = 0; i < towerList.Count; i++)
        {
            PoolManager.Instance.RecycleTower(towerList[i]);
        }
        towerList.Clear();
        QMsgDispatcher.SendGlobalMsg(this, MsgName.UpdateUITowerChange, changeTowerType, currTowerType);
    }

    /// <summary>
    /// To get every cell info list which GameObject has same grid index as current cell expect current cell
    /// </summary>
    /// <param name="towerName"></param>
    /// <param name="cell"></param>
    /// <param name="oriCell"></param>
    /// <param name="cellList"></param>
    private void GetSameTowerList(string towerName, CellInfo cell, CellInfo oriCell, List<CellInfo> cellList)
    {
        // Depth-first flood over the four neighbours whose tower name equals towerName. oriCell
        // only skips the cell the search just came from; the Contains check stops repeats, so each
        // matching cell is listed once. Example: with a row A-B-C, B as the centre and both A and
        // C matching, the result is [A, C].
        if (cell.left != null && cell.left.tower != null && cell.left.tower.name == towerName
            && cell.left != oriCell
            && !cellList.Contains(cell.left)
            )
        {
            cellList.Add(cell.left);
            GetSameTowerList(towerName, cell.left, cell, cellList);
        }
        if (cell.right != null && cell.right.tower != null && cell.right.tower.name == towerName
            && cell.right != oriCell
            && !cellList.Contains(cell.right)
            )
        {
            cellList.Add(cell.right);
            GetSameTowerList(towerName, cell.right, cell, cellList);
        }
        if (cell.up != null && cell.up.tower != null && cell.up.tower.name == towerName
            && cell.up != oriCell
            && !cellList.Contains(cell.up)
            )
        {
            cellList.Add(cell.up);
            GetSameTowerList(towerName, cell.up, cell, cellList);
        }
        if (cell.down != null && cell.down.tower != null && cell.down.tower.name == towerName
            && cell.down != oriCell
            && !cellList.Contains(cell.down)
            )
        {
            cellList.Add(cell.down);
            GetSameTowerList(towerName, cell.down, cell, cellList);
        }
    }

    /// <summary>
    /// To process tower merge
    /// </summary>
    /// <param name="list">cellinfo list</param>
    private void GetTowerMerge(List<CellInfo> list)
    {
        // Rank 5 is the cap, so the cell is blocked together with the groups gathered so far and
        // no further merge is tried.
        if (currTowerRank == 5)
        {
            //超过5级,不允许合成
            SetObs(currCell);
            startPoint.StartPointFindPath();
            return;
        }
        else
        {
            sameTowerList.AddRange(list);//record from current cell obstacle to (left,right,up,down)e sameTower Cells

            // The new tower inherits the highest BuffPercent in the group, not their sum.
            float buff = 0;
            for (int i = 0; i < list.Count; i++)
            {
                float currBuff = list[i].tower.GetComponent<TowerControl>().BuffPercent;
                if (currBuff > buff)
                {
                    buff = currBuff;
                }
            }
            currBuffPercent = buff;

            // Two neighbours plus the placed tower give 3.
            maxMergeCount = list.Count + 1;

            // A merge can chain. A Red0 placed beside two Red0 becomes Red1; if two Red1 also
            // touch the cell, the recursion makes Red2 and adds those cells to sameTowerList too.
            currTowerRank++;
            string towerName = currTowerType.ToString() + currTowerRank.ToString();
            List<CellInfo> newOpenList = new List<CellInfo>();
            GetSameTowerList(towerName, currCell, currCell, newOpenList);
            if (newOpenList.Count < 2)
            {
                SetObs(currCell);
                startPoint.StartPointFindPath();
                return;
            }
            else
            {
                GetTowerMerge(newOpenList);
            }
        }
    }

    /// <summary>
    /// Lets a CommonTower join any neighbouring group. For each side holding a tower, it collects
    /// that tower's same-name group around currCell and reads the rank from the name's last
    /// character ("Blue2" gives 2). A rank of -1 marks a side without a tower.
    /// </summary>
    private void GetCommonTowerMerge()
    {
        List<CellInfo> leftList = null;
        string leftTowerName = null;
        int leftTowerRank = -1;
        if (currCell.left != null && currCell.left.tower != null)
        {
            leftList = new List<CellInfo>();
            leftTowerName = currCell.left.tower.name;
            GetSameTowerList(leftTowerName, currCell, currCell, leftList);
            leftTowerRank = int.Parse(leftTowerName.Remove(0, leftTowerName.Length - 1));
        }

        List<CellInfo> rightList = null;
        string rightTowerName = null;
        int rightTowerRank = -1;
        if (currCell.right != null && currCell.right.tower != null)
        {
            rightList = new List<CellInfo>();
            rightTowerName = currCell.right.tower.name;
            GetSameTowerList(rightTowerName, currCell, currCell, rightList);
            rightTowerRank = int.Parse(rightTowerName.Remove(0, rightTowerName.Length - 1));
        }

        List<CellInfo> upList = null;
        string upTowerName = null;
        int upTowerRank = -1;
        if (currCell.up != null && currCell.up.tower != null)
        {
            upList = new List<CellInfo>();
            upTowerName = currCell.up.tower.name;
            GetSameTowerList(upTowerName, currCell, currCell, upList);
            upTowerRank = int.Parse(upTowerName.Remove(0, upTowerName.Length - 1));
        }

        List<CellInfo> downList = null;
        string downTowerName = null;
        int downTowerRank = -1;
        if (currCell.down != null && currCell.down.tower != null)
        {
            downList = new List<CellInfo>();
            downTowerName = currCell.down.tower.name;
            GetSameTowerList(downTowerName, currCell, currCell, downList);
            downTowerRank = int.Parse(downTowerName.Remove(0, downTowerName.Length - 1));
        }

        //解析哪个塔满足合成规则, 插入sameCellList,更新currTowerRank
        List<CellInfo> tempList = null;
        string towerName = null;
        int maxTowerRank = -1;

        // Picks the group with the highest rank below 5 that has at least two towers. The
        // comparisons are strict, so on a tie the earlier side in left, right, up, down order
        // wins. Two sides touching one group yield the same list.
        if (leftTowerRank > -1 && leftTowerRank != 5 && leftList.Count >= 2)
        {
            tempList = leftList;
            towerName = leftTowerName;
            maxTowerRank = leftTowerRank;
        }

        if (rightTowerRank > maxTowerRank && rightTowerRank != 5 && rightList.Count >= 2)
        {
            tempList = rightList;
            towerName = rightTowerName;
            maxTowerRank = rightTowerRank;
        }

        if (upTowerRank > maxTowerRank && upTowerRank != 5 && upList.Count >= 2)
        {
            tempList = upList;
            towerName = upTowerName;
            maxTowerRank = upTowerRank;
        }

        if (downTowerRank > maxTowerRank && downTowerRank != 5 && downList.Count >= 2)
        {
            tempList = downList;
            towerName = downTowerName;
            maxTowerRank = downTowerRank;
        }

        //插入list数量大于等于2,进行合成
        if (maxTowerRank > -1 && tempList != null && tempList.Count >= 2)
        {
            // The name without its last digit is parsed back into TowerType, so the placement
            // takes the chosen group's type and rank before the usual increment.
            string name = towerName.Remove(towerName.Length - 1);
            currTowerType = (TowerType)Enum.Parse(typeof(TowerType), name);
            currTowerRank = int.Parse(towerName.Remove(0, towerName.Length - 1));
            if (currTowerRank == 5)
            {
                Debug.Log("超等级,取消合成");
                sameTowerList.Clear();
                pathFoundEnemyCount = 0;
                currBuffPercent = 0;
                maxMergeCount = 0;
                currTowerRank = 0;
                currTowerType = TowerType.CommonTower;
                return;
            }

            sameTowerList.AddRange(tempList);

            //任意合成所得新塔的攻速为所有塔的最大值
            float buff = 0;
            for (int i = 0; i < tempList.Count; i++)
            {
                float currBuff = tempList[i].tower.GetComponent<TowerControl>().BuffPercent;
                if (currBuff > buff)
                {
                    buff = currBuff;
                }
            }
            currBuffPercent = buff;

            // From here the steps match GetTowerMerge: take the highest buff, count the group plus
            // one, raise the rank, then check for a chain merge at the new rank.
            maxMergeCount = tempList.Count + 1;

            currTowerRank++;
            string sameTower = currTowerType.ToString() + currTowerRank.ToString();
            List<CellInfo> newOpenList = new List<CellInfo>();
            GetSameTowerList(sameTower, currCell, currCell, newOpenList);
            if (newOpenList.Count < 2)
            {
                SetObs(currCell);
                startPoint.StartPointFindPath();
                return;
            }
            else
            {
                GetTowerMerge(newOpenList);
            }
        }
        else
        {
            // No side qualifies, so nothing is built and a new type is rolled.
            Debug.Log("任意塔融合失败,数量不足");
            GetBuildType(false);
        }
    }

    /// <summary>
    /// Block the building cell for path finding and free the cells of the towers to be merged
    /// </summary>
    private void SetObs(CellInfo cell)
    {
        // false blocks a node and true frees it, matching how this class places and removes
        // towers; the merged cells are freed because their towers will move away.
        Pathfinder2D.Instance.DynamicFindClosestNodes(cell.x, cell.y, false);
        for (int i = 0; i < sameTowerList.Count; i++)
        {
            Pathfinder2D.Instance.DynamicFindClosestNodes(sameTowerList[i].x, sameTowerList[i].y, true);
        }
    }

    /// <summary>
    /// Create and merge a tower on the current cell
    /// </summary>

    private void CreateTower()
    {
        if (!isReady)
        {
            return;
        }
        // currCell is cleared at the end of each build, so a repeated call finds it null and only
        // resets the counters.
        if (currCell == null)
        {
            sameTowerList.Clear();
            pathFoundEnemyCount = 0;
            currBuffPercent = 0;
            maxMergeCount = 0;
            currTowerRank = 0;
            return;
        }

        for (int i = 0; i < sameTowerList.Count; i++)
        {
            if (sameTowerList[i] == null)
            {
                continue;
            }
            // Each merged tower stops running, slides to the new cell over 0.35 s and returns to
            // the pool when the tween ends; its cell and towerList drop it at once.
            GameObject tower = sameTowerList[i].tower;
            tower.GetComponent<TowerControl>().running = false;
            tower.transform.DOMove(currCell.position, 0.35f)
            .OnComplete(() =>
            {
                PoolManager.Instance.RecycleTower(tower);
            });
            towerList.Remove(tower);
            sameTowerList[i].tower = null;
        }

        // A rank of 0 here means no merge took place.
        GameObject newTower = PoolManager.Instance.GetTower(currTowerType, currTowerRank);
        currCell.tower = newTower;
        newTower.transform.parent = GridTower;
        newTower.transform.position = currCell.position;

        TowerControl tc = newTower.GetComponent<TowerControl>();
        // Receives the merge count and the highest inherited buff gathered during the search.
        tc.SetBuffpercent(maxMergeCount, currBuffPercent);
        tc.parentCell = currCell;

        towerList.Add(newTower);

        // Merged towers grow briefly to scale 1.1, and the tween is rewound to its start when it
        // finishes.
        if (currTowerRank != 0)
        {
            Tweener tween0 = newTower.transform.DOScale(1.1f, 0.5f);
            tween0.OnComplete(() =>
            {
                tween0.Rewind(true);
            });
        }

        // The merge effect shows only when cells were consumed, and it is recycled after one
        // second.
        if (sameTowerList.Count != 0)
        {
            GameObject eff = PoolManager.Instance.GetSynth();
            eff.transform.position = currCell.position;

            tween = DOTween.Sequence();
            tween.AppendInterval(1f)
            .AppendCallback(() =>
            {
                PoolManager.Instance.RecycleSynth(eff);
            });
        }

        if (currTowerRank == 0)
        {
            AudioController.Instance.SoundPlay(AudioName.TowerBuildSound, 1f);
        }
        else
        {
            AudioController.Instance.SoundPlay(AudioName.TowerMergeSound, 1f);
        }

        // Clears all merge state and rolls the next type, which also starts the cooldown.
        sameTowerList.Clear();
        pathFoundEnemyCount = 0;
        currBuffPercent = 0;
        maxMergeCount = 0;
        currTowerRank = 0;
        currCell = null;
        GetBuildType(false);
        if (AttackRangeSprite != null && AttackRangeSprite.activeInHierarchy)
        {
            AttackRangeSprite.SetActive(false);
        }
    }

    /// <summary>
    /// Checks once per frame whether the count of enemies that reported a path has reached the
    /// enemy count; if so, it broadcasts UpdatePath and builds. The i++ &gt; 100 test first passes
    /// on the 102nd frame. At that point the build cell is freed, the merged cells are blocked
    /// again, and the state is reset without building.
    /// </summary>
    private IEnumerator WairForCreateTower()
    {
        int i = 0;
        while (true)
        {
            yield return null;
            if (pathFoundEnemyCount >= LevelManager.instance.ecList.Count)
            {
                QMsgDispatcher.SendGlobalMsg(this, MsgName.UpdatePath);
                CreateTower();
                break;
            }
            else if (i ++ > 100)
            {
                Pathfinder2D.Instance.DynamicFindClosestNodes(currCell.x, currCell.y, true);
                for (int j = 0; j < sameTowerList.Count; j++)
                {
                    Pathfinder2D.Instance.DynamicFindClosestNodes(sameTowerList[j].x, sameTowerList[j].y, false);
                }
                currTowerRank = 0;
                currBuffPercent = 0;
                maxMergeCount = 0;
                pathFoundEnemyCount = 0;
                sameTowerList.Clear();
                break;
            }
        }
    }

    /// <summary>
    /// if enemy cannot reach from none to one, this will turn off the obs 
    /// </summary>
    private void CancelCreateTower()
    {
        // Reverses SetObs: the build cell is freed and the merged cells are blocked again, since
        // their towers stay in place.
        Pathfinder2D.Instance.DynamicFindClosestNodes(currCell.x, currCell.y, true);
        for (int i = 0; i < sameTowerList.Count; i++)
        {
            Pathfinder2D.Instance.DynamicFindClosestNodes(sameTowerList[i].x, sameTowerList[i].y, false);
        }

        sameTowerList.Clear();
        currTowerRank = 0;
        currBuffPercent = 0;
        maxMergeCount = 0;
        pathFoundEnemyCount = 0;

        // Stopping by name works because OnStartPointFindPath starts the coroutine by its name.
        StopCoroutine("WairForCreateTower");

        AudioController.Instance.SoundPlay(AudioName.Error, 1f);

        // Enemies are asked to rescan so they route over the restored map.
        QMsgDispatcher.SendGlobalMsg(this, MsgName.ReScan);
    }

    /// <summary>
    /// The first roll picks evenly among enum values 0 to 3. Later rolls on 0..99 give Red 23%,
    /// Yellow 22%, Blue 23%, Green 22%, CommonTower 5% and Bomb 5% (91 gives CommonTower). The rank
    /// is reset, the UI receives the type and readyTime, and the cooldown starts.
    /// </summary>
    private void GetBuildType(bool first = false)
    {
        int rndInt = 0;

        if (first == true)
        {
            rndInt = UnityEngine.Random.Range(0, 4);
            currTowerType = (TowerType)rndInt;
        }
        else
        {
            rndInt = UnityEngine.Random.Range(0, 100);
            if (rndInt >= 0 && rndInt < 23)
            {
                currTowerType = TowerType.Red;
            }
            else if (rndInt >= 23 && rndInt < 45)
            {
                currTowerType = TowerType.Yellow;
            }
            else if (rndInt >= 45 && rndInt < 68)
            {
                currTowerType = TowerType.Blue;
            }
            else if (rndInt >= 68 && rndInt < 90)
            {
                currTowerType = TowerType.Green;
            }
            else if (rndInt >= 90 && rndInt < 95)
            {
                currTowerType = TowerType.CommonTower;
            }
            else
            {
                currTowerType = TowerType.Bomb;
            }
        }

        currTowerRank = 0;
        QMsgDispatcher.SendGlobalMsg(this, MsgName.UpdateUITowerNext, currTowerType, readyTime);
        StartCoroutine(CoolDown());
    }

    /// <summary>
    /// The first press stores the current type and rolls a new one; later presses swap the two
    /// types without a cooldown.
    /// </summary>
    private void ChangeBuildType()
    {
        if (changeTowerType == TowerType.Null)
        {
            changeTowerType = currTowerType;
            GetBuildType();
        }
        else
        {
            TowerType tempType = currTowerType;
            currTowerType = changeTowerType;
            changeTowerType = tempType;
        }
        QMsgDispatcher.SendGlobalMsg(this, MsgName.UpdateUITowerChange, changeTowerType, currTowerType);
    }

    private IEnumerator CoolDown()
    {
        isReady = false;
        yield return Yielders.GetWaitForSeconds(readyTime);
        isReady = true;
    }

    /// <summary>
    /// Keeps the count from going below zero when an enemy dies or reaches the end.
    /// </summary>
    private void OnEnemyDeadOrReached(object[] paramList)
    {
        if (pathFoundEnemyCount > 0)
            pathFoundEnemyCount--;
    }

    /// <summary>
    /// Each enemy that finds a route while a build is pending adds one; WairForCreateTower compares
    /// the total with the enemy count.
    /// </summary>
    private void OnCanReached(object[] paramList)
    {
        pathFoundEnemyCount++;
    }

    private void OnChangeTowerClick(object[] paramList)
    {
        ChangeBuildType();
    }

    private void OnCantReached(object[] paramList)
    {
        CancelCreateTower();
    }

    /// <summary>
    /// paramList[0] is the reachability result. With no enemies on the field the tower is built at
    /// once; otherwise enemies are asked to rescan and the build waits for their replies. An
    /// unreachable end cancels the build.
    /// </summary>
    private void OnStartPointFindPath(object[] paramList)
    {
        bool reachFlag = (bool)paramList[0];
        if (reachFlag)
        {
            if (LevelManager.instance.ecList.Count == 0)
            {
                CreateTower();
            }
            else
            {
                StartCoroutine("WairForCreateTower");
                QMsgDispatcher.SendGlobalMsg(this, MsgName.ReScan);
            }
        }
        else
        {
            OnCantReached(null);
        }
    }

    /// <summary>
    /// Shows the range sprite around the tower in paramList[0], scaled on x and y to its
    /// realAttackRange.
    /// </summary>
    private void OnDisplayTowerInfomation(object[] paramList)
    {
        if(AttackRangeSprite == null)
        {
            AttackRangeSprite = PoolManager.Instance.GetRange();
            AttackRangeSprite.transform.parent = GridRange;
        }

        if(!AttackRangeSprite.activeInHierarchy)
        {
            AttackRangeSprite.SetActive(true);
        }

        GameObject tower = (GameObject)paramList[0];
        TowerControl script = tower.GetComponent<TowerControl>();

        float range = script.realAttackRange;
        Vector3 scale = new Vector3(range, range, 1);

        AttackRangeSprite.transform.localScale = scale;
        AttackRangeSprite.transform.position = tower.transform.position;
    }

    /// <summary>
    /// Handler for the RestartGame message; the reset of build state is in the public
    /// OnRestartGame().
    /// </summary>
    private void OnRestartGame(object[] paramList)
    {
        if(AttackRangeSprite != null && AttackRangeSprite.activeInHierarchy)
        {
            AttackRangeSprite.SetActive(false);
        }
    }

    /// <summary>
    /// Each handler registered here has a matching removal in UnRegisterMsg, so a new message needs
    /// an entry in both.
    /// </summary>
    private void RegisterMsg()
    {
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.CantReached, OnCantReached);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.CanReached, OnCanReached);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.EnemyDead, OnEnemyDeadOrReached);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.EnemyReached, OnEnemyDeadOrReached);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.ChangeTowerButtonClick, OnChangeTowerClick);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.StartPointFindPath, OnStartPointFindPath);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.DisplayTowerInfomation, OnDisplayTowerInfomation);
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.RestartGame, OnRestartGame);
    }

    private void UnRegisterMsg()
    {
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.CantReached);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.CanReached);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.EnemyDead);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.EnemyReached);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.ChangeTowerButtonClick);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.StartPointFindPath);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.DisplayTowerInfomation);
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.RestartGame);
    }
}

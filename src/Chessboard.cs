/*
 * Builds the board model from the scene hierarchy. Each child of this object is a row and each
 * grandchild a cell; these become CellInfo objects indexed [row][column] and linked to their four
 * neighbours. The build runs as a coroutine that yields once per row in both passes, so lookups
 * see a complete board only after several frames. Other code reads cells by grid index, by local
 * position or by cell GameObject, and a RestartGame message clears the contents of each cell.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Chessboard : MonoBehaviour, IMsgReceiver
{
    /// <summary>
    /// Set in Awake; the board itself is filled later by the coroutine started in Start.
    /// </summary>
    public static Chessboard Instance;

    private List<List<CellInfo>> cellList;

    private void Awake()
    {
        Instance = this;
    }
    private void Start()
    {
        StartCoroutine(GetChessboard());
        RegisterMsg();
    }
    private void OnDestroy()
    {
        UnRegisterMsg();
    }
    /// <summary>
    /// x is the column and y the row, and the list is indexed row first.
    /// </summary>
    public CellInfo GetCellByXY(int x, int y)
    {
        return cellList[y][x];
    }
    public CellInfo GetCellByTransform(Transform trans)
    {
        // Divides the local position by 6.25 and truncates to int, so local (13, 20) gives x = 2,
        // y = 3.
        int x = (int)(trans.localPosition.x / 6.25f);
        int y = (int)(trans.localPosition.y / 6.25f);
        return cellList[y][x];
    }
    public CellInfo GetCellByGo(GameObject go)
    {
        // Linear search over every cell; returns null when go is not one of the cell objects.
        for (int i = 0; i < cellList.Count; i++)
        {
            for (int j = 0; j < cellList[i].Count; j++)
            {
                if (cellList[i][j].cell == go)
                {
                    return cellList[i][j];
                }
            }
        }
        return null;
    }

    private void OnRestartGame(object[] paramList)
    {
        // Clears the enemy list and the tower and obs references on every cell; positions and
        // neighbour links stay.
        for (int i = 0; i < cellList.Count; i++)
        {
            for (int j = 0; j < cellList[i].Count; j++)
            {
                cellList[i][j].enemyList.Clear();
                cellList[i][j].tower = null;
                cellList[i][j].obs = null;
            }
        }
    }

    private IEnumerator GetChessboard()
    {
        cellList = new List<List<CellInfo>>();

        //create cell info with cell transform
        for (int i = 0; i < transform.childCount; i++)
        {
            List<CellInfo> list = new List<CellInfo>();
            Transform row = transform.GetChild(i);
            for (int j = 0; j < row.childCount; j++)
            {
                CellInfo cell = new CellInfo();
                cell.x = j;
                cell.y = i;
                cell.position = new Vector3(row.GetChild(j).position.x, row.GetChild(j).position.y, row.GetChild(j).position.z);
                cell.cell = row.GetChild(j).gameObject;
                cell.enemyList = new List<GameObject>();
                list.Add(cell);
            }
            cellList.Add(list);
            // Yielding after each row spreads the build over several frames.
            yield return null;
        }

        //get up,down,left,right cell info
        for (int r = 0; r < cellList.Count; r++)
        {
            // up is the next row (r + 1) and down the previous one, so the row index grows upward;
            // edge cells get null, which is where BuildManager's neighbour searches stop.
            for (int c = 0; c < cellList[r].Count; c++)
            {
                //up
                if (r < cellList.Count - 1)
                {
                    cellList[r][c].up = cellList[r + 1][c];
                }
                else
                {
                    cellList[r][c].up = null;
                }
                //down
                if (r > 0)
                {
                    cellList[r][c].down = cellList[r - 1][c];
                }
                else
                {
                    cellList[r][c].down = null;
                }
                //right
                if (c < cellList[r].Count - 1)
                {
                    cellList[r][c].right = cellList[r][c + 1];
                }
                else
                {
                    cellList[r][c].right = null;
                }
                //left
                if (c > 0)
                {
                    cellList[r][c].left = cellList[r][c - 1];
                }
                else
                {
                    cellList[r][c].left = null;
                }
            }
            yield return null;
        }
    }
    private void RegisterMsg()
    {
        QMsgDispatcher.RegisterGlobalMsg(this, MsgName.RestartGame, OnRestartGame);
    }
    private void UnRegisterMsg()
    {
        QMsgDispatcher.UnRegisterGlobalMsg(this, MsgName.RestartGame);
    }
}

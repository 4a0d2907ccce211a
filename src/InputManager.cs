/*
 * Turns clicks on this object into grid actions. The press position becomes world space, then a
 * cell index from 0 to 9 on each axis. An empty cell triggers a build rescan. With Bomb selected,
 * a tower or enemies on the cell are destroyed. Otherwise, a cell with a tower sends a message to
 * show its information. Clicks are ignored while time is paused or within 0.4 seconds of a build
 * or bomb. Escape sends a global message.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 输入控制器 主要用于施放技能部分
/// </summary>
public class InputManager : MonoBehaviour, IPointerDownHandler, IMsgSender
{
    public static InputManager instace;
    public LayerMask lay;

    /// <summary>
    /// Time since the last build or bomb. Update increases it, and the pointer handler compares it
    /// with 0.4 seconds.
    /// </summary>
    private float timeSinceBuild;

    private void Awake()
    {
        instace = this;
    }
    private void Start()
    {
        lay = LayerMask.GetMask("Tower", "Cell", "Build","Enemy");
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            QMsgDispatcher.SendGlobalMsg(this, MsgName.ClickEscape);
        }
        timeSinceBuild += Time.deltaTime;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // This blocks input during paused states, such as the tutorial, and guards against double
        // clicks after a build.
        if (Time.timeScale == 0 || timeSinceBuild <= 0.4f)
        {
            return;
        }
        // Only presses whose raycast landed on this object count, so clicks on UI above it are
        // ignored.
        if (eventData.pointerPressRaycast.gameObject == this.gameObject)
        {
            Vector3 clickPosition = Camera.main.ScreenToWorldPoint(eventData.pressPosition);
            // Cells are 6.25 units wide and indices are rounded to nearest. x = 31 gives 4.96, so
            // cell 5. Math.Round rounds an exact half to even, so x = 3.125 gives 0.5, which
            // becomes 0.
            int worldX = (int)Math.Round(clickPosition.x / 6.25f);
            int worldY = (int)Math.Round(clickPosition.y / 6.25f);
            if (worldX < 0 || worldX > 9 || worldY < 0 || worldY > 9)
            {
                return;
            }
            //起点和终点没有障碍
            if (worldX == 0 && worldY == 9 || worldY == 0 && worldX == 9)
            {
                return;
            }
            CellInfo mCell = Chessboard.Instance.GetCellByXY(worldX, worldY);
            if (mCell.enemyList.Count == 0 && mCell.tower == null)
            {
                BuildManager.instance.ReScan(mCell);
                // The cooldown restarts only after an actual build or bomb, not after showing
                // tower information.
                timeSinceBuild = 0;
            }
            else if (BuildManager.instance.currTowerType == TowerType.Bomb)
            {
                if (mCell.tower)
                {
                    BuildManager.instance.DestroyTowerWithBomb(mCell);
                }
                else if (mCell.enemyList.Count != 0){
                    BuildManager.instance.DestroyEnemyWithBomb(mCell);
                 }
                timeSinceBuild = 0;
            }else if (mCell.tower != null) {  
                QMsgDispatcher.SendGlobalMsg(this, MsgName.DisplayTowerInfomation, mCell.tower);
            }
        }
    }

}

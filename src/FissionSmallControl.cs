/*
 * Enemy spawned by FissionBigControl. SetPath copies the parent's path, waypoint index, direction
 * and reached flag before Reset runs.
 */
using System.Collections.Generic;
using UnityEngine;


//小球类小怪控制脚本

public class FissionSmallControl : EnemyControl
{
    public FissionSmallControl()
    {

    }

    public void SetPath(List<Vector3> childPath, List<Vector3> childNewPath, int childIndex, Vector3 childMoveDirction, bool childIsReached)
    {
        path = childPath;
        newPath = childNewPath;
        currPointIndex = childIndex;
        currMoveDirection = childMoveDirction;
        isReached = childIsReached;
    }
}

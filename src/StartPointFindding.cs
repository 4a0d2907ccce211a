/*
 * Finds a path from this object to the scene object at Grid/EnemyEndPoint. When SetList gets a
 * non-null path, it stores the path and broadcasts StartPointFindPath, carrying whether the path's
 * last point equals the end point.
 */
using System.Collections.Generic;
using UnityEngine;

public class StartPointFindding : Pathfinding2D, IMsgSender
{
    private Vector3 endPoint; 


    private void Start()
    {
        endPoint = GameObject.Find("Grid/EnemyEndPoint").transform.position;
    }

    public void StartPointFindPath()
    {
        FindPath(transform.position, endPoint);
    }

    protected override void SetList(List<Vector3> path)
    {
        if(path == null)
            return;
        Path.Clear();
        Path = path;

        QMsgDispatcher.SendGlobalMsg(this,MsgName.StartPointFindPath, path.Count!=0 && path[path.Count-1] ==endPoint);
    }
}

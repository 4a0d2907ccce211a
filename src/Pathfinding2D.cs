/*
 * Asks Pathfinder2D.Instance for a path, which must already exist, and hands the result to the
 * virtual SetList. By default SetList stores it in Path, and a subclass can override it to react
 * to each new path.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 寻路基类: 结果交给SetList
/// </summary>
public class Pathfinding2D : MonoBehaviour
{
    public List<Vector3> Path = new List<Vector3>();

    public void FindPath(Vector3 startPosition, Vector3 endPosition)
    {
        SetList(Pathfinder2D.Instance.FindPath(startPosition, endPosition));
    }

    protected virtual void SetList(List<Vector3> path)
    {
        Path = path;
    }
}

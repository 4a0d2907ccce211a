/*
 * A* search over a width × height grid with four-way moves and a step cost of 1. Cells are indexed
 * as y * width + x, and their walkable flags are set one by one and all reset to walkable in
 * Awake. FindPath snaps both world positions to the nearest cell and searches with a
 * Manhattan-distance estimate. It returns cell positions scaled by cellSize, followed by the exact
 * end position. Awake also stores the component in the static Instance that Pathfinding2D calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 棋盘格子寻路网格 (A*, 四方向)
/// </summary>
public class Pathfinder2D : MonoBehaviour
{
    public static Pathfinder2D Instance;

    public int width = 10;
    public int height = 10;
    public float cellSize = 6.25f;

    private bool[,] walkable;

    private void Awake()
    {
        Instance = this;
        walkable = new bool[width, height];
        DynamicRedoMapEdit();
    }

    /// <summary>
    /// 设置格子(x, y)可否通行
    /// </summary>
    public void DynamicFindClosestNodes(int x, int y, bool isWalkable)
    {
        // There is no bounds check here, so an x or y outside the grid throws
        // IndexOutOfRangeException.
        walkable[x, y] = isWalkable;
    }

    /// <summary>
    /// 所有格子恢复可通行
    /// </summary>
    public void DynamicRedoMapEdit()
    {
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                walkable[x, y] = true;
            }
        }
    }

    /// <summary>
    /// 从离start最近的格子到离end最近的格子的最短路径, 不可达时为空
    /// </summary>
    public List<Vector3> FindPath(Vector3 start, Vector3 end)
    {
        int startNode = ClosestNode(start);
        int endNode = ClosestNode(end);
        // All arrays are built fresh on each call. int.MaxValue in cost marks a cell not reached
        // yet, from holds each cell's predecessor, and -1 marks the start cell.
        int count = width * height;
        int[] cost = new int[count];
        int[] from = new int[count];
        bool[] closed = new bool[count];
        for (int i = 0; i < count; i++)
        {
            cost[i] = int.MaxValue;
        }
        cost[startNode] = 0;
        from[startNode] = -1;
        List<int> open = new List<int> { startNode };
        while (open.Count > 0)
        {
            // A linear scan picks the open cell with the lowest cost plus estimate. On a tie the
            // earlier entry is kept.
            int best = 0;
            for (int i = 1; i < open.Count; i++)
            {
                if (cost[open[i]] + Distance(open[i], endNode) < cost[open[best]] + Distance(open[best], endNode))
                {
                    best = i;
                }
            }
            int node = open[best];
            open.RemoveAt(best);
            // The start cell is expanded even when marked blocked. A blocked end cell can only be
            // reached when it is also the start cell, because TryOpen refuses blocked neighbours.
            if (node == endNode)
            {
                List<Vector3> path = new List<Vector3>();
                // The loop walks the predecessors back to the start and inserts each cell at the
                // front, so the path runs from start to end. Example with width 10 and cellSize
                // 6.25: node 23 is x 3, y 2, giving (18.75, 12.5, 0).
                for (int n = node; n != -1; n = from[n])
                {
                    path.Insert(0, new Vector3(n % width * cellSize, n / width * cellSize, 0));
                }
                // Appending end makes the last point the exact target rather than only the centre
                // of its cell.
                path.Add(end);
                return path;
            }
            closed[node] = true;
            int x = node % width;
            int y = node / width;
            TryOpen(node, x - 1, y, cost, from, closed, open);
            TryOpen(node, x + 1, y, cost, from, closed, open);
            TryOpen(node, x, y - 1, cost, from, closed, open);
            TryOpen(node, x, y + 1, cost, from, closed, open);
        }
        // When the open list runs out without reaching the end cell, the result is an empty list.
        return new List<Vector3>();
    }

    private void TryOpen(int node, int x, int y, int[] cost, int[] from, bool[] closed, List<int> open)
    {
        if (x < 0 || x >= width || y < 0 || y >= height || !walkable[x, y])
        {
            return;
        }
        int next = y * width + x;
        // A neighbour is skipped if it is already closed or if this route is not strictly cheaper.
        // A cheaper route overwrites its cost and predecessor.
        if (closed[next] || cost[node] + 1 >= cost[next])
        {
            return;
        }
        cost[next] = cost[node] + 1;
        from[next] = node;
        if (!open.Contains(next))
        {
            open.Add(next);
        }
    }

    private int ClosestNode(Vector3 position)
    {
        // Positions are divided by cellSize, rounded and clamped into the grid. Example: x 20 /
        // 6.25 = 3.2, which rounds to 3. Negative values clamp to 0 and large values clamp to
        // width - 1. Math.Round rounds halves to even, so 2.5 becomes 2.
        int x = Math.Min(Math.Max((int)Math.Round(position.x / cellSize), 0), width - 1);
        int y = Math.Min(Math.Max((int)Math.Round(position.y / cellSize), 0), height - 1);
        return y * width + x;
    }

    private int Distance(int a, int b)
    {
        // Manhattan distance taken from the two indices. Example with width 10: a = 23 is (3, 2)
        // and b = 5 is (5, 0), so the distance is 2 + 2 = 4.
        return Math.Abs(a % width - b % width) + Math.Abs(a / width - b / width);
    }
}

using UnityEngine;
using System.Collections.Generic;

public class CellInfo
{
	//grid position
	public int x;
	public int y;
	// world position of the cell
	public Vector3 position;
	// whole cell object
	public GameObject cell;

	// round cells
	public CellInfo up;
	public CellInfo down;
	public CellInfo left;
	public CellInfo right;

	public GameObject tower;
	public GameObject obs;
	
	// enemy list in this cell object range
	public List<GameObject> enemyList;
}

/*
 * Adds no behaviour to EnemyControl; it moves using the inherited oriMoveSpeed.
 */
using UnityEngine;

//高速小怪脚本，可调整小怪速度参数，调用方式相同
public class SpeedControl : EnemyControl
{
    public SpeedControl()
    {

    }
}

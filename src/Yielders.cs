/*
 * Caches one WaitForSeconds per distinct duration so coroutines can reuse it instead of allocating
 * a new one on each yield. Keys are exact float values, so 0.5f and 0.50001f get separate entries,
 * and the cache never shrinks.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 缓存协程等待对象
/// </summary>
public static class Yielders
{
    private static Dictionary<float, WaitForSeconds> waitForSecondsDict = new Dictionary<float, WaitForSeconds>();

    public static WaitForSeconds GetWaitForSeconds(float seconds)
    {
        WaitForSeconds wait;
        if (!waitForSecondsDict.TryGetValue(seconds, out wait))
        {
            wait = new WaitForSeconds(seconds);
            waitForSecondsDict.Add(seconds, wait);
        }
        return wait;
    }
}

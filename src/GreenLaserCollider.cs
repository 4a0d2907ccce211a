/*
 * Keeps a live list of Enemy-tagged objects inside this trigger. The list is cleared on each
 * enable, so a reused object starts empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class GreenLaserCollider : MonoBehaviour
{
    public List<GameObject> triggerList = new List<GameObject>();
    private void OnEnable()
    {
        triggerList.Clear();
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Enemy"))
        {
            triggerList.Add(other.gameObject);
        }
    }
    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Enemy"))
        {
            triggerList.Remove(other.gameObject);
        }
    }
}

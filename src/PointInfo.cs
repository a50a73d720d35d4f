/*
 * Wraps one GameObject reference in a value-type struct.
 */
using UnityEngine;

public struct PointInfo
{
    public GameObject obj;
}

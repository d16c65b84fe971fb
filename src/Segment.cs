/*
 * Stores the minimum and maximum size and Y values set in the inspector; it has no logic.
 */
using UnityEngine;

public class Segment : MonoBehaviour
{
    public Vector3 MinSize;
    public Vector3 MaxSize;

    public float MinY;
    public float MaxY;
}

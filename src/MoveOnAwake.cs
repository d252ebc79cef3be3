/*
 * Places this object at an inspector-set world position during Awake.
 */
using UnityEngine;

public class MoveOnAwake : MonoBehaviour
{
    [SerializeField]
    private Vector3 moveTo;

    void Awake()
    {
        transform.position = moveTo;
    }
}

/*
 * Hides this object's required SpriteRenderer during Awake while the object stays active.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class HideSpriteOnAwake : MonoBehaviour
{
    void Awake()
    {
        GetComponent<SpriteRenderer>().enabled = false;    
    }
}

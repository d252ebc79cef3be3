/*
 * Deactivates an inspector-assigned GameObject as soon as this component runs Awake.
 */
using UnityEngine;

public class HideOnAwake : MonoBehaviour
{
    [SerializeField]
    private GameObject thingToHide;

    void Awake()
    {
        thingToHide.SetActive(false);
    }
}

/*
 * Copies a chosen GameObject's name into a text label during Start.
 */
using UnityEngine;
using TMPro;

public class SetLevelNumberText : MonoBehaviour
{
    [SerializeField]
    TMP_Text text;

    [SerializeField]
    GameObject toGetName;

    void Start()
    {
        text.text = toGetName.name;
    }
}

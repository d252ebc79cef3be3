/*
 * Moves its RectTransform's anchored position to one of four preset offsets through four public
 * methods.
 */
using TMPro;
using UnityEngine;

public class TextPositioner : MonoBehaviour
{
    private RectTransform rectTrans;

    /// <summary>
    /// Anchored position is a Vector2, so the zero z of each preset is dropped.
    /// </summary>
    Vector3 topPos = new Vector3(0.04f, 0.07f, 0f);
    Vector3 rightPos = new Vector3(0.1f, -0.04f, 0f);
    Vector3 botPos = new Vector3(0.04f, -0.1f, 0f);
    Vector3 leftPos = new Vector3(-0.05f, 0.01f, 0f);

    private void Awake()
    {
        // Cached in Awake; the preset methods use it directly.
        rectTrans = GetComponent<RectTransform>();
    }

    public void TopPos()
    {
        rectTrans.anchoredPosition = topPos;
    }

    public void RightPos()
    {
        rectTrans.anchoredPosition = rightPos;
    }
    public void BotPos()
    {
        rectTrans.anchoredPosition = botPos;
    }
    public void LeftPos()
    {
        rectTrans.anchoredPosition = leftPos;
    }
}

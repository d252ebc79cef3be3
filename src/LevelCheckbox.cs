/*
 * Animates one level's checkmark in or out with DOTween. AddTick punches the tick's scale and
 * fades its image to full over 0.5 seconds, then stores the callback and runs it one second later.
 * RemoveTick fades the image back out over 0.1 seconds.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System;

public class LevelCheckbox : MonoBehaviour
{
    [SerializeField]
    RectTransform tick;

    [SerializeField]
    Image tickImage;

    Action callback;

    public void AddTick(Action callback)
    {
        tick.DOPunchScale(Vector3.one, 0.5f, 1, 1f);
        tickImage.DOFade(1f, 0.5f).
        OnComplete(
            () =>
            {
                DelayCallback(callback);
            }
        );
    }

    public void RemoveTick()
    {
        tickImage.DOFade(0f, 0.1f);
    }

    void DelayCallback(Action callback)
    {
        this.callback = callback;
        // Invoke looks the method up by its string name, so renaming DoCallback requires changing
        // this string too.
        Invoke("DoCallback", 1f);
    }

    void DoCallback()
    {
        callback();
    }

}

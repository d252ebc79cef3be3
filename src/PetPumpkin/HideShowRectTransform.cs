using System;
using DG.Tweening;
using UnityEngine;

namespace PetPumpkin.Reusables
{
    /// <summary>
    /// Shows and hides a UI element by scaling it in and out. A new call replaces one still running.
    /// </summary>
    public class HideShowRectTransform : MonoBehaviour
    {
        [SerializeField] private float duration = 0.3f;

        private Tween tween;

        public void Show()
        {
            Show(null);
        }

        /// <summary>
        /// Activates the object, scaling it in from nothing if it was hidden, then calls back.
        /// </summary>
        public void Show(Action onShown)
        {
            tween?.Kill();
            if (!gameObject.activeSelf)
            {
                transform.localScale = Vector3.zero;
                gameObject.SetActive(true);
            }
            tween = transform.DOScale(Vector3.one, duration).OnComplete(() => onShown?.Invoke());
        }

        /// <summary>
        /// Scales the element out, then deactivates it.
        /// </summary>
        public void Hide()
        {
            tween?.Kill();
            tween = transform.DOScale(Vector3.zero, duration).OnComplete(() => gameObject.SetActive(false));
        }
    }
}

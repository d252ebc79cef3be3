using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace PetPumpkin.Reusables
{
    /// <summary>
    /// A full-screen Image that covers the stage at start-up.
    /// </summary>
    public class StageCurtain : MonoBehaviour
    {
        [SerializeField] private Image curtainImage;

        /// <summary>
        /// Fades the curtain out over the given seconds, then calls back.
        /// </summary>
        public void FadeOut(float seconds, Action onFaded)
        {
            curtainImage.DOFade(0f, seconds).OnComplete(() => onFaded?.Invoke());
        }
    }
}

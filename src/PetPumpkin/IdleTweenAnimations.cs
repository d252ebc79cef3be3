using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace PetPumpkin.Reusables
{
    /// <summary>
    /// Gives each listed transform a gentle looping pulse while it waits to be picked.
    /// </summary>
    public class IdleTweenAnimations : MonoBehaviour
    {
        public List<Transform> animationList = new List<Transform>();

        [SerializeField] private float pulseScale = 1.05f;
        [SerializeField] private float pulseDuration = 1f;

        public void AnimateList()
        {
            foreach (Transform target in animationList)
            {
                target.DOScale(Vector3.one * pulseScale, pulseDuration).SetLoops(-1, LoopType.Yoyo);
            }
        }
    }
}

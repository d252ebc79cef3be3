/*
 * Lets other code set the pause menu's skip button interactable through a static delegate. The
 * component subscribes while enabled and unsubscribes when disabled, so calls reach only an active
 * menu.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PetPumpkin.Reusables
{
    /// <summary>
    /// The pause menu's component; it answers SetSkipButtonInteractible while the menu is open.
    /// </summary>
    public class GenericPauseMenuController : MonoBehaviour
    {
        /// <summary>
        /// Null while no menu is enabled, so it must be invoked with a null check.
        /// </summary>
        public static Action<bool> SetSkipButtonInteractible;

        [SerializeField] private Button skipButton;

        private void OnEnable()
        {
            SetSkipButtonInteractible += OnSetSkipButtonInteractible;
        }

        private void OnDisable()
        {
            SetSkipButtonInteractible -= OnSetSkipButtonInteractible;
        }

        private void OnSetSkipButtonInteractible(bool interactible)
        {
            skipButton.interactable = interactible;
        }
    }
}

using UnityEngine;

namespace GameControllerSupport.UI
{
    /// <summary>
    /// Interface for UI elements that can receive focus via gamepad/keyboard navigation.
    /// </summary>
    public interface IFocusable
    {
        /// <summary>Gets the RectTransform for UI positioning and size calculations</summary>
        RectTransform RectTransform { get; }

        /// <summary>Whether this element can be focused</summary>
        bool CanBeFocused { get; }

        /// <summary>
        /// The navigation group this focusable belongs to.
        /// </summary>
        INavigationGroup NavigationGroup { get; set; }

        /// <summary>Called when this element gains focus</summary>
        void OnGainFocus();

        /// <summary>Called when this element loses focus</summary>
        void OnLoseFocus();

        /// <summary>
        /// Called when the confirm button is pressed.
        /// </summary>
        void OnConfirm();

        /// <summary>
        /// Called when the cancel button is pressed.
        /// </summary>
        void OnCancel();
    }
}

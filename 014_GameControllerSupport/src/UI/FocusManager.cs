using System.Collections.Generic;
using UnityEngine;

namespace GameControllerSupport.UI
{
    /// <summary>
    /// Keeps the focused UI element and the navigation group it belongs to, and finds the element to
    /// move to for a stick direction.
    /// </summary>
    public static class FocusManager
    {
        private static readonly List<INavigationGroup> navigationGroups = new List<INavigationGroup>();
        private static INavigationGroup currentGroup;
        private static IFocusable currentFocus;
        private static bool isInitialized = false;

        /// <summary>
        /// An element counts as lying in a direction when the cosine between the direction and the
        /// way to the element is above this, the same rule the loot view group uses.
        /// </summary>
        private const float DirectionAlignment = 0.3f;

        public static IFocusable CurrentFocus => currentFocus;
        public static INavigationGroup CurrentGroup => currentGroup;

        public static void Initialize()
        {
            // Repeat calls return early, so the buttons are subscribed only once.
            if (isInitialized) return;

            // Confirm and cancel go to the focused element, as IFocusable expects.
            UIGamepadInputManager.OnConfirm += OnConfirmInput;
            UIGamepadInputManager.OnCancel += OnCancelInput;

            isInitialized = true;
            Debug.Log("[FocusManager] Initialized");
        }

        public static void RegisterNavigationGroup(INavigationGroup group)
        {
            if (group == null || navigationGroups.Contains(group))
                return;

            navigationGroups.Add(group);
            Debug.Log($"[FocusManager] Registered navigation group: {group.GroupName}");
        }

        public static void UnregisterNavigationGroup(INavigationGroup group)
        {
            if (group == null)
                return;

            navigationGroups.Remove(group);

            // A group that goes away takes the focus with it.
            if (currentGroup == group)
            {
                ClearFocus();
                currentGroup = null;
            }
            Debug.Log($"[FocusManager] Unregistered navigation group: {group.GroupName}");
        }

        /// <summary>
        /// Makes the group current and focuses its default element.
        /// </summary>
        public static void SetNavigationGroup(INavigationGroup group)
        {
            RegisterNavigationGroup(group);
            currentGroup = group;
            Debug.Log($"[FocusManager] Navigation group set: {group?.GroupName}");

            IFocusable defaultFocusable = group?.DefaultFocusable;
            if (defaultFocusable != null)
            {
                SetFocus(defaultFocusable);
            }
        }

        public static void SetFocus(IFocusable focusable)
        {
            if (focusable == currentFocus)
                return;

            IFocusable oldFocus = currentFocus;
            currentFocus = focusable;

            oldFocus?.OnLoseFocus();

            if (focusable != null)
            {
                // Focusing an element of another group makes that group current.
                if (focusable.NavigationGroup != null)
                {
                    currentGroup = focusable.NavigationGroup;
                }
                focusable.OnGainFocus();
            }
            Debug.Log($"[FocusManager] Focus: {oldFocus} → {focusable}");
        }

        public static void ClearFocus()
        {
            if (currentFocus == null)
                return;

            IFocusable oldFocus = currentFocus;
            currentFocus = null;
            oldFocus.OnLoseFocus();
            Debug.Log("[FocusManager] Focus cleared");
        }

        /// <summary>
        /// Moves the focus one step in a direction inside the current group; with nothing focused yet,
        /// the group's default element takes the focus.
        /// </summary>
        public static void Navigate(Vector2 direction)
        {
            if (currentGroup == null || !currentGroup.IsActive)
                return;

            IFocusable next = currentFocus == null
                ? currentGroup.DefaultFocusable
                : currentGroup.FindNextFocusable(currentFocus, direction);

            if (next != null)
            {
                SetFocus(next);
            }
        }

        /// <summary>
        /// The focusable element of the group that can take focus, lies in the direction from the
        /// position and is nearest to it; null when none does.
        /// </summary>
        public static IFocusable FindNearestFocusable(Vector2 fromPos, Vector2 direction, INavigationGroup group)
        {
            if (group == null)
                return null;

            direction = direction.normalized;
            IFocusable nearest = null;
            float nearestDistance = float.MaxValue;

            foreach (var focusable in group.Focusables)
            {
                if (focusable == null || !focusable.CanBeFocused)
                    continue;

                Vector2 delta = (Vector2)focusable.RectTransform.position - fromPos;
                float distance = delta.magnitude;

                // The element at the start position itself is not a move.
                if (distance < 0.001f)
                    continue;

                if (Vector2.Dot(delta / distance, direction) <= DirectionAlignment)
                    continue;

                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearest = focusable;
                }
            }

            return nearest;
        }

        private static void OnConfirmInput()
        {
            currentFocus?.OnConfirm();
        }

        private static void OnCancelInput()
        {
            currentFocus?.OnCancel();
        }
    }
}

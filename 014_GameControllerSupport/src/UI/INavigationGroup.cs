using System.Collections.Generic;
using UnityEngine;

namespace GameControllerSupport.UI
{
    /// <summary>
    /// Represents a group of focusable UI elements with navigation capabilities.
    /// </summary>
    public interface INavigationGroup
    {
        /// <summary>Name of this navigation group</summary>
        string GroupName { get; }

        /// <summary>All focusable elements in this group</summary>
        List<IFocusable> Focusables { get; }

        /// <summary>The element that gets focus by default when this group activates</summary>
        IFocusable DefaultFocusable { get; }

        /// <summary>Whether this group is currently active</summary>
        bool IsActive { get; set; }

        /// <summary>Register a focusable element to this group</summary>
        void RegisterFocusable(IFocusable focusable);

        /// <summary>Unregister a focusable element from this group</summary>
        void UnregisterFocusable(IFocusable focusable);

        /// <summary>
        /// Find the next focusable element in a given direction.
        /// </summary>
        /// <param name="current">Current focused element</param>
        /// <param name="direction">Direction vector from input</param>
        /// <returns>The best matching focusable element, or null if none found</returns>
        IFocusable FindNextFocusable(IFocusable current, Vector2 direction);
    }
}

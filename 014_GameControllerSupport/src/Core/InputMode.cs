namespace GameControllerSupport.Core
{
    /// <summary>
    /// Represents the input mode currently active in the game.
    /// </summary>
    public enum InputMode
    {
        /// <summary>Normal gameplay mode</summary>
        Gameplay,

        /// <summary>UI mode - menus</summary>
        UI
    }
}

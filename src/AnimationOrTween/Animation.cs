namespace AnimationOrTween
{
    /// <summary>
    /// Play the animation forward, reverse, or based on whether it's currently playing forward.
    /// </summary>
    public enum Direction
    {
        /// <summary>
        /// Play the animation backwards.
        /// </summary>
        Reverse = -1,

        /// <summary>
        /// Toggle based on whether the animation is currently playing forward or not.
        /// </summary>
        Toggle = 0,

        /// <summary>
        /// Play the animation forwards.
        /// </summary>
        Forward = 1
    }

    /// <summary>
    /// Limit the trigger condition to only when it matches the state.
    /// </summary>
    public enum Trigger
    {
        /// <summary>
        /// Respond to clicks.
        /// </summary>
        OnClick = 0,

        /// <summary>
        /// Respond to hover.
        /// </summary>
        OnHover = 1,

        /// <summary>
        /// Respond to presses.
        /// </summary>
        OnPress = 2,

        /// <summary>
        /// Respond to hover, but only when set to 'true'.
        /// </summary>
        OnHoverTrue = 3,

        /// <summary>
        /// Respond to hover, but only when set to 'false'.
        /// </summary>
        OnHoverFalse = 4,

        /// <summary>
        /// Respond to presses, but only when set to 'true'.
        /// </summary>
        OnPressTrue = 5,

        /// <summary>
        /// Respond to presses, but only when set to 'false'.
        /// </summary>
        OnPressFalse = 6,

        /// <summary>
        /// Respond to OnActivate events.
        /// </summary>
        OnActivate = 7,

        /// <summary>
        /// Respond to OnActivate events, but only when setting to 'true'.
        /// </summary>
        OnActivateTrue = 8,

        /// <summary>
        /// Respond to OnActivate events, but only when setting to 'false'.
        /// </summary>
        OnActivateFalse = 9,

        /// <summary>
        /// Respond to double click events.
        /// </summary>
        OnDoubleClick = 10,

        /// <summary>
        /// These select entries have no descriptions of their own; they follow the same pattern as
        /// the hover and press entries.
        /// </summary>
        OnSelect = 11,
        OnSelectTrue = 12,
        OnSelectFalse = 13,
    }

    /// <summary>
    /// Useful for responding to OnClick events by disabling the component after the animation finishes playing.
    /// </summary>
    public enum DisableCondition
    {
        /// <summary>
        /// Disable the component once the tween has finished playing in reverse.
        /// Doesn't affect tweens that are playing forward.
        /// </summary>
        DisableAfterReverse = -1,

        /// <summary>
        /// Never disable the component after the animation finishes playing.
        /// </summary>
        DoNotDisable = 0,

        /// <summary>
        /// Disable the component once the tween has finished playing in the forward direction.
        /// Doesn't affect tweens that are playing backwards.
        /// </summary>
        DisableAfterForward = 1,
    }

	/// <summary>
	/// Ability to mark the widget as enabled immediately.
	/// </summary>
	public enum EnableCondition
	{
		/// <summary>
		/// Do nothing, implying that the widget will already be enabled when the tween starts.
		/// </summary>

		DoNothing = 0,

		/// <summary>
		/// Mark the widget as enabled before playing the tween.
		/// </summary>

		EnableThenPlay = 1,

		/// <summary>
		/// Mark the widget as always being enabled.
		/// </summary>

		IgnoreDisabledState = 2,
	}
}

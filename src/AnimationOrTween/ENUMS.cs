namespace AnimationOrTween
{
	/// <summary>
	/// What to do with the tweened object when the collapse begins
	/// </summary>

	public enum DisableCondition
	{
		/// <summary>
		/// Disable the object after it has been tweened in the reverse direction
		/// </summary>

		DisableAfterReverse = -1,

		/// <summary>
		/// Do not disable the object after it finishes tweening
		/// </summary>

		DoNotDisable = 0,

		/// <summary>
		/// Disable the tweened game object after the forward tween is finished.
		/// </summary>
		 
		DisableAfterForward = 1,
	}

	/// <summary>
	/// What to do with an object if it happens to be disabled
	/// </summary>

	public enum EnableCondition
	{
		/// <summary>
		/// Don't do anything
		/// </summary>

		DoNothing = 0,

		/// <summary>
		/// Enable the target game object, then play the animation.
		/// </summary>

		EnableThenPlay = 1,
	}
 
	/// <summary>
	/// Direction that the tweening group will play
	/// </summary>

	public enum Direction
	{
		/// <summary>
		/// Play the tweening group in reverse
		/// </summary>

		Reverse = -1,

		/// <summary>
		/// Either reverse the tweening group, or play it forward depending on the current state
		/// </summary>

		Toggle = 0,

		/// <summary>
		/// Play the tweening group forward
		/// </summary>

		Forward = 1,
	}
}

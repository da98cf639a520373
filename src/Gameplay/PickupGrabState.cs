namespace CurseOfTheCrescentIsleDX.Gameplay
{
	/// <summary>
	/// A mnemonic way of determining the state of an item during processing.
	/// </summary>
	public enum PickupGrabState
	{
		/// <summary>
		/// Powers of two, so the states can also be tested as bit flags; zero is the state where
		/// none of the others hold.
		/// </summary>
		NotGrabbedPickedUpThrownRebouding = 0,
		Grabbed = 1,
		PickedUp = 2,
		Thrown = 4,
		Rebounding = 8,
		ReturningToPlayer = 16,
	}
}

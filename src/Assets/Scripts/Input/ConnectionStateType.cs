namespace BreakFast
{
	/// <summary>
	/// Element の上下のつながり (グループ内の位置)
	/// </summary>
	public enum ConnectionStateType
	{
		/// <summary>
		/// ConnectedBoth marks an element that is joined on both sides.
		/// </summary>
		NoConnection,
		ConnectedTop,
		ConnectedBottom,
		ConnectedBoth,
	}
}

namespace ZENREREX.Core.UI
{
	/// <summary>
	/// Where content sits horizontally inside its area.
	/// </summary>
	public enum HorizontalAlignments
	{
		Left,
		Center,
		Right
	}
}

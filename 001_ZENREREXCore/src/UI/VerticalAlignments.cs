namespace ZENREREX.Core.UI
{
	/// <summary>
	/// Where content sits vertically inside its area.
	/// </summary>
	public enum VerticalAlignments
	{
		Top,
		Center,
		Bottom,
		CenterVertically = Center
	}
}

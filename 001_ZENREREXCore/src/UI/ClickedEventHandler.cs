using System.Threading.Tasks;

namespace ZENREREX.Core.UI
{
	/// <summary>
	/// Handler of a click on an element. The element awaits each handler in turn, so a handler
	/// can set Handled for the ones after it and for the element's own click action.
	/// </summary>
	public delegate Task ClickedEventHandler(object sender, ClickedEventArgs e);
}

using System.Threading.Tasks;

using Android.Views;

namespace ZENREREX.Core.UI
{
	/// <summary>
	/// An entry of an ElementList. The list asks it for a view, fills the view from it, and
	/// passes clicks to it.
	/// </summary>
	public interface IElement
	{
		ElementList ElementList { get; set; }

		/// <summary>
		/// Nesting level in its section; 0 is always shown, deeper levels only under an expanded
		/// parent.
		/// </summary>
		int Level { get; }

		bool Expanded { get; set; }

		bool Selectable { get; }

		bool Clickable { get; }

		/// <summary>
		/// Stays the same for the same entry across reloads, so the list keeps stable row ids.
		/// </summary>
		object UniqueId { get; }

		Task OnClicked(ClickedEventArgs e);

		View GetView();

		void PopulateView(View view);
	}

	/// <summary>
	/// An element whose row reports its height to the list.
	/// </summary>
	public interface ISizableElement : IElement
	{
		Height Height { get; }
	}

	/// <summary>
	/// An element that can take the input focus.
	/// </summary>
	public interface IFocusableElement : IElement
	{
		bool CanFocus { get; }

		/// <summary>
		/// Called after the element's view got the focus.
		/// </summary>
		void Focused();
	}

	/// <summary>
	/// An element that offers Delete in its options menu.
	/// </summary>
	public interface IDeletableElement : IElement
	{
		bool CanDelete { get; }

		Task<bool> Delete();
	}

	/// <summary>
	/// An element that offers Move in its options menu.
	/// </summary>
	public interface IMovableElement : IElement
	{
		bool CanMove { get; }

		Task Move();
	}

	/// <summary>
	/// An element with an options menu, shown on a long press.
	/// </summary>
	public interface IElementWithOptions : IElement
	{
		OptionsMenu.Options Options { get; }
	}

	/// <summary>
	/// An element that the search bar's filter can hide.
	/// </summary>
	public interface IFilterableElement
	{
		/// <summary>
		/// True when the element matches the filter text and stays visible.
		/// </summary>
		bool Include(string filter);
	}

	/// <summary>
	/// An element that keeps one view of its own, which is never recycled for another row.
	/// </summary>
	public interface IElementWithPersistentView : IElement
	{
	}

	/// <summary>
	/// An element view with a child that edits text, to which the soft keyboard belongs.
	/// </summary>
	public interface IElementViewWithEditableView
	{
		View EditableView { get; }
	}
}

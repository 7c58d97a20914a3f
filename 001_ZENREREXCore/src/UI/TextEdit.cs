/*
 * An EditText that applies the app's alignment, colour, font and input-kind settings and shows a
 * clear button as its right compound drawable while focused. It adapts the keyboard action key to
 * the surrounding element list: Next when a following element can take focus, otherwise Search or
 * Done. The view registers itself as its own touch and focus listener, and the SetOnTouchListener
 * override chains outside listeners behind the clear-button handling instead of replacing it.
 * OnFocusChanged swaps the native hint between empty and the stored hint and updates the clear
 * button on a posted callback. The element field links the view to an Element whose elementList
 * drives the focus-next and keyboard logic.
 */
using System;
using System.Reflection;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using Java.Lang;

namespace ZENREREX.Core.UI
{
	public class TextEdit : EditText, View.IOnTouchListener, View.IOnFocusChangeListener
	{
		public TextEdit () : this (App.CurrentActivity) { }
		public TextEdit (Context context) : this (context, global::Android.Resource.Attribute.EditTextStyle) { }
		/// <summary>
		/// Field initializers run before this body, so assigning each property its own backing
		/// field pushes the defaults onto the native view. FontSize, FontBold and FontItalic skip
		/// work when the value is unchanged, which is why the text size and typeface are applied
		/// explicitly below.
		/// </summary>
		internal TextEdit (Context context, int style) : base (context, null, style)
		{
			HorizontalAlignment = HorizontalAlignments.Left;
			VerticalAlignment = VerticalAlignments.Top;
			TextColor = textColor;
			FontSize = fontSize;
			FontBold = fontBold;
			FontItalic = fontItalic;
			AllowLineBreaks = allowLineBreaks;
			Kind = kind;
			textColorIsForeground = textColor == Color.Foreground;
			textColorIsForegroundGray = textColor == Color.ForegroundGray;
			ShowPlaceHolder ();
			// The drawable is static: it is built once from the first context and shared by every
			// instance.
			if (clearButtonDrawable == null)
				GenerateClearButtonDrawable (context);
			// Calls the base method directly, because this class's override only stores the
			// listener.
			base.SetOnTouchListener (this);
			SetTextSize (global::Android.Util.ComplexUnitType.Sp, fontSize / Graphics.ScaleFactor);
			DoSetTypeface ();
			SetMinLines (1);
			OnFocusChangeListener = this;
			VerticalScrollBarEnabled = true;
			SetClearButtonVisible (false, false);
		}

		/// <summary>
		/// Recomputed each time an input connection is created and read by OnEditorAction.
		/// </summary>
		internal bool showNextButton;
		/// <summary>
		/// Not set in this class. When it is true and no Next key is wanted, the action key becomes
		/// Search.
		/// </summary>
		internal bool showSearchButton;

		internal Element element;

		/// <summary>
		/// Height of the element list, captured when this view gains focus.
		/// </summary>
		int oldHeight;

		static Drawable clearButtonDrawable;
		/// <summary>
		/// Looks the platform drawable up by name and uses a fixed id when the lookup returns 0.
		/// The bounds must be set because SetCompoundDrawables draws with the drawable's own
		/// bounds, and the 24 dp width in pixels is also used for the touch hit test and
		/// ClearButtonWidth.
		/// </summary>
		static void GenerateClearButtonDrawable (Context context)
		{
			var id = context.Resources.GetIdentifier ("btn_close_normal", "drawable", "android");
			if (id == 0)
				id = 17301610;
			clearButtonDrawable = global::Android.Support.V4.Content.ContextCompat.GetDrawable (context, id);
			clearButtonDrawable.SetBounds (0, 0, UI.Graphics.DipToPixels (24), UI.Graphics.DipToPixels (24));
		}



		/// <summary>
		/// Runs when the keyboard attaches. It marks this element as the list's focused element if
		/// it can take focus and decides whether a Next key is wanted.
		/// </summary>
		public override IInputConnection OnCreateInputConnection (EditorInfo outAttrs)
		{
			if (element != null && element.elementList != null && typeof (IFocusableElement).IsAssignableFrom (element.GetType ()) && ((IFocusableElement)element).CanFocus) {
				element.elementList.FocusedElement = (IFocusableElement)element;
			}
			showNextButton = element != null && element.elementList != null && element.elementList.CanFocusNextElement;
			var inputConnection = base.OnCreateInputConnection (outAttrs);
			if (!allowLineBreaks) {
				// Only the action bits are kept. If they share bits with the wanted action, XOR
				// clears them and OR sets the wanted one. For example, with Done (6) present and
				// Next (5) wanted, 6 & 5 = 4 is non-zero, so Done is replaced by Next. With no
				// action (0) set, nothing changes.
				var currentValue = (int)outAttrs.ImeOptions & (int)ImeAction.ImeMaskAction;
				if (showNextButton) {
					if ((currentValue & (int)ImeAction.Next) != 0) {
						outAttrs.ImeOptions ^= (ImeFlags)currentValue;
						outAttrs.ImeOptions |= (ImeFlags)ImeAction.Next;
					}
				}
				else if (showSearchButton) {
					if ((currentValue & (int)ImeAction.Search) != 0) {
						outAttrs.ImeOptions ^= (ImeFlags)currentValue;
						outAttrs.ImeOptions |= (ImeFlags)ImeAction.Search;
					}
				}
				else {
					if ((currentValue & (int)ImeAction.Done) != 0) {
						outAttrs.ImeOptions ^= (ImeFlags)currentValue;
						outAttrs.ImeOptions |= (ImeFlags)ImeAction.Done;
					}
				}
				// Clearing NoEnterAction lets the Enter key send the chosen action instead of
				// inserting a newline.
				if (((int)outAttrs.ImeOptions & (int)ImeFlags.NoEnterAction) != 0) {
					outAttrs.ImeOptions &= ~ImeFlags.NoEnterAction;
				}
			}
			return inputConnection;
		}

		protected override void OnLayout (bool changed, int left, int top, int right, int bottom)
		{
			base.OnLayout (changed, left, top, right, bottom);
			// The cursor is shown only while focused, and this state is applied again after every
			// layout.
			SetCursorVisible (HasFocus);
		}

		void View.IOnFocusChangeListener.OnFocusChange (View v, bool hasFocus)
		{
			if (hasFocus) {
				if (element != null && element.elementList != null) {
					oldHeight = element.elementList.Height;
				}
				// If the caret sits at position 0 of non-empty text, it moves to the end when
				// focus arrives.
				if (Text != null && Text.Length > 0 && SelectionStart == 0 && SelectionEnd == 0) {
					SetSelection (Text.Length, Text.Length);
				}
				if (element != null && element.elementList != null && !element.elementList.KeyboardVisible) {
					Device.ShowKeyboard (this);
				}
				SetCursorVisible (true);
			}
			else {
				SetCursorVisible (false);
			}
		}



		/// <summary>
		/// Raised on every text change, and also when SetClearButtonVisible changes visibility with
		/// invokeChanged set.
		/// </summary>
		public event EventHandler Changed;

		public interface IListener
		{
			void DidClearText ();
		}
		public void SetListener (IListener listener)
		{
			this.listener = listener;
		}
		IListener listener;

		/// <summary>
		/// Stores the listener instead of installing it, so this view stays the native touch
		/// listener and forwards to l from OnTouch.
		/// </summary>
		public override void SetOnTouchListener (View.IOnTouchListener l)
		{
			this.l = l;
		}
		View.IOnTouchListener l;

		public bool OnTouch (View v, MotionEvent e)
		{
			// Index 2 is the right compound drawable. A touch is in the clear-button zone when x
			// exceeds Width - PaddingRight - drawable width: for example, 400 - 16 - 72 means x >
			// 312. Every event in that zone is consumed, and the text is cleared only on Up.
			if (GetCompoundDrawables () [2] != null && e.GetX () > Width - PaddingRight - clearButtonDrawable.Bounds.Width ()) {
				if (e.Action == MotionEventActions.Up) {
					Text = "";
					if (listener != null)
						listener.DidClearText ();
				}
				return true;
			}
			if (l != null)
				return l.OnTouch (v, e);
			// With no chained listener, a focused field asks its parent not to intercept touches,
			// so a scrolling parent does not steal them. The request is released on Up.
			if (v.Id == Id && IsFocused) {
				v.Parent.RequestDisallowInterceptTouchEvent (true);
				if ((e.Action & MotionEventActions.Mask) == MotionEventActions.Up)
					v.Parent.RequestDisallowInterceptTouchEvent (false);
			}
			return false;
		}

		/// <summary>
		/// Raises Changed with empty args for every text change and does not call the base method.
		/// </summary>
		protected override void OnTextChanged (ICharSequence text, int start, int before, int after)
		{
			if (Changed != null) {
				Changed (this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Read by OnCreateInputConnection: the keyboard action key is rewritten only when this is
		/// false.
		/// </summary>
		public bool AllowLineBreaks {
			get { return allowLineBreaks; }
			set {
				allowLineBreaks = value;
				if (allowLineBreaks) {
					SetSingleLine (false);
					SetMaxLines (int.MaxValue);
				}
				else {
					SetSingleLine (false);
					SetMaxLines (int.MaxValue);
				}
			}
		}
		bool allowLineBreaks;

		public override void OnEditorAction (ImeAction actionCode)
		{
			// Next with a Next key moves focus to the following element in the list. Every other
			// action goes to the default handling.
			if (actionCode == ImeAction.Next && showNextButton) {
				element.elementList.FocusNextElement ();
			}
			else
				base.OnEditorAction (actionCode);
		}

		/// <summary>
		/// Each change recomputes Gravity from both the horizontal and the vertical alignment.
		/// </summary>
		public HorizontalAlignments HorizontalAlignment {
			get { return horizontalAlignment; }
			set {
				horizontalAlignment = value;
				DoSetGravity ();
			}
		}
		HorizontalAlignments horizontalAlignment;

		public VerticalAlignments VerticalAlignment {
			get { return verticalAlignment; }
			set {
				verticalAlignment = value;
				DoSetGravity ();
			}
		}
		VerticalAlignments verticalAlignment;

		public Kinds Kind {
			get { return kind; }
			set {
				kind = value;
				// Normal adds multi-line, autocorrect, autocomplete and sentence capitalisation.
				// The other kinds set a single text variation, or the number class.
				switch (kind) {
					case Kinds.Normal:
						InputType = InputTypes.ClassText | InputTypes.TextFlagAutoCorrect | InputTypes.TextFlagAutoComplete | InputTypes.TextFlagMultiLine | InputTypes.TextVariationNormal | InputTypes.TextFlagCapSentences;
						break;
					case Kinds.Password:
						InputType = InputTypes.ClassText | InputTypes.TextVariationPassword;
						break;
					case Kinds.EmailAddress:
						InputType = InputTypes.ClassText | InputTypes.TextVariationEmailAddress;
						break;
					case Kinds.Url:
						InputType = InputTypes.ClassText | InputTypes.TextVariationUri;
						break;
					case Kinds.Number:
						InputType = InputTypes.ClassNumber;
						break;
				}
				// Changing InputType can reset the typeface, so the sans-serif style from FontBold
				// and FontItalic is applied again.
				DoSetTypeface ();
			}
		}
		Kinds kind = Kinds.Normal;
		public enum Kinds
		{
			Normal,
			Password,
			EmailAddress,
			Url,
			Number,
			/// <summary>
			/// The aliases share the numeric values of Normal and EmailAddress, so they behave
			/// exactly like them.
			/// </summary>
			Default = Normal, Text = Normal, SingleLine = Normal, MultiLine = Normal, Email = EmailAddress
		}

		/// <summary>
		/// Hides the base property, so only assignments through this type refresh the placeholder;
		/// a base-typed reference bypasses it.
		/// </summary>
		public new string Text {
			get { return base.Text; }
			set {
				base.Text = value;
				ShowPlaceHolder ();
			}
		}

		public new Color TextColor {
			// The getter returns the current theme colour if the stored colour matched Foreground
			// or ForegroundGray when it was set. For example, Foreground set in light mode (Black)
			// reads back as White after dark mode is enabled. The native colour changes only in
			// the setter.
			get { return textColorIsForeground ? Color.Foreground : textColorIsForegroundGray ? Color.ForegroundGray : textColor; }
			set {
				textColor = value;
				textColorIsForeground = textColor == Color.Foreground;
				textColorIsForegroundGray = textColor == Color.ForegroundGray;
				SetTextColor (textColor);
			}
		}
		Color textColor = Color.Foreground;
		bool textColorIsForeground = true;
		bool textColorIsForegroundGray;

		/// <summary>
		/// Copied into Hint through ShowPlaceHolder each time it changes.
		/// </summary>
		public string PlaceHolderText {
			get { return placeHolderText; }
			set {
				placeHolderText = value;
				ShowPlaceHolder ();
			}
		}
		string placeHolderText;

		public new string Hint {
			get { return hint; }
			set {
				hint = value;
				// While focused, the native hint is kept empty by OnFocusChanged. Only the stored
				// value changes here, and it is pushed to the view when focus is lost.
				if (!IsFocused) {
					if (base.Hint != value) {
						base.Hint = value;
					}
				}
			}
		}
		string hint = "";

		internal bool settingHeight;

		protected override void OnFocusChanged (bool gainFocus, FocusSearchDirection direction, Rect previouslyFocusedRect)
		{
			// Passwords are logged as "(hidden)" and a null text as "null".
			var text = kind == Kinds.Password ? "(hidden)" : Text; if (text == null) text = "null";
			Logging.Log ("TextEdit.OnFocusChanged: 1: " + text + ": " + gainFocus + ", " + direction + ": " + System.Environment.StackTrace);
			Element.ElementView ev = null;
			// Walks up the parent chain to the nearest ElementView, so the element list can be
			// consulted.
			for (IViewParent v = Parent; v != null; v = v.Parent) {
				if (v is Element.ElementView) {
					ev = (Element.ElementView)v;
					break;
				}
			}
			// Applies only on SDK level 18 and above. When focus is lost during the list's layout,
			// the base handler is skipped and only the clear-button update is posted.
			if (((int)Build.VERSION.SdkInt >= 18) && !gainFocus && ev != null && ev.element != null && ev.element.elementList != null && ev.element.elementList.IsInLayout) {
				Logging.Log ("TextEdit.OnFocusChanged: 1: IsInLayout*");
				if (showClearButton) {
					Post (() => {
						SetClearButtonVisible (showClearButton && gainFocus, true);
					});
				}
			}
			else if (!gainFocus && ev != null && ev.element != null && ev.element.elementList != null && ev.element.elementList.FocusedElement == ev.element) {
				Logging.Log ("TextEdit.OnFocusChanged: 1: is focused element*");
				if (showClearButton) {
					Post (() => {
						if (base.Hint != hint) {
							base.Hint = hint;
						}
						SetClearButtonVisible (showClearButton && gainFocus, true);
					});
				}
			}
			else {
				// Otherwise the base handler runs. The posted callback empties the native hint on
				// gain and restores the stored hint on loss, then shows the clear button only
				// while focused.
				base.OnFocusChanged (gainFocus, direction, previouslyFocusedRect);
				Post (() => {
					if (gainFocus) {
						if (base.Hint != "") {
							base.Hint = "";
						}
					}
					else {
						if (base.Hint != hint) {
							base.Hint = hint;
						}
					}
					SetClearButtonVisible (showClearButton && gainFocus, true);
				});
			}
		}




		#region iPhone-Emulation (for IE Caching)

		public event EventHandler BackPressed;
		/// <summary>
		/// BackPressed fires before the keyboard handles Back, so listeners see it even with the
		/// keyboard open. The key is still passed to the base handler.
		/// </summary>
		public override bool OnKeyPreIme (Keycode keyCode, KeyEvent e)
		{
			if (e.KeyCode == Keycode.Back && BackPressed != null) {
				BackPressed (this, EventArgs.Empty);
			}
			return base.OnKeyPreIme (keyCode, e);
		}

		void ShowPlaceHolder ()
		{
			ShowPlaceHolder (false);
		}

		/// <summary>
		/// Copies placeHolderText into Hint, so the Hint setter's focus check applies.
		/// </summary>
		void ShowPlaceHolder (bool force)
		{
			Hint = placeHolderText;
		}

		#endregion



		public float FontSize {
			get { return fontSize; }
			// The stored size is divided by Graphics.ScaleFactor and applied in sp units; for
			// example, with a ScaleFactor of 2, a size of 28 becomes 14 sp. Equal values skip the
			// native call.
			set {
				if (fontSize != value) {
					fontSize = value;
					SetTextSize (global::Android.Util.ComplexUnitType.Sp, fontSize / Graphics.ScaleFactor);
				}
			}
		}
		float fontSize = FontSizes.Normal;

		public bool FontBold {
			get { return fontBold; }
			set {
				if (fontBold != value) {
					fontBold = value;
					DoSetTypeface ();
				}
			}
		}
		bool fontBold;

		public bool FontItalic {
			get { return fontItalic; }
			set {
				if (fontItalic != value) {
					fontItalic = value;
					DoSetTypeface ();
				}
			}
		}
		bool fontItalic;

		public bool ShowClearButton {
			get { return showClearButton; }
			// A change takes effect at once only while focused; otherwise it applies on the next
			// focus change.
			set {
				if (showClearButton != value) {
					showClearButton = value;
					if (IsFocused) {
						SetClearButtonVisible (showClearButton, true);
					}
				}
			}
		}
		bool showClearButton = true;

		/// <summary>
		/// Caches the current state, so repeated calls with the same value neither touch the
		/// drawables nor raise Changed.
		/// </summary>
		bool clearButtonVisible;
		void SetClearButtonVisible (bool visible, bool invokeChanged)
		{
			if (clearButtonVisible == visible)
				return;
			clearButtonVisible = visible;
			// Runs on the UI thread and replaces only the right drawable, keeping the left, top
			// and bottom ones.
			App.RunOnUIThread (() => {
				SetCompoundDrawables (GetCompoundDrawables () [0], GetCompoundDrawables () [1], visible ? clearButtonDrawable : null, GetCompoundDrawables () [3]);
				if (invokeChanged && Changed != null) {
					Changed (this, EventArgs.Empty);
				}
			});
		}
		internal Width ClearButtonWidth {
			// Gives the drawable's pixel width whenever the button is enabled, even if it is
			// hidden right now, and 0 otherwise.
			get { return showClearButton && clearButtonDrawable != null ? (Width)clearButtonDrawable.Bounds.Width () : (Width)0; }
		}



		#region Private methods

		void DoSetGravity ()
		{
			// Maps the 3×3 alignment pairs to gravity flags, for example Center with Center to
			// GravityFlags.Center. An unlisted value leaves Gravity unchanged.
			switch (horizontalAlignment) {
				case HorizontalAlignments.Left:
					switch (verticalAlignment) {
						case VerticalAlignments.Top:
							Gravity = GravityFlags.Top | GravityFlags.Left;
							break;
						case VerticalAlignments.Center:
							Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
							break;
						case VerticalAlignments.Bottom:
							Gravity = GravityFlags.Bottom | GravityFlags.Left;
							break;
					}
					break;
				case HorizontalAlignments.Center:
					switch (verticalAlignment) {
						case VerticalAlignments.Top:
							Gravity = GravityFlags.Top | GravityFlags.CenterHorizontal;
							break;
						case VerticalAlignments.Center:
							Gravity = GravityFlags.Center;
							break;
						case VerticalAlignments.Bottom:
							Gravity = GravityFlags.Bottom | GravityFlags.CenterHorizontal;
							break;
					}
					break;
				case HorizontalAlignments.Right:
					switch (verticalAlignment) {
						case VerticalAlignments.Top:
							Gravity = GravityFlags.Top | GravityFlags.Right;
							break;
						case VerticalAlignments.Center:
							Gravity = GravityFlags.CenterVertical | GravityFlags.Right;
							break;
						case VerticalAlignments.Bottom:
							Gravity = GravityFlags.Bottom | GravityFlags.Right;
							break;
					}
					break;
			}
		}

		void DoSetTypeface ()
		{
			// Always uses SansSerif and takes the style from the two font flags.
			if (fontBold && fontItalic) {
				SetTypeface (Typeface.SansSerif, TypefaceStyle.BoldItalic);
			}
			else if (fontBold) {
				SetTypeface (Typeface.SansSerif, TypefaceStyle.Bold);
			}
			else if (fontItalic) {
				SetTypeface (Typeface.SansSerif, TypefaceStyle.Italic);
			}
			else {
				SetTypeface (Typeface.SansSerif, TypefaceStyle.Normal);
			}
		}

		#endregion



		internal bool disposed;
		protected override void Dispose (bool disposing)
		{
			// The flag makes repeated Dispose calls no-ops, so the base class is disposed only
			// once.
			if (disposed) {
				return;
			}
			disposed = true;
			base.Dispose (disposing);
		}
	}
}

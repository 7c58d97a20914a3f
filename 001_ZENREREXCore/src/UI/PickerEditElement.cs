/*
 * Shows one item from a list in an Android spinner, next to the element's label and optional
 * image, and keeps the selection and the Value property in step. PopulateView builds an adapter
 * list from Values, putting a blank first entry when AllowNullValue is set, and selects the entry
 * that matches Value. Picking an item in the spinner sets Value, and that refreshes the one cached
 * view again. IgnoreItemSelected is set while the code changes the selection itself, so that the
 * handler does not write the value back. SpinnerAdapter styles the closed spinner and the
 * drop-down rows.
 */
using System.Collections;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace ZENREREX.Core.UI
{
	public class PickerEditElement : ImageLabelWithTextEditElement, IElementWithPersistentView
	{
		private object value;
		private IList values;
		/// <summary>
		/// When true, the adapter list starts with a blank entry for null, so each item of values
		/// sits one position later in the spinner than its index.
		/// </summary>
		private bool allowNullValue;


		public PickerEditElement (string text, object value, IList values) : this(text, Color.Foreground, value, values)
		{
		}

		public PickerEditElement (string text, Color textColor, object value, IList values) : base(null, text, textColor, null)
		{
			this.value = value;
			this.values = values;

			HideEmptyImage = true;
			TextEditHorizontalAlignment = HorizontalAlignments.Right;
			TextEditTextColor = Color.Foreground;
			ShowClearButton = false;
		}

		public object Value
		{
			get
			{
				return value;
			}
			set
			{
				// Both sides are typed as object, so this compares references. A boxed value equal
				// to the current one still counts as a change.
				if (this.value != value)
				{
					this.value = value;

					// Handlers run before the view is refreshed, and they already see the new
					// value.
					InvokeValueChanged ();

					UpdateText ();

					// The field is set only once GetView has run. Before that, only the stored
					// value changes.
					if (view != null)
					{
						PopulateView (view);
					}
				}
			}
		}

		public IList Values
		{
			get
			{
				return values;
			}
			set
			{
				if (values != value)
				{
					values = value;

					UpdateText ();

					if (view != null)
					{
						PopulateView (view);
					}
				}
			}
		}

		public bool AllowNullValue
		{
			get
			{
				return allowNullValue;
			}
			set
			{
				if (allowNullValue != value)
				{
					allowNullValue = value;

					UpdateText ();

					if (view != null)
					{
						PopulateView (view);
					}
				}
			}
		}

		public event System.EventHandler ValueChanged;
		protected void InvokeValueChanged ()
		{
			if (ValueChanged != null)
			{
				ValueChanged (this, System.EventArgs.Empty);
			}
		}

		private void UpdateText ()
		{
		}

		public override void BeforePopulate ()
		{
			base.BeforePopulate ();

			UpdateText ();
		}

		public override System.Type ViewType
		{
			get
			{
				return typeof(PickerEditElementView);
			}
		}

		private PickerEditElementView view;
		/// <summary>
		/// One view is built per element and reused, so the setters above can refresh it directly.
		/// </summary>
		public override Element.ElementView GetView ()
		{
			if (view == null)
			{
				view = new PickerEditElementView (Context, this);
			}

			return view;
		}

		public override void PopulateView (Android.Views.View view)
		{
			base.PopulateView (view);

			if (view is PickerEditElementView)
			{
				PickerEditElementView v = (PickerEditElementView)view;

				List<object> list = new List<object> ();

				// A null values list gives an empty adapter, with no blank entry even when null
				// values are allowed.
				if (values != null)
				{
					if (allowNullValue)
					{
						list.Add ("");
					}

					foreach (object o in values)
					{
						list.Add (o);
					}
				}

				// Setting the adapter and the selection can raise ItemSelected. The flag stops the
				// handler from writing to Value, and finally clears it even if a call throws.
				v.IgnoreItemSelected = true;
				try
				{
					v.Spinner.Adapter = new SpinnerAdapter (Context, this, list);
					if (allowNullValue)
					{
						if (this.value == null)
						{
							v.Spinner.SetSelection (0);
						}
						else
						{
							// With values [A, B, C] and value B, IndexOf gives 1, so position 2 is
							// selected. A value missing from the list gives -1 + 1 = 0, which is
							// the blank entry.
							v.Spinner.SetSelection ((values != null ? values.IndexOf (this.value) : -1) + 1);
						}
					}
					else
					{
						// Without the blank entry, positions match list indexes one to one. A
						// missing value passes -1.
						v.Spinner.SetSelection (values != null ? values.IndexOf (this.value) : -1);
					}
				}
				finally
				{
					v.IgnoreItemSelected = false;
				}
			}
		}

		public override bool CanFocus
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Rebuilds the base layout so that a spinner stands where the text editor was, to the
		/// right of the label.
		/// </summary>
		protected class PickerEditElementView : ImageLabelWithTextEditElement.ImageLabelWithTextEditElementView
		{
			protected AppCompatSpinner spinner;
			internal bool IgnoreItemSelected;

			public PickerEditElementView (Context context, PickerEditElement element) : base(context, element)
			{
				// Remove TextEdit view and TextView
				layout3.RemoveView (textEdit);
				layout3.RemoveView (textView);
				// The label is moved out of layout3 into a new RelativeLayout, so the spinner can
				// be placed relative to it.
				RemoveView (layout3);

				RelativeLayout relativeLayout = new RelativeLayout (context);
				RelativeLayout.LayoutParams relativeLayout_LayoutParams = new RelativeLayout.LayoutParams (ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.FillParent);
				relativeLayout_LayoutParams.AddRule (LayoutRules.RightOf, imageViewContainer.Id);
				relativeLayout_LayoutParams.SetMargins (0, 0, 0, 0);
				relativeLayout.LayoutParameters = relativeLayout_LayoutParams;
				layout2.AddView (relativeLayout);

				// An id is needed because the spinner's RightOf rule refers to it.
				textView.Id = 2;
				RelativeLayout.LayoutParams textView_LayoutParams = new RelativeLayout.LayoutParams (ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.FillParent);
				textView_LayoutParams.SetMargins (0, (int)element.VerticalSpacing, 0, (int)element.VerticalSpacing);
				textView.LayoutParameters = textView_LayoutParams;
				relativeLayout.AddView (textView);

				spinner = new AppCompatSpinner (context);
				spinner.Background = null;
				spinner.SetPadding (0, 0, 0, 0);
				spinner.SetGravity (GravityFlags.Left | GravityFlags.CenterVertical);

				RelativeLayout.LayoutParams spinner_LayoutParams = new RelativeLayout.LayoutParams (ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.FillParent);
				spinner_LayoutParams.AddRule (LayoutRules.RightOf, textView.Id);
				if (element.ShowText)
				{
					spinner_LayoutParams.SetMargins ((int)element.HorizontalSpacing, (int)element.VerticalSpacing, 0, (int)element.VerticalSpacing);
				}
				else
				{
					if (element.Image != null)
					{
						// With no label but an image, a negative left margin pulls the spinner
						// back by HorizontalSpacing toward the image.
						spinner_LayoutParams.SetMargins (0 - (int)element.HorizontalSpacing, (int)element.VerticalSpacing, 0, (int)element.VerticalSpacing);
					}
					else
					{
						spinner_LayoutParams.SetMargins ((int)element.HorizontalSpacing, (int)element.VerticalSpacing, 0, (int)element.VerticalSpacing);
					}

					textView.Visibility = ViewStates.Gone;
				}

				// Maps the spinner position back to values. Setting Value then calls PopulateView
				// again on this view while the flag is set.
				spinner.ItemSelected += delegate(object sender, AdapterView.ItemSelectedEventArgs e) {
					if (IgnoreItemSelected)
					{
						return;
					}
					if (element.allowNullValue)
					{
						if (spinner.SelectedItemPosition == 0)
						{
							element.Value = null;
						}
						else
						{
							// Position 0 is the blank entry, so position p stands for values[p -
							// 1].
							element.Value = element.values [spinner.SelectedItemPosition - 1];
						}
					}
					else
					{
						element.Value = element.values [spinner.SelectedItemPosition];
					}
				};

				spinner.LayoutParameters = spinner_LayoutParams;
				relativeLayout.AddView (spinner);
			}

			public AppCompatSpinner Spinner
			{
				get
				{
					return spinner;
				}
			}
		}

		protected class SpinnerAdapter : ArrayAdapter<object>
		{
			private PickerEditElement pickerEditElement;
			private List<object> objects;

			/// <summary>
			/// Rows use the SpinnerItem layout, and the base adapter writes each item's text into
			/// its textView.
			/// </summary>
			public SpinnerAdapter (Context context, PickerEditElement pickerEditElement, List<object> objects) : base(context, Resource.Layout.SpinnerItem, Resource.Id.textView, objects)
			{
				this.pickerEditElement = pickerEditElement;
				this.objects = objects;
			}

			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				View view = base.GetView (position, convertView, parent);
				if (view is LinearLayout)
				{
					ImageView imageView = view.FindViewById<ImageView> (Resource.Id.imageView);
					if (imageView != null)
					{
						imageView.Visibility = ViewStates.Gone;
					}

					Android.Widget.TextView textView = view.FindViewById<Android.Widget.TextView> (Resource.Id.textView);
					if (textView != null)
					{
						textView.SetPadding (textView.PaddingLeft, 0, 0, 0);

						if (pickerEditElement.ShowText)
						{
							// Sizes are divided by Graphics.ScaleFactor before being passed in sp
							// units.
							textView.SetTextSize (ComplexUnitType.Sp, FontSizes.Small / Graphics.ScaleFactor);
							if (pickerEditElement.AlignWithText)
							{
								textView.Gravity = GravityFlags.Left;
							}
							else
							{
								textView.Gravity = GravityFlags.Right;
							}
						}
						else
						{
							textView.SetTextSize (ComplexUnitType.Sp, pickerEditElement.FontSize / Graphics.ScaleFactor);
							textView.Gravity = GravityFlags.Left;
						}
						textView.SetTextColor (pickerEditElement.TextEditTextColor);
					}
				}

				// Position 0 is the blank entry when null is allowed, so an empty selection shows
				// the placeholder as a hint. The hint is set only when the row view itself is a
				// TextView.
				if (position == 0)
				{
					if (view is Android.Widget.TextView)
					{
						((Android.Widget.TextView)view).Hint = pickerEditElement.PlaceHolderText != null ? pickerEditElement.PlaceHolderText : "";
					}
				}
				else
				{
					if (view is Android.Widget.TextView)
					{
						((Android.Widget.TextView)view).Hint = "";
					}
				}

				return view;
			}

			public override View GetDropDownView (int position, View convertView, ViewGroup parent)
			{
				View view = base.GetDropDownView (position, convertView, parent);

				view.SetBackgroundColor (Element.ColorBackground);

				Android.Widget.TextView textView = view.FindViewById<Android.Widget.TextView> (Resource.Id.textView);
				// The bounds and null check keep the row text empty instead of calling ToString on
				// nothing.
				if (position >= 0 && position < objects.Count && objects [position] != null)
				{
					textView.Text = objects [position].ToString ();
				}
				else
				{
					textView.Text = "";
				}

				ImageView imageView = view.FindViewById<ImageView> (Resource.Id.imageView);
				bool hasImage = false;
				if (position >= 0 && position < objects.Count && objects [position] != null)
				{
					var o = objects [position];

					// Items are checked by reflection for a public property named Image. Only a
					// Bitmap or Image value makes the icon show.
					var imageProperty = o.GetType ().GetProperty ("Image");
					if (imageProperty != null)
					{
						var image = imageProperty.GetValue (o);
						if (image is Bitmap)
						{
							imageView.SetImageBitmap ((Bitmap)image);
							hasImage = true;
						}
						else if (image is Image)
						{
							imageView.SetImageBitmap ((Bitmap)((Image)image));
							hasImage = true;
						}
					}
				}
				if (hasImage)
				{
					imageView.Visibility = ViewStates.Visible;
					// Rows with an icon get a smaller left text padding (8 dip against 16), so the
					// text sits close to the image.
					textView.SetPadding (Graphics.DipToPixels (8), 0, Graphics.DipToPixels (16), 0);
				}
				else
				{
					imageView.Visibility = ViewStates.Gone;
					textView.SetPadding (Graphics.DipToPixels (16), 0, Graphics.DipToPixels (16), 0);
				}

				return view;
			}
		}
	}
}

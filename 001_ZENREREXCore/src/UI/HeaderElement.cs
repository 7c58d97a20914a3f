/*
 * HeaderElement is a list element that shows a section title and cannot be clicked. It also stores
 * an index string beside the text. Its view is the nested HeaderElementView, which adds a single
 * styled TextView to the base view's layout and sizes it from the element's Height. Height depends
 * on whether the owning list is a GroupedElementList, so that list decides the size when GetView
 * builds the view. PopulateView then copies the current text into the TextView.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Text.Util;
using Android.Views;
using Android.Widget;

namespace ZENREREX.Core.UI
{
  public class HeaderElement : Element
  {
    #region Constructors

    public HeaderElement()
      :this(null)
    {
    }

    public HeaderElement(string text)
      :this(text, "")
    {
    }

    /// <summary>
    /// Null text and null index both become empty strings. When only the index is empty, it falls
    /// back to the first character of the text, so "Alpha" gives "A". Empty text leaves the index
    /// empty.
    /// </summary>
    public HeaderElement(string text, string index)
    {
      this.Clickable = false;

      if (text == null)
      {
        text = "";
      }

      if (index == null)
      {
        index = "";
      }

      if (text.Length > 0 && index.Length == 0)
      {
        index = text.Substring(0, 1);
      }

      this.text = text;
      this.index = index;
    }

    /// <summary>
    /// Unlike the string overload, this one stores the text exactly as given. Dot maps to code
    /// point 183, the middle dot. Any other value, including OnlyLabel, gives an empty index.
    /// </summary>
    public HeaderElement(string text, SpecialIndexes index)
    {
      this.Clickable = false;

      this.text = text;

      if (index == SpecialIndexes.Dot)
      {
        this.index = char.ConvertFromUtf32(183);
      }
      else
      {
        this.index = "";
      }
    }
    #endregion

    #region Properties

    public string Text
    {
      get
      {
        return text;
      }
      set
      {
        text = value;
      }
    }

    public string Index
    {
      get
      {
        return index;
      }
      set
      {
        index = value;
      }
    }

    /// <summary>
    /// Only a grouped list with text that is not blank gets 48 dip. Everything else gets 32 dip, so
    /// "  " in a grouped list still yields 32.
    /// </summary>
    public override Height Height
    {
      get
      {
        if (elementList is GroupedElementList)
        {
          if (ZENREREX.Core.Text.Trim(text).Length > 0)
          {
            return Graphics.DipToPixels(48);
          }
          else
          {
            return Graphics.DipToPixels(32);
          }
        }
        else
        {
          return Graphics.DipToPixels(32);
        }
      }
    }

    public override Type ViewType
    {
        get
        {
            return typeof(HeaderElementView);
        }
    }
    #endregion

    #region Methods

    public override ElementView GetView()
    {
      return new HeaderElementView(Context, this, elementList is GroupedElementList);
    }

    public override void PopulateView(View view)
    {
      base.PopulateView(view);

      backgroundColor = Element.ColorElevatedBackground;

      // The cast is guarded, so a view of another type only gets the base population.
      if (view is HeaderElementView)
      {
        ((HeaderElementView) view).TextView.Text = text;
      }
    }
    #endregion

    public class HeaderElementView : ElementView
    {
      #region Constructors

      public HeaderElementView(Context context, HeaderElement element, bool grouped)
        :base(context, element)
      {
        SetBackgroundColor(Element.ColorElevatedBackground);
        layout1.Orientation = Orientation.Vertical;

        textView = new TextView(context);

        // The TextView height is fixed to element.Height when the view is built. Later changes to
        // the text do not resize an existing view.
        var layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, element.Height);
        layoutParams.SetMargins(0, 0, 0, 0);
        textView.LayoutParameters = layoutParams;
        textView.SetBackgroundColor(Element.ColorElevatedBackground);

        // A mask of 0 turns off link detection. Long titles are cut short with a trailing ellipsis
        // instead of wrapping.
        textView.AutoLinkMask = 0;
        textView.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
        textView.FontSize = FontSizes.Small;

        if (grouped)
        {
          textView.FontBold = true;
          textView.SetAllCaps(true);
          textView.SetPadding(0, 0, 0, Graphics.DipToPixels(2));
          textView.VerticalAlignment = VerticalAlignments.Bottom;
        }
        else
        {
          textView.FontBold = true;
          textView.SetAllCaps(true);
          textView.SetPadding(0, 0, 0, Graphics.DipToPixels(2));
          textView.VerticalAlignment = VerticalAlignments.Bottom;
        }

        layout1.AddView(textView);
      }
      #endregion
      #region Properties
      public TextView TextView
      {
        get
        {
          return textView;
        }
      }
      #endregion
      #region Variables

      protected TextView textView;
      #endregion
    }

    #region Enums

    /// <summary>
    /// Selects the index used by the SpecialIndexes constructor.
    /// </summary>
    public enum SpecialIndexes
    {
      Dot,
      OnlyLabel
    }
    #endregion
    #region Variables

    private string text;
    private string index;
    #endregion
  }
}

/*
 * Shows one annotation of a message as a non-clickable multi-line row: a notes icon, the author on
 * the left, the annotation text, and its time on the right. The row's identity follows the
 * annotation's Guid when there is one. Filtering matches the annotation text. The options menu can
 * offer Edit, which posts an update and, on success, swaps in the annotation the server returns
 * and refreshes the row. Deletion goes to the annotation itself, gated by the ModifyMessages
 * feature.
 */
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;

using Options = ZENREREX.Core.UI.OptionsMenu.Options;

namespace ZENREREX.Mobile.Elements
{
	public class MessageAnnotationElement : ImageLabelWithLeftAndRightLabelElement, IFilterableElement, IElementWithOptions, IDeletableElement
	{
		#region fields
		MessageAnnotation annotation;
		#endregion

		#region constructors
		public MessageAnnotationElement(MessageAnnotation annotation)
		{
			this.annotation = annotation;

			Clickable = false;
			MultiLine = true;

			LeftTextColor = Color.ForegroundGray;
			FontSize = FontSizes.Small;
			ImageVerticalAlignment = VerticalAlignments.Top;
			TextVerticalAlignment = VerticalAlignments.Top;
			RightTextVerticalAlignment = VerticalAlignments.Top;
			ImageWidth = Graphics.DipToPixels(24);
			ImageHeight = Graphics.DipToPixels(24);
		}

		public override object UniqueId
		{
			get
			{
				// Falls back to the base id when there is no annotation or it has no Guid.
				if (annotation != null)
				{
					if (annotation.Guid.HasValue)
					{
						return annotation.Guid.Value;
					}
				}

				return base.UniqueId;
			}
		}
		#endregion

		#region implementation
		public MessageAnnotation Annotation
		{
			get
			{
				return annotation;
			}
			set
			{
				annotation = value;
			}
		}

		/// <summary>
		/// Every field is rebuilt from annotation on each populate, so the refresh after an edit
		/// shows the replaced annotation. annotation must not be null here.
		/// </summary>
		public override void BeforePopulate()
		{
			Image = Client.ImageFromName("Notes");

			LeftText = ZENREREX.Core.Text.Trim(annotation.UserName);

			Text = ZENREREX.Core.Text.Trim(annotation.Text);

			// A missing time, or one in year 1900 or earlier, leaves the right label empty.
			if (annotation.DateTime != null && annotation.DateTime.Value.Year > 1900)
			{
				RightText = Global.DateTimeToString(annotation.DateTime.Value);
			}
			else
			{
				RightText = "";
			}

			base.BeforePopulate();
		}

		bool IFilterableElement.Include(string filter)
		{
			// A case-insensitive substring search under the current culture on the annotation text
			// only. A null text never matches.
			if (annotation.Text != null && annotation.Text.IndexOf(filter, System.StringComparison.CurrentCultureIgnoreCase) != -1)
			{
				return true;
			}

			return false;
		}

		public Options Options
		{
			get
			{
				var options = new Options();

				if (Features.ModifyMessages)
				{
					// A null CanModify counts as false, so no Edit entry is added.
					if (annotation.CanModify ?? false)
					{
						options.Add(Localization.GetString("Edit") + "...", () => HandleEditAction());
					}
				}

				return options;
			}
		}

		async Task HandleEditAction()
		{
			var inputResult = await InputDialog.Show(Localization.GetString("EditAnnotation"), "", annotation.Text);

			if (inputResult.DialogResult == InputDialog.DialogResult.Ok)
			{
				// Cancel and empty input both return without sending anything.
				if (inputResult.Text.Length == 0) { return; }

				var temp = new MessageAnnotation
				{
					Guid = annotation.Guid,
					Text = inputResult.Text
				};

				// When the text is unchanged, the request carries the Guid with a null Text.
				if (temp.Text == annotation.Text) { temp.Text = null; }

				var response = await Client.PostOrGetAsync(new MessagesActionsRequest { Kind = MessagesActionsRequestKinds.UpdateAnnotation, Annotation = temp });

				// If the call fails or returns no annotation, nothing local changes and the row
				// keeps its old content.
				if (response.Ok && response.Annotation != null)
				{
					annotation = response.Annotation;

					ElementList.RefreshElement(this);
				}
			}
		}

		public bool CanDelete
		{
			get
			{
				if (!Features.ModifyMessages)
				{
					return false;
				}

				// A null CanDelete counts as false.
				return annotation.CanDelete ?? false;
			}
		}

		public async Task<bool> Delete()
		{
			return await annotation.Delete();
		}
		#endregion
	}
}

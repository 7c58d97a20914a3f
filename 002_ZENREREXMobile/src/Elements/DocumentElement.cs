/*
 * Shows a document as a list row: its name with the file extension, its date on the right, and a
 * blue background when the date is today. The element sends tapping, options, moving and deleting
 * to the DocumentBase it wraps. Moving and deleting need both a feature flag and the document's
 * own permission.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Views;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Containers;

namespace ZENREREX.Mobile.Elements
{
	public class DocumentElement : ObjectBaseElement, IElementWithOptions, IMovableElement, IDeletableElement
	{
		bool changeBackgroundColor = true;
		internal bool includeCategory = true;

		public DocumentElement(DocumentBase document): base(document)
		{
			if (!Features.ShowDocuments)
			{
				this.Clickable = false;
			}
		}

		public DocumentBase Document
		{
			get
			{
				return this.ObjectBase as DocumentBase;
			}
			set
			{
				this.ObjectBase = value;
			}
		}

		public bool ChangeBackgroundColor
		{
			get
			{
				return this.changeBackgroundColor;
			}
			set
			{
				this.changeBackgroundColor = value;
			}
		}

		public override void BeforePopulate()
		{
			DocumentBase document = this.Document;
			this.Image = document.Image;

			// The extension is added only when the trimmed FileType is not empty. For example,
			// Description " Report " and FileType "pdf " give "Report.pdf".
			if (Core.Text.Trim(document.FileType).Length > 0)
			{
				this.Text = Core.Text.Trim(document.Description) + "." + Core.Text.Trim(document.FileType);
			}
			else
			{
				this.Text = Core.Text.Trim(document.Description);
			}

			if (document.DateTime.HasValue)
			{
				// Years of 1900 or earlier are treated as no date, so the right label is left
				// empty.
				if (document.DateTime.Value.Year > 1900)
				{
					this.RightText = Global.DateTimeToString(document.DateTime.Value);
				}
				else
				{
					this.RightText = "";
				}
			}
			else
			{
				this.RightText = "";
			}

			// Every branch sets a background, because a reused element could otherwise keep the
			// blue from an earlier document. Blue is used only when the date matches today's local
			// date.
			if (this.changeBackgroundColor)
			{
				if (document.DateTime.HasValue)
				{
					if (document.DateTime.Value.Date == DateTime.Now.Date)
					{
						this.BackgroundColor = ZENREREX.Mobile.Global.ColorBlue;
					}
					else
					{
						this.BackgroundColor = Element.ColorBackground;
					}
				}
				else
				{
					this.BackgroundColor = Element.ColorBackground;
				}
			}
			else
			{
				this.BackgroundColor = Element.ColorBackground;
			}

			base.BeforePopulate();
		}

		public override async Task OnClicked(ClickedEventArgs e)
		{
			await base.OnClicked(e);

			if (e.Handled)
			{
				return;
			}
			e.Handled = true;

			await this.Document.Show(this);
		}

		Core.UI.OptionsMenu.Options IElementWithOptions.Options
		{
			get 
			{
            	// The container is null when the element is in no list or when the list's
            	// container is not a Container.
            	return this.Document.GetOptions(this.ElementList?.GetContainer() as Container, this, null, true, false, false, true);
			}
		}

		// IMovableElement

		public bool CanMove
		{
			get 
			{
				// The feature flag is checked first; after that a null CanMove on the document
				// counts as false.
				if (!Features.MoveDocuments)
				{
					return false;
				}
				return this.Document.CanMove.GetValueOrDefault();
			}
		}
		
		public async Task Move()
		{
			await this.Document.Move();
		}

		// IDeletableElement

		public bool CanDelete
		{
			get 
			{
				if (!Features.DeleteDocuments)
				{
					return false;
				}
				// A null CanDelete counts as false, as with CanMove.
				return this.Document.CanDelete.GetValueOrDefault();
			}
		}
		
		public async Task<bool> Delete()
		{
			var result = await this.Document.Delete();
			return result;
		}
	}
}

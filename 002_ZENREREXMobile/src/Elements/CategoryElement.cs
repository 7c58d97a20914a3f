/*
 * Shows a category as a tree row at a given nesting level. Categories with children get an expand
 * or collapse overlay on their image, and tapping that image toggles the node. The row can show a
 * count, and on tap it opens the container that matches the category type. BeforePopulate chooses
 * the image, the text and the count. PopulateView then adds touch feedback on the image for
 * expandable nodes. OnClicked also highlights the row in tablet mode.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.ImageLabelElement;
using ZENREREX.Mobile.Containers;

namespace ZENREREX.Mobile.Elements
{
	public class CategoryElement : ObjectBaseElement
	{
		private String uniqueId;

		public CategoryElement(ICategory category)
			: this(category, 0)
		{
		}

		private Boolean showCount = true;

		/// <summary>
		/// Each module's category type is made non-clickable when its module feature is off.
		/// </summary>
		public CategoryElement(ICategory category, Int32 level)
			: base((ObjectBase)category)
		{
			this.Level = level;

			// The level is appended to the Guid text, so the same category shown at two depths
			// yields two distinct ids. For example, level 2 produces the Guid text followed by
			// "2".
			this.uniqueId = category.Guid.ToString() + level.ToString();

			if (category is ContactsCategory && !Features.ModuleContacts)
			{
				this.Clickable = false;
			}
			if (category is MessagesCategory && !Features.ModuleMessages)
			{
				this.Clickable = false;
			}
			if (category is DocumentsCategory && !Features.ModuleDocuments)
			{
				this.Clickable = false;
			}
			if (category is TasksCategory && !Features.ModuleTasks)
			{
				this.Clickable = false;
			}
		}

		public override Object UniqueId
		{
			get
			{
				return this.uniqueId;
			}
		}

		public ICategory Category
		{
			get
			{
				return this.ObjectBase as ICategory;
			}
			set
			{
				this.ObjectBase = value as ObjectBase;
			}
		}

		public Boolean ShowCount
		{
			get
			{
				return this.showCount;
			}
			set
			{
				if (this.showCount != value)
				{
					this.showCount = value;
				}
			}
		}

		public override void BeforePopulate()
		{
			var category = this.Category;

			if (category != null)
			{
				// The category's image is cloned before the overlay is added, so the overlay does
				// not alter the category's own image. The overlay is scaled to the same width and
				// height as that image, and it shows collapse when expanded and expand when
				// collapsed.
				if (category.HasChildren ?? false)
				{
					this.ImageTogglesExpanded = true;
					var image = category.Image.Clone();
					Image overlayImage;
					if (this.Expanded)
					{
						overlayImage = Image.FromResource(MainActivity.Instance.Resources, Resource.Drawable.treeview_collapse_vector).ToSize(image.Width, image.Height);
					}
					else
					{
						overlayImage = Image.FromResource(MainActivity.Instance.Resources, Resource.Drawable.treeview_expand_vector).ToSize(image.Width, image.Height);
					}
					image.AddOverlay(overlayImage);
					this.Image = image;
				}
				else
				{
					this.ImageTogglesExpanded = false;
					this.Image = category.Image;
				}
			}
			else
			{
				this.ImageTogglesExpanded = false;
				this.Image = category.Image;
			}

			this.Text = category.Name;
			// A count is shown only when the category supports counts, ShowCount is on, and the
			// count is above zero. It is formatted with group separators, so 1234 shows as "1,234"
			// in a culture that groups with commas. Zero or no count leaves the right text empty.
			if (this.showCount && typeof(ICategoryWithCount).IsAssignableFrom(category.GetType()))
			{
				if (((ICategoryWithCount)category).Count.HasValue)
				{
					if (((ICategoryWithCount)category).Count.Value > 0)
					{
						this.RightText = ((ICategoryWithCount)category).Count.Value.ToString("N0");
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
			}
			else
			{
				this.RightText = "";
			}

			base.BeforePopulate();
		}

		public override void PopulateView(View view)
		{
			base.PopulateView(view);

			// From API level 21 on, the image of an expandable category gets the theme's
			// selectable-item background and becomes clickable, giving touch feedback for the
			// expand toggle.
			if ((int)Build.VERSION.SdkInt >= 21)
			{
				if (view is ImageLabelElementView)
				{
					var elementView = (ImageLabelElementView)view;
					var category = this.Category;
					if (category != null)
					{
						if (category.HasChildren ?? false)
						{
							var typedValue = new TypedValue();
							this.Context.Theme.ResolveAttribute(global::Android.Resource.Attribute.SelectableItemBackground, typedValue, true);
							elementView.ImageView.SetBackgroundResource(typedValue.ResourceId);
							elementView.ImageView.Clickable = true;
						}
						else
						{
							// Both branches set the background and clickability explicitly, so the
							// image matches the current category whatever state the view was left
							// in before.
							elementView.ImageView.SetBackgroundResource(0);
							elementView.ImageView.Clickable = false;
						}
					}
					else
					{
						elementView.ImageView.SetBackgroundResource(0);
						elementView.ImageView.Clickable = false;
					}
				}
			}
		}

		public override async System.Threading.Tasks.Task OnClicked(ClickedEventArgs e)
		{
			await base.OnClicked(e);
			if (e.Handled)
			{
				return;
			}

			// Tapping the row that is already highlighted does nothing and leaves the click
			// unhandled.
			if (this.ElementList.HighlightedElement == this)
			{
				return;
			}

			var category = this.Category;

			if (category == null)
			{
				return;
			}

			e.Handled = true;

			// In tablet mode the tapped row is highlighted. On a second tap, the check above then
			// returns early.
			if (Global.UseTabletMode)
			{
				this.ElementList.HighlightedElement = this;
			}

			// The container matching the category type is created and shown, with this element
			// passed as the origin.
			if (category is ContactsCategory)
			{
				var contactsContainer = new ContactsContainer((ContactsCategory)category);
				await contactsContainer.Show(this);
			}

			if (category is DocumentsCategory)
			{
				var documentsContainer = new DocumentsContainer((DocumentsCategory)category);
				await documentsContainer.Show(this);
			}

			if (category is MessagesCategory)
			{
				var messagesContainer = new MessagesContainer((MessagesCategory)category);
				await messagesContainer.Show(this);
			}

			if (category is TasksCategory)
			{
				var tasksContainer = new TasksContainer((TasksCategory)category);
				await tasksContainer.Show(this);
			}
		}
	}
}

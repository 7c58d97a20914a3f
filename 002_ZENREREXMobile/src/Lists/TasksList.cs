/*
 * Shows either a tree of task categories or a paged list of tasks for one category or one contact,
 * with tasks grouped under due-date headers. GetElements does a full load from the server, or,
 * while doNotLoadData is set, only rebuilds elements from the tasks and categories already held.
 * ReloadElementsWithoutLoadingData sets that flag, so paging and the AddTask and RefreshTask calls
 * redraw without a new request. Element objects are reused through elementsCache until the next
 * full load. Expansion and highlight state is kept by category Guid and level, so it can be
 * restored on every rebuild. The server-side paging session named by pagingGuid is deleted on
 * Dispose.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using ServiceStack.ServiceHost;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Server;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Containers;

namespace ZENREREX.Mobile.Lists {

	public class TasksList: ElementList {

		private TasksCategory category;

		/// <summary>
		/// A category with a non-empty Guid lists that category's tasks. A null category or one
		/// with an empty Guid lists the top-level categories instead.
		/// </summary>
		public TasksList(TasksCategory category) {
			this.category = category;
		}

		public TasksCategory Category {
			get {
				return this.category;
			}
		}

		private ContactOrContactPerson contactOrContactPerson;

		/// <summary>
		/// When a contact is set, requests ask for its tasks and use its Guid as the parent, ahead
		/// of any category.
		/// </summary>
		public TasksList(ContactOrContactPerson contactOrContactPerson) {
			this.contactOrContactPerson = contactOrContactPerson;
		}

		public ContactOrContactPerson ContactOrContactPerson {
			get {
				return this.contactOrContactPerson;
			}
		}

		private bool done;

		public bool Done {
			get {
				return this.done;
			}
			set {

				// Reloads only on a real change. The request sends Active = !done, so toggling
				// switches between active and done tasks.
				if (this.done != value) {
					this.done = value;
					this.ReloadElements(false, true, false, false);
				}
			}
		}

		#region Reload

		/// <summary>
		/// The finally block clears the flag even if the reload throws. Otherwise every later
		/// reload would skip loading data.
		/// </summary>
		private async Task ReloadElementsWithoutLoadingData() {

			this.doNotLoadData = true;
			try {
				await this.ReloadElements(false, false, true, true);
			} finally {
				this.doNotLoadData = false;
			}
		}

		#endregion
		#region ElementList methods

		/// <summary>
		/// One paging session is used for every page of this list. It is cleared only by
		/// RemovePaging.
		/// </summary>
		private Guid pagingGuid = Guid.NewGuid();
		private int pagingLimit = 25;
		private int pagingOffset = 0;
		/// <summary>
		/// count is the number of tasks received across all pages. HasMoreElements compares it with
		/// pagingOffset + pagingLimit.
		/// </summary>
		private int count = 0;
		private List<TaskBase> tasks;

		private List<TasksCategory> categories;

		private bool doNotLoadData;

		private IElement defaultCategoryElement;
		/// <summary>
		/// Keys are of mixed types: strings for categories, TaskBase objects for tasks and DateTime
		/// values for date headers.
		/// </summary>
		private Dictionary<object, IElement> elementsCache = new Dictionary<object, IElement>();

		protected override async Task<List<IElement>> GetElements() {

			// A full load resets paging, the loaded data and the cache, so elements from the
			// previous load are never reused.
			if (!this.doNotLoadData) {
				this.pagingOffset = 0;
				this.count = 0;
				this.tasks = null;
				this.categories = null;
				this.defaultCategoryGuid = Guid.Empty;
				this.elementsCache = new Dictionary<object, IElement>();

				// Load the tasks
				if (this.category != null && this.category.Guid != Guid.Empty
					|| this.contactOrContactPerson != null) {
						// Parent is the contact's Guid if there is a contact, otherwise the
						// category's Guid. The first page is sent without an offset, because 0
						// becomes null.
						TasksRequest request = new TasksRequest {
							Kind = this.contactOrContactPerson != null ?
								TasksRequestKinds.ByContactOrContactPerson : TasksRequestKinds.ByCategory,
							Parent = this.contactOrContactPerson != null ?
								this.contactOrContactPerson.Guid : ((this.category != null && this.category.Guid != Guid.Empty) ?
									this.category.Guid : null),
							Active = !this.done,
							PagingGuid = this.pagingGuid != Guid.Empty ? (Guid?)this.pagingGuid : null,
							PagingOffset = this.pagingOffset > 0 ? (int?) this.pagingOffset : null,
							PagingLimit = this.pagingLimit > 0 ? (int?) this.pagingLimit : null,
						};

					var response = await Client.GetAsync <TasksResponse>(request);
					this.tasks = new List<TaskBase>();
					if (response.Tasks != null) {
						foreach (var j in response.Tasks) {
							this.tasks.Add(j);
							this.count++;
						}
					}

				} else {

					// Load the categories
					TasksRequest request = new TasksRequest {
						Kind = TasksRequestKinds.Top,
						Parent = null,
					};

					var response = await Client.GetAsync <TasksResponse>(request);
					this.categories = response.Categories;
					// Only a default category with a non-empty Guid is remembered. Otherwise
					// defaultCategoryGuid keeps the Guid.Empty set above.
					if (response.DefaultCategory != null && response.DefaultCategory.Guid != null && response.DefaultCategory.Guid != Guid.Empty){
						this.defaultCategoryGuid = (Guid)response.DefaultCategory.Guid;
					}

					// Auto-opening happens only on the first load. In tablet mode the category
					// goes to the detail pane; otherwise its container is shown directly.
					if (Settings.OpenDefaultCategory && defaultCategoryGuid != Guid.Empty && firstLoad) {
						TasksContainer c = new TasksContainer(response.DefaultCategory);
						if (Global.UseTabletMode) {
							await Global.SetDetailContainer(c);
						} else {
							await c.Show();
						}
					}
				}
			}

			// Create the list of elements
			List<IElement> result = new List<IElement>();

			// The default category element is found again on every build, including rebuilds that
			// load no data.
			this.defaultCategoryElement = null;
			bool highlightDone = false;

			// Create the categories we already have
			if (this.categories != null && this.categories.Count > 0) {
				foreach (TasksCategory category in this.categories) {

					// The level is one more than that of the nearest earlier category element
					// whose Guid matches Parent, or 0 if none is found. This needs parents to come
					// before their children. Example: root A has level 0, and its child B, which
					// follows it, gets level 1.
					int level = 0;
					if (category.Parent != Guid.Empty) {
						for (int index = result.Count - 1; index >= 0; --index) {
							if (result[index] is CategoryElement) {
								var parent = ((CategoryElement) result[index]).Category;
								if (category.Parent == parent.Guid) {
									level = result[index].Level + 1;
									break;
								}
							}
						}
					}

					// The key joins the level, the parent and the category text, so the same
					// category at a different place in the tree gets its own element.
					string cacheKey = level.ToString() + (category.Parent != null ? ((Guid)category.Parent).ToString() : "null") + category.ToString();

					IElement ie;
					CategoryElement element;

					if (this.elementsCache.TryGetValue(cacheKey, out ie)) {
						element = (CategoryElement) ie;
					} else {
						element = new CategoryElement(category, level);

						// If it is a special category, leave it expanded
						if (element.Level == 0 && element.Category.Guid == Client.TasksSpecialCategoryFavorites) {
							element.Expanded = true;
							if (category.Guid != null && category.Guid != Guid.Empty) {
								if (!this.expandedCategories.ContainsKey((Guid)category.Guid)) {
									this.expandedCategories.Add((Guid)category.Guid, new List<int>());
								}
								if (!this.expandedCategories[(Guid)category.Guid].Contains(element.Level)) {
									this.expandedCategories[(Guid)category.Guid].Add(element.Level);
								}
							}
						} else {
							// Other categories get back the expanded state the user left, matched
							// by both Guid and level.
							if (category.Guid != null && category.Guid != Guid.Empty) {
								if (this.expandedCategories.ContainsKey((Guid)category.Guid)) {
									if (this.expandedCategories[(Guid)category.Guid].Contains(element.Level)) {
										element.Expanded = true;
									}
								}
							}
						}
						this.elementsCache.Add(cacheKey, element);
					}

					// Only the first element matching the default category is made bold. On the
					// first load its ancestors are also expanded so it is visible.
					if (this.defaultCategoryGuid != Guid.Empty) {
						if (category.Guid != null && category.Guid == this.defaultCategoryGuid) {
							if (this.defaultCategoryElement == null) {
								if (this.firstLoad) {
									this.ExpandUpToCategory(result, category);
								}
								element.FontBold = true;
								this.defaultCategoryElement = element;

								// Preselect it
								if (Settings.OpenDefaultCategory && this.highlightedCategory == Guid.Empty && Global.UseTabletMode) {
									this.highlightedCategory = this.defaultCategoryGuid;
									this.highlightedCategoryLevel = element.Level;
								}
							}
						}
					}

					if (this.highlightedCategory != Guid.Empty) {
						// Both Guid and level must match, because one category can appear at
						// several levels. highlightDone ensures only the first match is
						// highlighted.
						if (category.Guid != null && this.highlightedCategory == category.Guid && element.Level == this.highlightedCategoryLevel) {
							if (!highlightDone && Global.UseTabletMode) {
								this.HighlightedElement = element;
								highlightDone = true;
								if (this.firstLoad) {
									this.ExpandUpToCategory(result, category);
								}
							}
						}

					}
					result.Add(element);
				}
			}

			// Cleared after the first build, so auto-opening and expanding ancestors happen only
			// once for this list.
			if (this.firstLoad) {
				this.firstLoad = false;
			}

			// Create the tasks
			if (this.tasks != null) {

				// Split the tasks by due date
				var tasksByDueDate = new SortedDictionary<DateTime, SortedList<string, IElement>>();
				SortedList<string,IElement> dueDateTasks = null;

				// A task's category is shown unless the list is for one ordinary category. That
				// covers contact lists, lists without a category and special categories.
				bool includeCategory = (this.category == null || this.category.Guid == null || this.category.Guid == Guid.Empty
					|| this.category.SpecialCategory != null);

				foreach (TaskBase task in this.tasks) {

					DateTime taskDueDate;
					if (task.DueDate.HasValue) {
						taskDueDate = task.DueDate.Value;
					} else {
						// Tasks without a due date get DateTime.MinValue. They sort ahead of all
						// dated groups and get the "without date" header.
						taskDueDate = DateTime.MinValue;
					}

					// On a miss, TryGetValue sets dueDateTasks to null, which triggers creating
					// the group.
					tasksByDueDate.TryGetValue(taskDueDate, out dueDateTasks);
					if (dueDateTasks == null) {
						dueDateTasks = new SortedList<string, IElement>();
						tasksByDueDate.Add(taskDueDate, dueDateTasks);
					}

					IElement ie;
					TaskElement element;

					if (this.elementsCache.TryGetValue(task, out ie)) {
						element = (TaskElement) ie;
					} else {
						element = new TaskElement(task);
						element.includeCategory = includeCategory;
						this.elementsCache.Add(task, element);
					}

					// Within a date, tasks are ordered by their text. The Guid and a fresh random
					// Guid make each key unique, since SortedList.Add throws on a duplicate key.
					dueDateTasks.Add(task.ToString(true) + task.Guid.ToString() + Guid.NewGuid().ToString(), element);
				}

				// Put the tasks in the output list
				foreach (DateTime dueDate in tasksByDueDate.Keys) {

					string dateStr = Global.DateToString(dueDate, true, true);
					// Any year up to 1900, including MinValue, counts as having no date.
					if (dueDate.Date.Year <= 1900) {
						dateStr = LocalizedStrings.WithoutDate;
					}

					IElement ie;
					HeaderElement header;

					// Headers are cached by date, so a rebuild reuses the same header element for
					// the same day.
					if (this.elementsCache.TryGetValue(dueDate, out ie)) {
						header = (HeaderElement) ie;
					} else {
						header = new HeaderElement(dateStr);
						this.elementsCache.Add(dueDate, header);
					}

					result.Add(header);

					dueDateTasks = tasksByDueDate[dueDate];
					foreach (IElement element in dueDateTasks.Values) {
						result.Add(element);
					}
				}
			}


			// Show a label if there is nothing
			if (result.Count == 0) {
				// The placeholder is not clickable, so it cannot be activated like a real entry.
				result.Add(new ImageLabelElement(Client.ImageFromName("Information"), ZENREREX.Core.Localization.GetString("NoEntriesAvailable"), ZENREREX.Core.UI.Color.ForegroundGray){ Clickable = false});
			}

			return result;
		}

		public override IElement HighlightedElement {
			get {
				return base.HighlightedElement;
			}
			// Highlighting a category records its Guid and level, so GetElements can highlight it
			// again after a rebuild. Any other element clears that record, with level -1.
			set {
				base.HighlightedElement = value;

				if (value is CategoryElement && ((CategoryElement)value).Category != null) {
					this.highlightedCategory = ((CategoryElement)value).Category.Guid != null ? (Guid)((CategoryElement)value).Category.Guid : Guid.Empty;
					this.highlightedCategoryLevel = value.Level;
				} else {
					this.highlightedCategory = Guid.Empty;
					this.highlightedCategoryLevel = -1;
				}
			}
		}

		private Guid defaultCategoryGuid = Guid.Empty;
		private bool firstLoad = true;
		private Guid highlightedCategory = Guid.Empty;
		private int highlightedCategoryLevel = -1;

		private Dictionary<Guid, List<int>> expandedCategories = new Dictionary<Guid, List<int>>();

		/// <summary>
		/// Keeps expandedCategories in step with the user. Each Guid maps to the levels at which it
		/// is expanded, and a Guid is dropped once no levels remain.
		/// </summary>
		protected override void OnElementExpanded(IElement element, bool expanded) {
			base.OnElementExpanded(element, expanded);

			if (element is CategoryElement) {
				CategoryElement category = (CategoryElement) element;
				if (category.Category != null) {
					if (category.Category.Guid != null) {
						if (category.Category.Guid != Guid.Empty) {
							if (expanded) {
								if (!this.expandedCategories.ContainsKey((Guid)category.Category.Guid)) {
									this.expandedCategories.Add((Guid)category.Category.Guid, new List<int>());
								}
								if (!this.expandedCategories[(Guid)category.Category.Guid].Contains(element.Level)) {
									this.expandedCategories[(Guid)category.Category.Guid].Add(element.Level);
								}
							} else {
								if (this.expandedCategories.ContainsKey((Guid)category.Category.Guid)) {
									if (this.expandedCategories[(Guid)category.Category.Guid].Contains(element.Level)) {
										this.expandedCategories[(Guid)category.Category.Guid].Remove(element.Level);
										if (this.expandedCategories[(Guid)category.Category.Guid].Count == 0) {
											this.expandedCategories.Remove((Guid)category.Category.Guid);
										}
									}
								}
							}
						}
					}

				}
			}
		}

		/// <summary>
		/// Activates the first element and makes the default category visible.
		/// </summary>
		protected override void ActivateFirstElement() {
			base.ActivateFirstElement();
			// After the base activation, the default category is also scrolled into view when the
			// setting asks for it.
			if (this.defaultCategoryElement != null && Settings.OpenDefaultCategory) {
				base.MakeElementVisible(this.defaultCategoryElement);
			}
		}

		/// <summary>
		/// Searches backwards through the elements built so far for the parent, expands it and
		/// records it. It then recurses with the parent's category, so the whole chain up to the
		/// root is expanded. The search stops at the first parent found.
		/// </summary>
		private void ExpandUpToCategory(List<IElement> elements, ICategory category) {
			if (category.Parent != Guid.Empty) {
				for (int index = elements.Count - 1; index >= 0; --index) {
					if (elements[index] is CategoryElement) {
						var parent = ((CategoryElement) elements[index]).Category;
						if (category.Parent == parent.Guid) {
							elements[index].Expanded = true;
							if (!this.expandedCategories.ContainsKey((Guid)category.Parent)) {
								this.expandedCategories.Add((Guid)category.Parent, new List<int>());
							}
							if (!this.expandedCategories[(Guid)category.Parent].Contains(elements[index].Level)) {
								this.expandedCategories[(Guid)category.Parent].Add(elements[index].Level);
							}
							this.ExpandUpToCategory(elements, ((CategoryElement) elements[index]).Category);
							break;
						}
					}
				}
			}
		}

		protected override bool HasMoreElements {
			get {
				// Only task lists page. A category tree always returns false.
				if( 
					(
						this.category != null && this.category.Guid != Guid.Empty
						|| this.contactOrContactPerson != null
					) ){
						if (this.count > 0 && this.pagingLimit > 0) {
							// The last page was full when count equals offset + limit. Example:
							// with offset 25 and limit 25, a count of 50 means more may exist, but
							// 43 means the end was reached.
							return (this.count == this.pagingOffset + this.pagingLimit);
						} else {
							return false;
						}
					} else {
						return false;
					}

			}
		}

		protected override async Task<List<IElement>> GetMoreElements( ) {

			// The offset moves forward before the request, so the first call asks for offset 25
			// within the same paging session.
			this.pagingOffset += this.pagingLimit;

			TasksRequest request = new TasksRequest {
				Kind = this.contactOrContactPerson != null ?
					TasksRequestKinds.ByContactOrContactPerson : TasksRequestKinds.ByCategory,
				Parent = this.contactOrContactPerson != null ?
					this.contactOrContactPerson.Guid : ((this.category != null && this.category.Guid != Guid.Empty) ?
						this.category.Guid : null),
				Active = !this.done,
				PagingGuid = this.pagingGuid != Guid.Empty ? (Guid?)this.pagingGuid : null,
				PagingOffset = this.pagingOffset > 0 ? (int?) this.pagingOffset : null,
				PagingLimit = this.pagingLimit > 0 ? (int?) this.pagingLimit : null,
			};

			var response = await Client.GetAsync <TasksResponse>(request);
			// The new tasks are appended and the whole list is rebuilt from memory. The method
			// returns null, so its result carries no elements.
			if (response.Tasks != null && response.Tasks.Count > 0) {
				foreach (var j in response.Tasks) {
					this.tasks.Add(j);
					this.count++;
				}

				await this.ReloadElementsWithoutLoadingData();
			}

			return null;
		}

		/// <summary>
		/// Tasks are matched only by Guid. The method returns false when no tasks are loaded, as in
		/// the category tree, or when the task has no usable Guid.
		/// </summary>
		public bool ContainsTask(TaskBase task) {
			if (this.tasks == null) {
				return false;
			}

			if (task == null || task.Guid == null || task.Guid == Guid.Empty) {
				return false;
			}

			foreach (TaskBase j in this.tasks) {
				if (j.Guid == task.Guid) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Does nothing in the category tree or for a task without a Guid. Otherwise it appends the
		/// task and rebuilds without a server request.
		/// </summary>
		public async Task AddTask(TaskBase task) {

			if (this.tasks == null) {
				return;
			}

			if (task == null || task.Guid == null || task.Guid == Guid.Empty) {
				return;
			}

			this.tasks.Add(task);
			await this.ReloadElementsWithoutLoadingData();
		}

		public async Task RefreshTask(TaskBase task) {

			if (this.tasks == null) {
				return;
			}

			if (task == null || task.Guid == null || task.Guid == Guid.Empty) {
				return;
			}

			foreach (TaskBase j in this.tasks) {
				if (j.Guid == task.Guid) {
					// Selection ends first, and the cache entry is dropped so the new task gets a
					// fresh TaskElement. The return right after the change stops the foreach over
					// the modified list.
					this.GetContainer().EndSelection();
					this.tasks.Remove(j);
					if (this.elementsCache.ContainsKey(j)) {
						this.elementsCache.Remove(j);
					}

					this.tasks.Add(task);
					await this.ReloadElementsWithoutLoadingData();

					return;
				}
			}
		}

		/// <summary>
		/// Checks the Guid and passes it to the Guid overload.
		/// </summary>
		public async Task RemoveTask(TaskBase task) {

			if (task == null || task.Guid == null || task.Guid == Guid.Empty) {
				return;
			}

			await this.RemoveTask((Guid)task.Guid);
		}

		public async Task RemoveTask(Guid task) {

			if (this.tasks == null) {
				return;
			}

			if (task == Guid.Empty) {
				return;
			}

			// The element is removed from the visible list through the base class rather than by a
			// rebuild. At most one element is removed.
			foreach (IElement element in this.Elements) {
				if (element is TaskElement && ((TaskElement) element).Task != null) {
					if (((TaskElement) element).Task.Guid == task) {
						this.GetContainer().EndSelection();
						await base.RemoveElementAsync(element);
						break;
					}
				}
			}

			foreach (TaskBase j in this.tasks) {
				if (j.Guid == task) {
					// The return straight after Remove keeps the enumeration from continuing over
					// the changed list.
					this.tasks.Remove(j);
					if (this.elementsCache.ContainsKey(j)) {
						this.elementsCache.Remove(j);
					}
					return;
				}
			}
		}
		#endregion

		#region IDisposable

		private void RemovePaging() {
			if (this.pagingGuid != Guid.Empty) {
				// A synchronous request tells the server to delete the paging session. Clearing
				// pagingGuid afterwards makes a second call do nothing.
				TasksResponse result = Client.Get<TasksResponse>(new TasksRequest { Kind = TasksRequestKinds.DeletePaging, PagingGuid = this.pagingGuid });
				this.pagingGuid = Guid.Empty;
			}
		}
		/// <summary>
		/// The paging session is removed before local data is dropped and before the base dispose
		/// runs.
		/// </summary>
		protected override void Dispose(bool disposing) {
			this.RemovePaging();
			this.tasks = null;
			this.elementsCache = null;
			base.Dispose(disposing);
		}

		#endregion
	}
}

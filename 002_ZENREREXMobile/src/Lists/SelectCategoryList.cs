/*
 * Builds the selectable rows for picker screens that choose a category, a category or user, or a
 * project. SelectCategoryList asks the server for the categories of one kind and indents each
 * category under a parent already in the list. It then enables or disables each row from the
 * container's include callback and the selection type. Row clicks are forwarded to the owning
 * container's Raise methods. SelectCategoryOrUserList appends a users section, taken either from
 * the same messages response or from a separate users request. SelectProjectList lists active
 * projects the same way.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile.Lists
{
    /// <summary>
    /// Category picker list; the rows it returns stay in server order, with a depth level that
    /// drives indentation.
    /// </summary>
    public class SelectCategoryList : ElementList
    {
        /// <summary>
        /// Chooses which request type DoGetElements sends; protected so the subclass can test for
        /// the Messages kind.
        /// </summary>
        protected SelectCategoryContainer.Kinds kind;
        /// <summary>
        /// When true, DoGetElements drops owned categories except top-level ones owned by the
        /// current user whose names start with "Favorite".
        /// </summary>
        private bool publicOnly = false;
        /// <summary>
        /// Decides clickability of included categories: See enables every row, Add requires CanAdd,
        /// any other value disables the row.
        /// </summary>
        private SelectCategoryContainer.Types type;

        /// <summary>
        /// Fallback container, used when GetContainer returns null at build time.
        /// </summary>
        internal IElementListContainer container;

        /// <summary>
        /// Shortcut that turns the public-only filter off.
        /// </summary>
        public SelectCategoryList(
            SelectCategoryContainer.Kinds kind,
            SelectCategoryContainer.Types type) : this(kind, false, type)
        {
        }

        public SelectCategoryList(
            SelectCategoryContainer.Kinds kind,
            bool publicOnly,
            SelectCategoryContainer.Types type)
        {
            this.kind = kind;
            this.publicOnly = publicOnly;
            this.type = type;
        }

        protected override async Task<List<IElement>> GetElements()
        {
            return await DoGetElements(false);
        }

        /// <summary>
        /// Shared by both list classes; includeUsers is true only on the subclass's single-request
        /// path for Messages, where users come back in the same response.
        /// </summary>
        protected async Task<List<IElement>> DoGetElements(bool includeUsers)
        {
            var container = this.GetContainer();

            if (container == null)
            {
                container = this.container;
            }

            // Never reassigned, so every request below sends Parent as null and fetches the whole
            // category list instead of one branch.
            var parent = Guid.Empty;
            ICategoriesResponse response = null;

            switch (kind)
            {
                case SelectCategoryContainer.Kinds.Contacts:

                    var contactsRequest = new ContactsRequest
                    {
                        Kind = ContactsRequestKinds.SearchAllBySavedCategory,
                        Parent = parent == Guid.Empty ? (Guid?)null : parent
                    };

                    response = await Client.GetAsync(contactsRequest);
                    break;

                case SelectCategoryContainer.Kinds.Messages:

                    var messagesRequest = new MessagesRequest
                    {
                        Kind = MessagesRequestKinds.List,
                        IncludeCount = false,
                        IncludeUsers = includeUsers ? true : (bool?)null,
                        Parent = parent == Guid.Empty ? (Guid?)null : parent
                    };

                    response = await Client.GetAsync(messagesRequest);
                    break;

                case SelectCategoryContainer.Kinds.Documents:

                    var documentsRequest = new DocumentsRequest
                    {
                        Kind = DocumentsRequestKinds.List,
                        Parent = parent == Guid.Empty ? (Guid?)null : parent
                    };

                    response = await Client.GetAsync(documentsRequest);
                    break;

                case SelectCategoryContainer.Kinds.Tasks:

                    var tasksRequest = new TasksRequest
                    {
                        Kind = TasksRequestKinds.Categories,
                        Parent = parent == Guid.Empty ? (Guid?)null : parent
                    };

                    response = await Client.GetAsync(tasksRequest);
                    break;

                default:

                    // A kind not handled above fails the whole load instead of returning an empty
                    // list.
                    throw new Exception("Unknown kind: " + kind.ToString());
            }

            var result = new List<IElement>();

            // A null or empty Categories collection leaves the category part empty; the users
            // section below can still be added.
            if (response.Categories != null &&
                response.Categories.Count > 0)
            {
                foreach (var category in response.Categories)
                {
                    // Unowned categories always pass. An owned one passes only when it has no
                    // parent, belongs to Client.User and its name starts with "Favorite", so
                    // another user's top-level category or any owned subcategory is skipped.
                    if (publicOnly)
                    {
                        if ((category.Owner ?? Guid.Empty) != Guid.Empty)
                        {
                            if ((category.Parent ?? Guid.Empty) != Guid.Empty)
                            {
                                continue;
                            }

                            if (category.Owner != Client.User.Guid ||
                                !category.Name.StartsWith("Favorite"))
                            {
                                continue;
                            }
                        }
                    }

                    // Level is one more than the nearest earlier row whose category Guid matches
                    // this Parent, found by scanning backwards. This needs parents to arrive
                    // before their children: A (level 0), then B with Parent A (1), then C with
                    // Parent B (2). A parent that was filtered out or comes later leaves the child
                    // at level 0.
                    var level = 0;

                    if (category.Parent != Guid.Empty)
                    {
                        for (int index = result.Count - 1; index >= 0; index--)
                        {
                            if (result[index] is CategoryElement)
                            {
                                if (category.Parent == ((CategoryElement)result[index]).Category.Guid)
                                {
                                    level = result[index].Level + 1;
                                    break;
                                }
                            }
                        }
                    }

                    var element = new CategoryElement(category, level)
                    {
                        ShowAccessory = false,
                        ShowCount = false
                    };

                    // A false include callback disables and greys the row whatever the type;
                    // containers of any other class skip this check.
                    if (container is SelectCategoryContainer &&
                        !((SelectCategoryContainer)container).RaiseIncludeCategory(category))
                    {
                        element.Clickable = false;
                        element.TextColor = Color.ForegroundGray;
                    }
                    else
                    {
                        switch (type)
                        {
                            case SelectCategoryContainer.Types.See:

                                element.Clickable = true;
                                break;

                            case SelectCategoryContainer.Types.Add:

                                // A missing CanAdd counts as false, so only an explicit true makes
                                // the row clickable under Add.
                                if (!category.CanAdd.HasValue || !category.CanAdd.Value)
                                {
                                    element.Clickable = false;
                                    element.TextColor = Color.Red;
                                }
                                else
                                {
                                    element.Clickable = true;
                                }

                                break;

                            default:

                                element.Clickable = false;
                                break;
                        }
                    }

                    // The handler captures the container resolved when the list was built, not the
                    // one current at click time.
                    element.Clicked += async (sender, e) =>
                    {
                        e.Handled = true;

                        if (container is SelectCategoryContainer)
                        {
                            await ((SelectCategoryContainer)container).RaiseCategorySelected(element.Category);
                        }
                    };

                    // Top-level Favorite categories open already expanded.
                    if (element.Level == 0 &&
                        element.Category.Name.StartsWith("Favorite"))
                    {
                        element.Expanded = true;
                    }

                    result.Add(element);
                }
            }

            // The Categories header goes in only when some category rows exist, so an empty
            // category part shows no stray header.
            if (includeUsers &&
                kind == SelectCategoryContainer.Kinds.Messages)
            {
                if (result.Count > 0)
                {
                    result.Insert(0, new HeaderElement(Localization.GetString("Categories")));
                }

                // The cast relies on kind being Messages, which means response came from the
                // messages request.
                if (((MessagesResponse)response).Users != null &&
                    ((MessagesResponse)response).Users.Count > 0)
                {
                    result.Add(new HeaderElement(Localization.GetString("Users")));

                    foreach (var user in ((MessagesResponse)response).Users)
                    {
                        // A container that is not SelectCategoryOrUserContainer includes every
                        // user; otherwise RaiseIncludeUser decides.
                        if (!(container is SelectCategoryOrUserContainer) ||
                            ((SelectCategoryOrUserContainer)container).RaiseIncludeUser(user))
                        {
                            var element = new UserOrGroupElement(user)
                            {
                                ShowAccessory = false
                            };

                            // Clicks are marked handled and the item is passed on as a User; only
                            // a SelectCategoryOrUserContainer receives it.
                            element.Clicked += async (sender, e) =>
                            {
                                e.Handled = true;

                                if (container is SelectCategoryOrUserContainer)
                                {
                                    await ((SelectCategoryOrUserContainer)container).RaiseUserSelected((User)element.UserOrGroup);
                                }
                            };

                            result.Add(element);
                        }
                    }
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Adds users below the categories; always uses the Add type, so categories without CanAdd show
    /// red and cannot be picked.
    /// </summary>
    public class SelectCategoryOrUserList : SelectCategoryList
    {
        public SelectCategoryOrUserList(
            SelectCategoryContainer.Kinds kind) : this(kind, false)
        {
        }

        public SelectCategoryOrUserList(
            SelectCategoryContainer.Kinds kind,
            bool publicOnly) : base(kind, publicOnly, SelectCategoryContainer.Types.Add)
        {
        }


        /// <summary>
        /// For the Messages kind on servers reporting build 160 or later, one messages request
        /// returns both categories and users. Every other case makes two requests: categories
        /// first, then the full user list.
        /// </summary>
        protected override async Task<List<IElement>> GetElements()
        {
            List<IElement> result = null;

            if (Client.ServerBuild >= 160 &&
                kind == SelectCategoryContainer.Kinds.Messages)
            {
                result = await this.DoGetElements(true);
            }
            else
            {
                // Runs DoGetElements with includeUsers false, so this branch adds its own
                // Categories header.
                result = await base.GetElements();

                if (result.Count > 0)
                {
                    result.Insert(0, new HeaderElement(Localization.GetString("Categories")));
                }

                // Same fallback as in DoGetElements; this container is captured by the user click
                // handlers below.
                var container = this.GetContainer();

                if (container == null)
                {
                    container = this.container;
                }

                // UseStateImages is turned off in this request.
                var request = new UsersRequest
                {
                    Kind = UsersRequestKinds.List,
                    UseStateImages = false
                };

                var response = await Client.GetAsync(request);

                if (response.Users != null && response.Users.Count > 0)
                {
                    result.Add(new HeaderElement(Localization.GetString("Users")));

                    foreach (var user in response.Users)
                    {
                        // Same include rule as the single-request path, so both paths filter users
                        // the same way.
                        if (!(container is SelectCategoryOrUserContainer) ||
                            ((SelectCategoryOrUserContainer)container).RaiseIncludeUser(user))
                        {
                            var element = new UserOrGroupElement(user)
                            {
                                ShowAccessory = false
                            };

                            element.Clicked += async (sender, e) =>
                            {
                                e.Handled = true;

                                if (container is SelectCategoryOrUserContainer)
                                {
                                    await ((SelectCategoryOrUserContainer)container).RaiseUserSelected((User)element.UserOrGroup);
                                }
                            };

                            result.Add(element);
                        }
                    }
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Reuses SearchContactsList unchanged apart from exposing a parameterless constructor.
    /// </summary>
    public class SelectContactOrContactPersonList : SearchContactsList
    {
        public SelectContactOrContactPersonList()
        {
        }
    }

    /// <summary>
    /// Project picker that lists the server's active projects.
    /// </summary>
    public class SelectProjectList : ElementList
    {
        public SelectProjectList()
        {
        }

        /// <summary>
        /// Every project row is clickable; a null or empty Projects collection yields an empty
        /// list.
        /// </summary>
        protected override async Task<List<IElement>> GetElements()
        {
            var request = new ProjectsRequest
            {
                Kind = ProjectsRequestKinds.List,
                Active = true
            };

            var response = await Client.GetAsync(request);

            var result = new List<IElement>();

            if (response.Projects != null &&
                response.Projects.Count > 0)
            {
                foreach (var project in response.Projects)
                {
                    var element = new ProjectElement(project)
                    {
                        Clickable = true
                    };

                    element.Clicked += async (sender, e) =>
                    {
                        e.Handled = true;

                        // The container is looked up when the row is clicked, with no fallback
                        // field; any container other than SelectProjectContainer ignores the
                        // click, though it is still marked handled.
                        var container = this.GetContainer();

                        if (container is SelectProjectContainer)
                        {
                            await ((SelectProjectContainer)container).RaiseProjectSelected(element.Project);
                        }
                    };

                    result.Add(element);
                }
            }

            return result;
        }
    }
}

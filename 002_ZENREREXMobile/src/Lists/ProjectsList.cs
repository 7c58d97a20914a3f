/*
 * Shows a paged list of projects, either all of them or only those of one contact or contact
 * person, as sorted ProjectElement rows. GetElements fetches the first page from the server under
 * this list's paging Guid and rebuilds all rows. GetMoreElements appends the next page, and
 * HasMoreElements says whether the last page came back full. Add, refresh and remove calls change
 * the in-memory projects list and then redraw through ReloadElementsWithoutLoadingData, which sets
 * doNotLoadData so that GetElements reuses the loaded projects and cached elements instead of
 * calling the server. Dispose ends the server-side paging session.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.UI.OptionsMenu;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;
using ServiceStack.ServiceHost;

namespace ZENREREX.Mobile.Lists
{
    public class ProjectsList : ElementList
    {
        private ContactOrContactPerson contactOrContactPerson;
        /// <summary>
        /// Identifies this list's paging session on the server and is sent with every page request.
        /// After RemovePaging sets it to Guid.Empty, requests carry a null PagingGuid.
        /// </summary>
        private Guid pagingGuid = Guid.NewGuid();
        private int pagingOffset = 0;
        private int pagingLimit = 25;
        /// <summary>
        /// Counts only projects received from the server, not those added through AddProject, so
        /// HasMoreElements tracks the server pages alone.
        /// </summary>
        private int count = 0;
        /// <summary>
        /// Null until the first full load finishes; ContainsProject returns false and AddProject
        /// and RefreshProject do nothing while it is null.
        /// </summary>
        private List<ProjectBase> projects = null;
        /// <summary>
        /// Maps each project object to the element built for it, so redraws that do not load data
        /// reuse the same element instances; each full load replaces it with an empty map.
        /// </summary>
        private Dictionary<object, ZENREREX.Core.UI.IElement> elementsCache = new Dictionary<object, ZENREREX.Core.UI.IElement>();
        /// <summary>
        /// True only while ReloadElementsWithoutLoadingData runs.
        /// </summary>
        private bool doNotLoadData = false;
        private bool done = false;

        public ProjectsList()
            : this(null)
        {
        }

        public ProjectsList(ContactOrContactPerson contactOrContactPerson)
        {
            this.contactOrContactPerson = contactOrContactPerson;
        }

        public ContactOrContactPerson ContactOrContactPerson
        {
            get
            {
                return contactOrContactPerson;
            }
        }

        /// <summary>
        /// True asks the server for inactive projects, since the request sends Active = !done.
        /// Changing the value starts a reload whose GetElements fetches from the first page again
        /// with the new filter.
        /// </summary>
        public bool Done
        {
            get
            {
                return done;
            }

            set
            {
                if (done != value)
                {
                    done = value;
                    ReloadElements(false, true, false, false);
                }
            }
        }

        /// <summary>
        /// The finally block clears the flag even when the reload throws, so a later ordinary
        /// reload still fetches from the server.
        /// </summary>
        private async Task ReloadElementsWithoutLoadingData()
        {
            doNotLoadData = true;
            try
            {
                await ReloadElements(false, false, true, true);
            }
            finally
            {
                doNotLoadData = false;
            }
        }

        protected override async Task<List<ZENREREX.Core.UI.IElement>> GetElements()
        {
            if (!doNotLoadData)
            {
                // A full load restarts paging: offset 0 is sent as a null PagingOffset, and count
                // starts again from zero.
                pagingOffset = 0;
                count = 0;
                projects = null;
                ProjectsResponse response = await Client.GetAsync<ProjectsResponse>(new ProjectsRequest() { Kind = contactOrContactPerson == null ? ProjectsRequestKinds.All : ProjectsRequestKinds.OfContactOrContactPerson, Parent = contactOrContactPerson == null ? null : contactOrContactPerson.Guid, Active = !done, PagingGuid = pagingGuid == Guid.Empty ? null : (Guid?)pagingGuid, PagingOffset = pagingOffset <= 0 ? null : (int?)pagingOffset, PagingLimit = pagingLimit <= 0 ? null : (int?)pagingLimit });
                elementsCache = new Dictionary<object, ZENREREX.Core.UI.IElement>();
                projects = new List<ProjectBase>();
                if (response.Projects != null)
                {
                    foreach (ProjectForList project in response.Projects)
                    {
                        projects.Add(project);
                        count++;
                    }
                }
            }

            List<ZENREREX.Core.UI.IElement> result = new List<ZENREREX.Core.UI.IElement>();

            if (projects != null)
            {
                // Keys are display text, then project Guid, then a fresh Guid, so rows sort by
                // their text. The random suffix keeps every key unique, so Add never throws on two
                // projects with the same text and Guid.
                SortedList<string, ZENREREX.Core.UI.IElement> projectsSorted = new SortedList<string, ZENREREX.Core.UI.IElement>();

                foreach (ProjectBase project in projects)
                {
                    ProjectElement projectElement;
                    ZENREREX.Core.UI.IElement cachedElement;

                    if (!elementsCache.TryGetValue(project, out cachedElement))
                    {
                        projectElement = new ProjectElement(project);
                        elementsCache.Add(project, projectElement);
                    }
                    else
                        projectElement = (ProjectElement)cachedElement;

                    projectsSorted.Add(project.ToString() + project.Guid.ToString() + Guid.NewGuid().ToString(), projectElement);
                }

                foreach (ProjectElement projectElement in projectsSorted.Values)
                    result.Add(projectElement);
            }

            // An empty list shows a single non-clickable information row instead.
            if (result.Count == 0)
                result.Add(new ImageLabelElement(Client.ImageFromName("Information"), Localization.GetString("NoEntriesAvailable"), Color.ForegroundGray) { Clickable = false });

            return result;
        }

        protected override bool HasMoreElements
        {
            get
            {
                // True only when every page so far came back full. With a limit of 25: after a
                // first page of 25, count 25 equals 0 + 25, so more is offered; a first page of 10
                // gives 10 ≠ 25, which ends paging.
                return count > 0 && pagingLimit > 0 && count == pagingOffset + pagingLimit;
            }
        }

        protected override async Task<List<ZENREREX.Core.UI.IElement>> GetMoreElements()
        {
            // Advances the offset before the request, so the second call asks for offset 25. New
            // projects are shown through the redraw, not through the return value.
            pagingOffset += pagingLimit;
            ProjectsResponse response = await Client.GetAsync<ProjectsResponse>(new ProjectsRequest() { Kind = contactOrContactPerson == null ? ProjectsRequestKinds.All : ProjectsRequestKinds.OfContactOrContactPerson, Parent = contactOrContactPerson == null ? null : contactOrContactPerson.Guid, Active = !done, PagingGuid = pagingGuid == Guid.Empty ? null : (Guid?)pagingGuid, PagingOffset = pagingOffset <= 0 ? null : (int?)pagingOffset, PagingLimit = pagingLimit <= 0 ? null : (int?)pagingLimit });
            if (response.Projects != null)
            {
                foreach (ProjectForList project in response.Projects)
                {
                    projects.Add(project);
                    count++;
                }
                await ReloadElementsWithoutLoadingData();
            }
            return null;
        }

        public bool ContainsProject(ProjectBase project)
        {
            if (projects == null)
                return false;

            // Matching is by Guid, not by object identity; a project without a Guid is never
            // reported as contained.
            if (project == null || !project.Guid.HasValue || project.Guid == Guid.Empty)
                return false;

            foreach (ProjectBase projectItem in projects)
                if (projectItem.Guid == project.Guid)
                    return true;

            return false;
        }

        public async Task AddProject(ProjectBase project)
        {
            if (projects == null)
                return;

            if (project == null || !project.Guid.HasValue || project.Guid == Guid.Empty)
                return;

            // The new project takes its place by the sort key in GetElements, not at the end of
            // the list.
            projects.Add(project);

            await ReloadElementsWithoutLoadingData();
        }

        public async Task RefreshProject(ProjectBase project)
        {
            if (projects == null)
                return;

            if (project == null || !project.Guid.HasValue || project.Guid == Guid.Empty)
                return;

            // Returns right after the swap, because changing projects while this foreach keeps
            // running would throw. Only the first project with a matching Guid is replaced, and a
            // project that is not found is not added.
            foreach (ProjectBase projectItem in projects)
                if (projectItem.Guid == project.Guid)
                {
                    this.GetContainer().EndSelection();
                    projects.Remove(projectItem);
                    // The old cached element is dropped so that the redraw builds a new element
                    // from the updated project.
                    if (elementsCache.ContainsKey(projectItem))
                        elementsCache.Remove(projectItem);
                    projects.Add(project);

                    await ReloadElementsWithoutLoadingData();
                    return;
                }
        }

        public async Task RemoveProject(ProjectBase project)
        {
            if (project == null || !project.Guid.HasValue || project.Guid == Guid.Empty)
                return;

            await RemoveProject(project.Guid.Value);
        }

        public async Task RemoveProject(Guid project)
        {
            if (projects == null)
                return;

            if (project == Guid.Empty)
                return;

            // The visible row is removed first through RemoveElementAsync; the loop breaks at once
            // because the removal changes the element collection being walked.
            foreach (ZENREREX.Core.UI.IElement projectElement in Elements)
                if (projectElement is ProjectElement && ((ProjectElement)projectElement).Project != null && ((ProjectElement)projectElement).Project.Guid == project)
                {
                    this.GetContainer().EndSelection();
                    await RemoveElementAsync(projectElement);
                    break;
                }

            // The backing data and the cache entry go next, so a later redraw without loading data
            // does not bring the row back; count is left unchanged.
            foreach (ProjectBase projectItem in projects)
                if (projectItem.Guid == project)
                {
                    projects.Remove(projectItem);
                    if (elementsCache.ContainsKey(projectItem))
                        elementsCache.Remove(projectItem);
                    return;
                }
        }

        private void RemovePaging()
        {
            if (pagingGuid != Guid.Empty)
            {
                // Asks the server, synchronously, to drop the paging session; clearing the Guid
                // makes a second call do nothing.
                Client.Get<ProjectsResponse>(new ProjectsRequest() { Kind = ProjectsRequestKinds.RemovePaging, PagingGuid = pagingGuid });
                pagingGuid = Guid.Empty;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The paging session is ended before the collections are released.
            RemovePaging();
            this.projects = null;
            this.elementsCache = null;
            base.Dispose(disposing);
        }
    }
}

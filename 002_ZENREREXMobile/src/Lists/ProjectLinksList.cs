using System;
using System.Collections.Generic;
using ZENREREX.Core;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Server;
using ZENREREX.Core.UI;
using System.Threading.Tasks;

namespace ZENREREX.Mobile.Lists
{
	/// <summary>
	/// The project items list.
	/// </summary>
	public class ProjectLinksList : ElementList
	{
		/// <summary>
		/// The project.
		/// </summary>
		private Project project;
		
		/// <summary>
		/// The kind.
		/// </summary>
		private ShowLinksKinds kind;
		
		/// <summary>
		/// The show preview.
		/// </summary>
		private bool showPreview = true;
		
		#region paging properties
		
		/// <summary>
		/// A single paging id is kept for the life of this list and sent with every page request.
		/// Dispose uses it to cancel the server side paging and then sets it to Guid.Empty, which
		/// stops the cancel from being sent twice.
		/// </summary>
		private Guid pagingGuid = Guid.NewGuid();
		
		private int pagingOffset = 0;
		
		private int pagingLimit = 25;
		
		private int count = 0;
		
		#endregion
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ProjectLinksList"/> class.
		/// </summary>
		/// <param name="project">The project.</param>
		public ProjectLinksList(Project project, ShowLinksKinds kind)
		{
			this.project = project;
			this.kind = kind;
		}
		
		#region [public properties]
		
		/// <summary>
		/// Gets the project.
		/// </summary>
		/// <value>The project.</value>
		public Project Project
		{
			get { return project; }
		}

		
		/// <summary>
		/// Gets the kind.
		/// </summary>
		/// <value>The kind.</value>
		public ShowLinksKinds Kind
		{
			get { return kind; }
		}
		
		/// <summary>
		/// Gets a value indicating whether this <see cref="ZENREREX.Mobile.Lists.ProjectLinksList"/> show preview.
		/// </summary>
		/// <value><c>true</c> if show preview; otherwise, <c>false</c>.</value>
		public bool ShowPreview
		{
			get { return showPreview; }
		}
		
		#endregion [public properties]

		#region [protected / private methods]
		
		/// <summary>
		/// Gets the elements.
		/// </summary>
		/// <returns>The elements.</returns>
		protected async override Task<List<IElement>> GetElements()
		{
			// A full reload starts again at the first page. Count then holds the total number of
			// links received so far across all pages.
			pagingOffset = 0;
			count = 0;
			
			ProjectsLinksKinds kind2;
			switch (kind)
			{
				case ShowLinksKinds.All:
					kind2 = ProjectsLinksKinds.All;
					break;
				case ShowLinksKinds.Messages:
					kind2 = ProjectsLinksKinds.Messages;
					break;
				case ShowLinksKinds.Documents:
					kind2 = ProjectsLinksKinds.Documents;
					break;
				case ShowLinksKinds.Tasks:
					kind2 = ProjectsLinksKinds.Tasks;
					break;
				default:
					throw new Exception(GetType().FullName+".GetElements: unknown kind: "+kind.ToString());
			}
			
			ProjectsRequest request = new ProjectsRequest(){ Kind = ProjectsRequestKinds.ProjectGetLinks, LinksKind = kind2, Parent = project.Guid,
				PagingGuid = (pagingGuid==Guid.Empty?null:(Guid?)pagingGuid),
				PagingOffset = (pagingOffset>0?(int?)pagingOffset:null),
				PagingLimit = (pagingLimit>0?(int?)pagingLimit:null),
			};
			ProjectsResponse response = await Client.GetAsync(request);
			
			List<IElement> result = new List<IElement>();
			// Links for which no element can be built are skipped, but still count as received.
			if (response.Links!=null && response.Links.Count>0)
			{
				foreach (var itemLink in response.Links)
				{
					IElement element = itemLink.GetLinkedObjectElement();
					count++;
					if (element != null)
					{
						result.Add(element);
					}
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// If this element list knows that it has more elements to show, it returns true.
		/// </summary>
		protected override bool HasMoreElements
		{
			// Another page is assumed only when the pages so far came back completely full. With a
			// limit of 25, 50 links after the second page (offset 25) means more may follow,
			// while 43 means the list is complete. A full last page costs one extra request, which
			// returns nothing.
			get { return count>0 && pagingLimit>0 && count==pagingOffset+pagingLimit; }
		}
		
		/// <summary>
		/// Override this method to return the next items.
		/// </summary>
		protected async override Task<List<IElement>> GetMoreElements()
		{
			List<IElement> result = new List<IElement>();
			
			// The offset moves forward before the request, so it always points to the start of the
			// page being fetched.
			pagingOffset += pagingLimit;
			
			ProjectsLinksKinds kind2;
			switch (kind)
			{
				case ShowLinksKinds.All:
					kind2 = ProjectsLinksKinds.All;
					break;
				case ShowLinksKinds.Messages:
					kind2 = ProjectsLinksKinds.Messages;
					break;
				case ShowLinksKinds.Documents:
					kind2 = ProjectsLinksKinds.Documents;
					break;
				case ShowLinksKinds.Tasks:
					kind2 = ProjectsLinksKinds.Tasks;
					break;
				default:
					throw new Exception(GetType().FullName+".GetElements: unknown kind: "+kind.ToString());
			}
			
			ProjectsRequest request = new ProjectsRequest(){ Kind = ProjectsRequestKinds.ProjectGetLinks, LinksKind = kind2, Parent = project.Guid,
				PagingGuid = (pagingGuid==Guid.Empty?null:(Guid?)pagingGuid),
				PagingOffset = (pagingOffset>0?(int?)pagingOffset:null),
				PagingLimit = (pagingLimit>0?(int?)pagingLimit:null),
			};
			
			ProjectsResponse response = await Client.GetAsync(request);
			
			if (response.Links!=null && response.Links.Count>0)
			{
				foreach (var itemLink in response.Links)
				{
					IElement element = itemLink.GetLinkedObjectElement();
					count++;
					if (element != null)
					{
						result.Add(element);
					}
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Dispose the object.
		/// </summary>
		/// <param name="disposing">If set to <c>true</c> disposing.</param>
		protected override void Dispose(bool disposing)
		{
			if (pagingGuid != Guid.Empty)
			{
				// the request could be cancelled
				Client.Get(new ProjectsRequest(){ Kind = ProjectsRequestKinds.PagingCancel, PagingGuid = pagingGuid });
				pagingGuid = Guid.Empty;
			}
            // The base class is disposed whether or not a cancel was sent.
            base.Dispose(disposing);
        }	
				
		#endregion [protected methods]
		
		#region [public types]
		
		/// <summary>
		/// The kinds of links that shall be shown.
		/// </summary>
		public enum ShowLinksKinds : short
		{
			All,
			Messages,
			Documents,
			Tasks,
		}
		
		#endregion
	}
}

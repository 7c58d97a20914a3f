/*
 * Shows the relationships of one contact or contact person as a paged, sorted list of
 * RelationshipElement rows. GetElements loads the first page from the server under this list's
 * paging Guid and rebuilds all rows. GetMoreElements checks on its own whether the last page came
 * back full and, if so, appends the next page. Add, refresh and remove calls change the in-memory
 * relationships list and then redraw through ReloadElementsWithoutLoadingData, which sets
 * doNotLoadData so that GetElements reuses the loaded data and cached elements. Dispose ends the
 * server-side paging session.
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
    public class RelationshipsList : ElementList
    {
        /// <summary>
        /// Must not be null: both page requests read its Guid. It is also passed to each element
        /// and to the text that builds each sort key.
        /// </summary>
        private ContactOrContactPerson contactOrContactPerson;
        /// <summary>
        /// Paging session sent with every page request; RemovePaging sets it to Guid.Empty, after
        /// which requests carry a null PagingGuid.
        /// </summary>
        private Guid pagingGuid = Guid.NewGuid();
        private int pagingOffset = 0;
        private int pagingLimit = 25;
        /// <summary>
        /// Counts relationships received from the server only; AddRelationship and the remove
        /// methods leave it unchanged.
        /// </summary>
        private int count = 0;
        /// <summary>
        /// Null until the first full load finishes; the public lookup and edit methods return early
        /// while it is null.
        /// </summary>
        private List<Relationship> relationships = null;
        /// <summary>
        /// Maps each relationship object to its element so that redraws without loading data reuse
        /// element instances; each full load replaces it.
        /// </summary>
        private Dictionary<object, ZENREREX.Core.UI.IElement> elementsCache = new Dictionary<object, ZENREREX.Core.UI.IElement>();
        private bool doNotLoadData = false;

        public RelationshipsList(ContactOrContactPerson contactOrContactPerson)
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
        /// The finally block clears the flag even if the reload throws, so later reloads fetch from
        /// the server again.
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
                // A full load starts over at offset 0, which is sent as a null PagingOffset, with
                // count reset.
                pagingOffset = 0;
                count = 0;
                relationships = null;
                // Kind RelationshipsOfContact with the contact's Guid as Parent selects the rows;
                // the reply is a ContactsResponse whose Relationships collection holds them.
                ContactsResponse response = await Client.GetAsync<ContactsResponse>(new ContactsRequest() { Kind = ContactsRequestKinds.RelationshipsOfContact, Parent = contactOrContactPerson.Guid, PagingGuid = pagingGuid == Guid.Empty ? null : (Guid?)pagingGuid, PagingOffset = pagingOffset <= 0 ? null : (int?)pagingOffset, PagingLimit = pagingLimit <= 0 ? null : (int?)pagingLimit });
                elementsCache = new Dictionary<object, ZENREREX.Core.UI.IElement>();
                relationships = new List<Relationship>();
                if (response.Relationships != null)
                {
                    foreach (Relationship relationship in response.Relationships)
                    {
                        relationships.Add(relationship);
                        count++;
                    }
                }
            }

            List<ZENREREX.Core.UI.IElement> result = new List<ZENREREX.Core.UI.IElement>();

            if (relationships != null)
            {
                SortedList<string, ZENREREX.Core.UI.IElement> relationshipsSorted = new SortedList<string, ZENREREX.Core.UI.IElement>();

                foreach (Relationship relationship in relationships)
                {
                    RelationshipElement relationshipElement;
                    ZENREREX.Core.UI.IElement cachedElement;

                    if (!elementsCache.TryGetValue(relationship, out cachedElement))
                    {
                        relationshipElement = new RelationshipElement(relationship, contactOrContactPerson);
                        elementsCache.Add(relationship, relationshipElement);
                    }
                    else
                        relationshipElement = (RelationshipElement)cachedElement;

                    // The sort text comes from ToString with this list's contact, so row order
                    // follows that text. The fresh Guid suffix keeps keys unique, so
                    // SortedList.Add cannot hit a duplicate key.
                    relationshipsSorted.Add(relationship.ToString(contactOrContactPerson) + relationship.Guid.ToString() + Guid.NewGuid().ToString(), relationshipElement);
                }

                foreach (RelationshipElement relationshipElement in relationshipsSorted.Values)
                    result.Add(relationshipElement);
            }
            
            // An empty result has no placeholder row here, unlike ProjectsList.
            return result;
        }

        protected override async Task<List<ZENREREX.Core.UI.IElement>> GetMoreElements()
        {
            List<ZENREREX.Core.UI.IElement> result = new List<ZENREREX.Core.UI.IElement>();

            // Fetches only when every page so far was full. With a limit of 25 and 50
            // relationships loaded at offset 25, 50 == 25 + 25, so offset 50 is requested next.
            if (count > 0 && pagingLimit > 0 && count == pagingOffset + pagingLimit)
            {
                pagingOffset += pagingLimit;
                ContactsResponse response = await Client.GetAsync<ContactsResponse>(new ContactsRequest() { Kind = ContactsRequestKinds.RelationshipsOfContact, Parent = contactOrContactPerson.Guid, PagingGuid = pagingGuid == Guid.Empty ? null : (Guid?)pagingGuid, PagingOffset = pagingOffset <= 0 ? null : (int?)pagingOffset, PagingLimit = pagingLimit <= 0 ? null : (int?)pagingLimit });
                if (response.Relationships != null)
                {
                    foreach (Relationship relationship in response.Relationships)
                    {
                        relationships.Add(relationship);
                        count++;
                    }
                    await ReloadElementsWithoutLoadingData();
                }
            }

            // This list is always empty; new rows appear through the redraw instead.
            return result;
        }

        public bool ContainsRelationship(Relationship relationship)
        {
            if (relationships == null)
                return false;

            // A relationship without a Guid is never reported as contained; matching is by Guid,
            // not by object.
            if (relationship == null || !relationship.Guid.HasValue || relationship.Guid == Guid.Empty)
                return false;

            foreach (Relationship relationshipItem in relationships)
                if (relationshipItem.Guid == relationship.Guid)
                    return true;

            return false;
        }

        public async Task AddRelationship(Relationship relationship)
        {
            if (relationships == null)
                return;

            if (relationship == null || !relationship.Guid.HasValue || relationship.Guid == Guid.Empty)
                return;

            // The new item is placed by the sort key during the redraw.
            relationships.Add(relationship);

            await ReloadElementsWithoutLoadingData();
        }

        public async Task RefreshRelationship(Relationship relationship)
        {
            if (relationships == null)
                return;

            if (relationship == null || !relationship.Guid.HasValue || relationship.Guid == Guid.Empty)
                return;

            // Returns right after the swap, since changing relationships while this foreach keeps
            // running would throw. Only the first Guid match is replaced, and an item that is not
            // found is not added.
            foreach (Relationship relationshipItem in relationships)
                if (relationshipItem.Guid == relationship.Guid)
                {
                    this.GetContainer().EndSelection();
                    relationships.Remove(relationshipItem);
                    // Dropping the cached element makes the redraw build a new element from the
                    // updated relationship.
                    if (elementsCache.ContainsKey(relationshipItem))
                        elementsCache.Remove(relationshipItem);
                    relationships.Add(relationship);

                    await ReloadElementsWithoutLoadingData();
                    return;
                }
        }

        public async Task RemoveRelationship(Relationship relationship)
        {
            if (relationship == null || !relationship.Guid.HasValue || relationship.Guid == Guid.Empty)
                return;

            await RemoveRelationship(relationship.Guid.Value);
        }

        public async Task RemoveRelationship(Guid relationship)
        {
            if (relationships == null)
                return;

            if (relationship == Guid.Empty)
                return;

            // The visible row is removed first; the loop breaks because the removal changes the
            // element collection being walked.
            foreach (ZENREREX.Core.UI.IElement relationshipElement in Elements)
                if (relationshipElement is RelationshipElement && ((RelationshipElement)relationshipElement).Relationship != null && ((RelationshipElement)relationshipElement).Relationship.Guid == relationship)
                {
                    this.GetContainer().EndSelection();
                    await RemoveElementAsync(relationshipElement);
                    break;
                }

            // The data and the cache entry are removed after the row, so a later redraw without
            // loading data does not restore it.
            foreach (Relationship relationshipItem in relationships)
                if (relationshipItem.Guid == relationship)
                {
                    relationships.Remove(relationshipItem);
                    if (elementsCache.ContainsKey(relationshipItem))
                        elementsCache.Remove(relationshipItem);
                    return;
                }
        }

        private void RemovePaging()
        {
            if (pagingGuid != Guid.Empty)
            {
                // A synchronous request tells the server to drop the paging session; clearing the
                // Guid makes any repeat call do nothing.
                Client.Get<ContactsResponse>(new ContactsRequest() { Kind = ContactsRequestKinds.RemovePaging, PagingGuid = pagingGuid });
                pagingGuid = Guid.Empty;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The paging session is ended before the collections are released.
            RemovePaging();
            this.relationships = null;
            this.elementsCache = null;
            base.Dispose(disposing);
        }
    }
}

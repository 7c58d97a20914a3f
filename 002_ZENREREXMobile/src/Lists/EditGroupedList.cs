/*
 * Provides a base grouped list for editing and a reflection-based differ that turns an old and a
 * new object of one type into a delta object holding only what changed. The constructor switches
 * off pull-to-refresh and the search bar, while Modified and Save are virtual stubs that report no
 * edits and no save. GetDifferences walks public writable properties, treats default-looking
 * values as empty, cuts Association properties down to a Guid-only instance, and recurses into
 * nested objects and list items, tagging list items Insert, Update or Delete. IsDifferent and the
 * three-argument overload both call this one core.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using ZENREREX.Mobile;

// ReSharper disable PossibleNullReferenceException
// ReSharper disable HeuristicUnreachableCode
// ReSharper disable RedundantIfElseBlock
// ReSharper disable EmptyGeneralCatchClause
// ReSharper disable ConditionIsAlwaysTrueOrFalse

namespace ZENREREX.Mobile.Lists
{
    // ---------------------------------------------------------------------------------------
    /// <summary>
    /// A grouped list with its objects containing editable fields.
    /// </summary>
    public class EditGroupedList : GroupedList
    {
        // ---------------------------------------------------------------------------------------
        /// <summary>
        ///	helper variable to store error messages from Save()
        /// </summary>
        protected internal String saveErrorMessage;

        // ---------------------------------------------------------------------------------------
        /// <summary>
        ///	Constructor.
        /// </summary>
        public EditGroupedList()
            : base()
        { // force no pull to refresh
            // Both flags belong to the base list; they are assigned after the base constructor has
            // run, so these values replace whatever it chose.
            PullToRefresh = false;

            // force no search bar
            ShowSearchBar = false;
        }

        
        // ---------------------------------------------------------------------------------------
        /// <summary>
        /// To be overridden in editable lists to return true if the list was edited and should be saved.
        /// </summary>
        public virtual bool Modified { get { return false; } }


        // ---------------------------------------------------------------------------------------
        /// <summary>
        /// To be overridden in derived lists to save the contents in the database.
        /// </summary>
        public async virtual Task<bool> Save()
        {
            // Cleared first, so after this base version returns false no message from an earlier
            // attempt is left behind.
            saveErrorMessage = null;
            // Reports that nothing was saved; the base list holds no edits of its own.
            return ( false );
        }

        
        // =======================================================================================
        // Helpers

        // ---------------------------------------------------------------------------------------
        /// <summary>
        /// Returns true if the old and the new object are different.
        /// Ignores properties with IgnoreDataMember attribute.
        /// </summary>
        protected static bool IsDifferent(ObjectWithoutGuidBase oldObject, ObjectWithoutGuidBase newObject)
        {
            // Runs the full change-mode comparison (isNew is false) and discards the delta,
            // keeping only the flag, so both inputs must meet every precondition of
            // GetDifferences, including being distinct instances.
            bool isDifferent;

            GetDifferences(oldObject, newObject, false, out isDifferent);

            return (isDifferent);
        }


        // ---------------------------------------------------------------------------------------
        /// <summary>
        /// Compares the properties of two objects and returns a new object only containing properties
        /// which were modified.
        /// Ignores properties with IgnoreDataMember attribute.
        /// </summary>
        protected static ObjectWithoutGuidBase GetDifferences(ObjectWithoutGuidBase oldObject, ObjectWithoutGuidBase newObject, bool isNew)
        {
            bool isDifferent; // in this overload, this parameter will never see the light of day

            // isNew is passed through unchanged; the difference flag is dropped here, so callers
            // that must know whether the delta carries anything need the four-argument overload or
            // IsDifferent.
            return ( GetDifferences(oldObject, newObject, isNew, out isDifferent) );
        }


        // ---------------------------------------------------------------------------------------
        /// <summary>
        /// Compares the properties of two objects and returns a new object only containing properties
        /// which were modified.
        /// Ignores properties with IgnoreDataMember attribute.
        /// </summary>
        protected static ObjectWithoutGuidBase GetDifferences(ObjectWithoutGuidBase oldObject, ObjectWithoutGuidBase newObject, bool isNew, out bool isDifferent)
        {
            // Preconditions: both objects are non-null, of exactly the same runtime type and
            // distinct instances; a subclass instance compared with a base-class instance fails
            // the type check even when their properties overlap.
            if (oldObject == null)
            {
                throw (new Exception("ZENREREX.Mobile.Lists.EditGroupedList.GetDifferences: oldObject is null"));
            }

            if (newObject == null)
            {
                throw (new Exception("ZENREREX.Mobile.Lists.EditGroupedList.GetDifferences: newObject is null"));
            }

            if (oldObject.GetType() != newObject.GetType())
            {
                throw (new Exception("ZENREREX.Mobile.Lists.EditGroupedList.GetDifferences: oldObject and newObject are not of the same type (oldObject: " + oldObject.GetType().FullName + ", newObject: " + newObject.GetType().FullName + ")"));
            }

            // Rejected outright, so a caller comparing the state before and after an edit must
            // keep a separate instance of the original.
            if (oldObject == newObject)
            {
                throw (new Exception("ZENREREX.Mobile.Lists.EditGroupedList.GetDifferences: oldObject and newObject are equal in reference"));
            }

            Type type = oldObject.GetType();

            // The delta is a fresh instance of the runtime type made through its public
            // parameterless constructor; GetConstructor returns null when there is none, and
            // Invoke then fails. Properties judged unchanged keep whatever this constructor sets.
            ObjectWithoutGuidBase resultObject = (ObjectWithoutGuidBase)type.GetConstructor(new Type[] { }).Invoke(new object[] { });
            // Starts false and is only ever set to true below, once a property puts a non-null
            // value into the delta in new mode or is judged updated in change mode.
            isDifferent = false;

            // Only public instance properties are inspected; those without a setter are skipped
            // because the delta could not receive their value.
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var property in properties)
            {
                if (property.CanWrite)
                {
                    // Three flags gathered from the attributes: the first two exclude the property
                    // entirely, the third marks a reference to another ObjectBase that is compared
                    // and stored by Guid only.
                    bool ignoreDataMember = false;
                    bool ignoreDifference = false;
                    bool association = false;

                    if (property.CustomAttributes != null)
                    {
                        // The scan stops at the first IgnoreDataMember or IgnoreDifference
                        // attribute, since either one excludes the property; an Association
                        // attribute does not stop the scan.
                        foreach (var attribute in property.CustomAttributes)
                        {
                            if (attribute.AttributeType == typeof(IgnoreDataMemberAttribute))
                            {
                                ignoreDataMember = true;
                                break; // for
                            }
                            else if (attribute.AttributeType == typeof(IgnoreDifference))
                            {
                                ignoreDifference = true;
                                break; // for
                            }
                            else if (attribute.AttributeType == typeof(Association))
                            {
                                association = true;

                                // Checked as soon as the attribute is seen, so a misplaced
                                // Association throws even on a property whose value turns out
                                // unchanged.
                                if (!typeof(ObjectBase).IsAssignableFrom(property.PropertyType))
                                {
                                    throw (new Exception("ZENREREX.Mobile.Lists.EditGroupedList: Association attribute used on non-ObjectBase property"));
                                }
                            }
                        }
                    }

                    // Excluded properties are never written to the delta, so they keep the
                    // constructor defaults there.
                    if (!ignoreDataMember && !ignoreDifference)
                    {
                        // Anything implementing IList is handled as a child collection; every
                        // other property goes to the value and nested-object branch further down.
                        if (typeof(IList).IsAssignableFrom(property.PropertyType))
                        { // is collection
                            // The lists are used directly, not copied, so the replacements,
                            // removals and additions below change the list owned by newObject, and
                            // that same list instance is then stored in the delta.
                            IList oldList = (IList)property.GetValue(oldObject);
                            IList newList = (IList)property.GetValue(newObject);

                            if (isNew)
                            { // remove original assignment, since nothing to store in new database
                              //
                              // NOTE: for new we don't need the old list, since we only send the new list, for existing
                              // objects we need to check which items were deleted and added.

                                if ((newList != null) && (newList.Count == 0))
                                { // must set to null, otherwise serializing problems
                                    newList = null;
                                }

                                // In new mode every remaining item is an insert: each child is
                                // diffed against a blank instance of its own type and replaced by
                                // that delta, or removed when it carries no data.
                                if (newList != null)
                                {
                                    // prepare each child object too
                                    Object[] newListCopy = new Object[newList.Count];
                                    // Iterating a snapshot lets the loop replace and remove
                                    // entries in newList without disturbing the enumeration.
                                    newList.CopyTo(newListCopy, 0);
                                    foreach (Object subObject in newListCopy)
                                    {
                                        // Items that are not ObjectWithoutGuidBase stay in the
                                        // list untouched; the original child that is one is itself
                                        // stamped Insert, so the caller's object changes too.
                                        if (subObject is ObjectWithoutGuidBase)
                                        {
                                            ((ObjectWithoutGuidBase)subObject).ModificationType = ModificationTypes.Insert;

                                            // The blank instance stands for no previous state, so
                                            // the recursive new-mode call keeps every property of
                                            // the child that is not empty.
                                            ObjectWithoutGuidBase oldSubObject = (ObjectWithoutGuidBase)subObject.GetType().GetConstructor(new Type[] { }).Invoke(new object[] { });
                                            bool subIsDifferent;
                                            ObjectWithoutGuidBase newSubObject = GetDifferences(oldSubObject, (ObjectWithoutGuidBase)subObject, isNew, out subIsDifferent);

                                            // The child is located again by IndexOf, because
                                            // earlier removals in this loop may have shifted
                                            // positions.
                                            int index = newList.IndexOf(subObject);
                                            if (subIsDifferent)
                                            {
                                                // Set again on the delta because it is a freshly
                                                // constructed object and did not get the stamp
                                                // placed on the original child.
                                                newSubObject.ModificationType = ModificationTypes.Insert;
                                                newList[index] = newSubObject;
                                            }
                                            else
                                            {
                                                // A child with nothing filled in is dropped, so it
                                                // does not appear in the delta as an empty insert.
                                                newList.RemoveAt(index);
                                            }
                                        }
                                    }
                                }

                                // Example: a new object with an empty item list stores null here
                                // and leaves isDifferent as it was; with two filled items it
                                // stores their two insert deltas and marks the result different.
                                property.SetValue(resultObject, newList);
                                if (newList != null)
                                { // as soon as one entry, then new object dirty
                                    isDifferent = true;
                                }
                            }
                            else
                            { // is change operation
                                // set resultObject items to new items (except those deleted in new)
                                // set change type as object properties to new items
                                // add new items not contained in old
                                // keep deleted item references

                                if (newList == null)
                                { // construct temporary for comparison
                                    // A missing new list is replaced by an empty list of the
                                    // property's own type, which needs a public parameterless
                                    // constructor, so deleted old items still have a list to be
                                    // recorded in.
                                    newList = (IList)property.PropertyType.GetConstructor(new Type[] { }).Invoke(new object[] { });
                                }

                                if (newList != null)
                                {
                                    // mark and add new items (they don't exist in the old list)
                                    Object[] newListCopy = new Object[newList.Count];
                                    // First pass: each new item with no equal in the old list is a
                                    // new child and becomes an insert delta, just as in new mode.
                                    newList.CopyTo(newListCopy, 0);
                                    foreach (Object subObject in newListCopy)
                                    {
                                        bool found = false;
                                        if (oldList != null)
                                        {
                                            Object[] oldListCopy = new Object[oldList.Count];
                                            oldList.CopyTo(oldListCopy, 0);
                                            // A linear search for each item, so this pass costs
                                            // old count times new count comparisons.
                                            foreach (Object subObject2 in oldListCopy)
                                            {
                                                // Object.Equals uses the item type's own Equals when
                                                // it overrides it, otherwise reference identity;
                                                // that choice decides whether an edited child is
                                                // seen as the same child, giving an update, or as a
                                                // new one, giving an insert.
                                                if (Object.Equals(subObject2, subObject))
                                                {
                                                    found = true;
                                                    break;
                                                }
                                            }
                                        }

                                        if (!found)
                                        {
                                            if (subObject is ObjectWithoutGuidBase)
                                            {
                                                ((ObjectWithoutGuidBase)subObject).ModificationType = ModificationTypes.Insert;

                                                ObjectWithoutGuidBase oldSubObject = (ObjectWithoutGuidBase)subObject.GetType().GetConstructor(new Type[] { }).Invoke(new object[] { });
                                                bool subIsDifferent;
                                                // isNew is forced to true regardless of the outer
                                                // call, so the added child is compared against a
                                                // blank instance and keeps all its non-empty values.
                                                ObjectWithoutGuidBase newSubObject = GetDifferences(oldSubObject, (ObjectWithoutGuidBase)subObject, true, out subIsDifferent);

                                                int index = newList.IndexOf(subObject);
                                                if (subIsDifferent)
                                                {
                                                    newSubObject.ModificationType = ModificationTypes.Insert;
                                                    newList[index] = newSubObject;
                                                }
                                                else
                                                {
                                                    newList.RemoveAt(index);
                                                }
                                            }
                                        }
                                    }
                                }

                                // Second pass over the old items, looked up in newList as it
                                // stands after the first pass. Example: old [A, B], new [A2, C]
                                // with A2 equal to A but one property edited: the first pass turns
                                // C into an insert delta; here A appends its update delta and A2
                                // is removed, then B appends a delete marker, giving [C insert, A
                                // update, B delete].
                                if (oldList != null)
                                {
                                    // mark and add deleted items (they don't exist in the new list)
                                    Object[] oldListCopy = new Object[oldList.Count];
                                    oldList.CopyTo(oldListCopy, 0);
                                    foreach (Object subObject in oldListCopy)
                                    {
                                        bool found = false;
                                        // Remembers the matching new item so it can be diffed
                                        // against and then removed.
                                        Object equalSubObject = null;
                                        if (newList != null)
                                        {
                                            // A fresh snapshot is taken for each old item because
                                            // earlier iterations of this loop add to and remove
                                            // from newList.
                                            Object[] newListCopy = new Object[newList.Count];
                                            newList.CopyTo(newListCopy, 0);
                                            foreach (Object subObject2 in newListCopy)
                                            {
                                                if (Object.Equals(subObject, subObject2))
                                                {
                                                    found = true;
                                                    equalSubObject = subObject2;
                                                    break;
                                                }
                                            }
                                        }

                                        if (found)
                                        {
                                            if (subObject is ObjectWithoutGuidBase)
                                            {
                                                // The same instance in both lists is treated as
                                                // unchanged and removed; this also avoids calling
                                                // GetDifferences with one reference twice, which
                                                // would throw.
                                                if (subObject == equalSubObject)
                                                { // remove updateable
                                                    newList.Remove(equalSubObject);
                                                }
                                                else
                                                {
                                                    bool subIsDifferent;
                                                    // Equal but distinct instances are diffed in change
                                                    // mode, so only the edited properties of the child
                                                    // survive in its delta.
                                                    ObjectWithoutGuidBase newSubObject = GetDifferences((ObjectWithoutGuidBase)subObject, (ObjectWithoutGuidBase)equalSubObject, false, out subIsDifferent);
                                                    if (subIsDifferent)
                                                    {
                                                        // Example: an old child with Name "a" and an equal
                                                        // new child with Name "b" give a delta carrying Name
                                                        // "b", marked Update and holding the old child's
                                                        // Guid.
                                                        newSubObject.ModificationType = ModificationTypes.Update;

                                                        // The delta takes the old child's Guid; types that
                                                        // are only ObjectWithoutGuidBase carry no Guid, so
                                                        // nothing is copied for them.
                                                        if (typeof(ObjectBase).IsAssignableFrom(newSubObject.GetType()))
                                                        {
                                                            ((ObjectBase)newSubObject).Guid = ((ObjectBase)subObject).Guid;
                                                        }

                                                        // Appended at the end, so the following Remove,
                                                        // which takes out the first matching entry, finds
                                                        // the earlier original and leaves the delta in
                                                        // place.
                                                        newList.Add(newSubObject);

                                                        // remove updateable, otherwise can't update
                                                        newList.Remove(equalSubObject);
                                                    }
                                                    else
                                                    { // remove updateable
                                                        // Equal and unedited, so the child is dropped and
                                                        // only real changes remain in the list.
                                                        newList.Remove(equalSubObject);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (subObject is ObjectWithoutGuidBase)
                                            {
                                                // An old child absent from the new list becomes a
                                                // deletion record: a blank instance carrying only
                                                // the old Guid, when it has one, and the Delete
                                                // mark, not the old data.
                                                ObjectWithoutGuidBase dummySubObject = (ObjectWithoutGuidBase)subObject.GetType().GetConstructor(new Type[] { }).Invoke(new object[] { });
                                                
                                                if (subObject is ObjectBase)
                                                {
                                                    ((ObjectBase)dummySubObject).Guid = ((ObjectBase)subObject).Guid;
                                                }

                                                dummySubObject.ModificationType = ModificationTypes.Delete;
                                                newList.Add(dummySubObject);
                                            }
                                        }
                                    }
                                }

                                // newList cannot be null here, since a missing list was replaced
                                // by a temporary above; a list whose changes all cancelled out
                                // ends up empty.
                                if (newList.Count == 0)
                                { // must set to null, otherwise serializing problems
                                    newList = null;
                                }

                                // As in new mode, any non-null list stored here makes the whole
                                // object count as different.
                                property.SetValue(resultObject, newList);
                                if (newList != null)
                                { // as soon as one entry, then new object dirty
                                    isDifferent = true;
                                }
                            } // isUpdate
                        }
                        else if (!property.PropertyType.IsArray)
                        {
                            // Both values are read, but in new mode only the new one is used; the
                            // old object there is a blank or plain base.
                            Object oldPropertyValue = property.GetValue(oldObject);
                            Object newPropertyValue = property.GetValue(newObject);

                            if (isNew)
                            { // remove empty values, required so that object doesn't update surprisingly, e.g. ("" or Guid.Empty or 0 ...)
                                // In new mode each default-looking value becomes null, so the
                                // delta only holds properties the new object really fills.
                                if (property.PropertyType.Equals(typeof(String)))
                                {
                                    if (((String)newPropertyValue) == "")
                                    { // empty is to be considered equal to NULL
                                        newPropertyValue = null;
                                    }
                                }
                                else
                                {
                                    // These checks apply only to Nullable types; a non-nullable
                                    // value type is never turned into null here, so its value is
                                    // always written to the delta and sets isDifferent.
                                    Type type2 = Nullable.GetUnderlyingType(property.PropertyType);
                                    if (type2 != null)
                                    {
                                        if (type2.Equals(typeof(Guid)))
                                        {
                                            if (Object.Equals(newPropertyValue, Guid.Empty))
                                            {
                                                newPropertyValue = null;
                                            }
                                        }
                                        else if (type2.Equals(typeof(DateTime)))
                                        {
                                            if (Object.Equals(newPropertyValue, DateTime.MinValue))
                                            {
                                                newPropertyValue = null;
                                            }
                                        }
                                        else if (type2.Equals(typeof(TimeSpan)))
                                        {
                                            // ignore time stretch for value alarm
                                            if (!(oldObject is Alarm))
                                            {
                                                // For Alarm objects a zero TimeSpan is kept as a
                                                // real value instead of being treated as empty.
                                                if (Object.Equals(newPropertyValue, TimeSpan.Zero))
                                                {
                                                    newPropertyValue = null;
                                                }
                                            }
                                        }
                                        else if (type2.Equals(typeof(Boolean)))
                                        {
                                            // A nullable false counts as unset in new mode, so
                                            // only true reaches the delta.
                                            if (Object.Equals(newPropertyValue, false))
                                            {
                                                newPropertyValue = null;
                                            }
                                        }
                                        else if (type2.Equals(typeof(short)))
                                        { // covers "char", too
                                            if (Object.Equals(newPropertyValue, (short)0))
                                            {
                                                newPropertyValue = null;
                                            }
                                        }
                                        else if (type2.Equals(typeof(int)))
                                        {
                                            if (Object.Equals(newPropertyValue, 0))
                                            {
                                                newPropertyValue = null;
                                            }
                                        }
                                    }
                                    else if (typeof(ObjectWithoutGuidBase).IsAssignableFrom(property.PropertyType))
                                    {
                                        // A nested object is dropped when its IsEmpty says so;
                                        // otherwise it is reduced to its own new-mode delta, and a
                                        // nested delta with nothing in it becomes null as well.
                                        if ((newPropertyValue != null) && // covers interfaces
                                            ((ObjectWithoutGuidBase)newPropertyValue).IsEmpty)
                                        { // empty is to be considered equal to NULL
                                            newPropertyValue = null;
                                        }

                                        if (newPropertyValue != null)
                                        {
                                            // The comparison base is the delta's current value for
                                            // this property, whatever the parameterless
                                            // constructor put there, or else a blank instance of
                                            // the value's runtime type.
                                            ObjectWithoutGuidBase oldSubObject = (ObjectWithoutGuidBase)property.GetValue(resultObject);
                                            if (oldSubObject == null)
                                            {
                                                oldSubObject = (ObjectWithoutGuidBase)newPropertyValue.GetType().GetConstructor(new Type[] { }).Invoke(new object[] { });
                                            }

                                            bool hasDifferences;
                                            // Recursion follows the object graph as deep as it
                                            // goes; each level needs a public parameterless
                                            // constructor for the types it creates.
                                            newPropertyValue = GetDifferences(oldSubObject, (ObjectWithoutGuidBase)newPropertyValue, isNew, out hasDifferences);
                                            if (!hasDifferences)
                                            {
                                                newPropertyValue = null; // NOTE: instead of empty object, return NULL
                                            }
                                        }
                                    }
                                }

                                // Associations are cut down to a new instance holding only the
                                // Guid, so the related object's other data never enters the delta.
                                if (association && (newPropertyValue != null) && typeof(ObjectBase).IsAssignableFrom(property.PropertyType))
                                { // reduce to Guid only
                                    ObjectBase newAssociation = (ObjectBase)newPropertyValue.GetType().GetConstructor(new Type[] { }).Invoke(new object[] { });
                                    newAssociation.Guid = ((ObjectBase)newPropertyValue).Guid;
                                    newPropertyValue = newAssociation;
                                }

                                // Example: in new mode a String property set to "" and a nullable
                                // int set to 5 store null and 5 respectively, and the 5 marks the
                                // result different.
                                property.SetValue(resultObject, newPropertyValue);
                                if (newPropertyValue != null)
                                { // as soon as one entry, then new object dirty
                                    isDifferent = true;
                                }
                            }
                            else
                            { // is change operation
                                // Change mode decides in two stages: whether the values differ at
                                // all, then whether the difference is only between two empty
                                // forms.
                                bool isUpdated = false;

                                // Catches both values being null or the very same instance;
                                // everything else falls through to the type-specific comparisons.
                                if (oldPropertyValue == newPropertyValue)
                                {
                                    isUpdated = false;
                                }
                                else if (typeof(ObjectWithoutGuidBase).IsAssignableFrom(property.PropertyType))
                                {
                                    if ((oldPropertyValue != null) && // interfaces in objects could be NULL
                                        (newPropertyValue != null)) // interfaces!
                                    {
                                        // for properties (Associations) we just compare the Guids
                                        if (association && typeof(ObjectBase).IsAssignableFrom(property.PropertyType))
                                        {
                                            // Associations count as updated only when their Guids
                                            // differ, with a null Guid read as Guid.Empty; edits
                                            // inside the related object are ignored.
                                            if ((((ObjectBase)oldPropertyValue).Guid ?? Guid.Empty) != (((ObjectBase)newPropertyValue).Guid ?? Guid.Empty))
                                            { // if not equal then set as new, otherwise leave as / don't submit
                                                isUpdated = true;
                                            }
                                            else
                                            {
                                                isUpdated = false;
                                            }
                                        }
                                        else
                                        { // for objects check all properties

                                            // keep the modification type of the new value
                                            ModificationTypes? modificationType = ((ObjectWithoutGuidBase)newPropertyValue).ModificationType;

                                            bool hasDifferences;
                                            // Nested objects are diffed recursively in change
                                            // mode; the delta replaces the value and gets back the
                                            // new value's ModificationType, which the fresh delta
                                            // would otherwise lack.
                                            newPropertyValue = GetDifferences((ObjectWithoutGuidBase)oldPropertyValue, (ObjectWithoutGuidBase)newPropertyValue, false, out hasDifferences);
                                            if (hasDifferences)
                                            {
                                                ((ObjectWithoutGuidBase)newPropertyValue).ModificationType = modificationType;
                                                isUpdated = true;
                                            }
                                            else
                                            {
                                                isUpdated = false;
                                            }
                                        }
                                    }
                                    else if ((oldPropertyValue != null) || (newPropertyValue != null))
                                    {
                                        // Exactly one side null counts as an update here, though
                                        // the emptiness check below may still cancel it.
                                        isUpdated = true;
                                    }
                                    else
                                    {
                                        isUpdated = false;
                                    }
                                }
                                else if (Nullable.GetUnderlyingType(property.PropertyType) != null)
                                {
                                    // Object.Equals compares boxed values by value, so two equal
                                    // numbers or dates read from different objects are not an
                                    // update.
                                    isUpdated = !Object.Equals(oldPropertyValue, newPropertyValue);
                                }
                                else
                                {
                                    isUpdated = !Object.Equals(oldPropertyValue, newPropertyValue);
                                }

                                // Second stage: an update between two empty forms is cancelled,
                                // and when an update clears a value, null is swapped for the
                                // type's empty value so the delta carries a non-null value for the
                                // cleared property.
                                if (isUpdated)
                                {
                                    // check for false update (both values empty / emtpy containers)
                                    if (property.PropertyType.Equals(typeof(String)))
                                    {
                                        // Example: old null and new "" cancel the update; old "x"
                                        // and new null stay an update, with null replaced by ""
                                        // here and by "\0" further down.
                                        if ((oldPropertyValue == null) || (((String)oldPropertyValue) == ""))
                                        {
                                            if ((newPropertyValue == null) || (((String)newPropertyValue) == ""))
                                            { // empty is to be considered equal to NULL
                                                isUpdated = false;
                                            }
                                        }

                                        if (isUpdated)
                                        { // exchange critical NULL
                                            if (newPropertyValue == null)
                                            {
                                                newPropertyValue = "";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Type type2 = Nullable.GetUnderlyingType(property.PropertyType);
                                        if (type2 != null)
                                        {
                                            if (type2.Equals(typeof(Guid)))
                                            {
                                                // null and Guid.Empty are interchangeable for this
                                                // check; clearing a Guid writes Guid.Empty into the
                                                // delta.
                                                if ((oldPropertyValue == null) || Object.Equals(oldPropertyValue, Guid.Empty))
                                                {
                                                    if ((newPropertyValue == null) || Object.Equals(newPropertyValue, Guid.Empty))
                                                    { // empty is to be considered equal to NULL
                                                        isUpdated = false;
                                                    }
                                                }

                                                if (isUpdated)
                                                { // exchange critical NULL
                                                    if (newPropertyValue == null)
                                                    {
                                                        newPropertyValue = Guid.Empty;
                                                    }
                                                }
                                            }
                                            else if (type2.Equals(typeof(DateTime)))
                                            {
                                                // DateTime.MinValue plays the empty role; clearing a
                                                // date writes DateTime.MinValue.
                                                if ((oldPropertyValue == null) || Object.Equals(oldPropertyValue, DateTime.MinValue))
                                                {
                                                    if ((newPropertyValue == null) || Object.Equals(newPropertyValue, DateTime.MinValue))
                                                    { // empty is to be considered equal to NULL
                                                        isUpdated = false;
                                                    }
                                                }

                                                if (isUpdated)
                                                { // exchange critical NULL
                                                    if (newPropertyValue == null)
                                                    {
                                                        newPropertyValue = DateTime.MinValue;
                                                    }
                                                }
                                            }
                                            else if (type2.Equals(typeof(TimeSpan)))
                                            {
                                                // ignore time stretch for value alarm
                                                if (!(oldObject is Alarm))
                                                {
                                                    // Skipped for Alarm objects, so there a change
                                                    // between null and zero stays an update and null is
                                                    // kept.
                                                    if ((oldPropertyValue == null) || Object.Equals(oldPropertyValue, TimeSpan.Zero))
                                                    {
                                                        if ((newPropertyValue == null) || Object.Equals(newPropertyValue, TimeSpan.Zero))
                                                        { // empty is to be considered equal to NULL
                                                            isUpdated = false;
                                                        }
                                                    }

                                                    if (isUpdated)
                                                    { // exchange critical NULL
                                                        if (newPropertyValue == null)
                                                        {
                                                            newPropertyValue = TimeSpan.Zero;
                                                        }
                                                    }
                                                }
                                            }
                                            else if (type2.Equals(typeof(Boolean)))
                                            {
                                                // null and false are treated alike; clearing a flag
                                                // writes false.
                                                if ((oldPropertyValue == null) || Object.Equals(oldPropertyValue, false))
                                                {
                                                    if ((newPropertyValue == null) || Object.Equals(newPropertyValue, false))
                                                    { // empty is to be considered equal to NULL
                                                        isUpdated = false;
                                                    }
                                                }

                                                if (isUpdated)
                                                { // exchange critical NULL
                                                    if (newPropertyValue == null)
                                                    {
                                                        newPropertyValue = false;
                                                    }
                                                }
                                            }
                                            else if (type2.Equals(typeof(short)))
                                            {
                                                // Zero is the empty value for short; clearing writes
                                                // (short)0, keeping the boxed type that of the
                                                // property.
                                                if ((oldPropertyValue == null) || Object.Equals(oldPropertyValue, (short)0))
                                                {
                                                    if ((newPropertyValue == null) || Object.Equals(newPropertyValue, (short)0))
                                                    { // empty is to be considered equal to NULL
                                                        isUpdated = false;
                                                    }
                                                }

                                                if (isUpdated)
                                                { // exchange critical NULL
                                                    if (newPropertyValue == null)
                                                    {
                                                        newPropertyValue = (short)0;
                                                    }
                                                }
                                            }
                                            else if (type2.Equals(typeof(int)))
                                            { // covers "char", too
                                                if ((oldPropertyValue == null) || Object.Equals(oldPropertyValue, 0))
                                                {
                                                    if ((newPropertyValue == null) || Object.Equals(newPropertyValue, 0))
                                                    { // empty is to be considered equal to NULL
                                                        isUpdated = false;
                                                    }
                                                }

                                                if (isUpdated)
                                                { // exchange critical NULL
                                                    if (newPropertyValue == null)
                                                    {
                                                        newPropertyValue = 0;
                                                    }
                                                }
                                            }
                                            else if (type2.IsEnum)
                                            { // get first enum and compare/check against it!
                                                // For enums the value 0 is the empty value when the
                                                // enum defines it; enums without a defined 0 skip
                                                // the check, so any change stays an update and null
                                                // is kept.
                                                if (Enum.IsDefined(type2, Enum.ToObject(type2, (short)0)))
                                                {
                                                    Object firstEnumValue = Enum.ToObject(type2, (short)0);
                                                    if ((oldPropertyValue == null) || Object.Equals(oldPropertyValue, firstEnumValue))
                                                    {
                                                        if ((newPropertyValue == null) || Object.Equals(newPropertyValue, firstEnumValue))
                                                        { // empty is to be considered equal to NULL
                                                            isUpdated = false;
                                                        }
                                                    }

                                                    if (isUpdated)
                                                    { // exchange critical NULL
                                                        if (newPropertyValue == null)
                                                        {
                                                            newPropertyValue = firstEnumValue;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else if (typeof(ObjectWithoutGuidBase).IsAssignableFrom(property.PropertyType))
                                        {
                                            // Nested objects count as empty when null or IsEmpty;
                                            // clearing one writes a blank instance of the declared
                                            // property type, which needs a public parameterless
                                            // constructor.
                                            if (((oldPropertyValue == null) || ((ObjectWithoutGuidBase)oldPropertyValue).IsEmpty) &&
                                                ((newPropertyValue == null) || ((ObjectWithoutGuidBase)newPropertyValue).IsEmpty))
                                            { // empty is to be considered equal to NULL
                                                isUpdated = false;
                                            }

                                            if (isUpdated)
                                            { // exchange critical NULL
                                                if (newPropertyValue == null)
                                                {
                                                    newPropertyValue = property.PropertyType.GetConstructor(new Type[] { }).Invoke(new object[] { });
                                                    // A cleared reference to an ObjectBase carries
                                                    // Guid.Empty, distinct from any related object's
                                                    // Guid.
                                                    if (typeof(ObjectBase).IsAssignableFrom(property.PropertyType))
                                                    {
                                                        ((ObjectBase)newPropertyValue).Guid = Guid.Empty;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                if (isUpdated)
                                {
                                    // The same Guid-only reduction as in new mode, applied after
                                    // the empty-value swap, so a cleared association becomes a
                                    // blank instance with Guid.Empty.
                                    if (association && (newPropertyValue != null) && typeof(ObjectBase).IsAssignableFrom(property.PropertyType))
                                    { // reduce to Guid only
                                        ObjectBase newAssociation = (ObjectBase)newPropertyValue.GetType().GetConstructor(new Type[] { }).Invoke(new object[] { });
                                        newAssociation.Guid = ((ObjectBase)newPropertyValue).Guid;
                                        newPropertyValue = newAssociation;
                                    }

                                    // An empty string here means cleared text; it is written as
                                    // "\0" so the delta holds a non-empty marker instead of "". In
                                    // new mode empty strings became null instead, so the marker
                                    // only appears for edits.
                                    if ((newPropertyValue is String) && (((String)newPropertyValue) == ""))
                                    {
                                        newPropertyValue = "\0";
                                    }

                                    property.SetValue(resultObject, newPropertyValue);
                                    // Any single updated property makes the whole object
                                    // different, even if every other property matched.
                                    isDifferent = true;
                                }
                            } // isUpdate
                        } // not collection
                    }
                }
            }

            // The Guid is copied only when something differs; an unchanged result keeps whatever
            // Guid the constructor set.
            if (isDifferent && (newObject is ObjectBase))
            { // set same Guid as incoming object
                ((ObjectBase)resultObject).Guid = ((ObjectBase)newObject).Guid;
            }

            // Never null on return, since the delta is always constructed; callers must use
            // isDifferent to know whether it carries changes.
            return (resultObject);
        }
        // =======================================================================================
    } // class EditGroupedList
    // ---------------------------------------------------------------------------------------
} // namespace ZENREREX.Mobile.Lists
// ---------------------------------------------------------------------------------------

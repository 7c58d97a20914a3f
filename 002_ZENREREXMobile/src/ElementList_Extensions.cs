/*
 * Finds the container that holds a given element list by reflection. It builds
 * ElementListContainer<T> for the list's runtime type, reads its static GetContainers list and
 * returns the first entry whose ElementList is this list. If none matches, it repeats the search
 * for each base type in turn and returns null when nothing is found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Containers;

namespace ZENREREX.Mobile
{
    public static class ElementList_Extensions
    {
        #region Methods

        public static IElementListContainer GetContainer(this ElementList elementList)
        {
            var elementListType = elementList.GetType();

            IElementListContainer container = DoGetContainer(elementList, elementListType);

            if (container != null)
                return container;

            // The walk stops once the next base type is ElementList, so
            // ElementListContainer<ElementList> itself is never searched.
            while (!elementListType.BaseType.Equals(typeof(ElementList)))
            {
                elementListType = elementListType.BaseType;

                container = DoGetContainer(elementList, elementListType);

                if (container != null)
                    return container;
                
            }
            return null;
        }

        static IElementListContainer DoGetContainer(ElementList elementList, Type elementListType)
        {
            var type = typeof(ElementListContainer<>).MakeGenericType(elementListType);

            // FlattenHierarchy lets this find a public static GetContainers declared on a base
            // class of the constructed type.
            var methodInfo = type.GetMethod(nameof(ElementListContainer<ElementList>.GetContainers), BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);

            var containers = (IList)methodInfo.Invoke(null, null);

            foreach (IElementListContainer container in containers)
                if (container.ElementList == elementList)
                    return container;
            
            return null;
        }

        #endregion
    }
}

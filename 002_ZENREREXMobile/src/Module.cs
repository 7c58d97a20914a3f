/*
 * Groups a title, an image and a container type, all fixed at construction, with two container
 * stacks that start empty. The stacks are returned directly rather than as copies, so callers push
 * and pop on them; the type is only stored here and never instantiated.
 */
using System;

using ZENREREX.Mobile.Containers;
using Stack = System.Collections.Generic.Stack<ZENREREX.Mobile.Containers.Container>;
using ZENREREX.Core.UI;

namespace ZENREREX.Mobile
{
    public class Module
    {
        string title;
        Image image;
        Type containerType;
        /// <summary>
        /// Primary navigation stack of this module.
        /// </summary>
        Stack stack = new Stack();
        /// <summary>
        /// Separate stack for detail containers, kept apart from the primary stack.
        /// </summary>
        Stack detailStack = new Stack();

        public Module(string title, Image image, Type containerType)
        {
            this.title = title;
            this.image = image;
            this.containerType = containerType;
        }

        public string Title
        {
            get
            {
                return title;
            }
        }

        public Image Image
        {
            get
            {
                return image;
            }
        }

        public Type ContainerType
        {
            get
            {
                return containerType;
            }
        }

        public Stack Stack
        {
            get
            {
                return stack;
            }
        }

        public Stack DetailStack
        {
            get
            {
                return detailStack;
            }
        }
    }
}

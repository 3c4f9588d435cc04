/*
 * Helpers that run actions on the UI dispatcher and attach or detach elements across the container
 * kinds Panel, UserControl, ContentControl and Border. The dispatcher is captured once when the
 * type initialises. The add overloads attach an element that has no parent, or with force first
 * detach it through RemoveElementFromParent. ShowInParentControl and HideInParentControl pair
 * attaching with making visible, and collapsing with detaching.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SMSBackup.Core
{
    public static class UIUtils
    {
        /// <summary>
        /// Read from Deployment.Current at first use of the type, so UIUtils must first be touched
        /// where the deployment is available.
        /// </summary>
        static readonly System.Windows.Threading.Dispatcher Dispatcher;
        
        static UIUtils()
        {
            Dispatcher = Deployment.Current.Dispatcher;
        }

        public static void Invoke(Action action)
        {
            // On the UI thread the action finishes before Invoke returns; from any other thread it
            // is only queued, so callers cannot count on it having run.
            if (Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.BeginInvoke(action);
            }
        }

        public static void AddElementToParent(UserControl parent, FrameworkElement element, bool force)
        {
            if (parent == null || element == null)
            {
                return;
            }
            // Any exception while attaching is swallowed, so a failed attach leaves the element
            // where it was with no signal to the caller.
            try
            {
                // An element can have only one parent, so one that already has a parent is left
                // alone unless force is set. An element already under this same parent is never
                // re-added, even with force.
                if (element.Parent == null)
                {
                    parent.Content = element;
                }
                else if (force && element.Parent != parent)
                {
                    RemoveElementFromParent(element);
                    parent.Content = element;
                }
            }
            catch (Exception)
            {
            }
        }

        public static void AddElementToParent(Panel parent, FrameworkElement element, bool force)
        {
            if (parent == null || element == null)
            {
                return;
            }
            try
            {
                if (element.Parent == null)
                {
                    parent.Children.Add(element);
                }
                else if (force && element.Parent != parent)
                {
                    RemoveElementFromParent(element);
                    parent.Children.Add(element);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void AddElementToParent(ContentControl parent, FrameworkElement element, bool force)
        {
            if (parent == null || element == null)
            {
                return;
            }
            try
            {
                if (element.Parent == null)
                {
                    parent.Content = element;
                }
                else if (force && element.Parent != parent)
                {
                    RemoveElementFromParent(element);
                    parent.Content = element;
                }
            }
            catch (Exception)
            {
            }
        }

        public static void RemoveElementFromParent(FrameworkElement element)
        {
            if (element == null)
            {
                return;
            }
            DependencyObject parent = element.Parent;
            if (parent == null)
            {
                return;
            }
            // UserControl gets its own branch and sets its own Content. A parent of any type not
            // listed here is left untouched, and the element stays attached.
            if (parent is Panel)
            {
                (parent as Panel).Children.Remove(element);
            }
            else if (parent is UserControl)
            {
                (parent as UserControl).Content = null;
            }
            else if (parent is Border)
            {
                (parent as Border).Child = null;
            }
            else if (parent is ContentControl)
            {
                (parent as ContentControl).Content = null;
            }
        }

        public static void ShowInParentControl(FrameworkElement element, FrameworkElement parent, bool animated)
        {
            // The overload is picked by the parent's runtime type with force off, so an element
            // already placed elsewhere stays there but is still made visible. A parent of any
            // other type gets nothing attached.
            if (parent is UserControl)
            {
                AddElementToParent(parent as UserControl, element, false);
            }
            else if (parent is Panel)
            {
                AddElementToParent(parent as Panel, element, false);
            }
            else if (parent is ContentControl)
            {
                AddElementToParent(parent as ContentControl, element, false);
            }
            element.Visibility = Visibility.Visible;
        }

        public static void HideInParentControl(FrameworkElement element, bool animated)
        {
            if (element == null)
            {
                return;
            }
            // Collapsing first hides the element even when its parent type is one that
            // RemoveElementFromParent does not detach from.
            element.Visibility = Visibility.Collapsed;
            RemoveElementFromParent(element);
        }

    }

}

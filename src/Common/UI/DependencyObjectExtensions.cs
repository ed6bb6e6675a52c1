/*
 * Extension methods that walk the WPF visual tree with VisualTreeHelper. Two of them search
 * downward, depth-first, for descendants whose runtime type is exactly T, and the third climbs
 * upward to the first ancestor of exactly type T. A subclass of T never counts as a match in any
 * of them.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Keysight.BenchVue.Common.UI
{

    public static class DependencyObjectExtensions
    {
        public static IEnumerable<T> GetChildObjects<T>(this DependencyObject obj)
        {
            var childObjects = new List<T>();

            for (int count = 0; count < VisualTreeHelper.GetChildrenCount(obj); count++)
            {
                var domObj = VisualTreeHelper.GetChild(obj, count);
                // Comparing full names matches only the exact type T. A child of a derived type is
                // skipped, but its own children are still searched by the recursive call below.
                if (domObj.GetType().FullName == typeof(T).FullName)
                {
                    childObjects.Add((T)(object)domObj);
                }

                //recursive
                childObjects.AddRange(domObj.GetChildObjects<T>());
            }

            return childObjects;
        }

        public static T GetChildObject<T>(this DependencyObject obj, string name) where T : DependencyObject
        {
            for (int cnt = 0; cnt < VisualTreeHelper.GetChildrenCount(obj); cnt++)
            {
                var domObj = VisualTreeHelper.GetChild(obj, cnt);
                if (domObj.GetType().FullName == typeof(T).FullName)
                {
                    // A null or empty name accepts the first type match in depth-first order, so a
                    // match deep under an early child wins over a later sibling.
                    if (string.IsNullOrEmpty(name) || ((FrameworkElement)domObj).Name == name)
                    {
                        return (T)domObj;
                    }
                }

                // The whole subtree of child cnt is searched before child cnt+1 is examined.
                var childReturn = domObj.GetChildObject<T>(name);
                if (childReturn != null)
                {
                    return childReturn;
                }
            }

            return null;
        }

        public static T GetParent<T>(this DependencyObject obj) where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(obj);
            while (parent != null)
            {
                // Exact type equality, so an ancestor of a type derived from T is passed over.
                if (parent.GetType() == typeof(T))
                {
                    return (T)parent;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }
    }
}

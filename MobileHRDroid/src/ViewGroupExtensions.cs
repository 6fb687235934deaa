using Android.Views;
using System.Collections.Generic;
using View = Android.Views.View;

namespace MobileHR.Droid
{
    internal static class ViewGroupExtensions
    {
        /// <summary>
        /// Walks depth first and yields matching children, including nested ViewGroups that match T
        /// themselves. Nesting is limited only by the stack.
        /// </summary>
        internal static IEnumerable<T> GetChildrenOfType<T>(this ViewGroup self) where T : View
        {
            for (int i = 0; i < self.ChildCount; i++)
            {
                View child = self.GetChildAt(i);

                var type = child as T;
                if (type != null) yield return type;

                if (child is ViewGroup)
                {
                    foreach (var item in GetChildrenOfType<T>(child as ViewGroup))
                        yield return item;
                }
            }
            yield break;
        }
    }
}

/*
 * Walks a view group depth first and lazily yields every descendant view of type T, in child
 * order. Each match comes before its own descendants, and the group itself is never included.
 */
using Android.Views;
using System.Collections.Generic;
using View = Android.Views.View;

namespace MobileHR.Droid
{
    internal static class ViewGroupExtensions
    {
        internal static IEnumerable<T> GetChildrenOfType<T>(this ViewGroup self) where T : View
        {
            for (int i = 0; i < self.ChildCount; i++)
            {
                View child = self.GetChildAt(i);

                var match = child as T;
                if (match != null) yield return match;

                if (child is ViewGroup group)
                {
                    foreach (var item in GetChildrenOfType<T>(group))
                        yield return item;
                }
            }
            yield break;
        }
    }
}

/*
 * Extension methods that fill an ObservableCollection one item at a time, either appending or
 * replacing its contents.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Selmetra.TORRAFEN.UserInterface
{
    public static class ObservableCollectionExtension
    {
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            // Each Add raises its own change notification, so adding n items gives n
            // notifications.
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        public static void SetRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            // Clearing first means the collection ends up holding only the given items, or stays
            // empty if there are none.
            collection.Clear();
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }

}

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Valmebex.Collections
{
    /// <summary>
    /// Provides helper methods for collections.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Handles the CollectionChanged event of a collection.
        /// </summary>
        /// <typeparam name="T">The type of item in the collection.</typeparam>
        /// <param name="destination">The collection.</param>
        /// <param name="e">Event arguments for the CollectionChanged event of destination.</param>
        public static void HandleCollectionChanged<T>( this IList<T> destination, NotifyCollectionChangedEventArgs e )
        {
            var newItems = e.NewItems != null ? e.NewItems.Cast<T>().ToArray() : new T[] { };
            var oldItems = e.OldItems != null ? e.OldItems.Cast<T>().ToArray() : new T[] { };

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < newItems.Count(); i++)
                    {
                        destination.Insert(e.NewStartingIndex + i, newItems[i]);
                    }
                    break;

                case NotifyCollectionChangedAction.Move:
                    for (int i = 0; i < newItems.Length; i++)
                    {
                        destination.Move(e.OldStartingIndex, e.NewStartingIndex);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < oldItems.Count(); i++)
                    {
                        destination.RemoveAt(e.OldStartingIndex);
                    }
                    break;

                case NotifyCollectionChangedAction.Replace:
                    if( newItems.Length == oldItems.Length )
                    {
                        for( int i=0; i<newItems.Length; i++ )
                        {
                            destination.Insert(e.OldStartingIndex + i, newItems[i]);
                            destination.RemoveAt(e.OldStartingIndex + i + 1);
                        }
                    }
                    break;
                
                case NotifyCollectionChangedAction.Reset:
                    destination.Clear();
                    foreach (T t in newItems)
                    {
                        destination.Add(t);
                    }
                    break;
            }
        }

        /// <summary>
        /// Moves the item at a particular index to a different index in a list.
        /// </summary>
        /// <typeparam name="T">The type of item in the list.</typeparam>
        /// <param name="list">The list to use.</param>
        /// <param name="startIndex">The index of the item to be moved.</param>
        /// <param name="destinationIndex">The index to move the item to.</param>
        public static void Move<T>( this IList<T> list, int startIndex, int destinationIndex )
        {
            if ( startIndex < destinationIndex )
            {
                list.Insert( destinationIndex + 1, list[startIndex] );
                list.RemoveAt( startIndex );
            }
            else if ( startIndex > destinationIndex )
            {
                T t = list[startIndex];
                list.RemoveAt( startIndex );
                list.Insert( destinationIndex, t );
            }
        }
    }
}

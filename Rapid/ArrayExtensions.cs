/*
 * Growth helpers: a copy into a new array of a chosen size, a doubling copy built on it, and
 * padding a list up to a count.
 */
using System.Collections.Generic;

namespace Rapid
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Copies only the first min(elementsToCopy, newCapacity) items, so shrinking truncates and
        /// any remaining slots hold default(T).
        /// </summary>
        public static T[] GetResizedCopy<T>( this T[] array, int elementsToCopy, int newCapacity ) {
            T[] newArray = new T[newCapacity];
            int minLen = Mathr.Min( elementsToCopy, newCapacity );
            for ( int i = 0; i < minLen; ++i ) {
                newArray[i] = array[i];
            }
            return newArray;
        }

        public static T[] GetExpandedCopy<T>( this T[] array, int elementsToCopy ) {
            return array.GetResizedCopy( elementsToCopy, array.Length << 1);
        }


        /// <summary>
        /// Appends defaultValue until Count reaches capacity; a list already that long is left as
        /// it is.
        /// </summary>
        public static void ExpandCapacity<T>(this IList<T> list, int capacity, T defaultValue = default(T)) {
            for ( int i = list.Count; i < capacity; ++i ) {
                list.Add( defaultValue );
            }
        }
    }
}

/*
 * Typed wrapper over System.Enum.Parse; unknown names throw an ArgumentException.
 */
using System;

namespace Rapid {
    public static class Enum<T> {
        public static T Parse(string value) {
            return (T)System.Enum.Parse(typeof(T), value);
        }
    }
}

/*
 * A generic range over any IComparable type.
 */
using System;

namespace CalraRio.Core.Capture.Model
{
    public struct Range<T> where T : IComparable
    {
        public T Lower { get; set; }

        public T Upper { get; set; }

        public Range(T lower, T upper)
        {
            Lower = lower;
            Upper = upper;
        }

        public bool Contains(T t)
        {
            // Both bounds count as inside: Range(1, 5) contains both 1 and 5. If Lower is greater
            // than Upper, no value is contained.
            return Lower.CompareTo(t) <= 0 && t.CompareTo(Upper) <= 0;
        }
    }
}

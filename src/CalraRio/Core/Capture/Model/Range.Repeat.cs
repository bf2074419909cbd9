using System;

namespace CalraRio.Core.Capture.Model
{
    /// <summary>
    /// A lower and upper bounded number range.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public struct Range<T> where T : IComparable
    {
        public Range(T lower, T upper)
        {
            Lower = lower;
            Upper = upper;
        }

        public T Lower { get; set; }

        public T Upper { get; set; }

        public bool Contains(T t)
        {
            // Both bounds inclusive; if Lower is greater than Upper nothing is contained.
            return Lower.CompareTo(t) <= 0 && t.CompareTo(Upper) <= 0;
        }
    }
}

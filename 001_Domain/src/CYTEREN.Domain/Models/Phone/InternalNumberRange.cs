/*
 * Internal, immutable description of a block of internal numbers: an optional prefix, numeric
 * start and end values, the digit count after the prefix, and whether the block is federated or
 * local.
 */
namespace CYTEREN.Domain.Models.Phone
{
    internal class InternalNumberRange
    {
        internal InternalNumberRange(string prefix, int rangeStart, int rangeEnd, int digitsWithoutPrefix, bool isFederation)
        {
            Prefix = prefix;
            // A null prefix and an empty prefix both count as no prefix, so HasPrefix is false in
            // either case.
            HasPrefix = !string.IsNullOrEmpty(prefix);
            RangeStart = rangeStart;
            RangeEnd = rangeEnd;
            DigitsWithoutPrefix = digitsWithoutPrefix;
            IsFederation = isFederation;
        }

        internal InternalNumberRange(int rangeStart, int rangeEnd, int digitsWithoutPrefix, bool isFederation)
        {
            // This constructor never leaves Prefix null; it stores an empty string instead.
            Prefix = string.Empty;
            HasPrefix = false;
            RangeStart = rangeStart;
            RangeEnd = rangeEnd;
            DigitsWithoutPrefix = digitsWithoutPrefix;
            IsFederation = isFederation;
        }


        private bool IsFederation { get; }

        /// <summary>
        /// The federation flag itself is private, so IsLocal is the only way to read it from
        /// outside.
        /// </summary>
        internal bool IsLocal => !IsFederation;

        private bool HasPrefix { get; }

        internal int RangeStart { get; }

        internal int RangeEnd { get; }

        internal int DigitsWithoutPrefix { get; }

        internal string Prefix { get; }

    }
}

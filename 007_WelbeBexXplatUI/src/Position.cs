/*
 * Identifies an item in a sectioned list by section and row, with a flag for section headers and
 * an adapter index. Positions made by the constructor carry a private marker that
 * default(Position) lacks. Equals, CompareTo and Max use that marker to treat the default value as
 * "no position". The relational operators compare only section and row.
 */
using System;

namespace WelbeBex.Xplat.UI
{
    public struct Position : IEquatable<Position>, IComparable<Position>
    {
        public int AdapterPosition { get; internal set; }

        public int Section { get; set; }
        public int Row { get; set; }
        public bool IsSectionHeader { get; set; }
        /// <summary>
        /// default(Position) has Section and Row of 0 but no marker, so it is invalid even though
        /// its numbers look usable.
        /// </summary>
        public bool IsValid => Row != -1 && Section != -1 && _defaultPreventer != null;

        /// <summary>
        /// The constructor sets this to 1, and default(Position) leaves it null; this is what
        /// separates default from new Position(0, 0) in Equals.
        /// </summary>
        private int? _defaultPreventer { get; set; }

        public Position(int section = -1, int row = -1, bool isSectionHeader = false)
        {
            Section = section;
            Row = row;
            IsSectionHeader = isSectionHeader;
            // Starts at -1; only internal code can set it.
            AdapterPosition = -1;
            _defaultPreventer = 1;
        }

        public int CompareTo(Position other)
        {
            bool thisIsDefault = Equals(default(Position));
            bool otherIsDefault = other.Equals(default(Position));
            // Here default(Position) sorts after every other value, because true.CompareTo(false)
            // is 1.
            if (thisIsDefault || otherIsDefault)
                return thisIsDefault.CompareTo(otherIsDefault);

            if (Section < other.Section || (Section == other.Section && Row < other.Row))
                return -1;
            if (Section != other.Section || Row != other.Row)
                return 1;
            // At the same section and row, the header sorts before the non-header.
            if (IsSectionHeader != other.IsSectionHeader)
                return IsSectionHeader ? -1 : 1;
            if (AdapterPosition != other.AdapterPosition)
                return AdapterPosition.CompareTo(other.AdapterPosition);
            return Nullable.Compare(_defaultPreventer, other._defaultPreventer);
        }

        public static Position Max(Position first, Position second)
        {
            // Default inputs are skipped, so Max(default, p) and Max(p, default) both return p.
            if (first.Equals(default(Position)))
                return second;

            if (second.Equals(default(Position)))
                return first;

            // The > operator compares only Section and Row, so a tie returns second.
            if (first > second)
                return first;
            else
                return second;
        }

        public static bool operator ==(Position pos,Position other) => pos.Equals(other);
        public static bool operator !=(Position pos, Position other) => !(pos == other);

        /// <summary>
        /// Unlike CompareTo and Equals, this ignores IsSectionHeader and AdapterPosition. Two
        /// positions differing only in those fields are neither &lt; nor &gt;, and &lt;= is then
        /// false.
        /// </summary>
        public static bool operator <(Position pos,Position other)
        {
            return pos.Section < other.Section || (pos.Section == other.Section && pos.Row < other.Row);
        }

        public static bool operator >(Position pos, Position other)
        {
            return pos.Section > other.Section || (pos.Section == other.Section && pos.Row > other.Row);
        }

        public static bool operator >=(Position pos, Position other)
        {
            return pos.Equals(other) || pos > other;
        }

        public static bool operator <=(Position pos, Position other)
        {
            return pos.Equals(other) || pos < other;
        }

        public bool Equals(Position other)
        {
            return IsSectionHeader == other.IsSectionHeader
                && Section == other.Section
                && Row == other.Row
                && AdapterPosition == other.AdapterPosition
                && _defaultPreventer == other._defaultPreventer;
        }

        public override bool Equals(object obj)
        {
            if (obj is Position other)
                return Equals(other);

            return false;
        }

        /// <summary>
        /// Matches on section, row and header flag only, ignoring AdapterPosition and the marker.
        /// </summary>
        internal bool AndroidEqualityCheck(Position other)
        {
            return Section == other.Section
                && Row == other.Row
                && IsSectionHeader == other.IsSectionHeader;
        }

        /// <summary>
        /// Leaves out the header flag and the marker, which is still consistent because equal
        /// values always hash alike.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(Row, Section, AdapterPosition);

        public override string ToString()
        {
            // Section 2, Row 5 and AdapterPosition 7 give "{2,5} (7)".
            return $"{{{Section},{Row}}} ({AdapterPosition})";
        }

        public void Deconstruct(out int section, out int row)
        {
            section = Section;
            row = Row;
        }
    }
}

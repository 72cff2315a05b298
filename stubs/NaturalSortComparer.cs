// Stand-in for the RalnoNia library's NaturalSortComparer<T>: hands the comparison on to the
// NaturalSort.Extension package.
using System;
using System.Collections.Generic;
using NaturalSort.Extension;

namespace RalnoNia
{
    /// <summary>
    /// Orders values by their text: runs of digits compare by their value and the rest of the
    /// text without regard to case, so img2 comes before img10.
    /// </summary>
    public class NaturalSortComparer<T> : IComparer<T>
    {
        private readonly IComparer<string> _comparer = StringComparison.OrdinalIgnoreCase.WithNaturalSort();

        public int Compare(T x, T y)
        {
            return _comparer.Compare(Convert.ToString(x), Convert.ToString(y));
        }
    }
}

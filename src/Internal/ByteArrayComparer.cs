/*
 * Compares byte arrays by content so they can serve as dictionary keys, with a hash mixed from the
 * length and every byte.
 */
#region Using Directives

using System;
using System.Collections.Generic;

#endregion

namespace SimpleGif.Internal
{
    sealed class ByteArrayComparer : IEqualityComparer<Byte[]>
    {
        #region Methods

        public Boolean Equals(Byte[] first, Byte[] second)
        {
            if (first.Length != second.Length)
                return false;
            for (var i = 0; i < first.Length; i++)
                if (first[i] != second[i]) return false;
            return true;
        }

        public Int32 GetHashCode(Byte[] bytes)
        {
            var hash = bytes.Length;
            for (var i = 0; i < bytes.Length; i++)
                hash = (hash*314159) + bytes[i];
            return hash;
        }

        #endregion
    }
}

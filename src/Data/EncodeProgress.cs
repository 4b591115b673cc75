/*
 * Carries the state of an encode: a completion flag, progress against ProgressMax, the resulting
 * bytes and any exception raised.
 */
#region Using Directives

using System;

#endregion

namespace SimpleGif.Data
{
    public class EncodeProgress
    {
        #region Fields

        public bool Completed;
        public int Progress;
        public int ProgressMax;
        public byte[] Result;
        public Exception Exception;

        #endregion
    }
}

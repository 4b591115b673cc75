/*
 * Carries the state of a decode: a completion flag, frame and progress counts, the decoded Gif and
 * any exception raised.
 */
#region Using Directives

using System;

#endregion

namespace SimpleGif.Data
{
    public class DecodeProgress
    {
        #region Fields

        public bool Completed;
        public int FrameCount;
        public int Progress;

        public Gif Gif;
        public Exception Exception;

        #endregion
    }
}

#region Using Directives

using System;

#endregion

namespace SimpleGif.Data
{
    /// <summary>
    /// One image on the whole logical screen. Pixels run row by row from the top-left (index
    /// x + y * Width), and Delay is in hundredths of a second.
    /// </summary>
    public class GifFrame
    {
        #region Fields

        public Color32[] Pixels;
        public UInt16 Delay;

        #endregion
    }
}

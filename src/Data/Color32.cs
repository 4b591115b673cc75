/*
 * Holds an RGBA colour whose equality treats every fully transparent value as one colour, so any
 * two colours with alpha 0 compare equal and hash to 0.
 */
#region Using Directives

using System;

#endregion

namespace SimpleGif.Data
{
    public struct Color32 : IEquatable<Color32>
    {
        public readonly byte r;
        public readonly byte g;
        public readonly byte b;
        public readonly byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
        public bool Equals(Color32 other)
        {
            // Two colours match if both have alpha 0, or if their RGB values agree and both alphas
            // are non-zero; alpha 1 and alpha 255 with the same RGB are therefore equal.
            return (a == 0 && other.a == 0) || (r == other.r && g == other.g && b == other.b && a > 0 && other.a > 0);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (GetType() != obj.GetType()) return false;
            return Equals((Color32)obj);
        }

        public override int GetHashCode()
        {
            // Visible colours add 1 so none collides with the transparent hash 0; e.g. r=0, g=0,
            // b=0, a=255 hashes to 1.
            return a == 0 ? 0 : (r | (g << 8) | (b << 16)) + 1;
        }
    }
}

// Stand-in for the hidden-strings class p.t, whose real text is not part of this source. Each
// accessor returns its own name; there is no message text and no decoder here.

#region Using Directives

using System;

#endregion

namespace p
{
    internal static class t
    {
        public static String H() { return "H"; }

        public static String h() { return "h"; }

        public static String e() { return "e"; }

        public static String F() { return "F"; }

        public static String g() { return "g"; }
    }
}

/*
 * Parses an application extension from a byte array, advancing the caller's index past it, and
 * supplies a fixed byte sequence for writing one. The parsing constructor checks the introducer
 * and label, reads a size byte, an 8-byte identifier, a 3-byte code and the sub-block data, then
 * requires a terminator.
 */
#region Using Directives

using System;

#endregion

namespace SimpleGif.Internal
{
    internal class ApplicationExtension : Block
    {
        public Byte BlockSize;
        public Byte[] ApplicationIdentifier;
        public Byte[] AuthenticationCode;
        public Byte[] ApplicationData;

        public ApplicationExtension(Byte[] bytes, ref Int32 index)
        {
            if (bytes[index++] != ExtensionIntroducer)
                throw new Exception(p.t.H() + ExtensionIntroducer);
            if (bytes[index++] != ApplicationLabel)
                throw new Exception(p.t.H() + ApplicationLabel);
            BlockSize = bytes[index++];
            ApplicationIdentifier = BitUtils.ReadBytes(bytes, 8, ref index);
            AuthenticationCode = BitUtils.ReadBytes(bytes, 3, ref index);
            // ReadSubBlocks stops on a zero length byte without consuming it, and that byte is the
            // terminator checked next.
            ApplicationData = ReadSubBlocks(bytes, ref index);
            if (bytes[index++] != BlockTerminator)
                throw new Exception(p.t.H() + BlockTerminator);
        }

        public ApplicationExtension()
        {
        }

        /// <summary>
        /// Returns the same bytes every time, regardless of any field values.
        /// </summary>
        public Byte[] GetBytes()
        {
            return new Byte[] {0x21, 0xFF, 0x0B, 0x4E, 0x45, 0x54, 0x53, 0x43, 0x41, 0x50, 0x45, 0x32, 0x2E, 0x30, 0x03, 0x01, 0x00, 0x00, 0x00};
        }
    }
}

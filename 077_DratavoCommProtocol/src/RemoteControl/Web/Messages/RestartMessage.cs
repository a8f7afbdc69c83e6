/*
 * Carries the PC_RESTART request: a flags word, a monitor index, and optional extension fields for
 * full screen, scale and JPEG quality. Color depth travels as one of four bits in Flags;
 * deserializing maps a set bit to Bpp, and serializing rebuilds those bits from Bpp. Reading
 * tolerates short payloads and fills each of the three sections only while at least four bytes
 * remain. Writing always emits flags, monitor and extension flags, then adds scale and quality
 * only when their extension bits are set.
 */
using System;

namespace Dratavo.Comm.Protocol.RemoteControl.Web.Messages
{
    internal sealed class RestartMessage : PocketCommMsg
    {
        /// <summary>
        /// Bits per pixel; Default and 32Bpp have no bit in Flags, so both serialize identically.
        /// </summary>
        public enum ColorQuality
        {
            ColorQualityDefault = 0,
            ColorQuality2Bpp    = 2,
            ColorQuality4Bpp    = 4,
            ColorQuality8Bpp    = 8,
            ColorQuality16Bpp   = 16,
            ColorQuality32Bpp   = 32
        }

        /// <summary>
        /// Bit positions of the color depth inside Flags; SerializePayload writes at most one of
        /// them.
        /// </summary>
        [Flags]
        private enum ColorQualityFlags
        {
            Flag2Bpp  = 0x0100,
            Flag4Bpp  = 0x0200,
            Flag8Bpp  = 0x0400,
            Flag16Bpp = 0x0800
        }

        /// <summary>
        /// Bits of the extension flags word that follows Monitor, not of Flags.
        /// </summary>
        private const int FlagFullScreen   = 0x01;
        private const int FlagScale        = 0x04;
        private const int FlagJpegQuality  = 0x08;

        public RestartMessage() : base(MessageType.PC_RESTART)
        {
        }

        public int Flags { get; set; }

        public int Monitor { get; set; }

        public int Scale { get; set; }

        public int JpegQuality { get; set; }

        public ColorQuality Bpp { get; set; }

        public bool FullScreen { get; set; }

        /// <summary>
        /// Sections are read in wire order; a payload of only 4 bytes sets Flags and leaves
        /// Monitor, Scale and quality at their current values.
        /// </summary>
        protected override void DeserializePayload()
        {
            using (DratavoStreamReader reader = GetPayloadReader())
            {
                ReadFlagsAndQuality(reader);
                ReadMonitor(reader);
                ReadExtensions(reader);
            }
        }

        private void ReadExtensions(DratavoStreamReader reader)
        {
            // Scale and quality follow extFlags in that order, each present only when its bit is
            // set.
            if (reader.BaseStream.Length - reader.BaseStream.Position >= 4)
            {
                int extFlags = reader.ReadInt32(); // Extension flags

                FullScreen = (extFlags & FlagFullScreen) != 0;

                if ((extFlags & FlagScale) != 0)
                {
                    Scale = reader.ReadInt32();
                }

                if ((extFlags & FlagJpegQuality) != 0)
                {
                    JpegQuality = reader.ReadInt32();

                    // A zero quality value stands for the maximum quality
                    if (JpegQuality == 0)
                    {
                        JpegQuality = 100;
                    }
                }
            }
        }

        private void ReadMonitor(DratavoStreamReader reader)
        {
            if (reader.BaseStream.Length - reader.BaseStream.Position >= 4)
            {
                Monitor = reader.ReadInt32();
            }
        }

        private void ReadFlagsAndQuality(DratavoStreamReader reader)
        {
            if (reader.BaseStream.Length - reader.BaseStream.Position >= 4)
            {
                Flags = reader.ReadInt32();

                // Bpp is only touched when a color bit is present; with none set it keeps its
                // current value rather than becoming 32Bpp.
                if (IsColorQualityFlagSet(Flags))
                {
                    Bpp = GetColorQuality(Flags);
                }
            }
        }

        protected override void SerializePayload()
        {
            using (DratavoStreamWriter writer = GetPayloadWriter())
            {
                // Runs first so that Flags carries exactly the bit matching Bpp, whatever bits a
                // caller or an earlier deserialization left there; it changes the Flags property
                // itself.
                RemoveColorQualityFlags();

                writer.Write(Flags);
                writer.Write(Monitor);

                // Each extension is flagged only when it is non-zero or true, so Scale 0 and
                // JpegQuality 0 are never sent.
                var extFlags = 0;

                if (Scale != 0)
                {
                    extFlags |= FlagScale;
                }

                if (JpegQuality != 0)
                {
                    extFlags |= FlagJpegQuality;
                }

                if (FullScreen)
                {
                    extFlags |= FlagFullScreen;
                }

                writer.Write(extFlags);

                if ((extFlags & FlagScale) != 0)
                {
                    writer.Write(Scale);
                }

                if ((extFlags & FlagJpegQuality) != 0)
                {
                    // Values above 90 go out as 0, which the reader turns into 100, so a sent 95
                    // reads back as 100.
                    writer.Write(JpegQuality > 90 ? 0 : JpegQuality);
                }
            }
        }

        private void RemoveColorQualityFlags()
        {
            // Remove color quality flags (2Bpp,4Bpp,8Bpp,16Bpp) and set the one matching Bpp
            Flags &= ~(0x00000100 | 0x00000200 | 0x00000400 | 0x00000800);

            switch (Bpp)
            {
                case ColorQuality.ColorQuality2Bpp:
                    Flags |= 0x00000100;
                    break;
                case ColorQuality.ColorQuality4Bpp:
                    Flags |= 0x00000200;
                    break;
                case ColorQuality.ColorQuality8Bpp:
                    Flags |= 0x00000400;
                    break;
                case ColorQuality.ColorQuality16Bpp:
                    Flags |= 0x00000800;
                    break;
                default:
                    // 32Bpp is the default so no color quality flag needed
                    break;
            }
        }

        /// <summary>
        /// Picks the lowest depth whose bit is set, so flags 0x0600 yield 4Bpp; 32Bpp is returned
        /// when none match.
        /// </summary>
        private static ColorQuality GetColorQuality(int flags)
        {
            ColorQuality bpp = ColorQuality.ColorQuality32Bpp;

            if (IsColorQualityFlagSet(flags, ColorQualityFlags.Flag2Bpp))
            {
                bpp = ColorQuality.ColorQuality2Bpp;
            }
            else if (IsColorQualityFlagSet(flags, ColorQualityFlags.Flag4Bpp))
            {
                bpp = ColorQuality.ColorQuality4Bpp;
            }
            else if (IsColorQualityFlagSet(flags, ColorQualityFlags.Flag8Bpp))
            {
                bpp = ColorQuality.ColorQuality8Bpp;
            }
            else if (IsColorQualityFlagSet(flags, ColorQualityFlags.Flag16Bpp))
            {
                bpp = ColorQuality.ColorQuality16Bpp;
            }

            return bpp;
        }

        private static bool IsColorQualityFlagSet(int flags, ColorQualityFlags flag)
        {
            return (flags & (int)flag) != 0;
        }

        /// <summary>
        /// True when any of the four color depth bits is set.
        /// </summary>
        private static bool IsColorQualityFlagSet(int flags)
        {
            return (flags & (int)(ColorQualityFlags.Flag2Bpp|ColorQualityFlags.Flag4Bpp|
                                  ColorQualityFlags.Flag8Bpp|ColorQualityFlags.Flag16Bpp)) != 0;
        }
    }
}

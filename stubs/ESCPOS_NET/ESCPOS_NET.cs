// Stand-in for the ESCPOS_NET package (not served here): the members 004's printers call, producing ESC/POS bytes.
using System;
using System.Linq;
using System.Text;

namespace ESCPOS_NET.Emitters
{
    /// <summary>The print-mode bits of ESC ! n.</summary>
    [Flags]
    public enum PrintStyle
    {
        None = 0,
        FontB = 0x01,
        Bold = 0x08,
        DoubleHeight = 0x10,
        DoubleWidth = 0x20,
        Underline = 0x80,
    }

    /// <summary>Commands for Epson-compatible receipt printers.</summary>
    public class EPSON
    {
        private const byte Esc = 0x1B, Gs = 0x1D, Lf = 0x0A;

        public byte[] CenterAlign() => new byte[] { Esc, (byte)'a', 1 };

        public byte[] LeftAlign() => new byte[] { Esc, (byte)'a', 0 };

        public byte[] SetStyles(PrintStyle style) => new byte[] { Esc, (byte)'!', (byte)style };

        public byte[] PrintLine(string line) => Encoding.ASCII.GetBytes((line ?? "").Replace("\r", "").Replace("\n", "")).Concat(new[] { Lf }).ToArray();

        /// <summary>GS V 66 n: feeds n lines, then cuts leaving one point uncut.</summary>
        public byte[] PartialCutAfterFeed(int lines) => new byte[] { Gs, (byte)'V', 66, (byte)lines };
    }
}

namespace ESCPOS_NET.Utilities
{
    public static class ByteSplicer
    {
        public static byte[] Combine(params byte[][] arrays) => arrays.Where(a => a != null).SelectMany(a => a).ToArray();
    }
}

/*
 * Turns each parsed zsxml tag into ESC/POS bytes for a 42-column printer. Text goes out through
 * Styled, which selects alignment, bold, underline and size before the text and resets all of them
 * after it, so each tag starts from plain left-aligned print. Barcodes, QR codes and images set
 * their own alignment and end by returning to left, and tables are laid out as padded text with
 * code page 850 applied throughout.
 */
using System.Text;
using System.Text.RegularExpressions;
using Bravanor.Ports.Hardware;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace Bravanor.Print.Tags
{
    /// <summary>
    /// ESC/POS commands for each zsxml tag, for a 42-column receipt printer using code page 850.
    /// Text tags take bold, underline, size (1-8) and align (left, center, right).
    /// </summary>
    public class ZSEscPosCommands : IZSBuildCommands
    {
        /// <summary>
        /// Sets the length of a separator and the default column width in tables.
        /// </summary>
        public const int LineWidth = 42;
        private const byte ESC = 0x1B, GS = 0x1D, LF = 0x0A;

        private static readonly Encoding Text;

        static ZSEscPosCommands()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // Code page 850 is only available on .NET Core after its provider is registered, and
            // the static constructor runs before any member uses Text.
            Text = Encoding.GetEncoding(850);
        }

        /// <summary>
        /// Resets the printer and selects code page 850; a header's text is printed centred, bold and double size.
        /// </summary>
        public static byte[] Header(TagDecode tag)
        {
            // ESC @ resets the printer, and ESC t selects its character table, which must match
            // the 850 encoding used for Text.
            var bytes = new List<byte> { ESC, (byte)'@', ESC, (byte)'t', 2 };
            // An empty header sends only the reset and table selection.
            if (tag.Value != string.Empty)
                bytes.AddRange(Styled(tag, "center", "true", 2, tag.Value + "\n"));
            return bytes.ToArray();
        }

        /// <summary>
        /// A full-width line of '-' (or of the tag's char).
        /// </summary>
        public static byte[] Separator(TagDecode tag) =>
            Text.GetBytes(new string(tag.Property("char", "-")[0], LineWidth) + "\n");

        /// <summary>
        /// Left-aligned, not bold, size 1 and no line feed unless the tag's own properties say
        /// otherwise.
        /// </summary>
        public byte[] ConvertToPrintCommand(TagDecode tag) => Styled(tag, "left", "false", 1, tag.Value);

        public byte[] ConvertToPrintLnCommand(TagDecode tag) => Styled(tag, "left", "false", 1, tag.Value + "\n");

        public byte[] ConvertToCutCommand(TagDecode tag)
        {
            // Feeds the given lines (3 by default) before cutting; type=partial leaves a tab.
            byte mode = tag.Property("type", "full") == "partial" ? (byte)66 : (byte)65;
            // GS V with mode 65 cuts fully and with 66 partially, after feeding; a feed over 255
            // wraps when cast to a byte.
            return [GS, (byte)'V', mode, (byte)tag.Property("feed", 3)];
        }

        /// <summary>
        /// Pin 5 selects drawer pin 1 and any other value pin 0; 25 and 250 are the pulse timings,
        /// sent unchanged.
        /// </summary>
        public byte[] ConvertToDrawerCommand(TagDecode tag) =>
            [ESC, (byte)'p', tag.Property("pin", 2) == 5 ? (byte)1 : (byte)0, 25, 250];

        public byte[] ConvertToBarCodeCommand(TagDecode tag)
        {
            var bytes = new List<byte>(Align(tag.Property("align", "center")));
            // HRI text prints below the bars unless hri is "none".
            bytes.AddRange([GS, (byte)'h', (byte)tag.Property("height", 80), GS, (byte)'w', (byte)tag.Property("width", 2),
                GS, (byte)'H', tag.Property("hri", "below") == "none" ? (byte)0 : (byte)2]);
            // 67 selects EAN-13, 69 Code 39 and 73 Code 128, which needs "{B" in front of the data
            // to pick code set B.
            string type = tag.Property("type", "code128");
            (byte system, string data) = type switch
            {
                "ean13" => ((byte)67, tag.Value),
                "code39" => ((byte)69, tag.Value),
                _ => ((byte)73, "{B" + tag.Value),
            };
            byte[] payload = Text.GetBytes(data);
            // The length goes out as one byte, so data longer than 255 bytes does not fit.
            bytes.AddRange([GS, (byte)'k', system, (byte)payload.Length]);
            bytes.AddRange(payload);
            bytes.Add(LF);
            bytes.AddRange(Align("left"));
            return bytes.ToArray();
        }

        public byte[] ConvertToQRCodeCommand(TagDecode tag)
        {
            byte[] data = Encoding.UTF8.GetBytes(tag.Value);
            // The stored length also counts the three bytes 49 80 48; a 300-byte text gives 303,
            // sent as 47 and 1.
            int length = data.Length + 3;
            // The letters l, m, q and h map to 48 to 51, and any other letter falls back to 49;
            // for example "q" gives 50.
            byte level = (byte)("lmqh".IndexOf(tag.Property("level", "m")[0]) is var i and >= 0 ? 48 + i : 49);
            var bytes = new List<byte>(Align(tag.Property("align", "center")));
            bytes.AddRange([GS, (byte)'(', (byte)'k', 4, 0, 49, 65, 50, 0]);                     // model 2
            bytes.AddRange([GS, (byte)'(', (byte)'k', 3, 0, 49, 67, (byte)tag.Property("size", 6)]); // module size
            bytes.AddRange([GS, (byte)'(', (byte)'k', 3, 0, 49, 69, level]);                      // error correction
            bytes.AddRange([GS, (byte)'(', (byte)'k', (byte)(length % 256), (byte)(length / 256), 49, 80, 48]);
            bytes.AddRange(data);
            bytes.AddRange([GS, (byte)'(', (byte)'k', 3, 0, 49, 81, 48, LF]);                     // print
            bytes.AddRange(Align("left"));
            return bytes.ToArray();
        }

        /// <summary>
        /// The tag's text is an image file (PNG, BMP, JPEG...) in base64, printed as a 1-bit raster.
        /// </summary>
        public byte[] ConvertToImageCommand(TagDecode tag)
        {
            // The image is converted to 8-bit luminance, one byte per pixel.
            using var image = Image.Load<L8>(Convert.FromBase64String(tag.Value.Trim()));
            // Each row is padded to whole bytes, so a width of 203 gives 26 bytes with the last 5
            // bits unused.
            int widthBytes = (image.Width + 7) / 8;
            var bytes = new List<byte>(Align(tag.Property("align", "center")));
            // GS v 0 in normal mode, followed by the row width in bytes and the height in dots,
            // each split into low and high bytes.
            bytes.AddRange([GS, (byte)'v', (byte)'0', 0, (byte)(widthBytes % 256), (byte)(widthBytes / 256),
                (byte)(image.Height % 256), (byte)(image.Height / 256)]);
            for (int y = 0; y < image.Height; y++)
                for (int xByte = 0; xByte < widthBytes; xByte++)
                {
                    byte b = 0;
                    for (int bit = 0; bit < 8; bit++)
                    {
                        int x = xByte * 8 + bit;
                        // A pixel darker than 128 prints black, and the most significant bit is
                        // the leftmost pixel; padding bits beyond the width stay white.
                        if (x < image.Width && image[x, y].PackedValue < 128) b |= (byte)(0x80 >> bit);
                    }
                    bytes.Add(b);
                }
            bytes.Add(LF);
            bytes.AddRange(Align("left"));
            return bytes.ToArray();
        }

        /// <summary>
        /// Each &lt;line&gt; is one printed row; each &lt;column width=N align=..&gt; is padded or cut to N characters.
        /// </summary>
        public byte[] ConvertToTableCommand(TagDecode tag)
        {
            var rows = new StringBuilder();
            // Singleline lets a line span newlines, and the lazy group stops at the first closing
            // tag.
            foreach (Match line in Regex.Matches(tag.Full, @"<line[^>]*>(.*?)</line>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                // Both paired and self-closing columns are matched; a self-closing column yields
                // an empty cell padded to its width.
                foreach (Match column in Regex.Matches(line.Groups[1].Value, @"<column[^>]*>.*?</column>|<column[^>]*/>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                {
                    var cell = new TagDecode(column.Value);
                    int width = cell.Property("width", LineWidth);
                    // Text longer than the width is cut to fit, so a cell never spills into the
                    // next column.
                    string text = cell.Value.Length > width ? cell.Value[..width] : cell.Value;
                    rows.Append(cell.Property("align", "left") switch
                    {
                        "right" => text.PadLeft(width),
                        "center" => text.PadLeft((width + text.Length) / 2).PadRight(width),
                        _ => text.PadRight(width),
                    });
                }
                // Tables send no alignment or style commands, so they print with whatever state
                // the printer is in.
                rows.Append('\n');
            }
            return Text.GetBytes(rows.ToString());
        }

        private static byte[] Styled(TagDecode tag, string align, string bold, int size, string text)
        {
            // Out-of-range sizes are clamped to 1 to 8; size 2 gives scale 1 and GS ! 0x11, double
            // width and height.
            int scale = Math.Clamp(tag.Property("size", size), 1, 8) - 1;
            var bytes = new List<byte>(Align(tag.Property("align", align)));
            // Bold and underline are turned on only by the exact value "true".
            bytes.AddRange([ESC, (byte)'E', tag.Property("bold", bold) == "true" ? (byte)1 : (byte)0,
                ESC, (byte)'-', tag.Property("underline", "false") == "true" ? (byte)1 : (byte)0,
                GS, (byte)'!', (byte)(scale << 4 | scale)]);
            bytes.AddRange(Text.GetBytes(text));
            // Resets bold, underline and size after the text, so the next tag does not inherit
            // them.
            bytes.AddRange([ESC, (byte)'E', 0, ESC, (byte)'-', 0, GS, (byte)'!', 0]);
            bytes.AddRange(Align("left"));
            return bytes.ToArray();
        }

        private static byte[] Align(string align) =>
            [ESC, (byte)'a', align switch { "center" => (byte)1, "right" => (byte)2, _ => (byte)0 }];
    }
}

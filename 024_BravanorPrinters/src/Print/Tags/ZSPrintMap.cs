using System.Text.RegularExpressions;
using Bravanor.Ports.Hardware;

namespace Bravanor.Print.Tags
{
    /// <summary>
    /// Turns a zsxml body (a run of tags such as &lt;println bold=true&gt;Total&lt;/println&gt;, &lt;cut&gt;,
    /// &lt;table&gt;&lt;line&gt;&lt;column width=20&gt;..&lt;/column&gt;&lt;/line&gt;&lt;/table&gt;) into printer commands, tag by tag.
    /// </summary>
    public class ZSPrintMap : IZSTagMapping
    {
        // A self-closing tag, a tag with its closing tag (content may hold other tags), or a lone opening tag. Outside a
        // table a <line> is a separator, a lone tag: it is never paired with a table row's </line>.
        private static readonly Regex TopLevelTag = new(@"<(\w+)[^>]*/>|<(?!line\b)(\w+)[^>]*>.*?</\2>|<(\w+)[^>]*>", RegexOptions.Singleline);

        private readonly string _body;
        private readonly IZSBuildCommands _commands;

        public ZSPrintMap(string body) : this(body, new ZSEscPosCommands()) { }

        public ZSPrintMap(string body, IZSBuildCommands commands)
        {
            _body = body;
            _commands = commands;
        }

        public byte[] Map()
        {
            var output = new List<byte>();
            foreach (Match match in TopLevelTag.Matches(_body))
            {
                var tag = new TagDecode(match.Value);
                output.AddRange(tag.Type switch
                {
                    TagType.Header => ZSEscPosCommands.Header(tag),
                    TagType.Drawer => _commands.ConvertToDrawerCommand(tag),
                    TagType.Cut => _commands.ConvertToCutCommand(tag),
                    TagType.BarCode => _commands.ConvertToBarCodeCommand(tag),
                    TagType.Image => _commands.ConvertToImageCommand(tag),
                    TagType.QRCode => _commands.ConvertToQRCodeCommand(tag),
                    TagType.PrintLn => _commands.ConvertToPrintLnCommand(tag),
                    TagType.Print => _commands.ConvertToPrintCommand(tag),
                    TagType.Table => _commands.ConvertToTableCommand(tag),
                    TagType.Line or TagType.Custom_line => ZSEscPosCommands.Separator(tag),
                    _ => [],
                });
            }
            return output.ToArray();
        }
    }
}

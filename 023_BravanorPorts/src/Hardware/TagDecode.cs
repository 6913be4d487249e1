/*
 * Parses one markup-like tag string, such as an opening tag with name=value attributes, inner text
 * and a closing tag, and exposes its kind, inner text and attributes. The constructor classifies
 * the tag by its leading name and captures the inner text. The Property overloads look up an
 * attribute case-insensitively and return the caller's default when the name is absent,
 * unparseable or empty. The enum and int overloads call the string lookup and then convert its
 * result.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Bravanor.Ports.Hardware;

public class TagDecode
{
    private readonly string _full;
    private readonly TagType _tagType;
    private readonly string _value;

    private TagType IdentifyTag(string tag)
    {
        // Takes the text before the first space or '>' and lowercases it, so '<Print>' and '<print
        // x=1>' both yield '<print'. A name not in the list gives IndexOf -1, which is
        // TagType.Unknown, so this list's order must match the TagType values.
        string name = tag.Replace(">"," ").ToLower().Split(" ")[0];
        return (TagType)(new List<string>()
        {
            "<header", "<drawer", "<cut", "<barcode", "<image", "<qrcode", "<println", "<print", "<table", "<column", "<line", "<custom_line"
        }).IndexOf(name);
    }

    public TagDecode(string tag)
    {
        _full = tag;
        _tagType = IdentifyTag(tag);
        // The lookbehind and lookahead capture the first run of non-'<' characters that directly
        // follows a '>' and is followed by '</'. A self-closing or empty tag leaves Value empty.
        var tagValueMatch = Regex.Match(_full, @"(?<=>)([^<]+)(?=<\/)");
        _value = string.Empty;
        if (tagValueMatch.Success)
        {
            _value = tagValueMatch.Value;
        }
    }

    public string Property(string prop, string defaultValue)
    {
        if (!_full.ToLower().Contains(prop.ToLower()))
        {
            return defaultValue;
        }

        var regex = new Regex(@"\w*=[^>]+[\s|.>]");
        var match = regex.Match(_full.ToLower());
        if (!match.Success)
        {
            return defaultValue;
        }

        var props = match.Value.Split(" ");
        try
        {
            var prp = props
                .Where(p => p.ToLower().StartsWith(prop.ToLower()))
                .First()
                .Split("=")[1]
                .ToLower().Replace(">", "").Replace("/", "");

            if (String.IsNullOrEmpty(prp)) return defaultValue;
                       
            return prp;
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }

    public E Property<E>(string prop, string defaultValue) where E : struct, Enum
    {
        string temp = Property(prop, defaultValue);
        try
        {
            return (E)Enum.Parse(typeof (E), temp, true);
        }
        catch (Exception)
        {
            return (E)Enum.Parse(typeof (E), defaultValue, true);
        }
    }

    public int Property(string prop, int defaultValue)
    {
        var temp = Property(prop, defaultValue.ToString());
        try
        {
            return Convert.ToInt32(temp);
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }

    public string Full => _full;
    public string Value => _value;

    public TagType Type => _tagType;
}

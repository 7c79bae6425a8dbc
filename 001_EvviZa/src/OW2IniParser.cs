/*
 * Writes INI entries as key = "value", with a blank line after each section.
 */
namespace EvviZa;

public class OW2IniParser : IniGameParser
{
    protected override string FormatKeyValue(string key, string value) => key + " = \"" + value + "\"";

    protected override bool AppendBlankLineAfterSection => true;
}

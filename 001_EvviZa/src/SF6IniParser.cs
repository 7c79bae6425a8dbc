using System.Collections.Generic;

namespace EvviZa;

public class SF6IniParser : IniGameParser
{
    // Sections that must not be included in the optimized profile
    private static readonly IReadOnlySet<string> m_excludedSections =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Render/Adapter", "Render/Display"
        };

    protected override IReadOnlySet<string> ExcludedSections => m_excludedSections;
}

using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// The text ranges of a symbol's declaration, as "startLine startColumn endLine endColumn" groups.
    /// </summary>
    public class SymbolDecl
    {
        public TextRange[] Ranges { get; private set; }

        public SymbolDecl()
        {
            Ranges = new TextRange[0];
        }

        public SymbolDecl(string[] values)
        {
            List<TextRange> ranges = new List<TextRange>();
            // Each range takes four values, and a trailing incomplete group is ignored. For
            // example, nine values give two ranges.
            for (int i = 0; i + 3 < values.Length; i += 4)
                ranges.Add(new TextRange(new string[] { values[i], values[i + 1], values[i + 2], values[i + 3] }));
            Ranges = ranges.ToArray();
        }
    }
}

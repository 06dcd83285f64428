using System.Collections.Generic;

namespace DRAVEVIO.Robotics.AW.PowerSources
{
  /// <summary>
  /// Formats report items into rows of delimited text.
  /// </summary>
  public interface IFormatterHelper
  {
    string FormatAsTxt(int columns, List<string> items);
    string FormatAsCsv(int columns, List<string> items);
    string Format(FormatterHelper.FormattingStyleFlags style, int columns, string separator, List<string> items);
  }
}

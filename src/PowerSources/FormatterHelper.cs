using System.Collections.Generic;
using System.Text;

namespace DRAVEVIO.Robotics.AW.PowerSources
{
  /// <summary>
  /// FormatData returns a string suitable for printing as tab seperated, comma seperated or custom seperated data.
  /// Data is written into rows/columns (optionally) which may be exported to report into Excel.
  /// </summary>
  public class FormatterHelper : IFormatterHelper
  {
    /// <summary>
    /// Used to set format style flag values.
    /// </summary>
    public enum FormattingStyleFlags
    {
      /// <summary>
      /// No formatting
      /// </summary>
      None = 0x00,
      /// <summary>
      /// Automatic row trim
      /// </summary>
      TrimRow = 0x01
    }

    /// <summary>
    /// Format list containing items as string (tab delimited)
    /// </summary>
    /// <param name="columns"></param>
    /// <param name="items"></param>
    /// <returns></returns>
    public string FormatAsTxt(int columns, List<string> items)
    {
      // TrimRow puts tabs only between non-empty cells of a row.
      return Format(FormattingStyleFlags.TrimRow, columns, "\t", items);
    }

    /// <summary>
    /// Format list containing items as string (delimited by comma and semi-colon separator)
    /// </summary>
    /// <param name="columns"></param>
    /// <param name="items"></param>
    /// <returns></returns>
    public string FormatAsCsv(int columns, List<string> items)
    {
      //If any of the items in the list contains the CSV separator.
      //Tests ';' and ','; Add 'quote' to the items already delimited.
      for (int i = 0; i < items.Count; i++)
      {
        // Items must not be null here, unlike in Format, which skips them. The caller's list is
        // changed in place: quoted items replace the originals.
        string item = items[i];

        if (item.IndexOfAny(new char[] { ';', ',' }) >= 0)
        {
          // Items that already start and end with a quote are left as they are.
          if (!item.StartsWith("\"") ||
              !item.EndsWith("\""))
          {
            items.RemoveAt(i);
            items.Insert(i, string.Format("\"{0}\"", item));
          }
        }
      }
      // Uses the None style, so every item, empty or not, is followed by ";" and the columns stay
      // aligned.
      return Format(FormattingStyleFlags.None, columns, ";", items);
    }

    /// <summary>
    /// Format list containing items as string (flagged with style and delimited by separator)
    /// </summary>
    /// <param name="style"></param>
    /// <param name="columns"></param>
    /// <param name="separator"></param>
    /// <param name="items"></param>
    /// <returns></returns>
    public string Format(FormattingStyleFlags style, int columns, string separator, List<string> items)
    {
      // columns must be positive, or the modulo throws DivideByZeroException.
      StringBuilder builder = new StringBuilder();
      for (int i = 0; i < items.Count; i++)
      {
        string item = items[i];

        //Adjust the actual item
        if (IsValidItem(items, i))
        {
          builder.Append(item);
        }
        //Adjust the item separator on FormattingStyleFlags
        if ((style & FormattingStyleFlags.TrimRow) == FormattingStyleFlags.TrimRow)
        {
          // TrimRow adds a separator only when the next item is non-empty and in the same row.
          // Empty cells therefore collapse: "a", "", "c" with 3 columns gives "a\tc".
          if (IsValidItem(items, i + 1) &&
            (i + 1) % columns != 0)
          {
            builder.Append(separator);
          }
        }
        else
        {
          // Without TrimRow, every item gets a separator, including the last of a row: 2 columns
          // with a, b, c, d gives "a;b;\r\nc;d;".
          builder.Append(separator);
        }

        // No line break follows the final row.
        if ((i + 1) % columns == 0 &&
          i + 1 < items.Count)
        {
          builder.Append("\r\n");
        }
      }
      return builder.ToString();
    }

    /// <summary>
    /// Is the string valid?
    /// </summary>
    /// <param name="list"></param>
    /// <param name="index"></param>
    /// <returns></returns>
    private bool IsValidItem(List<string> list, int index)
    {
      if (index < list.Count)
      {
        string data = list[index];
        if (data != null && data != "")
        {
          return true;
        }
      }
      return false;
    }
  }
}

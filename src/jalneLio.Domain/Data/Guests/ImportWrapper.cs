/*
 * Base for per-row import results: stores the raw row, error message, row number and incorrect
 * flag, and rewrites the row with its error appended.
 */
using jalneLio.Domain.Properties;

namespace jalneLio.Domain.Data.Guests
{
   public class ImportWrapper
   {
      /// <summary>
      /// Derived classes can set the raw row but cannot read it.
      /// </summary>
      protected string SourceRow { private get; set; }
      public string ErrorMessage { get; set; }
      public long RowNumber { get; protected set; }
      public string RowNumberInfo => string.Format(Resources.RowNumber, RowNumber);
      public bool IsIncorrect { get; set; }

      protected ImportWrapper(){}
      protected ImportWrapper(string errorMessage, string sourceRow, long rowNumber)
      {
         ErrorMessage = errorMessage;
         SourceRow = sourceRow;
         IsIncorrect = true;
         RowNumber = rowNumber;
      }

      public string ToString(char csvSeparator)
      {
         // Newlines are dropped and ';' and ',' become spaces, so the message stays a single
         // field; a null message with ';' yields "row;".
         return $"{SourceRow}{csvSeparator}{ErrorMessage?.Replace(System.Environment.NewLine, string.Empty).Replace(';', ' ').Replace(',', ' ') ?? string.Empty}";
      }
   }
}

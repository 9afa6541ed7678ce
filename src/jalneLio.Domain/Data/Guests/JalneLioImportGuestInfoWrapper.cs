/*
 * Wraps one guest import row, holding either the parsed guest info or, through the base error
 * constructor, an error message with the incorrect flag set.
 */
using jalneLio.Service.Contracts.Front.Data.Guests;

namespace jalneLio.Domain.Data.Guests
{
   public class JalneLioImportGuestInfoWrapper : ImportWrapper
   {
      public JalneLioImportGuestInfo GuestInfo { get; private set; }

      /// <summary>
      /// IsIncorrect keeps its default of false here.
      /// </summary>
      public JalneLioImportGuestInfoWrapper(JalneLioImportGuestInfo guestInfo, string sourceRow, long rowNumber)
      {
         GuestInfo = guestInfo;
         SourceRow = sourceRow;
         RowNumber = rowNumber;
      }

      public JalneLioImportGuestInfoWrapper(string errorMessage, string sourceRow, long rowNumber) : base(errorMessage, sourceRow, rowNumber)
      {
      }
   }
}

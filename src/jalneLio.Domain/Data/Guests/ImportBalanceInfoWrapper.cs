/*
 * Wraps one parsed balance import row. The success constructor builds an ImportBalanceInfo from
 * login, balance, delta and phone, and the error constructor records the failure through the base
 * class.
 */
using jalneLio.Domain.BO;

namespace jalneLio.Domain.Data.Guests
{
   public class ImportBalanceInfoWrapper : ImportWrapper
   {
      public ImportBalanceInfo ImportBalanceInfo { get; }

      private ImportBalanceInfoWrapper(ImportBalanceInfo balanceInfo, string sourceRow)
      {
         ImportBalanceInfo = balanceInfo;
         SourceRow = sourceRow;
         IsIncorrect = false;
      }

      /// <summary>
      /// RowNumber is not set on this path, so it stays 0 for successful rows.
      /// </summary>
      public ImportBalanceInfoWrapper(SpecificLoginInfo specificLoginInfo, decimal? balance, decimal? delta, string sourceRow, string phone)
         : this(new ImportBalanceInfo(specificLoginInfo, balance, delta, phone), sourceRow)
      {
      }

      public ImportBalanceInfoWrapper(string errorMessage, string sourceRow, long rowNumber) : base(errorMessage, sourceRow, rowNumber)
      {
      }
   }
}

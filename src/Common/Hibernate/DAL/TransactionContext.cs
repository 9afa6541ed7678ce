namespace jalneLio.Common.Hibernate.DAL
{
	public class TransactionContext
	{
		/// <summary>Внешняя (основная) транзакция базы данных.</summary>
		public string MainTransactionName { get; }

		/// <summary>Транзакция, которая завершилась.</summary>
		public string CurrentTransactionName { get; }

		/// <summary>Транзакция, внутри которой выполнялась внутренняя; у основной - null.</summary>
		public string ExternalTransactionName { get; }

		public TransactionContext(string mainTransactionName, string currentTransactionName, string externalTransactionName)
		{
			MainTransactionName = mainTransactionName;
			CurrentTransactionName = currentTransactionName;
			ExternalTransactionName = externalTransactionName;
		}
	}
}

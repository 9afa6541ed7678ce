namespace jalneLio.Domain.DALV2
{
	/// <summary>
	/// Итог сверки размера кеша с числом записей в базе.
	/// </summary>
	public record VerificationResult(bool IsVerified, long EntitiesInDb, long EntitiesToFix);
}

/*
 * Tests the text an import row gives for output and the names of request priorities.
 */
using System;

using jalneLio.Domain.BO;
using jalneLio.Domain.BO.Monitoring;
using jalneLio.Domain.Data.Guests;

using Xunit;

namespace jalneLio.Domain.Tests
{
	public class ImportAndMonitoringTests
	{
		[Fact]
		public void ImportErrorLineStripsNewLinesAndSeparators()
		{
			var row = new ImportBalanceInfoWrapper("Bad phone;" + Environment.NewLine + "expected 10,11 digits", "Ann;+100", 12);

			Assert.True(row.IsIncorrect);
			// The error text loses its newline and its ';' and ',', which would otherwise break
			// the separated line, and it is appended after the source line.
			Assert.Equal("Ann;+100;Bad phone expected 10 11 digits", row.ToString(';'));
			Assert.Equal("Row 12", row.RowNumberInfo);
			// A row built without an error text is not marked incorrect.
			Assert.False(new ImportBalanceInfoWrapper(new SpecificLoginInfo(), 10m, null, "Ann;+100", "+100").IsIncorrect);
		}

		[Fact]
		public void RequestPriorityHasItsName()
		{
			Assert.Equal("High", RequestPriority.High.ToName());
			Assert.Equal("Default", RequestPriority.Default.ToName());
		}
	}
}

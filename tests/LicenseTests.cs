using System.Collections;
using System.ComponentModel;
using C1.Data.Express;
using C1.Win;
using Xunit;

namespace C1.Data.Tests
{
	public class LicenseTests
	{
		[Fact]
		public void ComponentsAreRefusedWithoutAKey()
		{
			// With TestsBegin false, construction checks for a key. The finally block turns it
			// back on so that later tests can still build components.
			ProviderInfo.TestsBegin = false;
			try
			{
				Assert.Throws<LicenseException>(() => new SeltaTiaConnection());
				Assert.Throws<LicenseException>(() => new SeltaTiaTable());
			}
			finally
			{
				ProviderInfo.TestsBegin = true;
			}
		}

		[Fact]
		public void ShowAboutBoxShowsTheAboutBox()
		{
			ProviderInfo.TestsBegin = true;
			SeltaTiaTable table = new SeltaTiaTable();
			Ui.Drive(table.ShowAboutBox, "MessageBoxForm", Ui.Answer("OK", new ArrayList()));
		}
	}
}

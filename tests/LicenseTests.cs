using System.ComponentModel;
using System.Windows.Forms;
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
			string shown = null;
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
				{
					shown = f.Text;
					f.Close();
					timer.Stop();
					return;
				}
			};
			timer.Start();
			new SeltaTiaTable().ShowAboutBox();
			Assert.Equal("About SeltaTiaTable", shown);
		}
	}
}

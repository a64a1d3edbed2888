using System;
using System.Collections;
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
			ArrayList texts = new ArrayList();
			SeltaTiaTable table = new SeltaTiaTable();
			Ui.Drive(table.ShowAboutBox, "MessageBoxForm", (Action<Form>)delegate (Form box)
			{
				texts.Add(box.Text);
				Ui.Answer("OK", texts)(box);
			});
			Assert.Equal("About SeltaTiaTable", texts[0]);
		}
	}
}

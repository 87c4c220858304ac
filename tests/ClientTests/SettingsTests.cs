/*
 * Checks how Master reads and writes the settings file: an empty MAINURL2 gets a default, an
 * out-of-range URLNO becomes 0, and a null URL is saved empty.
 */
using System.IO;
using com.bratanix;
using Xunit;

namespace ClientTests
{
	public class SettingsTests
	{
		[Fact]
		public void SettingsFileRules()
		{
			Ui.Settings("MAINURL1=http://a", "MAINURL2=", "URLNO=1");
			Assert.Equal(1, Master.urlNo);
			Assert.Equal("http://pda.erp-host.example", Master.mainUrl[1]);

			Ui.Settings("MAINURL1=http://a", "URLNO=7");
			Assert.Equal(0, Master.urlNo);
			Assert.Equal("http://a", Master.mainUrl[0]);

			// A URLNO that is not a number leaves urlNo as it was, here 2.
			File.WriteAllLines(Ui.IniFile, new[] { "URLNO=x" });
			Master.urlNo = 2;
			Ui.Reload();
			Assert.Equal(2, Master.urlNo);

			Master.mainUrl = new[] { "http://a", null, "http://c", "http://d" };
			Master.urlNo = 3;
			Assert.True(Master.save_inifile());
			Assert.Equal(new[] { "MAINURL1=http://a", "MAINURL2=", "MAINURL3=http://c", "MAINURL4=http://d", "URLNO=3" },
				File.ReadAllLines(Ui.IniFile));
		}
	}
}

/*
 * Drives Form1 through Ui, which reads its private fields by reflection and clicks its menu items.
 * The tests check the window, the settings file and the request lines the ERP server logs.
 * Ui.Until pumps the message loop, so events from the browser's background fetch reach the form
 * while a test waits.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using com.bratanix;
using FieldSoftware.PocketHTMLprint_NetCF;
using Microsoft.WindowsCE.Forms;
using Xunit;

namespace ClientTests
{
	[Collection("erp")]
	public class MainWindowTests : ErpTests
	{
		public MainWindowTests(ErpStandIn erp) : base(erp) { }

		[Fact]
		public void StartShowsWindowWithSettings()
		{
			// URLNO is zero-based: 2 picks the third URL, hence "Navigate #3" and the GET of
			// three.php.
			Ui.Settings("MAINURL1=" + Root + "one.php", "MAINURL2=" + Root + "two.php",
				"MAINURL3=" + Root + "three.php", "MAINURL4=" + Root + "four.php", "URLNO=2");
			using (Form1 form = Ui.Open())
			{
				Assert.Equal("Pocket.ERP web", form.Text);
				Assert.Equal(new[] { "File", "Edit", "Navigate #3", "Help" },
					form.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
				Assert.Equal(new[] { Root + "one.php", Root + "two.php", Root + "three.php", Root + "four.php" }, Master.mainUrl);
				Ui.Until(() => erp.Saw("GET /erp/three.php"));
			}
		}

		[Fact]
		public void KeyboardTogglesInputPanel()
		{
			using (Form1 form = Ui.Open())
			{
				MenuItem keyboard = Ui.Get<MenuItem>(form, "menuAllowKbd");
				InputPanel panel = Ui.Get<InputPanel>(form, "ip");
				Ui.Click(form, "menuAllowKbd");
				Assert.True(keyboard.Checked && panel.Enabled);
				Ui.Click(form, "menuAllowKbd");
				Assert.False(keyboard.Checked || panel.Enabled);
				// Something raises the panel while the keyboard is not allowed.
				panel.Enabled = true;
				// InputPanel raises EnabledChanged only when the value changes, so the form must
				// set it back within this setter call for the assert to hold.
				Assert.False(panel.Enabled);
			}
		}

		[Fact]
		public void PreferencesShowsAndSavesUrls()
		{
			Ui.Settings("MAINURL1=" + Root + "one.php", "MAINURL2=" + Root + "two.php", "URLNO=0");
			using (Form1 form = Ui.Open())
			{
				string[] shown = null, afterDefault = null;
				string storedAfterDefault = null;
				bool keyboardWhileOpen = false;
				// The asserts after Ui.Click read what this tick stored, so the test relies on the
				// click returning only once Form2 has closed. Meanwhile the tick, polling every 50
				// ms, fills in the dialog and closes it.
				Timer dialog = new Timer { Interval = 50 };
				dialog.Tick += delegate {
					Form2 f2 = Application.OpenForms.OfType<Form2>().FirstOrDefault();
					if (f2 == null) return;
					dialog.Stop();
					TextBox[] boxes = new[] { "textBoxURL1", "textBoxURL2", "textBoxURL3", "textBoxURL4" }
						.Select(name => Ui.Get<TextBox>(f2, name)).ToArray();
					shown = boxes.Select(b => b.Text).ToArray();
					keyboardWhileOpen = Ui.Get<MenuItem>(form, "menuAllowKbd").Checked;
					// button2 puts the default into the first box only. Master.mainUrl keeps the
					// old value until button1 saves.
					Ui.Get<Button>(f2, "button2").PerformClick();
					afterDefault = boxes.Select(b => b.Text).ToArray();
					storedAfterDefault = Master.mainUrl[0];
					boxes[2].Text = Root + "new.php";
					Ui.Get<Button>(f2, "button1").PerformClick();
				};
				dialog.Start();
				Ui.Click(form, "menuItem9");

				Assert.Equal(new[] { Root + "one.php", Root + "two.php", "", "" }, shown);
				Assert.True(keyboardWhileOpen);
				Assert.Equal(new[] { "http://www.bratanix.com/pda", Root + "two.php", "", "" }, afterDefault);
				Assert.Equal(Root + "one.php", storedAfterDefault);
				Assert.Empty(Application.OpenForms.OfType<Form2>());
				Assert.False(Ui.Get<MenuItem>(form, "menuAllowKbd").Checked || Ui.Get<InputPanel>(form, "ip").Enabled);
				string[] saved = { "http://www.bratanix.com/pda", Root + "two.php", Root + "new.php", "" };
				Assert.Equal(saved, Master.mainUrl);
				Assert.Equal(new[] { "MAINURL1=" + saved[0], "MAINURL2=" + saved[1], "MAINURL3=" + saved[2], "MAINURL4=", "URLNO=0" },
					File.ReadAllLines(Ui.IniFile));
			}
		}

		[Fact]
		public void HomeItemsLoadTheirPages()
		{
			// MAINURL2 is absent and MAINURL4 is empty. menuItem8 loads the third URL, and that
			// choice is saved as URLNO=2.
			Ui.Settings("MAINURL1=" + Root + "one.php", "MAINURL3=" + Root + "three.php?x=1", "MAINURL4=", "URLNO=0");
			using (Form1 form = Ui.Open())
			{
				Label loading = Ui.Get<Label>(form, "label1");
				Timer dots = Ui.Get<Timer>(form, "timer1");
				Ui.Click(form, "menuItem8");
				Assert.True(loading.Visible && dots.Enabled);
				Ui.Until(() => !dots.Enabled);
				Assert.False(loading.Visible);
				Ui.Until(() => erp.Saw("GET /erp/three.php?x=1"));
				Assert.Contains("URLNO=2", File.ReadAllLines(Ui.IniFile));

				// menuItem11 picks the fourth entry: no load starts, yet the choice is still saved
				// as URLNO=3.
				Ui.Click(form, "menuItem11");
				Assert.False(dots.Enabled);
				Assert.Equal("Navigate #4", Ui.Get<MenuItem>(form, "menuItemNav").Text);
				Assert.Contains("URLNO=3", File.ReadAllLines(Ui.IniFile));
			}
		}

		// With no layout time the page completes before the print fetch has run; with some, after.
		[Theory]
		[InlineData(0)]
		[InlineData(200)]
		public void PclPagePrintsServerDocument(int layoutMilliseconds)
		{
			// The field is static, so it is set back to 0 at the end for later tests.
			Mono.WebKit.WebBrowser.LayoutMilliseconds = layoutMilliseconds;
			Ui.Settings("MAINURL1=" + Root + "list.php?TEXTID=9&PCL=false",
				"MAINURL2=" + Root + "list.php?SESSIONID=s1&DELTA=2&TEXTID=7&PCL=true", "URLNO=0");
			// Deleting the file first keeps one from an earlier run from ending the wait below.
			// The start page has PCL=false and must not print.
			File.Delete(HTMLpr.OutputFile);
			using (Form1 form = Ui.Open())
			{
				Assert.False(File.Exists(HTMLpr.OutputFile));
				Ui.Click(form, "menuItem7");
				Ui.Until(() => File.Exists(HTMLpr.OutputFile));
				// menuItem7 loads the PCL=true URL. The print request carries its SESSIONID, DELTA
				// and TEXTID but not PCL, under /erp/ with a second slash.
				Assert.True(erp.Saw("GET /erp//ishop_cePCL.php?SESSIONID=s1&DELTA=2&TEXTID=7"));
				string printed = File.ReadAllText(HTMLpr.OutputFile);
				Assert.Contains("Document 7", printed);
				Assert.Contains("Session s1, delta 2", printed);
			}
			Mono.WebKit.WebBrowser.LayoutMilliseconds = 0;
		}
	}
}

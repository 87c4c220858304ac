using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using com.bratanix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClientTests
{
	[CollectionDefinition("erp")]
	public class ErpCollection : ICollectionFixture<ErpStandIn> { }

	/// <summary>
	/// Tests that share the ERP stand-in; Root is the address of its pages.
	/// </summary>
	public abstract class ErpTests
	{
		protected readonly ErpStandIn erp;
		protected readonly string Root;

		protected ErpTests(ErpStandIn erp)
		{
			this.erp = erp;
			Root = erp.Root;
		}
	}

	/// <summary>
	/// The ERP stand-in, run as its own process on a free loopback port; Log holds its request lines.
	/// </summary>
	public sealed class ErpStandIn : IDisposable
	{
		public readonly string Root;
		public readonly List<string> Log = new List<string>();
		private readonly Process process;

		public ErpStandIn() : this("") { }

		internal ErpStandIn(string codepage)
		{
			int port = Ui.FreePort();
			Root = "http://127.0.0.1:" + port + "/erp/";
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErpServer.exe");
			ProcessStartInfo start = new ProcessStartInfo("mono", exe + " " + port + " " + codepage);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			process = Process.Start(start);
			process.OutputDataReceived += delegate(object s, DataReceivedEventArgs e) { lock (Log) Log.Add(e.Data); };
			process.BeginOutputReadLine();
			Ui.Until(() => Saw("listening"));
		}

		public bool Saw(string line)
		{
			lock (Log) return Log.Exists(l => l != null && l.StartsWith(line));
		}

		public void Dispose()
		{
			if (!process.HasExited) process.Kill();
		}
	}

	public static class Ui
	{
		public const string IniFile = "Pocket_ERP_web.ini.txt";

		static Ui()
		{
			string folder = Path.Combine(Path.GetTempPath(), "client-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			Directory.SetCurrentDirectory(folder);
			Environment.SetEnvironmentVariable("MONO_BROWSER_ENGINE", "webkit");
		}

		public static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>
		/// Writes the settings file and has Master read it again, as it does at start.
		/// </summary>
		public static void Settings(params string[] lines)
		{
			File.WriteAllLines(IniFile, lines);
			Master.mainUrl = new string[4];
			Master.urlNo = 0;
			Reload();
		}

		public static void Reload()
		{
			typeof(Master).GetMethod("load_inifile", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
		}

		/// <summary>
		/// Shows the main window and waits until its start page has loaded.
		/// </summary>
		public static Form1 Open()
		{
			Form1 form = new Form1();
			form.Show();
			Until(() => !Get<System.Windows.Forms.Timer>(form, "timer1").Enabled);
			return form;
		}

		public static T Get<T>(object owner, string field)
		{
			return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		public static void Click(object owner, string item)
		{
			Get<MenuItem>(owner, item).PerformClick();
		}

		/// <summary>
		/// Runs the message loop until done, for 20 s at the most.
		/// </summary>
		public static void Until(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(20);
			while (!done())
			{
				Assert.True(DateTime.Now < end, "timed out");
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}
	}
}

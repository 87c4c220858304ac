// Stand-in for the browser engine behind Mono's System.Windows.Forms.WebBrowser, loaded by
// Mono.WebBrowser.Manager when MONO_BROWSER_ENGINE=webkit. It fetches pages over HTTP and raises
// the load events; it draws nothing, and what Form1 does not reach stays empty.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

#pragma warning disable 67	// events this engine never raises

namespace Mono.WebKit
{
	public class WebBrowser : IWebBrowser, INavigation
	{
		// Time the page takes to lay out between Navigated and DocumentCompleted; a test may set
		// it. With none, both come in one dispatch, so before the print fetch that Form1's
		// Navigated handler queues from a new thread.
		public static int LayoutMilliseconds = 0;

		private Control host;

		public event AlertEventHandler Alert;
		public event ContextMenuEventHandler ContextMenuShown;
		public event CreateNewWindowEventHandler CreateNewWindow;
		public event EventHandler Focus;
		public event NodeEventHandler KeyDown, KeyPress, KeyUp, MouseClick, MouseDoubleClick;
		public event NodeEventHandler MouseDown, MouseEnter, MouseLeave, MouseMove, MouseUp;
		public event LoadCommitedEventHandler LoadCommited;
		public event LoadFinishedEventHandler LoadFinished;
		public event LoadStartedEventHandler LoadStarted;
		public event NavigationRequestedEventHandler NavigationRequested;
		public event Mono.WebBrowser.ProgressChangedEventHandler ProgressChanged;
		public event SecurityChangedEventHandler SecurityChanged;
		public event StatusChangedEventHandler StatusChanged;

		public bool Load(IntPtr handle, int width, int height)
		{
			host = Control.FromHandle(handle);
			return true;
		}

		public bool Initialized { get { return host != null; } }
		public INavigation Navigation { get { return this; } }
		public IDocument Document { get { return null; } }
		public IWindow Window { get { return null; } }
		public bool Offline { get; set; }

		public void Activate() { }
		public void Deactivate() { }
		public void ExecuteScript(string script) { }
		public void FocusIn(FocusOption focus) { }
		public void FocusOut() { }
		public void Render(byte[] data) { }
		public void Render(string html) { }
		public void Render(string html, string uri, string contentType) { }
		public void Resize(int width, int height) { }
		public void Shutdown() { }

		public bool CanGoBack { get { return false; } }
		public bool CanGoForward { get { return false; } }
		public int HistoryCount { get { return 0; } }
		public bool Back() { return false; }
		public bool Forward() { return false; }
		public void Go(int index) { }
		public void Go(int index, bool relative) { }
		public void Home() { }
		public void Reload() { }
		public void Reload(ReloadOption option) { }
		public void Stop() { }

		public void Go(string url, LoadFlags flags)
		{
			Go(url);
		}

		/// <summary>
		/// LoadStarted (Navigating) on the calling UI thread; then, once a background fetch has the
		/// page, LoadCommited (Navigated) and, after the layout time, LoadFinished (DocumentCompleted),
		/// both on the UI thread. A failed fetch still raises both, as an error page.
		/// </summary>
		public void Go(string url)
		{
			LoadStartedEventArgs started = new LoadStartedEventArgs(url, null);
			if (LoadStarted != null) LoadStarted(this, started);
			if (started.Cancel) return;
			Thread fetch = new Thread(delegate() { Fetch(url); });
			fetch.IsBackground = true;
			fetch.Start();
		}

		private void Fetch(string url)
		{
			WebResponse response = null;
			try { response = WebRequest.Create(url).GetResponse(); }
			catch (WebException e) { response = e.Response; }
			catch (System.Exception) { }
			if (response != null)
			{
				try
				{
					using (StreamReader body = new StreamReader(response.GetResponseStream()))
						body.ReadToEnd();
				}
				catch (System.Exception) { }	// the body broke off: the page shows what came
			}
			int layout = LayoutMilliseconds;
			try
			{
				host.Invoke((MethodInvoker)delegate {
					if (LoadCommited != null) LoadCommited(this, new LoadCommitedEventArgs(url));
					if (layout == 0) Finish(url);
				});
				if (layout == 0) return;
				Thread.Sleep(layout);
				host.Invoke((MethodInvoker)delegate { Finish(url); });
			}
			catch (InvalidOperationException) { }	// the window closed while the page loaded
		}

		private void Finish(string url)
		{
			if (LoadFinished != null) LoadFinished(this, new LoadFinishedEventArgs(url));
		}
	}
}

using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace com.bratanix
{
	/// <summary>
	/// Application for accessing the ERP system from Pocket PC handheld devices.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItemNav;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem menuItem10;
		private int fcounter;
		private string printurl;
		private iFormSend fs1;
		private string webstr;
		private System.Windows.Forms.WebBrowser webBrowser1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem6;
		private Microsoft.WindowsCE.Forms.InputPanel ip;
		private System.Windows.Forms.MenuItem menuAllowKbd;
        private System.Windows.Forms.MenuItem menuItem7;
        private System.Windows.Forms.MenuItem menuItem8;
        private System.Windows.Forms.MenuItem menuItem11;
        private bool prPrepared;

		/// <summary>
		/// Constructor
		/// </summary>
		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			printurl = null;
			fs1 = null;
			prPrepared = false;		// Web page for printing is yet to come...
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItem9 = new System.Windows.Forms.MenuItem();
            this.menuItemNav = new System.Windows.Forms.MenuItem();
            this.menuItem10 = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.menuItem11 = new System.Windows.Forms.MenuItem();
            this.menuAllowKbd = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.timer1 = new System.Windows.Forms.Timer();
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.label1 = new System.Windows.Forms.Label();
            this.ip = new Microsoft.WindowsCE.Forms.InputPanel();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem4);
            this.mainMenu1.MenuItems.Add(this.menuItemNav);
            this.mainMenu1.MenuItems.Add(this.menuItem3);
            // 
            // menuItem1
            // 
            this.menuItem1.MenuItems.Add(this.menuItem2);
            this.menuItem1.Text = "File";
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "Exit";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.MenuItems.Add(this.menuItem9);
            this.menuItem4.Text = "Edit";
            // 
            // menuItem9
            // 
            this.menuItem9.Text = "Preferences";
            this.menuItem9.Click += new System.EventHandler(this.menuItem9_Click);
            // 
            // menuItemNav
            // 
            this.menuItemNav.MenuItems.Add(this.menuItem10);
            this.menuItemNav.MenuItems.Add(this.menuItem7);
            this.menuItemNav.MenuItems.Add(this.menuItem8);
            this.menuItemNav.MenuItems.Add(this.menuItem11);
            this.menuItemNav.MenuItems.Add(this.menuAllowKbd);
            this.menuItemNav.Text = "Navigate";
            // 
            // menuItem10
            // 
            this.menuItem10.Text = "Home 1";
            this.menuItem10.Click += new System.EventHandler(this.menuItem10_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.Text = "Home 2";
            this.menuItem7.Click += new System.EventHandler(this.menuItem7_Click);
            // 
            // menuItem8
            // 
            this.menuItem8.Text = "Home 3";
            this.menuItem8.Click += new System.EventHandler(this.menuItem8_Click);
            // 
            // menuItem11
            // 
            this.menuItem11.Text = "Home 4";
            this.menuItem11.Click += new System.EventHandler(this.menuItem11_Click);
            // 
            // menuAllowKbd
            // 
            this.menuAllowKbd.Text = "Keyboard";
            this.menuAllowKbd.Click += new System.EventHandler(this.allowKbd_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.MenuItems.Add(this.menuItem6);
            this.menuItem3.Text = "Help";
            // 
            // menuItem6
            // 
            this.menuItem6.Text = "About";
            this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(638, 455);
            this.webBrowser1.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.webBrowser1_Navigating);
            this.webBrowser1.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.webBrowser1_Navigated);
            this.webBrowser1.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser1_DocumentCompleted);
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.SystemColors.Info;
            this.label1.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.label1.ForeColor = System.Drawing.Color.DarkOliveGreen;
            this.label1.Location = new System.Drawing.Point(62, 96);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 20);
            this.label1.Text = "Loading";
            // 
            // ip
            // 
            this.ip.EnabledChanged += new System.EventHandler(this.inputPanel1_EnabledChanged);
            // 
            // Form1
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(638, 455);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.webBrowser1);
            this.Menu = this.mainMenu1;
            this.Name = "Form1";
            this.Text = "Pocket.ERP web";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Resize += new System.EventHandler(this.Form1_Resize);
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main() 
		{
			// OpenNETCF's Application2 runs the message loop here instead of Application.Run.
			OpenNETCF.Windows.Forms.Application2.Run(new Form1());
		}

		/// <summary>
		/// Execute Printing of the file with finame using the provided
		/// PocketHTMLprint .NET Compact Framework library.
		/// </summary>
		/// <param name="finame"></param>
		private void print_file(string finame)
		{
			// PR_ASKPRINT lets the user pick the printer. Status is read after Close, and any
			// status other than PR_OK, including Cancel, gives the same message.
			FieldSoftware.PocketHTMLprint_NetCF.HTMLpr iph = new FieldSoftware.PocketHTMLprint_NetCF.HTMLpr("YourLicenseKey");
			iph.SetupAll(FieldSoftware.PocketHTMLprint_NetCF.HTMLpr.USER_SELECT.PR_ASKPRINT);
			iph.SendFile(finame);
			iph.Close();
			FieldSoftware.PocketHTMLprint_NetCF.HTMLpr.STATUS stat = iph.GetStatus;
			if (stat != FieldSoftware.PocketHTMLprint_NetCF.HTMLpr.STATUS.PR_OK)
			{
				MessageBox.Show("User pressed Cancel or print error...");
            }
        }
		/// <summary>
		/// Exit main program.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		/// <summary>
		/// Navigates to the url selected by the inifile's URLNO setting.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Form1_Load(object sender, System.EventArgs e)
		{
			rearrange_form();
			followUrl(Master.urlNo);
		}

		/// <summary>
		/// On Pocket PC the browser fills the whole client area. On other platforms its current Top
		/// is kept and only the height follows the window.
		/// </summary>
		private void rearrange_form()
		{
			// Adjust webBrowser size and position...
			Size clsz = this.ClientSize;
			webBrowser1.Width = clsz.Width;
			// For a Pocket PC platform use the whole size...
			if (OpenNETCF.WindowsCE.DeviceManagement.PlatformName.StartsWith("Pocket"))
			{
				webBrowser1.Top = 0;
				webBrowser1.Height = clsz.Height;
			}
			else
				webBrowser1.Height = clsz.Height - webBrowser1.Top;
			// Position the "Loading" message in the middle of the view
			clsz = webBrowser1.ClientSize;
			// Centres the label in the browser, e.g. width 240 and label 100 give Left 70.
			label1.Left = (clsz.Width - label1.Width) / 2;
			label1.Top = (clsz.Height - label1.Height) / 2;
		}

		private void webBrowser1_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
		{
			timer1.Enabled = false;
			label1.Visible = false;
			if (prPrepared)
			{
				printDoc();
			}
		}

		/// <summary>
		/// Timer Implementation for the dots on the Loading...message.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			string dots;
			int dotsno;
			// fcounter cycles through 20 steps. Steps 0..9 show 1 to 10 dots. Steps 10..19 push
			// them right, e.g. step 12 gives 3 spaces and 8 dots, step 19 gives 10 spaces and 1
			// dot.
			dotsno = fcounter++ % 20;
			if (dotsno<10)
				dots = new string('.', dotsno+1);
			else
				dots = new string(' ', dotsno-9) + new string('.', 20-dotsno);
			label1.Text = "Loading " + dots;
		}

		/// <summary>
		/// Bring up the Preferences screen 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void menuItem9_Click(object sender, System.EventArgs e)
		{
			// The keyboard is forced on while the dialog is open so URLs can be typed. Afterwards
			// the previous menu state is restored, but the panel is hidden either way.
			bool kbdChecked = menuAllowKbd.Checked;		// forms does not work with
			menuAllowKbd.Checked = true;			// the SIP appearing!
			Form2 f2 = new Form2();
			f2.ShowDialog();
			menuAllowKbd.Checked = kbdChecked;
			ip.Enabled = false;
		}

		private void menuItem10_Click(object sender, System.EventArgs e)
		{
			followUrl(0);
		}

		private void Form1_Resize(object sender, System.EventArgs e)
		{
			rearrange_form();
		}

		public void printDoc()
		{
			// Cleared first so a later document load does not print the same page again.
			prPrepared = false;

			// A null page means the fetch failed, and fs1.message holds the reason.
			if (webstr == null)
			{
                MessageBox.Show(fs1.message);
				return;
			}
			FieldSoftware.PocketHTMLprint_NetCF.HTMLpr iph = new FieldSoftware.PocketHTMLprint_NetCF.HTMLpr("YourLicenseKey");
			iph.SetupAll(FieldSoftware.PocketHTMLprint_NetCF.HTMLpr.USER_SELECT.PR_ASKPRINT);
			iph.SendStr(webstr);
			iph.Close();
			FieldSoftware.PocketHTMLprint_NetCF.HTMLpr.STATUS stat = iph.GetStatus;
			if (stat != FieldSoftware.PocketHTMLprint_NetCF.HTMLpr.STATUS.PR_OK)
			{
                MessageBox.Show("User pressed Cancel or print error...");
            }
		}

		/// <summary>
		/// Runs on the UI thread through Invoke, so the download blocks the UI until it ends.
		/// prPrepared is set only after webstr holds the page. When the page has already completed
		/// (the timer is off), it is printed here, as DocumentCompleted would have done.
		/// </summary>
		public void printDocEv(object sender, System.EventArgs e)
		{
			fs1 = new iFormSend(printurl,null);
			webstr = fs1.ExecuteStr();
			prPrepared = true;
			if (!timer1.Enabled)
				printDoc();
		}

		public void printDocThrd()
		{
			// Invoke waits until printDocEv has finished on the UI thread.
			this.Invoke(new System.EventHandler(printDocEv));
		}

		private void webBrowser1_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
		{
			GC.Collect();       // For doing garbage collection after previous printing.
			label1.Hide();
			// Only URLs whose path or query contains "PCL" are examined further.
			if (e.Url == null || e.Url.PathAndQuery.IndexOf("PCL") < 0)
			{
				return;
			}
			string queryUrl = e.Url.Query.TrimStart('?');
			string[] vars = queryUrl.Split(new Char[] {'&'});
			if (vars == null) return;
			string SESSID, DEL, TEXTID;
			SESSID = ""; DEL = ""; TEXTID = "";
			int n, k;
			string stmp;
			k = vars.Length;
			bool pclPage = false;
			for (n=0; n<k; n++)
			{
				// stmp keeps the prefix so its length marks where the value starts, e.g. "DELTA=5"
				// gives "5". Parameters that are absent stay empty strings.
				if (vars[n].StartsWith(stmp = "SESSIONID="))
				{
					SESSID = vars[n].Substring(stmp.Length);
				}
				else if (vars[n].StartsWith(stmp = "DELTA="))
				{
					DEL = vars[n].Substring(stmp.Length);
				}
				else if (vars[n].StartsWith(stmp = "TEXTID="))
				{
					TEXTID = vars[n].Substring(stmp.Length);
				}
				else if (vars[n] == "PCL=true")
				{
					pclPage = true;
				}
			}
			if (!pclPage) return;		// Not a PCL page...
			// The print URL keeps the page's scheme, host and path up to its last slash.
			n = e.Url.PathAndQuery.LastIndexOf("/");
			if (n < 0) return;		// No slash in the current url!
			// Put the print url into this.printurl and raise printDocThrd() in order
			// to do the printing: note that Threading is not allowed only in the
			// navigate event, so mark it as "prPrepared" = false
			printurl = e.Url.GetLeftPart(UriPartial.Authority) + e.Url.PathAndQuery.Substring(0, n + 1) +
				"/ishop_cePCL.php?SESSIONID=" + SESSID +
				"&DELTA=" + DEL +
				"&TEXTID=" + TEXTID;
			// Stays false until printDocEv has stored the page text.
			prPrepared = false;			// For the documentCompleted event to
			// The thread only leaves the Navigated handler; the fetch itself is marshalled back to
			// the UI thread.
			Thread thrd = new Thread(new ThreadStart(printDocThrd));	// thrd.Start() do the job...
			thrd.Start();
		}

		private void webBrowser1_Navigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
		{
			// A javascript: URL loads no page, so the Loading indicator is not shown for it.
			if (e.Url != null && e.Url.ToString().StartsWith("javascript:"))
			{
				return;				// Navigating after javascript code was executed...
			}
			// Restarts the dot animation from the start of its cycle.
			fcounter = 1;
			label1.Visible = true;
			timer1.Enabled = true;				
		}

		private void menuItem6_Click(object sender, System.EventArgs e)
		{
			string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			MessageBox.Show("Version " + version, "Pocket.ERP web edition");
		}

		/// <summary>
		/// Turns the input panel straight back off whenever something enables it while Keyboard is
		/// unchecked.
		/// </summary>
		private void inputPanel1_EnabledChanged(object sender, System.EventArgs e)
		{
			// If keyboard not allowed, disable this SIPs
			// appearance...
			if (!menuAllowKbd.Checked && ip.Enabled)
			{
				ip.Enabled = false;
			}
		}

		private void allowKbd_Click(object sender, System.EventArgs e)
		{
			if (!menuAllowKbd.Checked)
			{
				menuAllowKbd.Checked = true;
				ip.Enabled = true;
			}
			else	// menuAllowKbd.Checked
			{
				menuAllowKbd.Checked = false;
				ip.Enabled = false;
			}
		}

        private void menuItem7_Click(object sender, EventArgs e)
        {
            followUrl(1);
        }

        private void menuItem8_Click(object sender, EventArgs e)
        {
            followUrl(2);
        }

        private void menuItem11_Click(object sender, EventArgs e)
        {
            followUrl(3);
        }

        /// <summary>
        /// The settings file is written only when the selection changes. The menu shows the number
        /// from 1, e.g. i = 2 gives "Navigate #3". An empty URL is still selected but not opened,
        /// and a malformed one is silently ignored.
        /// </summary>
        private void followUrl(int i)
        {
            GC.Collect();
            if (i != Master.urlNo)
            {
                Master.urlNo = i;
                Master.save_inifile();
            }
            menuItemNav.Text = String.Format("Navigate #{0}", i+1);
            if (Master.mainUrl[i] != null && Master.mainUrl[i] != String.Empty)
            {
                try
                {
                    webBrowser1.Navigate(new Uri(Master.mainUrl[i]));
                }
                catch { }
            }
        }
	}
}

// Stand-in for the device's HTML printing library and its printer. There is one printer, so no
// dialog: Close writes the collected HTML to printer_output.html in the working folder.
// No licence check is made here.
using System;
using System.IO;
using System.Text;

namespace FieldSoftware.PocketHTMLprint_NetCF
{
	public class HTMLpr
	{
		public enum USER_SELECT { PR_ASKPRINT }
		public enum STATUS { PR_OK, PR_ERROR }

		public const string OutputFile = "printer_output.html";

		private StringBuilder job = new StringBuilder();
		private STATUS status = STATUS.PR_OK;

		public HTMLpr(string key)
		{
		}

		public void SetupAll(USER_SELECT select)
		{
		}

		public void SendStr(string html)
		{
			job.Append(html);
		}

		public void SendFile(string fileName)
		{
			try { job.Append(File.ReadAllText(fileName)); }
			catch (Exception) { status = STATUS.PR_ERROR; }
		}

		public void Close()
		{
			if (status != STATUS.PR_OK) return;
			try { File.WriteAllText(OutputFile, job.ToString()); }
			catch (Exception) { status = STATUS.PR_ERROR; }
		}

		public STATUS GetStatus
		{
			get { return status; }
		}
	}
}

// Stand-in for the OpenNETCF device libraries: the message loop and the platform's name.
using System;

namespace OpenNETCF.Windows.Forms
{
	public static class Application2
	{
		public static void Run(System.Windows.Forms.Form mainForm)
		{
			System.Windows.Forms.Application.Run(mainForm);
		}
	}
}

namespace OpenNETCF.WindowsCE
{
	public static class DeviceManagement
	{
		/// <summary>
		/// The platform this program really runs on, e.g. "Unix" here.
		/// </summary>
		public static string PlatformName
		{
			get { return Environment.OSVersion.Platform.ToString(); }
		}
	}
}

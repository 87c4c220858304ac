// Stand-in for Microsoft.WindowsCE.Forms, the device's library: its on-screen keyboard (SIP).
// This machine has no soft keyboard, so the panel is only its Enabled state and the event.
using System;

namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel
	{
		private bool enabled;

		public event EventHandler EnabledChanged;

		public bool Enabled
		{
			get { return enabled; }
			set
			{
				if (enabled == value) return;
				enabled = value;
				if (EnabledChanged != null) EnabledChanged(this, EventArgs.Empty);
			}
		}
	}
}

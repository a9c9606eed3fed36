/*
 * Shows notifier messages as a ten-second balloon tip on a tray icon, with the tip's icon chosen
 * from the log level.
 */
using OCL_Logging;
using System.Windows.Forms;

namespace RapidRedact
{
	public class TrayIconNotifier: Notifier
	{
		public TrayIconNotifier(NotifyIcon notifyIcon)
		{
			this.notifyIcon = notifyIcon;
		}

		protected override void ShowMessage(string title, string text, LogLevels level, string errorId)
		{
			// With no tray icon, every message is dropped silently.
			if (notifyIcon != null)
			{
				const int timeoutMilliseconds = 10 * 1000;
				ToolTipIcon icon = GetToolTipIcon(level);
				notifyIcon.ShowBalloonTip(timeoutMilliseconds, title, text, icon);
			}
		}

		private static ToolTipIcon GetToolTipIcon(LogLevels level)
		{
			switch (level)
			{
				case LogLevels.Error:
				case LogLevels.Critical:
					return ToolTipIcon.Error;
				case LogLevels.Warning:
					return ToolTipIcon.Warning;
				case LogLevels.Info:
					return ToolTipIcon.Info;
				// Any other level still shows the balloon, but with no icon.
				default:
					return ToolTipIcon.None;
			}
		}

		private NotifyIcon notifyIcon;
	}
}

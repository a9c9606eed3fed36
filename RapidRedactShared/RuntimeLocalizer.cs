/*
 * Re-applies localised resources to a form or control at run time for a new UI culture. Each
 * ChangeCulture sets the thread's UI culture and suspends layout. It then walks the control tree,
 * applying resources by control name, and applies the root's own resources under "$this" before
 * doing a single layout pass.
 */
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using System.Globalization;

namespace RapidRedact
{
	/// <summary>
	/// From: https://docs.microsoft.com/en-us/dotnet/framework/winforms/advanced/how-to-reload-localized-resources-at-run-time
	/// </summary>
	public static class RuntimeLocalizer
	{
		public static void ChangeCulture(Form frm, string cultureCode)
		{
			var lang = cultureCode == "Default" ? CultureInfo.CurrentCulture : CultureInfo.GetCultureInfo(cultureCode);

			Thread.CurrentThread.CurrentUICulture = lang;
			ComponentResourceManager res = new ComponentResourceManager(frm.GetType());
			frm.SuspendLayout();
			ApplyResourceToControl(res, frm, lang);
			res.ApplyResources(frm, "$this", lang);
			frm.ResumeLayout(false);
			frm.PerformLayout();
		}

		public static void ChangeCulture(Control control, string cultureCode)
		{
			if (cultureCode == "Default")
			{
				// Unlike the Form overload, which keeps the current culture for "Default", this
				// overload falls back to "en".
				cultureCode = "en";
			}

			var lang = CultureInfo.GetCultureInfo(cultureCode);

			Thread.CurrentThread.CurrentUICulture = lang;
			ComponentResourceManager res = new ComponentResourceManager(control.GetType());
			control.SuspendLayout();
			ApplyResourceToControl(res, control, lang);
			res.ApplyResources(control, "$this", lang);
			control.ResumeLayout(false);
			control.PerformLayout();
		}

		private static void ApplyResourceToControl(ComponentResourceManager res, Control control, CultureInfo lang)
		{
			// Menu items are not in Controls, so a MenuStrip's items are walked separately. The
			// exact type test means a class derived from MenuStrip is not walked.
			if (control.GetType() == typeof(MenuStrip))
			{
				ApplyResourceToToolStripItemCollection(((MenuStrip)control).Items, res, lang);
			}

			foreach (Control subControl in control.Controls)
			{
				ApplyResourceToControl(res, subControl, lang);
				res.ApplyResources(subControl, subControl.Name, lang);
			}

			res.ApplyResources(control, control.Name, lang);
		}

		private static void ApplyResourceToToolStripItemCollection(ToolStripItemCollection col, ComponentResourceManager res, CultureInfo lang)
		{
			// A submenu's items are handled before the item that holds them, at any depth.
			for (int i = 0; i < col.Count; i++)
			{
				ToolStripItem subToolStrip = col[i];
				if (subToolStrip.GetType() == typeof(ToolStripMenuItem))
				{
					ApplyResourceToToolStripItemCollection(((ToolStripMenuItem)subToolStrip).DropDownItems, res, lang);
				}

				res.ApplyResources(subToolStrip, subToolStrip.Name, lang);
			}
		}
	}
}

using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using OCL_Logging;

namespace RapidRedact
{
	/// <summary>
	/// A helper class for customising RapidRedact as a trademarked product of a third party.
	/// </summary>
	public class CustomisationHelper
	{
		public const string ProductName = @"Sample Redaction Suite";
		/// <summary>
		/// Equal to ProductName, so the token-based overloads change no text while the two match.
		/// </summary>
		private static string ProductNameToken = ProductName;
		/// <summary>
		/// Built once when the type initialises. A missing or unreadable icon gives null, and forms
		/// then keep their own icon.
		/// </summary>
		private static Icon customProductIcon = MakeCustomProductIcon(@"Product.ico");

		/// <summary>
		/// Customises the given form.
		/// </summary>
		/// <param name="form">The form to be customised.</param>
		public static void Customise(Form form)
		{
			CustomiseText(form, ProductNameToken, ProductName);
			CustomiseIcon(form);
		}

		/// <summary>
		/// Customises the given form.
		/// </summary>
		/// <param name="form">The form to be customised.</param>
		public static void Customise(Form form, string lookFor, string replaceWith)
		{
			CustomiseText(form, lookFor, replaceWith);
		}

		/// <summary>
		/// Customises the given string.
		/// </summary>
		/// <param name="text">The text to be customised.</param>
		/// <returns>The customised text.</returns>
		public static string Customise(string text)
		{
			// Null or empty text is returned as-is, because string.Replace cannot be called on
			// null.
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}
			return Customise(text, ProductNameToken, ProductName);
		}

		/// <summary>
		/// Customises the given form.
		/// </summary>
		/// <param name="control">The control to be customised.</param>
		private static void CustomiseText(Control control, string lookFor, string replaceWith)
		{
			// A replacement equal to the token would change nothing, so the whole control tree
			// walk is skipped.
			if (lookFor == replaceWith)
			{
				return;
			}

			try
			{
				string oldText = control.Text;
				string newText = Customise(oldText, lookFor, replaceWith);
				// The Text setter is only called when the replacement actually changed something.
				if (newText != oldText)
				{
					control.Text = newText;
				}

				// Recurses through child controls. An exception is logged and ends this control's
				// walk, but the caller carries on with its other children.
				foreach (object subControl in control.Controls)
				{
					CustomiseText((Control)subControl, lookFor, replaceWith);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, string.Format(@"Failed to customise text for control {0}", control.Name));
			}
		}

		/// <summary>
		/// Customises the given text.
		/// </summary>
		/// <param name="text">The text to be customised.</param>
		/// <returns>The customised text.</returns>
		private static string Customise(string text, string lookFor, string replaceWith)
		{
			return text.Replace(lookFor, replaceWith);
		}

		/// <summary>
		/// Customises the icon of the given form.
		/// </summary>
		/// <param name="form">The form to be customised.</param>
		private static void CustomiseIcon(Form form)
		{
			// Only forms that already show an icon get the branded one.
			if (form.Icon != null && customProductIcon != null)
			{
				form.Icon = customProductIcon;
			}
		}

		/// <summary>
		/// Gets a handle on the custom branded icon.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns>The branded icon, or null if it cannot be found.</returns>
		private static Icon MakeCustomProductIcon(string fileName)
		{
			try
			{
				// The icon is looked up beside the executing assembly, e.g.
				// "C:\App\RapidRedact.exe" gives "C:\App\Product.ico".
				string customIconPath = Path.Combine(Path.GetDirectoryName(
					System.Reflection.Assembly.GetExecutingAssembly().Location), fileName);
				if (File.Exists(customIconPath))
				{
					return new Icon(customIconPath);
				}

				Log.Info(string.Format(@"No custom icon found ""{0}""", customIconPath));
				return null;
			}
			catch (Exception ex)
			{
				Log.Error(ex, @"Failed to make custom product icon");
				return null;
			}
		}
	}
}

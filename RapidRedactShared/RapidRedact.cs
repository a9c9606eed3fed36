using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using OCL_Logging;
using OCL_Trapeze;

namespace RapidRedact
{
	/// <summary>
	/// Miscellaneous global methods and fields.
	/// (And named "RapidRedact", which can sometimes be confusing.)
	/// </summary>
	public static class RapidRedact
	{
		static RapidRedact()
		{
			Log.Info($"{ProductName} {Version}", 1);
		}

		public static Version AssemblyVersion => Assembly.GetExecutingAssembly().GetName().Version;

		public static string Version
		{
			get
			{
				Assembly assembly = Assembly.GetCallingAssembly();

				Version aVersion = assembly.GetName().Version;
				FileInfo info = new FileInfo(assembly.Location);
				DateTime moddate = info.LastWriteTime;

				string version = "Version " + aVersion.Major + "." + aVersion.Minor + "." + aVersion.Build;

#if DEBUG
				AddBuildType(ref version);
#endif

				return version;
			}
		}

		public static string RegistryRoot => @"Software\Lorrovik Systems\RapidRedact";

		public static string ProductName
		{
			get
			{
				Assembly a = Assembly.GetExecutingAssembly();
				object[] o = a.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
				if (o.Length > 0)
				{
					return ((AssemblyProductAttribute)o[0]).Product;
				}
				else
				{
					return "";
				}
			}
		}

		public static string ShortProductName => "Redaction Suite";

		public static string ContactUrl => "www.contoso.example";

		public static string ContactEmail => "redactsupport@contoso.example";

		public static string PurchaseEmail => "redactsupport@contoso.example";
		public static string SupportUrl => "https://www.contoso.example/products/redact";


		public static string ContactPhone => "+64 6 555 0100";

		public static string Copyright
		{
			get
			{
				Assembly a = Assembly.GetExecutingAssembly();
				object[] o = a.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
				if (o.Length > 0)
				{
					return ((AssemblyCopyrightAttribute)o[0]).Copyright;
				}
				else
				{
					return "";
				}
			}
		}

		public static string CompanyName
		{
			get
			{
				Assembly a = Assembly.GetExecutingAssembly();
				object[] o = a.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
				if (o.Length > 0)
				{
					return ((AssemblyCompanyAttribute)o[0]).Company;
				}
				else
				{
					return "";
				}
			}
		}

		public static void SetCommonProperties(TiffDocument tiff)
		{
			tiff.ImageDescription = string.Format("Created by {0}", "Contoso Redact");
			tiff.Artist = string.Format("{0}", "Contoso Redact");
			tiff.Model = string.Format("{0} {1}", "Contoso Redact", Version);
		}

		public static bool TrimIsAvailable(Trapeze trapeze, TrapezePlugin trapezePlugin)
		{
			LogTimer timer = new LogTimer("TRIM availability");

			try
			{
				// Order crucial here; first flag set to false the first time this throws
				return trapezePlugin.TrimIsConfigured && trapeze.TrimIsAvailable;
			}
			catch (TrapezeException)
			{
				return false;
			}
			finally
			{
				timer.Dispose();
			}
		}

		public static void PerformTrimChecks(Trapeze trapeze, IWin32Window owner)
		{
			if (Settings.TrimFound)
				return;

			Settings.TrimFound = true;

			Settings.TrimEnabled = false;
		}

		public static void PerformTabletChecks(IWin32Window owner)
		{
			if (Settings.TabletFound)
				return;

			Settings.TabletsEnabled = false;
		}

		public static DestTypes GetValidDestTypes(DestTypes possibleDestTypes, Trapeze trapeze, TrapezePlugin trapezePlugin)
		{
			DestTypes validDestTypes = possibleDestTypes;

			if (!Feature.EmailOutput.Licensed)
				validDestTypes &= ~DestTypes.Email;

			if (!Feature.PrinterOutput.Licensed)
				validDestTypes &= ~DestTypes.Printer;

			if (!Feature.TrimIntegration.Licensed || !TrimIsAvailable(trapeze, trapezePlugin))
				validDestTypes &= ~DestTypes.Trim;

			if (!Feature.EcmIntegration.Licensed)
				validDestTypes &= ~DestTypes.Ecm;

			validDestTypes &= ~DestTypes.TabletDevice;

			return validDestTypes;
		}

		public static string GetMachineGuid()
		{
			var guid = GetGuidFromRegistry(RegistryView.Registry32);
			if (!String.IsNullOrEmpty(guid))
            {
				return guid;
            }
			guid = GetGuidFromRegistry(RegistryView.Registry64);
			if (!String.IsNullOrEmpty(guid))
			{
				return guid;
			}
			if (Type.GetType("Mono.Runtime") != null && File.Exists("/etc/machine-id"))
			{
				return File.ReadAllText("/etc/machine-id").Trim(); // Mono's registry has no machine GUID: the system's machine ID
			}
			throw new Exception("Registry key 'SOFTWARE\\Microsoft\\Cryptography\\MachineGuid' required for license purposes not found.");
		}

		public static TrapezePlugin MakeTrapezePlugin(Control parent, Trapeze trapeze, Control placeHolder)
		{
			PerformTrimChecks(trapeze, parent);

			TrapezePlugin trapezePlugin = new TrapezePlugin()
			{
				Name = "trapezeplugin",
				Parent = parent,

				Location = placeHolder.Location,
				Size = placeHolder.Size,
				Anchor = placeHolder.Anchor,

				TabIndex = placeHolder.TabIndex,
				TabStop = true
			};

			Log.Verbose($"MakeTrapezePlugin - Location: {trapezePlugin.Location}, Size: {trapezePlugin.Size}");

			return trapezePlugin;
		}

		private static string GetGuidFromRegistry(RegistryView view)
        {
			string keyName = @"SOFTWARE\Microsoft\Cryptography";
			using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
			using (var key = baseKey.OpenSubKey(keyName, RegistryKeyPermissionCheck.ReadSubTree))
			{
				var defaultValue = "GUID not found";
				String machineGuid = (String)key?.GetValue("MachineGuid", defaultValue);
				if (!String.IsNullOrEmpty(machineGuid) && machineGuid != defaultValue)
				{
					return machineGuid;
				}
			}
			return null;
		}

		[Conditional("DEBUG")]
		private static void AddBuildType(ref string version)
		{
			version = version + " - Debug";
		}
	}
}

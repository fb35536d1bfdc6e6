/*
 * Two helpers: one records a browser emulation value for ValvoZa.exe under the current user's
 * Internet Explorer FeatureControl key, the other picks the 32-bit Program Files path from
 * environment variables.
 */
using Microsoft.Win32;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ValvoZa.DW.Utils
{
    class Optimization
    {
		public static void SetIE8EmulationMode()
		{
			string appName = "ValvoZa.exe";
			string emulationKeyPath = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
			// Opened writable; a missing key is created, and an existing value for the app is
			// never overwritten.
			RegistryKey rk = Registry.CurrentUser.OpenSubKey(emulationKeyPath, true);
			if(rk == null)
			{
				rk = Registry.CurrentUser.CreateSubKey(emulationKeyPath);
				rk.SetValue(appName, "8000", RegistryValueKind.DWord);
				rk.Close();
			}
			else
			{
				if(rk.GetValue(appName) == null)
				{
					rk.SetValue(appName, "8000", RegistryValueKind.DWord);
				}
				rk.Close();
			}
		}

	public static String ProgramFilesx86()
	{
	    // IntPtr.Size 8 means a 64-bit process, and PROCESSOR_ARCHITEW6432 is set for a 32-bit
	    // process on 64-bit Windows; either way ProgramFiles(x86) is used, otherwise ProgramFiles
	    // is returned.
	    if (8 == IntPtr.Size
		|| (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))) 
		{
		    return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
		}
	
	    return Environment.GetEnvironmentVariable("ProgramFiles");
	}
    }
}

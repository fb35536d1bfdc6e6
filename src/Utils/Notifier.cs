/*
 * Shows modal message boxes for errors and warnings, serializing them through one lock so only one
 * box from this class is open at a time. The exception overloads show a fixed connection text
 * passed through Language.translate.getLangString for the current language setting, then return.
 * The string overloads show the given text under Application.ProductName with an Error icon and
 * then end the process with exit code 1, so Warn, Error(string) and DebugError(string) never
 * return. IsKnownScannerException checks an exception's exact type against a fixed set.
 */
using System;
using System.Windows.Forms;
using ValvoZa.DW.UserSettings;

namespace ValvoZa.DW.Utils
{
	public static class Notifier
	{
	    /// <summary>
	    /// Held while a box is open; a second thread calling Show waits until the first box is
	    /// closed.
	    /// </summary>
	    private static readonly object ShowMutex = new object();
	    private const String KnownException = "Driver Whiz is currently unable to connect to the database. We are sorry for the inconvenience.\nPlease retry again later.";
	    private const String UnknownException = "Driver Whiz has encountered a critical error and will need to close. We are sorry for the inconvenience.";
	    private const String ApplicationName = "Driver Whiz";

		public static void DebugError( Exception ex )
		{
			Show(ex, MessageBoxIcon.Error);
		}

		public static void DebugError( string message )
		{
			Show(message, MessageBoxIcon.Error);
		}

		public static void Warn( string message )
		{
			Show( message, MessageBoxIcon.Warning );
		}

		public static void Error( Exception ex )
		{
			Show( ex, MessageBoxIcon.Error );
		}

		public static void Error( string message )
		{
			Show( message, MessageBoxIcon.Error );
		}

	    private static void Show(Exception ex, MessageBoxIcon icon)
	    {
	        // The language setting is read before the lock is taken.
	        String language = GeneralSettings.GetInstance().Language.Value.ToString();
            lock (ShowMutex)
	        {
                MessageBox.Show(Language.translate.getLangString("Please make sure your internet connection is working and try scanning your computer again.", language), ApplicationName);
            }
        }

        private static void Show(string message, MessageBoxIcon icon)
	    {
	        lock (ShowMutex)
	        {
	            MessageBox.Show(message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
	            // Runs after the user closes the box and still inside the lock, so threads waiting
	            // on ShowMutex never get to show their boxes.
	            Environment.Exit(1);
	        }
	    }

	    public static Boolean IsKnownScannerException(Exception ex)
		{
			// Exact type comparison: subclasses of these types are not matched, and a null ex
			// throws NullReferenceException here.
			var type = ex.GetType();

			return	type == typeof(Scanner.HTTPException) ||
					type == typeof(Scanner.APIException) ||
					type == typeof(Scanner.FileIOException) ||
					type == typeof(Scanner.DRException) ||
					type == typeof(System.Net.WebException);
		}
	}
}

/*
 * Exposes the standard debugger and debug-output calls under the platform namespace by forwarding
 * each one to System.Diagnostics. Break and IsAttached act at run time. The Debug output methods
 * are conditional on DEBUG, so they produce output only when this assembly itself is built with
 * DEBUG defined, whatever the caller's build settings.
 */
using Crestron.SimplSharp;

namespace Crestron.SimplSharp
{
	public static class Debugger
	{
		/// <summary>
		/// True while a managed debugger is attached to the process.
		/// </summary>
		public static bool IsAttached 
		{  
			get { return System.Diagnostics.Debugger.IsAttached; }
		}

		public static void Break()
		{
			// Signals a breakpoint; with no debugger attached, the .NET Framework may offer to
			// launch one.
			System.Diagnostics.Debugger.Break();
		}

		public static void Write(object value)
		{
			System.Diagnostics.Debug.Write(value);
		}

		public static void Write(string message)
		{
			System.Diagnostics.Debug.Write(message);
		}

		/// <summary>
		/// The category is written before the message, followed by a colon.
		/// </summary>
		public static void Write(object value, string category)
		{
			System.Diagnostics.Debug.Write(value, category);
		}

		public static void Write(string message, string category)
		{
			System.Diagnostics.Debug.Write(message, category);
		}

		/// <summary>
		/// The WriteIf and WriteLineIf forms write only when condition is true, although the caller
		/// still evaluates the arguments.
		/// </summary>
		public static void WriteIf(bool condition, object value)
		{
            System.Diagnostics.Debug.WriteIf(condition, value);
		}

		public static void WriteIf(bool condition, string message)
		{
            System.Diagnostics.Debug.WriteIf(condition, message);
        }

		public static void WriteIf(bool condition, object value, string category)
		{
            System.Diagnostics.Debug.WriteIf(condition, value, category);
        }

		public static void WriteIf(bool condition, string message, string category)
		{
            System.Diagnostics.Debug.WriteIf(condition, message, category);
        }

		/// <summary>
		/// WriteLine forms add a line terminator and apply the current indent level.
		/// </summary>
		public static void WriteLine(object value)
		{
			System.Diagnostics.Debug.WriteLine(value);
		}

		public static void WriteLine(string message)
		{
            System.Diagnostics.Debug.WriteLine(message);
		}

		public static void WriteLine(object value, string category)
		{
			System.Diagnostics.Debug.WriteLine(value, category);
		}

		public static void WriteLine(string message, string category)
		{
            System.Diagnostics.Debug.WriteLine(message, category);
        }

		public static void WriteLineIf(bool condition, object value)
		{
            System.Diagnostics.Debug.WriteLineIf(condition, value);
		}

		public static void WriteLineIf(bool condition, string message)
		{
            System.Diagnostics.Debug.WriteLineIf(condition, message);
        }

		public static void WriteLineIf(bool condition, object value, string category)
		{
            System.Diagnostics.Debug.WriteLineIf(condition, value, category);
        }

		public static void WriteLineIf(bool condition, string message, string category)
		{
            System.Diagnostics.Debug.WriteLineIf(condition, message, category);
        }
	}
}

/*
 * Decides whether the executing assembly is licensed by combining .ATL license files with the
 * serial numbers reported by the framework's license manager, and builds the messages shown to
 * users. License files sit next to the executing assembly, and the parameterless GetLicenseState
 * tries a database-specific file before the default one. Most state checks follow one path: load
 * the license file, read the serial numbers, treat a null or empty list as Trial, and otherwise
 * ask the license for its state against a GUID. Trial licenses within five days of expiry also
 * produce a warning prompt. processLicenseState then turns a state into a message, returning an
 * empty string for states it has no text for, such as Valid and Trial.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;

using Act.Shared.Licensing;
using Act.Framework;
using IxviVex.License;
using System.Runtime.CompilerServices;
using AtlLicense = IxviVex.License.License;

namespace IxviVex
{
	public class Licensing
	{
		/// <summary>
		/// Framework instance that every instance method queries for serial numbers, the active
		/// user count and the current database; the static methods only read the license file.
		/// </summary>
		Act.Framework.ActFramework actfwk;

		#region ATL specific stuff
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static DateTime? GetExpiryDate(string atlFilename)
		{
			AtlLicense license = new AtlLicense(atlFilename);
			// DateTime.MaxValue marks a license without an end date, so callers get null instead
			// of a far-future date.
			if (license.ExpiryDate == DateTime.MaxValue) return null;
			return license.ExpiryDate;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetNotes(string atlFilename)
		{
			AtlLicense license = new AtlLicense(atlFilename);
			return license.Notes;
		}

		/// <summary>
		/// Returns the framework's serial numbers cast to a string array, used to list them in the
		/// InvalidSerialNumber message.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string[] getACTserialnumbers()
		{
			return (string[])actfwk.LicenseManager.GetSerialNumbers();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public AtlLicense.eLicenseState GetPerUserLicenseState(out int licenseUserCount)
		{
			string licenseFilename;
			AtlLicense atl;
			int activeUserCount;

			// Per-user checks always read the default file next to the assembly, never the
			// database-specific one.
			licenseFilename = GetDefaultLicenseFileName();

			atl = new AtlLicense(licenseFilename);

			activeUserCount = actfwk.Users.ActiveUserCount;

			// Notes carries the licensed user count; if it does not parse as an integer, 23 is
			// used as the limit. Example: Notes "10" with 12 active users gives NoLicense and
			// licenseUserCount 10.
			if (!int.TryParse(atl.Notes, out licenseUserCount))
				licenseUserCount = 23;

			// The seat check runs before the serial check, so an over-limit installation gets
			// NoLicense even if it has no serial numbers.
			if (activeUserCount > licenseUserCount)
			{
				return AtlLicense.eLicenseState.NoLicense;
			}

			var serialNumbers = (string[])actfwk.LicenseManager.GetSerialNumbers();
			if (serialNumbers != null && serialNumbers.Length != 0)
			{
				// Unlike the other checks, this one validates against a fixed GUID rather than the
				// executing assembly's GUID.
				AtlLicense.eLicenseState state = atl.GetLicenseState(new Guid("B3ACCA56-9A87-498A-BD15-99F726FC59DA"), serialNumbers);
				return state;
			}
			else
			{
				return AtlLicense.eLicenseState.Trial;
			}
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		public AtlLicense.eLicenseState GetLicenseState()
		{
			string currentLicenseFilename = GetDatabaseLicenseFileName();
			// A license file for the open database takes priority; the expiry prompt is discarded
			// on both paths.
			bool exists = File.Exists(currentLicenseFilename);

			if (!exists)
			{	// Fallback to the 'default' license
				string expiryPrompt;
				return GetLicenseState(GetDefaultLicenseFileName(), out expiryPrompt);
			}
			else
			{
				string expiryPrompt;
				return GetLicenseState(currentLicenseFilename, out expiryPrompt);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public AtlLicense.eLicenseState GetLicenseState(out string expiryPrompt)
		{
			// Always uses the default file, even when a database-specific file exists.
			return GetLicenseState(GetDefaultLicenseFileName(), out expiryPrompt);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public AtlLicense.eLicenseState GetLicenseState(string licenseFilename, out string expiryPrompt)
		{
			expiryPrompt = string.Empty;
			// A missing file gives NoLicense and leaves expiryPrompt empty.
			if (File.Exists(licenseFilename))
			{
				AtlLicense atl = new AtlLicense(licenseFilename);
				var serialNumbers = actfwk.LicenseManager.GetSerialNumbers();
				AtlLicense.eLicenseState found;
				if (serialNumbers != null && serialNumbers.Length != 0)
				{
					found = atl.GetLicenseState(GetCurrentAssemblyGuid(), serialNumbers);
				}
				else
				{
					found = AtlLicense.eLicenseState.Trial;
				}
				if (found == AtlLicense.eLicenseState.Trial)
				{
					// Example: an expiry date three days after today gives TotalDays 3, which is
					// under 5, so the prompt reads "in 3 days". A past date gives a negative
					// count, which also triggers the prompt.
					TimeSpan timeRemaining = atl.ExpiryDate - DateTime.Today;
					bool isAboutToExpire = timeRemaining.TotalDays < 5;
					if (isAboutToExpire)
					{
						expiryPrompt = "The current " + GetCurrentAssemblyName() + " license is expiring" + Environment.NewLine
							+ "in " + Math.Floor(timeRemaining.TotalDays) + " days. This license will expire on " + atl.ExpiryDate.ToString("dd-MM-yyyy") + "." + Environment.NewLine + Environment.NewLine
							+ "To prevent this process from being stopped, please contact your local Galtanex representative.";
					}
				}
				return found;
			}
			else
			{
				return AtlLicense.eLicenseState.NoLicense;
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public AtlLicense.eLicenseState GetLicenseState(string licenseFilename, out DateTime? expiryDate, out string expiryPrompt)
		{
			expiryDate = null;
			expiryPrompt = string.Empty;

			// Unlike the overload above, this one does not check that the file exists before
			// loading it.
			AtlLicense atl = new AtlLicense(licenseFilename);

			var serialNumbers = actfwk.LicenseManager.GetSerialNumbers();
			AtlLicense.eLicenseState found;
			if (serialNumbers != null && serialNumbers.Length != 0)
			{
				found = atl.GetLicenseState(GetCurrentAssemblyGuid(), serialNumbers);
			}
			else
			{
				found = AtlLicense.eLicenseState.Trial;
			}

			// expiryDate is filled only for Expired and Trial; for other states it stays null.
			if (found == AtlLicense.eLicenseState.Expired)
			{
				expiryDate = atl.ExpiryDate;
			}
			else if (found == AtlLicense.eLicenseState.Trial)
			{
				expiryDate = atl.ExpiryDate;

				TimeSpan timeRemaining = atl.ExpiryDate - DateTime.Today;
				bool isAboutToExpire = timeRemaining.TotalDays < 5;
				if (isAboutToExpire)
				{
					expiryPrompt = "Your current " + GetCurrentAssemblyName() + " license is expiring" + Environment.NewLine
						+ "in " + Math.Floor(timeRemaining.TotalDays) + " days. This license will expire on " + atl.ExpiryDate.ToString("dd-MM-yyyy") + "." + Environment.NewLine + Environment.NewLine
						+ "To prevent this process from being stopped, please contact your local Galtanex representative.";
				}
			}

			return found;
		}

		/// <summary>
		/// Judges the license purely by its expiry date, without consulting serial numbers or a
		/// GUID.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public AtlLicense.eLicenseState GetSubscriptionState(string licenseFilename, out DateTime? expiryDate, out string expiryPrompt)
		{
			expiryPrompt = string.Empty;

			var atl = new AtlLicense(licenseFilename);
			expiryDate = atl.ExpiryDate;

			TimeSpan timeRemaining = atl.ExpiryDate - DateTime.Today;
			bool isAboutToExpire = timeRemaining.TotalDays < 5;

			if (isAboutToExpire)
			{
				expiryPrompt = "The current " + GetCurrentAssemblyName() + " license is expiring in " + Math.Floor(timeRemaining.TotalDays)
					+ " days. The subscription will expire on " + atl.ExpiryDate.ToString("dd-MM-yyyy") + "."
					+ Environment.NewLine + Environment.NewLine
					+ "To prevent this process from being stopped, please contact your local Galtanex representative copying in info@galtanex.cloud";
			}

			// Today counts as valid: an expiry date equal to today gives 0 days and Valid, while
			// one day earlier gives -1 and Expired.
			bool isValid = timeRemaining.TotalDays >= 0;

			AtlLicense.eLicenseState result;
			if (isValid)
			{
				result = AtlLicense.eLicenseState.Valid;
			}
			else
			{
				result = AtlLicense.eLicenseState.Expired;
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public AtlLicense.eLicenseState GetLicenseState(Guid _PluignID, String _LicenseFilename)
		{
			// The serial numbers are passed through without the null or empty check that the other
			// overloads make.
			AtlLicense atl = new AtlLicense(_LicenseFilename);

			string[] serialnumbers = (string[])actfwk.LicenseManager.GetSerialNumbers();
			return atl.GetLicenseState(_PluignID, serialnumbers);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool isValidLicenseState(AtlLicense.eLicenseState licenseState)
		{
			// Trial counts as usable, so callers allow access during a trial period.
			return (licenseState == AtlLicense.eLicenseState.Valid || licenseState == AtlLicense.eLicenseState.Trial) ? true : false;
		}

		/// <summary>
		/// Uses the database-specific license when present, falling back to the default, then
		/// formats the result with the assembly's own names.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string processLicenseState() => processLicenseState(GetLicenseState());

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string processLicenseState(AtlLicense.eLicenseState licenseState) => processLicenseState(licenseState, GetCurrentAssemblyName() + ".ATL", GetCurrentAssemblyName() + " plugin");

		/// <summary>
		/// Produces the same message as the single-argument overload, built from the assembly name.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string processLicenseState(AtlLicense.eLicenseState _LicenseState, Boolean _Prompt) => processLicenseState(_LicenseState, GetCurrentAssemblyName() + ".ATL", GetCurrentAssemblyName() + " plugin");

		/// <summary>
		/// Derives both the license file name and the plugin name from the given product name, e.g.
		/// "Foo" becomes "Foo.ATL" and "Foo plugin".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string processLicenseState(AtlLicense.eLicenseState _LicenseState, String _ProductName) => processLicenseState(_LicenseState, _ProductName + ".ATL", _ProductName + " plugin");

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string processLicenseState(AtlLicense.eLicenseState _LicenseState, String _LicenseFilename, String _PluginName)
		{
			String ret_val;

			if (_LicenseState == AtlLicense.eLicenseState.Expired)
				ret_val = "You do not have a valid license for " + _PluginName + " plugin. Your license has expired." + Environment.NewLine
				+ "Please contact your local Galtanex representative copying in info@galtanex.cloud.";
			else if (_LicenseState == AtlLicense.eLicenseState.Invalid)
				ret_val = "You have an invalid license for " + _LicenseFilename + " plugin.";
			else if (_LicenseState == AtlLicense.eLicenseState.InvalidSerialNumber)
			{
				// The serial numbers are fetched again here, so the message lists what the
				// framework reports at the time of the call, one per line.
				String[] serialNumbers = this.getACTserialnumbers();
				StringBuilder message = new StringBuilder();

				foreach (var number in serialNumbers)
				{
					message.AppendLine(number);
				}

				ret_val = "Please contact your local Galtanex representative and supply them with the following license file; " + _LicenseFilename
				+ " as well as the following ACT serial number(s);" + Environment.NewLine + Environment.NewLine
				+ message.ToString();
			}
			else if (_LicenseState == AtlLicense.eLicenseState.NoLicense)
				ret_val = "You do not have a valid license for " + _LicenseFilename + " plugin.";
			else
				ret_val = string.Empty;

			return ret_val;
		}

		/// <summary>
		/// Builds a diagnostic text listing the license file, the framework's serial numbers, the
		/// expected assembly GUID and, for Trial, the remaining days.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetSerialNumbers(string licenseFilename)
		{
			StringBuilder message = new StringBuilder();

			message.AppendLine("License: " + licenseFilename);
			message.Append("Serial Numbers: ");

			AtlLicense license = new AtlLicense(licenseFilename);

			var serialNumbers = (string[])actfwk.LicenseManager.GetSerialNumbers();

			if (serialNumbers != null && serialNumbers.Length != 0)
			{
				for (int i = 0; i < serialNumbers.Length; i++)
				{
					message.Append(serialNumbers[i]);
					// Each serial number is followed by an explicit CRLF, and one blank line
					// follows the whole list.
					message.Append("\r\n");
				}
				message.AppendLine();
			}
			else
			{
				message.AppendLine("No serial numbers found.");
			}

			message.AppendLine((string.Format("\nActs expect guid={0}", GetCurrentAssemblyGuid())));

			AtlLicense.eLicenseState state;
			if (serialNumbers != null && serialNumbers.Length != 0)
			{
				state = license.GetLicenseState(GetCurrentAssemblyGuid(), serialNumbers);
			}
			else
			{
				// This follows the same Trial rule for an empty serial list as GetLicenseState.
				state = AtlLicense.eLicenseState.Trial;
			}

			if (state == AtlLicense.eLicenseState.Trial)
			{
				TimeSpan timeRemaining = license.ExpiryDate - DateTime.Today;
				// TotalDays is printed without rounding, so a fractional value can appear, unlike
				// the floored count in the prompts.
				message.AppendLine(string.Format("Days remaining: {0}", timeRemaining.TotalDays));
			}

			return message.ToString();
		}
		#endregion


		#region Assembly and license file helpers

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Guid GetCurrentAssemblyGuid()
		{
			Guid thisGuid;

			// Reads the GuidAttribute from the executing assembly, which is the GUID that licenses
			// are checked against.
			object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false);

			bool attributesFound = attributes.Length > 0;
			if (attributesFound)
			{
				thisGuid = new Guid(((GuidAttribute)attributes[0]).Value);
			}
			else
			{
				// Without the attribute, Guid.Empty is returned and passed on to license checks.
				thisGuid = Guid.Empty;
			}

			return thisGuid;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetCurrentAssemblyName()
		{
			AssemblyName execName = System.Reflection.Assembly.GetExecutingAssembly().GetName();
			return execName.Name;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetDefaultLicenseFileName()
		{
			var path = System.Reflection.Assembly.GetExecutingAssembly().Location;
			// Example: an assembly at dir\Plugin.dll maps to dir\Plugin.ATL.
			return Path.ChangeExtension(path, ".ATL");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetDatabaseLicenseFileName()
		{
			var defaultLicensePath = GetDefaultLicenseFileName();
			// Replaces the ".ATL" extension, so dir\Plugin.ATL becomes dir\Plugin.<database>.ATL,
			// where <database> is whatever CurrentDatabase converts to as a string.
			return Path.ChangeExtension(defaultLicensePath, "." + this.actfwk.CurrentDatabase + ".ATL");      // Database-specific license
		}
		#endregion
	}
}

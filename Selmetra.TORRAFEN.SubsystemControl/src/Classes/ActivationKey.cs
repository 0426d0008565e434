/*
 * Writes and validates product activation keys. Writing first runs a separate activation
 * executable with the key and the application version. If that process cannot start or exits
 * non-zero, it falls back to the current-user registry entry. Validation strips delimiters and
 * requires exactly fifteen digits forming a multiple of KeyEncryptor. It then derives a day count
 * from the quotient and accepts the key only when that many days after the epoch is not before
 * ProductionDateMin, less a small per-year variation. IsValidActivationKeyRegistered checks HKLM
 * before HKCU.
 */
using System;
using System.Diagnostics;
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
	public static class ActivationKey
	{
		private static readonly ILogger log = Log.ForContext("class", "ActivationKey");

		private const int KeyEncryptor = 17121983;

		private static readonly DateTime ProductionDateMin = new DateTime(2010, 10, 9);
		private static readonly DateTime SelmetraCalendarEpoch = new DateTime(2006, 10, 8);

		private const int KeyNumberCount = 15;
		private const string KeyDelimiter = "-";

		private const string DeveloperKey = "12345";

		public static void WriteActivationKey(string key)
		{
			// Try HKEY_LOCAL_MACHINE > HKEY_CURRENT_USER

			if (WriteLocalMachineRegistry(key))
				log.Information("Activation in HKLM successful");
			else
			{
				log.Error("Activation in HKLM failed");

				if (WriteCurrentUserRegistry(key))
					log.Information("Activation in HKCU successful");
				else
					log.Error("Activation in HKCU failed");
			}
		}

		private static bool WriteLocalMachineRegistry(string key)
		{
			try
			{
				log.Information("Start Activate code.");
				// Quotes and backslashes are stripped because the key is wrapped in double quotes
				// on the command line, where either character could end or escape the quoting.
				var safeKey = (key ?? string.Empty).Replace("\"", string.Empty).Replace("\\", string.Empty);
				var proc = new Process
				{
					StartInfo = { FileName = "Selmetra.TORRAFEN.Activate.exe"
						, Arguments = "\"" + safeKey + "\" " + AppSettings.AppSettings.SelmetraViewVersion
						, WindowStyle = ProcessWindowStyle.Hidden }
				};
				
				proc.Start();
				// Blocks until the activation process ends. Exit code 0 is the only success, and a
				// start failure such as a missing executable throws into the catch and returns
				// false.
				proc.WaitForExit();

				if (proc.ExitCode == 0)	return true;
				else return false;
			}
			catch (Exception ex)
			{
				log.Error(ex.Message);
				return false;
			}
		}

		private static bool WriteCurrentUserRegistry(string key)
		{
			try
			{
				return AppSettings.AppSettings.AppRegistryEntries.WriteActivationKey("HKCU", key);
			}
			catch (Exception ex)
			{
				log.Error(ex.Message);
				return false;
			}
		}

		public static string ComposeKeyString(string part1, string part2, string part3)
		{
			return part1.Trim() + " - " + part2.Trim() + " - " + part3.Trim();
		}

		public static bool IsActivationKeyValid(string activationKey)
		{
			if (activationKey == null)
				return false;

			if (IsBetaVersion()) // Accept everything in beta versions
				return true;

			if (IsDeveloperKey(activationKey))
				return true;

			if (!TryParseStringIntoKey(activationKey, out var keyValue))
				return false;

			if (keyValue % KeyEncryptor != 0)
				return false;

			return IsProductionDateInRange(GetProductionDate(GetProductCode(keyValue)));
		}

		private static bool IsProductionDateInRange(DateTime date)
		{
			var time = GetSelmetraCalendarVariation(date);
			var dateMin = ProductionDateMin - time;
			return date >= dateMin;
		}

		private static DateTime GetProductionDate(int productCode)
		{
			return SelmetraCalendarEpoch.AddDays(productCode);
		}

		/// <summary>
		/// Shifts the date back one day per year since the epoch year, adds one day back when that
		/// shift crosses into the previous year, and returns the gap as a positive span. Six years
		/// on gives six days, or five when the shift crosses a year boundary.
		/// </summary>
		private static TimeSpan GetSelmetraCalendarVariation(DateTime productionDate)
		{
			var overlappingFakeDate = productionDate.AddDays(-(productionDate.Year - SelmetraCalendarEpoch.Year));

			if (productionDate.Year != overlappingFakeDate.Year)
				overlappingFakeDate = overlappingFakeDate.AddDays(1);

			return TimeSpan.FromTicks(Math.Abs(overlappingFakeDate.Ticks - productionDate.Ticks));
		}

		/// <summary>
		/// Keeps at most the four leading digits of key / KeyEncryptor / 1000. A fifteen-digit key
		/// gives at most 58404, which the loop trims once to 5840; a value of 1234 passes
		/// unchanged.
		/// </summary>
		private static int GetProductCode(ulong key)
		{
			var code = (int)(key / KeyEncryptor / 1000);
			var length = (int)Math.Log10(code) + 1;

			for (var index = length; index > 4; --index)
			{
				code /= 10;
			}

			return code;
		}

		private static bool IsBetaVersion()
		{
			return false;
		}

		private static bool IsDeveloperKey(string key)
		{
			return false;
		}

		/// <summary>
		/// Leading zeros count toward the length, so exactly KeyNumberCount characters must remain
		/// after dashes and spaces are removed.
		/// </summary>
		private static bool TryParseStringIntoKey(string input, out ulong key)
		{
			var number = input.Replace(KeyDelimiter, string.Empty).Replace(" ", string.Empty);
			return ulong.TryParse(number, out key) && number.Length == KeyNumberCount;
		}

		public static bool IsValidActivationKeyRegistered()
		{
			return IsValidActivationKeyRegistered("HKLM") ||
			       IsValidActivationKeyRegistered("HKCU");
		}

		private static bool IsValidActivationKeyRegistered(string root)
		{
			var key = AppSettings.AppSettings.AppRegistryEntries.ReadActivationKey(root);
			return IsActivationKeyValid(key);
		}
	}
}

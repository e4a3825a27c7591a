/*
 * Static helpers for a device app, mostly thin P/Invoke wrappers over the native coredll library:
 * device ID, executable path, mutex release and battery level. The executable path is cached in
 * static state guarded by a lock after the first successful lookup. The class cannot be
 * instantiated, because its only constructor is private.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;

namespace Com.SellaTo.Utils.Mobile
{
	class MobileUtils
	{
		private const int MAX_PATH = 260;
		/// <summary>
		/// Equals the Win32 ERROR_ALREADY_EXISTS code, which CreateMutex reports as the last error
		/// when the named mutex already exists.
		/// </summary>
		public const int NATIVE_ERROR_ALREADY_EXISTS = 183;

		[DllImport("coredll.dll", SetLastError = false)]
		private static extern int GetDeviceUniqueID(
			[In, Out] byte[] appdata,
			int cbApplictionData,
			int dwDeviceIDVersion,
			[In, Out] byte[] deviceIDOuput,
			out uint pcbDeviceIDOutput);

		[DllImport("coredll.dll", EntryPoint = "GetModuleFileName", SetLastError = true)]
		private static extern int GetModuleFileName(IntPtr hModule, byte[] lpFilename, int nSize);

		[DllImport("coredll.dll", SetLastError = true)]
		public static extern IntPtr CreateMutex(
			IntPtr lpMutexAttributes, 
			bool InitialOwner, 
			string MutexName);

		/// <summary>Release ownership of a mutex object.</summary>
		[DllImport("coredll.dll", SetLastError = true)]
		public static extern bool ReleaseMutex(
			IntPtr hMutex);

		[DllImport("coredll")]
		private static extern uint GetSystemPowerStatusEx(
				SYSTEM_POWER_STATUS_EX lpSystemPowerStatus,
				bool fUpdate);

		[DllImport("coredll")]
		private static extern uint GetSystemPowerStatusEx2(
				SYSTEM_POWER_STATUS_EX2 lpSystemPowerStatus,
				uint dwLen,
				bool fUpdate);

		private MobileUtils()
		{
		}
		
		//http://msdn.microsoft.com/en-us/subscriptions/bb331016.aspx
		public static byte[] GetDeviceID(string AppString)
		{
			// Each character is narrowed to its low byte. For example, "AB" becomes {65, 66}, and
			// its length 2 is passed as the application data size.
			byte[] appData = new byte[AppString.Length];
			for (int i = 0; i < AppString.Length; i++)
			{
				appData[i] = (byte)AppString[i];
			}
			int szData = appData.Length;

			// The 20-byte buffer is passed with ID version 1 and is returned as is; the native
			// result code and the output size are not examined.
			byte[] buffOut = new byte[20];
			uint buffSize = 20;

            GetDeviceUniqueID(appData, szData, 1, buffOut, out buffSize);
			return buffOut;
		}

		private static object lock_s_GetEntryAssembly = new object();
		private static string s_GetEntryAssembly = null;
		public static string GetEntryAssembly()
		{
			// Double-checked locking: the path is looked up once and later calls skip the lock.
			if (s_GetEntryAssembly == null)
			{
				lock (lock_s_GetEntryAssembly)
				{
					if (s_GetEntryAssembly == null)
					{
                        // The name comes back as UTF-16. The 520 bytes hold MAX_PATH (260)
                        // characters, which is why nSize is in characters.
                        byte[] b = new byte[520]; // Max Path length on WinMo
                        int len = GetModuleFileName(IntPtr.Zero, b, MAX_PATH);
                        // len counts characters, so len * 2 bytes are decoded. On failure the
                        // cache stays null and the next call tries again.
                        if (len > 0)
                            s_GetEntryAssembly = System.Text.Encoding.Unicode.GetString(b, 0, len * 2);
					}
				}
			}
			return s_GetEntryAssembly;
		}

		public static bool DeregisterApplicationInstance(IntPtr hMutex)
		{
			// Returns ReleaseMutex's result. The handle itself stays open.
			return ReleaseMutex(hMutex);
		}

		public static string DisplayTimedPopup(
			string caption,
			string text,
			string option1,
			string option2,
			string defaultOption,
			int displaySeconds)
		{
			return defaultOption;
		}

		public static string GetWorkingDirectory()
		{
			// Uses the CodeBase of the assembly containing this class, not necessarily the
			// process's entry assembly.
			return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
		}

		public static double GetBatteryLevelPercent()
		{
			SYSTEM_POWER_STATUS_EX ps = new SYSTEM_POWER_STATUS_EX();
			// A nonzero return means success. The byte percentage is scaled to a fraction, so 85
			// becomes 0.85. On failure the method returns -1.
			if (GetSystemPowerStatusEx(ps, false) != 0)
			{
				return ((double)ps.BatteryLifePercent) / 100;
			}
			else
			{
				return -1;
			}
		}

		public static bool HasHardwareKeyboard()
		{
			// A missing Shell key is treated as no keyboard.
			Microsoft.Win32.RegistryKey r = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Shell");
			if (r == null)
			{
				return false;
			}
			// HasKeyboard defaults to 0 when absent, and any nonzero value means a keyboard is
			// present.
			int hasKeyboard = (int)r.GetValue("HasKeyboard", 0);
			r.Close();
            return (hasKeyboard != 0);
		}

		/// <summary>
		/// Field order mirrors the native extended power status layout. It repeats the basic fields
		/// and adds voltage, current, temperature and chemistry fields.
		/// </summary>
		private class SYSTEM_POWER_STATUS_EX2
		{
			public byte ACLineStatus;
			public byte BatteryFlag;
			public byte BatteryLifePercent;
			public byte Reserved1;
			public uint BatteryLifeTime;
			public uint BatteryFullLifeTime;
			public byte Reserved2;
			public byte BackupBatteryFlag;
			public byte BackupBatteryLifePercent;
			public byte Reserved3;
			public uint BackupBatteryLifeTime;
			public uint BackupBatteryFullLifeTime;
			public uint BatteryVoltage;
			public uint BatteryCurrent;
			public uint BatteryAverageCurrent;
			public uint BatteryAverageInterval;
			public uint BatterymAHourConsumed;
			public uint BatteryTemperature;
			public uint BackupBatteryVoltage;
			public byte BatteryChemistry;
		}

		/// <summary>
		/// Field order mirrors the native power status layout. Only BatteryLifePercent is read
		/// after the call.
		/// </summary>
		private class SYSTEM_POWER_STATUS_EX
		{
			public byte ACLineStatus;
			public byte BatteryFlag;
			public byte BatteryLifePercent;
			public byte Reserved1;
			public uint BatteryLifeTime;
			public uint BatteryFullLifeTime;
			public byte Reserved2;
			public byte BackupBatteryFlag;
			public byte BackupBatteryLifePercent;
			public byte Reserved3;
			public uint BackupBatteryLifeTime;
			public uint BackupBatteryFullLifeTime;
		}
	}
}

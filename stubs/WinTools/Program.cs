// Stand-in for Windows' command-line tools bcdedit.exe, bcdboot.exe, diskpart.exe, mountvol.exe and
// dism.exe on a machine without Windows. One program, copied by the build under each tool's name
// into stubs/bin/; it acts as the tool whose file name it was started as, prints what the real
// tool prints (same layout and wording) computed from the machine state of MachineState.cs, and
// changes that state for the commands that change it. Exit codes and error texts follow the real
// tools: 0 on success, non-zero with the tool's error text on failure.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace WinTools
{
	/// <summary>A failure the real tool reports with this text and exit code.</summary>
	public class ToolException : Exception
	{
		public int ExitCode;

		public ToolException(string message, int exitCode) : base(message)
		{
			ExitCode = exitCode;
		}
	}

	public static class Program
	{
		public static int Main(string[] args)
		{
			Console.OutputEncoding = new UTF8Encoding(false);
			string tool = Path.GetFileNameWithoutExtension(typeof(Program).Assembly.Location).ToLowerInvariant();
			try
			{
				switch (tool)
				{
					case "diskpart": return DiskPart.Run(args);
					case "mountvol": return MountVol.Run(args);
					case "bcdedit": return BcdEdit.Run(args);
					case "bcdboot": return BcdBoot.Run(args);
					case "dism": return Dism.Run(args);
				}
				Console.Error.WriteLine("Start this program as bcdedit.exe, bcdboot.exe, diskpart.exe, mountvol.exe or dism.exe.");
				return 1;
			}
			catch (ToolException failure)
			{
				Console.WriteLine(failure.Message);
				return failure.ExitCode;
			}
		}

		/// <summary>
		/// Sizes as diskpart prints them, at most four digits, rounded down: the next unit (B, KB,
		/// MB, GB, TB) once the number reaches 10000 ("1024 KB", "100 MB", "7640 MB", "16 GB").
		/// </summary>
		public static string FormatSize(ulong bytes)
		{
			string[] units = { "B", "KB", "MB", "GB", "TB" };
			int unit = 0;
			ulong value = bytes;
			while (unit < units.Length - 1 && value >= 10000)
			{
				value /= 1024;
				unit++;
			}
			return value + " " + units[unit];
		}

		/// <summary>Splits a diskpart line into words; double quotes group, and are dropped.</summary>
		public static List<string> SplitWords(string line)
		{
			List<string> words = new List<string>();
			StringBuilder word = new StringBuilder();
			bool quoted = false, any = false;
			foreach (char c in line)
			{
				if (c == '"') { quoted = !quoted; any = true; continue; }
				if (!quoted && Char.IsWhiteSpace(c))
				{
					if (any) words.Add(word.ToString());
					word.Clear();
					any = false;
					continue;
				}
				word.Append(c);
				any = true;
			}
			if (any) words.Add(word.ToString());
			return words;
		}
	}
}

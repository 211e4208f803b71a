// Stand-ins for Windows' mountvol.exe (list volume GUID paths with their mount points; create,
// delete and list a mount point) and dism.exe (/Apply-Image, handed on to wimlib-imagex apply into
// the target volume's folder), working on MachineState.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace WinTools
{
	public static class MountVol
	{
		public static int Run(string[] args)
		{
			MachineState state = MachineState.Load();
			if (args.Length == 0)
			{
				Usage(state);
				return 0;
			}
			if (args.Length != 2) throw new ToolException("The parameter is incorrect.", 1);
			string path = args[0];
			string option = args[1];
			bool letter = path.TrimEnd('\\').Length == 2 && path[1] == ':';

			MountPointState mount = null;
			if (option.Equals("/L", StringComparison.OrdinalIgnoreCase))
			{
				VolumeState volume = letter ? state.VolumeByLetter(path.Substring(0, 1)) : state.MountedAt(path, out mount);
				if (volume == null) throw new ToolException("The file or directory is not a reparse point.", 1);
				Console.WriteLine("    " + volume.GuidPath);
				return 0;
			}
			if (option.Equals("/D", StringComparison.OrdinalIgnoreCase))
			{
				VolumeState volume = letter ? state.VolumeByLetter(path.Substring(0, 1)) : state.MountedAt(path, out mount);
				if (volume == null) throw new ToolException("The file or directory is not a reparse point.", 1);
				if (letter) volume.Letter = "";
				else volume.MountPoints.Remove(mount);
				state.Save();
				return 0;
			}
			// Of the switches the usage text lists, only /L and /D are handled. /P, /R, /N, /E and
			// /S end here as an incorrect parameter, unlike mountvol, which carries them out.
			if (option.StartsWith("/"))
				throw new ToolException("The parameter is incorrect.", 1);

			string rest;
			VolumeState target = state.Resolve(option, out rest);
			if (target == null || rest != "" || !option.Contains("Volume{"))
				throw new ToolException("The volume name specified is not valid.", 1);
			if (letter)
			{
				if (state.VolumeByLetter(path.Substring(0, 1)) != null)
					throw new ToolException("The directory is not empty.", 1);
				if (!String.IsNullOrEmpty(target.Letter))
					throw new ToolException("The volume already has a drive letter.", 1);
				target.Letter = path.Substring(0, 1).ToUpperInvariant();
			}
			else
			{
				string host = state.HostPath(path);
				VolumeState parent = state.Resolve(path, out rest, false);
				if (parent == null || rest == "" || host == null || !Directory.Exists(host))
					throw new ToolException("The system cannot find the file specified.", 1);
				if (Directory.GetFileSystemEntries(host).Length > 0 || state.MountedAt(path, out mount) != null)
					throw new ToolException("The directory is not empty.", 1);
				if (parent.FileSystem != "NTFS" || parent == target)
					throw new ToolException("The parameter is incorrect.", 1);
				state.AddMountPoint(target, path);
			}
			state.Save();
			return 0;
		}

		static void Usage(MachineState state)
		{
			Console.WriteLine("Creates, deletes, or lists a volume mount point.");
			Console.WriteLine();
			Console.WriteLine("MOUNTVOL [drive:]path VolumeName");
			Console.WriteLine("MOUNTVOL [drive:]path /D");
			Console.WriteLine("MOUNTVOL [drive:]path /L");
			Console.WriteLine("MOUNTVOL [drive:]path /P");
			Console.WriteLine("MOUNTVOL /R");
			Console.WriteLine("MOUNTVOL /N");
			Console.WriteLine("MOUNTVOL /E");
			Console.WriteLine("MOUNTVOL drive: /S");
			Console.WriteLine();
			Console.WriteLine("    path        Specifies the existing NTFS directory where the mount");
			Console.WriteLine("                point will reside.");
			Console.WriteLine("    VolumeName  Specifies the volume name that is the target of the mount");
			Console.WriteLine("                point.");
			Console.WriteLine("    /D          Removes the volume mount point from the specified directory.");
			Console.WriteLine("    /L          Lists the mounted volume name for the specified directory.");
			Console.WriteLine("    /P          Removes the volume mount point from the specified directory,");
			Console.WriteLine("                dismounts the volume, and makes the volume not mountable.");
			Console.WriteLine("                You can make the volume mountable again by creating a volume");
			Console.WriteLine("                mount point.");
			Console.WriteLine("    /R          Removes volume mount point directories and registry settings");
			Console.WriteLine("                for volumes that are no longer in the system.");
			Console.WriteLine("    /N          Disables automatic mounting of new volumes.");
			Console.WriteLine("    /E          Re-enables automatic mounting of new volumes.");
			Console.WriteLine("    /S          Mount the EFI System Partition on the given drive.");
			Console.WriteLine();
			Console.WriteLine("Possible values for VolumeName along with current mount points are:");
			Console.WriteLine();
			foreach (VolumeState volume in state.Volumes)
			{
				Console.WriteLine("    " + volume.GuidPath);
				List<string> mounts = new List<string>();
				if (!String.IsNullOrEmpty(volume.Letter)) mounts.Add(volume.Letter + ":\\");
				mounts.AddRange(volume.MountPoints.Select(m => state.MountText(m)));
				if (mounts.Count == 0) Console.WriteLine("        *** NO MOUNT POINTS ***");
				foreach (string mount in mounts) Console.WriteLine("        " + mount);
				Console.WriteLine();
			}
		}
	}

	public static class Dism
	{
		const string LogLine = "The DISM log file can be found at X:\\windows\\Logs\\DISM\\dism.log";

		static ToolException Error(int code, string text)
		{
			return new ToolException("Error: " + code + "\n\n" + text + "\n\n" + LogLine, code);
		}

		public static int Run(string[] args)
		{
			Console.WriteLine();
			Console.WriteLine("Deployment Image Servicing and Management tool");
			Console.WriteLine("Version: 10.0.19041.844");
			Console.WriteLine();
			MachineState state = MachineState.Load();

			string image = null, index = null, applyDir = null;
			bool apply = false;
			foreach (string arg in args)
			{
				int colon = arg.IndexOf(':');
				string name = (colon > 0 ? arg.Substring(0, colon) : arg).ToLowerInvariant();
				string value = colon > 0 ? arg.Substring(colon + 1) : null;
				if (name == "/apply-image") apply = true;
				else if (name == "/imagefile") image = value;
				else if (name == "/index") index = value;
				else if (name == "/applydir") applyDir = value;
				else throw Error(87, "The " + arg + " option is unknown.\nFor more information, refer to the help by running DISM.exe /?.");
			}
			if (!apply) throw Error(87, "No operation was specified.\nFor more information, refer to the help by running DISM.exe /?.");
			uint number;
			if (image == null || applyDir == null || index == null || !UInt32.TryParse(index, out number) || number == 0)
				throw Error(87, "The parameter is incorrect.");

			string wim = state.HostPath(image);
			if (wim == null || !File.Exists(wim)) throw Error(2, "The system cannot find the file specified.");
			string rest;
			VolumeState volume = state.Resolve(applyDir, out rest);
			string target = state.HostPath(applyDir);
			if (volume == null || volume.FileSystem == "RAW" || target == null || !Directory.Exists(target))
				throw Error(3, "The system cannot find the path specified.");

			Console.WriteLine("Applying image");
			Process wimlib = new Process();
			wimlib.StartInfo.FileName = "wimlib-imagex";
			wimlib.StartInfo.Arguments = "apply " + Quote(wim) + " " + number + " " + Quote(target);
			wimlib.StartInfo.UseShellExecute = false;
			wimlib.StartInfo.RedirectStandardOutput = true;
			wimlib.StartInfo.RedirectStandardError = true;
			wimlib.Start();
			System.Threading.Tasks.Task<string> errors = wimlib.StandardError.ReadToEndAsync();
			string messages = wimlib.StandardOutput.ReadToEnd();
			wimlib.WaitForExit();
			if (wimlib.ExitCode != 0)
			{
				Console.Error.Write(messages + errors.Result);
				if (errors.Result.Contains("not a valid image"))
					throw Error(87, "The parameter is incorrect.");
				throw Error(13, "The data is invalid.");
			}
			// The bar is printed once, at 100%, after wimlib-imagex ends, unlike DISM, which
			// updates it while applying.
			Console.WriteLine("[==========================100.0%==========================]");
			Console.WriteLine("The operation completed successfully.");
			return 0;
		}

		/// <summary>Single quotes for Mono's POSIX-style splitting of Arguments.</summary>
		static string Quote(string text)
		{
			return "'" + text.Replace("'", "'\\''") + "'";
		}
	}
}

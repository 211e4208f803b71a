// Stand-in for Windows' diskpart.exe: runs a script (diskpart /s <file>, or lines on standard input)
// against the disks, partitions and volumes of MachineState. Commands: list disk|partition|volume,
// select disk|partition|volume, detail disk|partition|volume, create partition primary|efi|msr
// [size=<MB>] [offset=<KB>] [id=<type>], set id=, gpt attributes=, active, inactive, delete
// partition [override], delete volume, convert gpt|mbr, uniqueid disk [id=], format [fs=] [label=]
// [quick], assign [letter=|mount=], remove [letter=|mount=|all], clean, rescan, rem, exit; "noerr"
// keeps a script going after a failure. Exit codes as diskpart's: 0 success, 3 script file not
// opened, 4 a service (VDS) failure, 5 a syntax or selection error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace WinTools
{
	public static class DiskPart
	{
		const string BasicData = "{ebd0a0a2-b9e5-4433-87c0-68b6b72699c7}";
		const string Esp = "{c12a7328-f81f-11d2-ba4b-00a0c93ec93b}";
		const string Msr = "{e3c9e316-0b5c-4db8-817d-f92df00215ae}";
		const string Recovery = "{de94bba4-06d1-4d40-a16a-bfd50179d6ac}";
		const ulong NoDriveLetter = 0x8000000000000000;
		const ulong Hidden = 0x4000000000000000;
		const ulong Required = 0x1;
		const ulong MB = 1048576;

		static MachineState state;
		static DiskState disk;
		static PartitionState partition;
		static VolumeState volume;
		static bool changed;
		static StringBuilder output;

		public static int Run(string[] args)
		{
			state = MachineState.Load();
			Console.WriteLine();
			Console.WriteLine("Microsoft DiskPart version 10.0.19041.964");
			Console.WriteLine();
			Console.WriteLine("Copyright (C) Microsoft Corporation.");
			Console.WriteLine("On computer: " + state.Name);

			string[] lines;
			if (args.Length >= 2 && args[0].Equals("/s", StringComparison.OrdinalIgnoreCase))
			{
				try
				{
					lines = File.ReadAllLines(args[1]);
				}
				catch (Exception)
				{
					Console.WriteLine();
					Console.WriteLine("DiskPart was unable to open or read the script file " + args[1] + ".");
					return 3;
				}
			}
			else if (args.Length == 0)
			{
				lines = Console.In.ReadToEnd().Split('\n');
			}
			else
			{
				Console.WriteLine();
				Console.WriteLine("The arguments specified on the command line are not valid.");
				return 2;
			}

			foreach (string raw in lines)
			{
				List<string> words = Program.SplitWords(raw.Trim());
				if (words.Count == 0 || Is(words[0], "rem")) continue;
				bool noerr = words.Any(w => w.Equals("noerr", StringComparison.OrdinalIgnoreCase));
				words.RemoveAll(w => w.Equals("noerr", StringComparison.OrdinalIgnoreCase));
				output = new StringBuilder();
				changed = false;
				if (Is(words[0], "exit"))
				{
					Console.WriteLine();
					Console.WriteLine("Leaving DiskPart...");
					break;
				}
				try
				{
					Execute(words);
					if (output.Length > 0) Console.WriteLine();
					Console.Write(output.ToString());
				}
				catch (ToolException failure)
				{
					Console.WriteLine();
					Console.Write(output.ToString());
					Console.WriteLine(failure.Message);
					if (changed) state.Save();
					if (!noerr) return failure.ExitCode;
				}
				if (changed) state.Save();
			}
			return 0;
		}

		static bool Is(string word, string keyword)
		{
			word = word.ToLowerInvariant();
			return word == keyword || (word.Length >= 3 && keyword.StartsWith(word));
		}

		static void Line(string text)
		{
			output.Append(text).Append('\n');
		}

		static ToolException Syntax(string help)
		{
			return new ToolException("The arguments specified for this command are not valid.\nFor more information on the command type: HELP " + help, 5);
		}

		static ToolException Vds(string text)
		{
			return new ToolException("Virtual Disk Service error:\n" + text, 4);
		}

		static string Param(List<string> words, string name)
		{
			foreach (string word in words)
			{
				int equals = word.IndexOf('=');
				if (equals > 0 && word.Substring(0, equals).Equals(name, StringComparison.OrdinalIgnoreCase))
					return word.Substring(equals + 1);
			}
			return null;
		}

		static bool Flag(List<string> words, string name)
		{
			return words.Any(w => w.Equals(name, StringComparison.OrdinalIgnoreCase));
		}

		static void Execute(List<string> w)
		{
			string second = w.Count > 1 ? w[1] : "";
			if (Is(w[0], "list"))
			{
				if (Is(second, "disk")) ListDisk();
				else if (Is(second, "partition")) ListPartition();
				else if (Is(second, "volume")) ListVolume(state.Volumes);
				else throw Syntax("LIST");
			}
			else if (Is(w[0], "select"))
			{
				if (w.Count < 3) throw Syntax("SELECT");
				if (Is(second, "disk")) SelectDisk(w[2]);
				else if (Is(second, "partition")) SelectPartition(w[2]);
				else if (Is(second, "volume")) SelectVolume(w[2]);
				else throw Syntax("SELECT");
			}
			else if (Is(w[0], "detail"))
			{
				if (Is(second, "disk")) DetailDisk();
				else if (Is(second, "partition")) DetailPartition();
				else if (Is(second, "volume")) DetailVolume();
				else throw Syntax("DETAIL");
			}
			else if (Is(w[0], "create"))
			{
				if (!Is(second, "partition") || w.Count < 3) throw Syntax("CREATE");
				CreatePartition(w[2].ToLowerInvariant(), w);
			}
			else if (Is(w[0], "delete"))
			{
				if (Is(second, "partition")) DeletePartition(Flag(w, "override"));
				else if (Is(second, "volume")) DeleteVolume();
				else throw Syntax("DELETE");
			}
			else if (Is(w[0], "set")) SetId(Param(w, "id"));
			else if (Is(w[0], "gpt")) GptAttributes(Param(w, "attributes"));
			else if (Is(w[0], "active")) Active(true);
			else if (Is(w[0], "inactive")) Active(false);
			else if (Is(w[0], "convert"))
			{
				if (Is(second, "gpt")) Convert("GPT");
				else if (Is(second, "mbr")) Convert("MBR");
				else throw Syntax("CONVERT");
			}
			else if (Is(w[0], "uniqueid"))
			{
				if (!Is(second, "disk")) throw Syntax("UNIQUEID");
				UniqueId(Param(w, "id"));
			}
			else if (Is(w[0], "format")) Format(Param(w, "fs") ?? "NTFS", Param(w, "label") ?? "");
			else if (Is(w[0], "assign")) Assign(Param(w, "letter"), Param(w, "mount"));
			else if (Is(w[0], "remove")) Remove(Param(w, "letter"), Param(w, "mount"), Flag(w, "all"));
			else if (Is(w[0], "clean")) Clean();
			else if (Is(w[0], "rescan"))
			{
				// Rescan only prints diskpart's messages. Nothing is reloaded from MachineState,
				// whereas diskpart actually rescans the disks.
				Line("Please wait while DiskPart scans your configuration...");
				Line("");
				Line("DiskPart has finished scanning your configuration.");
			}
			else
			{
				throw new ToolException("Microsoft DiskPart version 10.0.19041.964\n\n"
					+ "ACTIVE      - Mark the selected partition as active.\n"
					+ "ASSIGN      - Assign a drive letter or mount point to the selected volume.\n"
					+ "CLEAN       - Clear the configuration information, or all information, off the\n              disk.\n"
					+ "CONVERT     - Convert between different disk formats.\n"
					+ "CREATE      - Create a volume, partition or virtual disk.\n"
					+ "DELETE      - Delete an object.\n"
					+ "DETAIL      - Provide details about an object.\n"
					+ "EXIT        - Exit DiskPart.\n"
					+ "FORMAT      - Format the volume or partition.\n"
					+ "GPT         - Assign attributes to the selected GPT partition.\n"
					+ "INACTIVE    - Mark the selected partition as inactive.\n"
					+ "LIST        - Display a list of objects.\n"
					+ "REM         - Does nothing. This is used to comment scripts.\n"
					+ "REMOVE      - Remove a drive letter or mount point assignment.\n"
					+ "RESCAN      - Rescan the computer looking for disks and volumes.\n"
					+ "SELECT      - Shift the focus to an object.\n"
					+ "SET         - Set the partition type.\n"
					+ "UNIQUEID    - Displays or sets the GUID partition table (GPT) identifier or\n              master boot record (MBR) signature of a disk.", 5);
			}
		}

		#region list / select / detail

		static void DiskHeader()
		{
			Line("  Disk ###  Status         Size     Free     Dyn  Gpt");
			Line("  --------  -------------  -------  -------  ---  ---");
		}

		static void DiskRow(DiskState d)
		{
			// In this stub every disk shows as Online and the Dyn column is always blank. Diskpart
			// shows offline disks and marks dynamic ones.
			Line(((d == disk ? "* " : "  ") + ("Disk " + d.Number).PadRight(8) + "  " + "Online".PadRight(13) + "  "
				+ Program.FormatSize(d.Size).PadLeft(7) + "  " + Program.FormatSize(d.Free).PadLeft(7) + "  "
				+ "   " + "  " + (d.IsGpt ? " * " : "   ")).TrimEnd());
		}

		static void ListDisk()
		{
			if (state.Disks.Count == 0)
			{
				Line("There are no fixed disks to show.");
				return;
			}
			DiskHeader();
			foreach (DiskState d in state.Disks) DiskRow(d);
		}

		static string PartitionKind(DiskState d, PartitionState p)
		{
			if (!d.IsGpt) return p.TypeByte == 0x05 || p.TypeByte == 0x0F ? "Extended" : "Primary";
			switch (p.GptType.ToLowerInvariant())
			{
				case Esp: return "System";
				case Msr: return "Reserved";
				case BasicData: return "Primary";
				case Recovery: return "Recovery";
			}
			return "Unknown";
		}

		static void ListPartition()
		{
			if (disk == null) throw new ToolException("There is no disk selected to list partitions.\nPlease select a disk and try again.", 5);
			if (disk.Partitions.Count == 0)
			{
				Line("There are no partitions on this disk to show.");
				return;
			}
			Line("  Partition ###  Type              Size     Offset");
			Line("  -------------  ----------------  -------  -------");
			foreach (PartitionState p in disk.Partitions)
				Line((p == partition ? "* " : "  ") + ("Partition " + disk.NumberOf(p)).PadRight(13) + "  " + PartitionKind(disk, p).PadRight(16) + "  "
					+ Program.FormatSize(p.Size).PadLeft(7) + "  " + Program.FormatSize(p.Offset).PadLeft(7));
		}

		static string VolumeInfo(VolumeState v)
		{
			PartitionState p = state.PartitionOf(v);
			DiskState d = p == null ? null : state.DiskOf(p);
			if (d == null) return "";
			if (d.IsGpt && p.GptType.ToLowerInvariant() == Esp) return "System";
			if (!d.IsGpt && p.Active) return "System";
			if (d.IsGpt ? (p.Attributes & Hidden) != 0 : IsHiddenMbrType(p.TypeByte)) return "Hidden";
			return "";
		}

		static bool IsHiddenMbrType(byte type)
		{
			return new byte[] { 0x11, 0x14, 0x16, 0x17, 0x1B, 0x1C, 0x1E, 0x27 }.Contains(type);
		}

		static void ListVolume(IEnumerable<VolumeState> volumes)
		{
			if (!volumes.Any())
			{
				Line("There are no volumes.");
				return;
			}
			Line("  Volume ###  Ltr  Label        Fs     Type        Size     Status     Info");
			Line("  ----------  ---  -----------  -----  ----------  -------  ---------  --------");
			foreach (VolumeState v in volumes)
			{
				string label = v.Label.Length > 11 ? v.Label.Substring(0, 11) : v.Label;
				// Type is always Partition and Status always Healthy here. Diskpart also lists
				// removable and optical volumes and reports their actual state.
				Line(((v == volume ? "* " : "  ") + ("Volume " + state.Volumes.IndexOf(v)).PadRight(10) + "  "
					+ (" " + (String.IsNullOrEmpty(v.Letter) ? " " : v.Letter) + " ") + "  " + label.PadRight(11) + "  "
					+ v.FileSystem.PadRight(5) + "  " + "Partition".PadRight(10) + "  " + Program.FormatSize(state.VolumeSize(v)).PadLeft(7) + "  "
					+ "Healthy".PadRight(9) + "  " + VolumeInfo(v)).TrimEnd());
			}
		}

		static void SelectDisk(string which)
		{
			int number;
			DiskState found = Int32.TryParse(which, out number) ? state.Disks.FirstOrDefault(d => d.Number == number) : null;
			partition = null;
			volume = null;
			if (found == null)
			{
				disk = null;
				throw new ToolException("The disk you specified is not valid.\n\nThere is no disk selected.", 5);
			}
			disk = found;
			Line("Disk " + disk.Number + " is now the selected disk.");
		}

		static void SelectPartition(string which)
		{
			if (disk == null) throw new ToolException("There is no disk selected to set the partition.\nPlease select a disk and try again.", 5);
			int number;
			if (!Int32.TryParse(which, out number) || number < 1 || number > disk.Partitions.Count)
			{
				partition = null;
				volume = null;
				throw new ToolException("The partition you specified is not valid.\nPlease select a valid partition.\n\nThere is no partition selected.", 5);
			}
			partition = disk.Partitions[number - 1];
			volume = state.VolumeOf(partition);
			Line("Partition " + number + " is now the selected partition.");
		}

		static void SelectVolume(string which)
		{
			int number;
			VolumeState found;
			if (Int32.TryParse(which, out number))
				found = number >= 0 && number < state.Volumes.Count ? state.Volumes[number] : null;
			else if (which.TrimEnd(':').Length == 1)
				found = state.VolumeByLetter(which);
			else
			{
				string rest;
				found = state.Resolve(which, out rest);
				if (rest != "") found = null;
			}
			if (found == null)
			{
				volume = null;
				throw new ToolException("The volume you selected is not valid or does not exist.", 5);
			}
			volume = found;
			partition = state.PartitionOf(volume);
			disk = partition == null ? disk : state.DiskOf(partition);
			Line("Volume " + state.Volumes.IndexOf(volume) + " is the selected volume.");
		}

		static DiskState NeedDisk()
		{
			if (disk == null) throw new ToolException("There is no disk selected.\nPlease select a disk and try again.", 5);
			return disk;
		}

		static PartitionState NeedPartition()
		{
			if (partition == null) throw new ToolException("There is no partition selected.\nPlease select a partition and try again.", 5);
			return partition;
		}

		static VolumeState NeedVolume()
		{
			if (volume == null) throw new ToolException("There is no volume selected.\nPlease select a volume and try again.", 5);
			return volume;
		}

		static void DetailDisk()
		{
			DiskState d = NeedDisk();
			Line(d.Model);
			Line("Disk ID: " + d.DiskId);
			Line("Type   : " + d.BusType);
			Line("Status : Online");
			// The path, target and location values and the boot, pagefile, hibernation, crashdump
			// and clustered flags are fixed here. Diskpart reports each disk's actual values.
			Line("Path   : 0");
			Line("Target : 0");
			Line("LUN ID : " + d.Number);
			Line("Location Path : UNAVAILABLE");
			Line("Current Read-only State : No");
			Line("Read-only  : No");
			Line("Boot Disk  : No");
			Line("Pagefile Disk  : No");
			Line("Hibernation File Disk  : No");
			Line("Crashdump Disk  : No");
			Line("Clustered Disk  : No");
			Line("");
			List<VolumeState> volumes = d.Partitions.Select(p => state.VolumeOf(p)).Where(v => v != null).ToList();
			ListVolume(volumes);
		}

		static void DetailPartition()
		{
			PartitionState p = NeedPartition();
			Line("Partition " + disk.NumberOf(p));
			if (disk.IsGpt)
			{
				string type = p.GptType.ToLowerInvariant();
				bool hidden = type == Esp || type == Msr || (p.Attributes & Hidden) != 0;
				Line("Type    : " + type.Trim('{', '}'));
				Line("Hidden  : " + (hidden ? "Yes" : "No"));
				Line("Required: " + ((p.Attributes & Required) != 0 ? "Yes" : "No"));
				Line("Attrib  : 0X" + p.Attributes.ToString("X16"));
			}
			else
			{
				Line("Type  : " + p.TypeByte.ToString("X2"));
				Line("Hidden: " + (IsHiddenMbrType(p.TypeByte) ? "Yes" : "No"));
				Line("Active: " + (p.Active ? "Yes" : "No"));
			}
			Line("Offset in Bytes: " + p.Offset);
			Line("");
			VolumeState v = state.VolumeOf(p);
			if (v == null) Line("There is no volume associated with this partition.");
			else ListVolume(new[] { v });
		}

		static void DetailVolume()
		{
			VolumeState v = NeedVolume();
			PartitionState p = state.PartitionOf(v);
			DiskHeader();
			DiskRow(state.DiskOf(p));
			Line("");
			Line("Read-only              : No");
			Line("Hidden                 : " + (VolumeInfo(v) == "Hidden" ? "Yes" : "No"));
			Line("No Default Drive Letter: " + (state.DiskOf(p).IsGpt && (p.Attributes & NoDriveLetter) != 0 ? "Yes" : "No"));
			Line("Shadow Copy            : No");
			Line("Offline                : No");
			Line("BitLocker Encrypted    : No");
			Line("Installable            : Yes");
			if (v.FileSystem != "RAW")
			{
				ulong size = state.VolumeSize(v);
				ulong used = (ulong)new DirectoryInfo(state.VolumeFolder(v)).GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
				Line("");
				Line("Volume Capacity        : " + Program.FormatSize(size).PadLeft(7));
				Line("Volume Free Space      : " + Program.FormatSize(used > size ? 0 : size - used).PadLeft(7));
			}
		}

		#endregion

		#region changes

		static bool HasVolume(DiskState d, PartitionState p)
		{
			if (!d.IsGpt) return p.TypeByte != 0x05 && p.TypeByte != 0x0F;
			string type = p.GptType.ToLowerInvariant();
			return type == BasicData || type == Esp || type == Recovery;
		}

		static void CreatePartition(string kind, List<string> w)
		{
			DiskState d = NeedDisk();
			// Only primary, efi and msr are accepted. Diskpart also creates extended and logical
			// partitions, which this stub rejects as a syntax error.
			if (kind != "primary" && kind != "efi" && kind != "msr") throw Syntax("CREATE PARTITION");
			ulong sizeMB = 0, offsetKB = 0;
			string size = Param(w, "size"), offset = Param(w, "offset"), id = Param(w, "id");
			if ((size != null && !UInt64.TryParse(size, out sizeMB)) || (offset != null && !UInt64.TryParse(offset, out offsetKB)))
				throw Syntax("CREATE PARTITION " + kind.ToUpperInvariant());
			if (d.Style == "RAW")
			{
				// A partition on an uninitialized disk initializes it as MBR first, as diskpart does.
				d.Style = "MBR";
				d.Signature = NewSignature();
				changed = true;
			}
			if (kind != "primary" && !d.IsGpt)
				throw Vds("The operation is not supported by the object.");
			if (!d.IsGpt && d.Partitions.Count >= 4)
				throw Vds("The partition table is full.");
			if (d.IsGpt && d.Partitions.Count >= 128)
				throw Vds("The partition table is full.");

			PartitionState p = new PartitionState();
			if (d.IsGpt)
			{
				if (kind == "efi") p.GptType = Esp;
				else if (kind == "msr") p.GptType = Msr;
				else p.GptType = id == null ? BasicData : ParseGuid(id, "CREATE PARTITION PRIMARY");
				p.GptId = Guid.NewGuid().ToString("B");
				p.Attributes = kind == "efi" ? NoDriveLetter : 0;
			}
			else
			{
				p.MbrType = id == null ? "06" : ParseByte(id, "CREATE PARTITION PRIMARY");
			}

			// The start is the offset given, rounded up to a sector, or the first 1 MB-aligned
			// start of a gap large enough; the end is start + size, or the end of that gap.
			ulong sector = d.SectorSize;
			ulong bytes = sizeMB * MB;
			List<Tuple<ulong, ulong>> gaps = new List<Tuple<ulong, ulong>>();
			ulong at = d.UsableStart;
			foreach (PartitionState q in d.Partitions)
			{
				if (q.Offset > at) gaps.Add(Tuple.Create(at, q.Offset));
				at = Math.Max(at, q.Offset + q.Size);
			}
			if (d.UsableEnd > at) gaps.Add(Tuple.Create(at, d.UsableEnd));
			ulong start = 0, end = 0;
			bool placed = false;
			foreach (Tuple<ulong, ulong> gap in gaps)
			{
				ulong s = offset != null ? (offsetKB * 1024 + sector - 1) / sector * sector : (gap.Item1 + MB - 1) / MB * MB;
				if (s < gap.Item1 || s >= gap.Item2) continue;
				ulong e = size != null ? s + bytes : gap.Item2 / sector * sector;
				if (e > gap.Item2 || e <= s) continue;
				start = s;
				end = e;
				placed = true;
				break;
			}
			if (!placed) throw Vds("There is not enough usable space for this operation.");
			p.Offset = start;
			p.Size = end - start;
			d.Partitions.Add(p);
			d.Partitions.Sort((a, b) => a.Offset.CompareTo(b.Offset));
			partition = p;
			volume = HasVolume(d, p) ? state.NewVolume(p) : null;
			changed = true;
			Line("DiskPart succeeded in creating the specified partition.");
		}

		static string NewSignature()
		{
			return ((uint)Guid.NewGuid().GetHashCode()).ToString("X8");
		}

		static string ParseGuid(string text, string help)
		{
			Guid guid;
			if (!Guid.TryParse(text, out guid)) throw Syntax(help);
			return guid.ToString("B");
		}

		static string ParseByte(string text, string help)
		{
			byte value;
			if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) text = text.Substring(2);
			if (!Byte.TryParse(text, System.Globalization.NumberStyles.HexNumber, null, out value)) throw Syntax(help);
			return value.ToString("X2");
		}

		static void DeletePartition(bool force)
		{
			PartitionState p = NeedPartition();
			if (disk.IsGpt)
			{
				string type = p.GptType.ToLowerInvariant();
				if (!force && (type == Esp || type == Msr || type == Recovery || (p.Attributes & Required) != 0))
					throw new ToolException("Cannot delete a protected partition without the force protected parameter set.", 4);
			}
			VolumeState v = state.VolumeOf(p);
			if (v != null) state.RemoveVolume(v);
			disk.Partitions.Remove(p);
			partition = null;
			volume = null;
			changed = true;
			Line("DiskPart successfully deleted the selected partition.");
		}

		static void DeleteVolume()
		{
			VolumeState v = NeedVolume();
			PartitionState p = state.PartitionOf(v);
			state.RemoveVolume(v);
			state.DiskOf(p).Partitions.Remove(p);
			partition = null;
			volume = null;
			changed = true;
			Line("DiskPart successfully deleted the volume.");
		}

		static void SetId(string id)
		{
			if (id == null) throw Syntax("SET");
			PartitionState p = NeedPartition();
			if (disk.IsGpt) p.GptType = ParseGuid(id, "SET");
			else p.MbrType = ParseByte(id, "SET");
			VolumeState v = state.VolumeOf(p);
			if (HasVolume(disk, p) && v == null) volume = state.NewVolume(p);
			if (!HasVolume(disk, p) && v != null)
			{
				state.RemoveVolume(v);
				volume = null;
			}
			changed = true;
			Line("DiskPart successfully set the partition ID.");
		}

		static void GptAttributes(string attributes)
		{
			if (attributes == null) throw Syntax("GPT");
			PartitionState p = NeedPartition();
			if (!disk.IsGpt) throw Vds("The operation is not supported on MBR disks.");
			string text = attributes.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? attributes.Substring(2) : attributes;
			ulong value;
			if (!UInt64.TryParse(text, System.Globalization.NumberStyles.HexNumber, null, out value)) throw Syntax("GPT");
			p.Attributes = value;
			changed = true;
			Line("DiskPart successfully assigned the attributes to the selected GPT partition.");
		}

		static void Active(bool active)
		{
			PartitionState p = NeedPartition();
			if (disk.IsGpt)
				throw new ToolException("The selected disk is not a fixed MBR disk.\nThe " + (active ? "ACTIVE" : "INACTIVE") + " command can only be used on fixed MBR disks.", 4);
			if (active) foreach (PartitionState q in disk.Partitions) q.Active = false;
			p.Active = active;
			changed = true;
			Line(active ? "DiskPart marked the current partition as active." : "DiskPart marked the current partition as inactive.");
		}

		static void Convert(string style)
		{
			DiskState d = NeedDisk();
			if (d.Style == style) throw Vds("The specified disk is already using the requested partition style.");
			if (d.Partitions.Count > 0) throw Vds("The specified disk is not convertible. CDROMs and DVDs\nare examples of disks that are not convertible.");
			d.Style = style;
			d.Id = style == "GPT" ? Guid.NewGuid().ToString("B") : "";
			d.Signature = style == "MBR" ? NewSignature() : "";
			changed = true;
			Line("DiskPart successfully converted the selected disk to " + style + " format.");
		}

		static void UniqueId(string id)
		{
			DiskState d = NeedDisk();
			if (id == null)
			{
				Line("Disk ID: " + d.DiskId);
				return;
			}
			if (d.Style == "RAW") throw Vds("The disk is not initialized.");
			if (d.IsGpt) d.Id = ParseGuid(id, "UNIQUEID DISK");
			else
			{
				uint signature;
				if (id.Length > 8 || !UInt32.TryParse(id, System.Globalization.NumberStyles.HexNumber, null, out signature)) throw Syntax("UNIQUEID DISK");
				d.Signature = signature.ToString("X8");
			}
			changed = true;
		}

		static void Format(string fs, string label)
		{
			if (volume == null && partition != null) throw new ToolException("There is no volume associated with this partition.", 5);
			VolumeState v = NeedVolume();
			string[] known = { "NTFS", "FAT32", "FAT", "EXFAT", "REFS" };
			fs = fs.ToUpperInvariant();
			if (!known.Contains(fs)) throw Vds("The file system is incompatible.");
			PartitionState p = state.PartitionOf(v);
			if (fs == "FAT32" && state.VolumeSize(v) > 32UL * 1024 * MB) throw Vds("The volume size is too big.");
			string folder = state.VolumeFolder(v);
			if (Directory.Exists(folder)) Directory.Delete(folder, true);
			state.DropMountPointsOn(v);
			Directory.CreateDirectory(folder);
			v.FileSystem = fs == "EXFAT" ? "exFAT" : fs == "REFS" ? "ReFS" : fs;
			v.Label = label;
			if (!state.DiskOf(p).IsGpt && new[] { "06", "07", "0B", "0C" }.Contains(p.MbrType))
				p.MbrType = fs == "FAT32" ? "0C" : fs == "FAT" ? "06" : "07";
			changed = true;
			Line("  100 percent completed");
			Line("");
			Line("DiskPart successfully formatted the volume.");
		}

		static void Assign(string letter, string mount)
		{
			VolumeState v = NeedVolume();
			if (mount != null)
			{
				string host = state.HostPath(mount);
				string rest;
				MountPointState existing;
				VolumeState parent = state.Resolve(mount, out rest, false);
				if (parent == null || parent == v || rest == "" || host == null || !Directory.Exists(host)
					|| Directory.GetFileSystemEntries(host).Length > 0 || parent.FileSystem != "NTFS"
					|| state.MountedAt(mount, out existing) != null)
					throw Vds("The path specified is not a valid empty NTFS folder.");
				state.AddMountPoint(v, mount);
			}
			else
			{
				if (letter == null)
				{
					for (char c = 'C'; c <= 'Z' && letter == null; c++)
						if (state.VolumeByLetter(c.ToString()) == null) letter = c.ToString();
					if (letter == null) throw Vds("There are no more drive letters available.");
				}
				letter = letter.TrimEnd(':', '\\').ToUpperInvariant();
				if (letter.Length != 1 || letter[0] < 'A' || letter[0] > 'Z') throw Syntax("ASSIGN");
				VolumeState owner = state.VolumeByLetter(letter);
				if (owner != null && owner != v)
					throw new ToolException("The specified drive letter is not free to be assigned.\nPlease make sure the drive letter is not currently assigned to another volume.", 4);
				v.Letter = letter;
			}
			changed = true;
			Line("DiskPart successfully assigned the drive letter or mount point.");
		}

		static void Remove(string letter, string mount, bool all)
		{
			VolumeState v = NeedVolume();
			if (letter != null)
			{
				if (!String.Equals(v.Letter, letter.TrimEnd(':', '\\'), StringComparison.OrdinalIgnoreCase))
					throw new ToolException("The drive letter or mount point specified is not valid for the selected volume.", 4);
				v.Letter = "";
			}
			else if (mount != null)
			{
				MountPointState existing;
				if (state.MountedAt(mount, out existing) != v)
					throw new ToolException("The drive letter or mount point specified is not valid for the selected volume.", 4);
				v.MountPoints.Remove(existing);
			}
			else if (all)
			{
				v.Letter = "";
				v.MountPoints.Clear();
			}
			else if (!String.IsNullOrEmpty(v.Letter)) v.Letter = "";
			else if (v.MountPoints.Count > 0) v.MountPoints.RemoveAt(0);
			else throw new ToolException("There is no drive letter or mount point to remove.", 4);
			changed = true;
			Line("DiskPart successfully removed the drive letter or mount point.");
		}

		static void Clean()
		{
			DiskState d = NeedDisk();
			foreach (PartitionState p in d.Partitions)
			{
				VolumeState v = state.VolumeOf(p);
				if (v != null) state.RemoveVolume(v);
			}
			d.Partitions.Clear();
			d.Style = "RAW";
			d.Id = "";
			d.Signature = "";
			partition = null;
			volume = null;
			changed = true;
			Line("DiskPart succeeded in cleaning the disk.");
		}

		#endregion
	}
}

// Stand-in for the Windows machine behind the tools: its disks, partitions, volumes and the
// location of its system BCD store, kept in one plain XML file that the stand-ins of diskpart,
// mountvol, bcdedit, bcdboot and dism (and the native QueryDosDevice stand-in) share.
//
// State folder: environment variable WINTOOLS_STATE if set, else <folder of the exe>/state.
//   machine.xml       this file's schema (below); a missing file is a machine with no disks
//   dosdevices        "<name> <target>" lines written on every change, for libkernel32stub.so:
//                     "Volume{guid} \Device\HarddiskVolumeN", "C: \Device\HarddiskVolumeN",
//                     "HarddiskDPartitionP \Device\HarddiskVolumeN", "PhysicalDriveD \Device\HarddiskD\DRD"
//   volumes/<N>/      the files of the volume \Device\HarddiskVolumeN
//
// machine.xml (attributes; all optional except a disk's Number and Size):
//   <Machine Name="WINPC" Firmware="UEFI|BIOS" NextDeviceNumber="1" SystemStore="">
//     <Disk Number="0" Style="RAW|MBR|GPT" Signature="1A2B3C4D" Id="{GPT disk GUID}"
//           Size="bytes" SectorSize="512" Model="Virtual Disk" BusType="SATA">
//       <Partition Offset="bytes" Size="bytes" MbrType="07" Active="false"
//                  GptType="{type GUID}" GptId="{GUID}" GptName="" GptAttributes="0x0"
//                  Volume="N of \Device\HarddiskVolumeN, 0 = none" />
//     </Disk>
//     <Volume DeviceNumber="N" Guid="{volume GUID}" Letter="C" FileSystem="RAW|NTFS|FAT32"
//             Label="">
//       <MountPoint Host="N of the volume holding the folder" Path="mnt\data" />
//     </Volume>
//   </Machine>
// SystemStore is the host path (relative to the state folder) of the system BCD store file, the
// store bcdedit opens without /store; bcdboot sets it. A BCD store file is the XML of BcdStore
// (BcdEdit.cs). A test sets up a machine by writing machine.xml with blank (RAW) disks, e.g.
//   <Machine Firmware="UEFI"><Disk Number="0" Size="34359738368" /></Machine>
// and then drives diskpart, bcdboot and dism to build it up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace WinTools
{
	[XmlRoot("Machine")]
	public class MachineState
	{
		[XmlAttribute] public string Name = "WINPC";
		[XmlAttribute] public string Firmware = "UEFI";
		[XmlAttribute] public int NextDeviceNumber = 1;
		[XmlAttribute] public string SystemStore = "";
		[XmlElement("Disk")] public List<DiskState> Disks = new List<DiskState>();
		[XmlElement("Volume")] public List<VolumeState> Volumes = new List<VolumeState>();

		[XmlIgnore] public string Folder;

		public static string StateFolder()
		{
			string folder = Environment.GetEnvironmentVariable("WINTOOLS_STATE");
			if (String.IsNullOrEmpty(folder))
				folder = Path.Combine(Path.GetDirectoryName(typeof(MachineState).Assembly.Location), "state");
			return folder;
		}

		public static MachineState Load()
		{
			string folder = StateFolder();
			string file = Path.Combine(folder, "machine.xml");
			MachineState state;
			if (File.Exists(file))
				using (FileStream stream = File.OpenRead(file))
					state = (MachineState)new XmlSerializer(typeof(MachineState)).Deserialize(stream);
			else
				state = new MachineState();
			state.Folder = folder;
			foreach (DiskState disk in state.Disks)
				disk.Partitions.Sort((a, b) => a.Offset.CompareTo(b.Offset));
			state.Disks.Sort((a, b) => a.Number.CompareTo(b.Number));
			foreach (VolumeState volume in state.Volumes)
				if (File.Exists(file)) Directory.CreateDirectory(state.VolumeFolder(volume));
			// A machine.xml written by a test gets its dosdevices on the first run of a tool.
			string dos = Path.Combine(folder, "dosdevices");
			if (File.Exists(file) && (!File.Exists(dos) || File.GetLastWriteTimeUtc(dos) < File.GetLastWriteTimeUtc(file)))
				state.WriteDosDevices();
			return state;
		}

		public void Save()
		{
			Directory.CreateDirectory(Folder);
			foreach (DiskState disk in Disks)
				disk.Partitions.Sort((a, b) => a.Offset.CompareTo(b.Offset));
			string file = Path.Combine(Folder, "machine.xml");
			using (FileStream stream = File.Create(file))
				new XmlSerializer(typeof(MachineState)).Serialize(stream, this);
			WriteDosDevices();
		}

		void WriteDosDevices()
		{
			StringBuilder dos = new StringBuilder();
			foreach (DiskState disk in Disks)
			{
				dos.Append("PhysicalDrive" + disk.Number + " \\Device\\Harddisk" + disk.Number + "\\DR" + disk.Number + "\n");
				foreach (PartitionState partition in disk.Partitions)
					if (VolumeOf(partition) != null)
						dos.Append("Harddisk" + disk.Number + "Partition" + disk.NumberOf(partition) + " " + VolumeOf(partition).NtDevice + "\n");
			}
			foreach (VolumeState volume in Volumes)
			{
				dos.Append("Volume" + volume.Guid + " " + volume.NtDevice + "\n");
				if (!String.IsNullOrEmpty(volume.Letter))
					dos.Append(volume.Letter + ": " + volume.NtDevice + "\n");
			}
			File.WriteAllText(Path.Combine(Folder, "dosdevices"), dos.ToString());
		}

		public string VolumeFolder(VolumeState volume)
		{
			return Path.Combine(Path.Combine(Folder, "volumes"), volume.DeviceNumber.ToString());
		}

		public DiskState DiskOf(PartitionState partition)
		{
			return Disks.FirstOrDefault(d => d.Partitions.Contains(partition));
		}

		public PartitionState PartitionOf(VolumeState volume)
		{
			return Disks.SelectMany(d => d.Partitions).FirstOrDefault(p => p.Volume == volume.DeviceNumber);
		}

		public VolumeState VolumeOf(PartitionState partition)
		{
			if (partition == null || partition.Volume == 0) return null;
			return Volumes.FirstOrDefault(v => v.DeviceNumber == partition.Volume);
		}

		public ulong VolumeSize(VolumeState volume)
		{
			PartitionState partition = PartitionOf(volume);
			return partition == null ? 0 : partition.Size;
		}

		/// <summary>A new RAW volume on a partition, with an empty folder for its files.</summary>
		public VolumeState NewVolume(PartitionState partition)
		{
			VolumeState volume = new VolumeState();
			volume.DeviceNumber = NextDeviceNumber++;
			volume.Guid = Guid.NewGuid().ToString("B");
			volume.FileSystem = "RAW";
			volume.Label = "";
			volume.Letter = "";
			Volumes.Add(volume);
			partition.Volume = volume.DeviceNumber;
			string folder = VolumeFolder(volume);
			if (Directory.Exists(folder)) Directory.Delete(folder, true);
			Directory.CreateDirectory(folder);
			return volume;
		}

		/// <summary>Drops a partition's volume, its folder and every mount point it hosted.</summary>
		public void RemoveVolume(VolumeState volume)
		{
			PartitionState partition = PartitionOf(volume);
			if (partition != null) partition.Volume = 0;
			Volumes.Remove(volume);
			DropMountPointsOn(volume);
			string folder = VolumeFolder(volume);
			if (Directory.Exists(folder)) Directory.Delete(folder, true);
		}

		/// <summary>Mount points are folders of their host volume: they go when its files go.</summary>
		public void DropMountPointsOn(VolumeState host)
		{
			foreach (VolumeState other in Volumes)
				other.MountPoints.RemoveAll(m => m.Host == host.DeviceNumber);
		}

		/// <summary>The text of a mount point: its folder by the host's letter, else by the host's GUID path.</summary>
		public string MountText(MountPointState mount)
		{
			VolumeState host = Volumes.FirstOrDefault(v => v.DeviceNumber == mount.Host);
			if (host == null) return "";
			return (String.IsNullOrEmpty(host.Letter) ? host.GuidPath : host.Letter + ":\\") + mount.Path + "\\";
		}

		/// <summary>The volume mounted at a folder, and that mount point, or null.</summary>
		public VolumeState MountedAt(string path, out MountPointState mount)
		{
			string rest;
			VolumeState host = Resolve(path, out rest, false);
			mount = null;
			if (host == null || rest == "") return null;
			foreach (VolumeState volume in Volumes)
				foreach (MountPointState m in volume.MountPoints)
					if (m.Host == host.DeviceNumber && String.Equals(m.Path, rest, StringComparison.OrdinalIgnoreCase))
					{
						mount = m;
						return volume;
					}
			return null;
		}

		/// <summary>Mounts a volume at a folder (the caller has checked the folder).</summary>
		public void AddMountPoint(VolumeState volume, string path)
		{
			string rest;
			VolumeState host = Resolve(path, out rest, false);
			volume.MountPoints.Add(new MountPointState { Host = host.DeviceNumber, Path = rest });
		}

		public VolumeState VolumeByLetter(string letter)
		{
			letter = letter.TrimEnd(':', '\\').ToUpperInvariant();
			return Volumes.FirstOrDefault(v => String.Equals(v.Letter, letter, StringComparison.OrdinalIgnoreCase));
		}

		static readonly Regex volumeGuidPath = new Regex(@"^\\*\?*\\*Volume(\{[0-9a-fA-F-]{36}\})\\*(.*)$");
		static readonly Regex ntDevicePath = new Regex(@"^\\?Device\\?HarddiskVolume(\d+)(?:\\+(.*))?$", RegexOptions.IgnoreCase);
		static readonly Regex letterPath = new Regex(@"^([A-Za-z]):\\*(.*)$");

		/// <summary>
		/// The volume a Windows path lies on and the rest of the path inside it: "X:\rest",
		/// "\\?\Volume{guid}\rest", "\Device\HarddiskVolumeN\rest", through the mount points on the way.
		/// Backslashes that Mono's argument splitting drops ("E:Windows", "\?Volume{g}") are
		/// tolerated. Null when the path names no volume.
		/// </summary>
		public VolumeState Resolve(string path, out string rest, bool followLast = true)
		{
			VolumeState volume = ResolveRoot(path, out rest);
			rest = rest.TrimEnd('\\');
			// Folders that are mount points lead into the mounted volume; the last one only when
			// followLast (false: the mount point folder itself, on its host).
			while (volume != null)
			{
				VolumeState inner = null;
				MountPointState best = null;
				foreach (VolumeState other in Volumes)
					foreach (MountPointState m in other.MountPoints)
						if (m.Host == volume.DeviceNumber
							&& ((followLast && String.Equals(rest, m.Path, StringComparison.OrdinalIgnoreCase))
								|| rest.StartsWith(m.Path + "\\", StringComparison.OrdinalIgnoreCase))
							&& (best == null || m.Path.Length > best.Path.Length))
						{
							inner = other;
							best = m;
						}
				if (best == null) break;
				volume = inner;
				rest = rest.Length == best.Path.Length ? "" : rest.Substring(best.Path.Length + 1);
			}
			return volume;
		}

		static VolumeState NoVolume(out string rest)
		{
			rest = "";
			return null;
		}

		VolumeState ResolveRoot(string path, out string rest)
		{
			rest = "";
			Match m = volumeGuidPath.Match(path);
			if (m.Success)
			{
				rest = m.Groups[2].Value;
				return Volumes.FirstOrDefault(v => String.Equals(v.Guid, m.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
			}
			m = ntDevicePath.Match(path);
			if (m.Success)
			{
				rest = m.Groups[2].Value;
				return Volumes.FirstOrDefault(v => v.DeviceNumber.ToString() == m.Groups[1].Value);
			}
			m = letterPath.Match(path);
			if (!m.Success) return NoVolume(out rest);
			rest = m.Groups[2].Value;
			return VolumeByLetter(m.Groups[1].Value);
		}

		/// <summary>
		/// The host path of a Windows path: a path on a volume becomes a path under the volume's
		/// folder (names matched case-insensitively as Windows does); any other path is taken as a
		/// host path. Null for a path on a drive or volume that does not exist.
		/// </summary>
		public string HostPath(string path)
		{
			string rest;
			VolumeState volume = Resolve(path, out rest);
			if (volume == null)
			{
				if (volumeGuidPath.IsMatch(path) || ntDevicePath.IsMatch(path) || letterPath.IsMatch(path)) return null;
				return path;
			}
			string host = VolumeFolder(volume);
			foreach (string part in rest.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string next = Path.Combine(host, part);
				if (!File.Exists(next) && !Directory.Exists(next) && Directory.Exists(host))
				{
					string match = Directory.GetFileSystemEntries(host)
						.FirstOrDefault(e => String.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase));
					if (match != null) next = match;
				}
				host = next;
			}
			return host;
		}
	}

	public class DiskState
	{
		[XmlAttribute] public int Number;
		[XmlAttribute] public string Style = "RAW";
		[XmlAttribute] public string Signature = "";
		[XmlAttribute] public string Id = "";
		[XmlAttribute] public ulong Size;
		[XmlAttribute] public uint SectorSize = 512;
		[XmlAttribute] public string Model = "Virtual Disk";
		[XmlAttribute] public string BusType = "SATA";
		[XmlElement("Partition")] public List<PartitionState> Partitions = new List<PartitionState>();

		public bool IsGpt { get { return Style == "GPT"; } }

		/// <summary>First and last+1 byte that partitions may use (GPT keeps its tables at both ends).</summary>
		public ulong UsableStart { get { return IsGpt ? 34UL * SectorSize : SectorSize; } }
		public ulong UsableEnd { get { return IsGpt ? Size - 33UL * SectorSize : Size; } }

		/// <summary>Partition numbers are the positions on the disk, from 1.</summary>
		public int NumberOf(PartitionState partition)
		{
			return Partitions.IndexOf(partition) + 1;
		}

		public string DiskId
		{
			get
			{
				if (IsGpt) return Id.ToUpperInvariant();
				if (Style == "MBR") return Signature.ToUpperInvariant();
				return "00000000";
			}
		}

		/// <summary>Unallocated space: the gaps of 1 MB or more inside the usable area.</summary>
		public ulong Free
		{
			get
			{
				if (Style == "RAW") return Size;
				ulong free = 0, at = UsableStart;
				foreach (PartitionState partition in Partitions)
				{
					if (partition.Offset > at && partition.Offset - at >= 1048576) free += partition.Offset - at;
					at = Math.Max(at, partition.Offset + partition.Size);
				}
				if (UsableEnd > at && UsableEnd - at >= 1048576) free += UsableEnd - at;
				return free;
			}
		}
	}

	public class PartitionState
	{
		[XmlAttribute] public ulong Offset;
		[XmlAttribute] public ulong Size;
		[XmlAttribute] public string MbrType = "";
		[XmlAttribute] public bool Active;
		[XmlAttribute] public string GptType = "";
		[XmlAttribute] public string GptId = "";
		[XmlAttribute] public string GptName = "";
		[XmlAttribute] public string GptAttributes = "0x0";
		[XmlAttribute] public int Volume;

		[XmlIgnore]
		public ulong Attributes
		{
			get
			{
				string text = GptAttributes ?? "0";
				if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) text = text.Substring(2);
				return text.Length == 0 ? 0 : Convert.ToUInt64(text, 16);
			}
			set { GptAttributes = "0x" + value.ToString("X16"); }
		}

		public byte TypeByte { get { return String.IsNullOrEmpty(MbrType) ? (byte)0 : Convert.ToByte(MbrType, 16); } }
	}

	public class VolumeState
	{
		[XmlAttribute] public int DeviceNumber;
		[XmlAttribute] public string Guid = "";
		[XmlAttribute] public string Letter = "";
		[XmlAttribute] public string FileSystem = "RAW";
		[XmlAttribute] public string Label = "";
		[XmlElement("MountPoint")] public List<MountPointState> MountPoints = new List<MountPointState>();

		public string NtDevice { get { return "\\Device\\HarddiskVolume" + DeviceNumber; } }
		public string GuidPath { get { return "\\\\?\\Volume" + Guid.ToLowerInvariant() + "\\"; } }
	}

	/// <summary>A volume mounted at the folder Path (no leading or trailing backslash) of the volume Host.</summary>
	public class MountPointState
	{
		[XmlAttribute] public int Host;
		[XmlAttribute] public string Path;
	}
}

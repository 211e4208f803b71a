// Stand-ins for Windows' bcdedit.exe and bcdboot.exe, working on BCD store files. A store file here
// is the XML of BcdStore below (a real one is a registry hive); the system store is the file that
// MachineState.SystemStore names, which bcdboot creates on the system partition. Elements keep the
// names and value texts bcdedit shows; object references are kept as GUIDs and printed as aliases
// without /v; partition devices are kept as the disk id and partition offset, and printed from the
// current state as "partition=X:" or "partition=\Device\HarddiskVolumeN" (or "unknown").
//
//   <BcdStore Current="{guid of the running OS loader, system store only}">
//     <Object Id="{guid}" Type="0x10200003">
//       <Element Name="description" Value="Windows 10" />
//       <Element Name="device" Value="partition" Disk="{disk GUID}|1A2B3C4D" Offset="bytes" />
//       <Element Name="displayorder" Value="{guid} {guid}" />
//     </Object>
//   </BcdStore>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace WinTools
{
	[XmlRoot("BcdStore")]
	public class BcdStore
	{
		[XmlAttribute] public string Current = "";
		[XmlElement("Object")] public List<BcdObject> Objects = new List<BcdObject>();

		[XmlIgnore] public string HostFile;
		[XmlIgnore] public bool IsSystem;

		public const string BootMgr = "{9dea862c-5cdd-4e70-acc1-f32b344d4795}";
		public const string FwBootMgr = "{a5a30fa2-3d06-4e9f-b5f4-a01df9d1fcba}";
		public const string MemDiag = "{b2721d73-1db4-4c62-bf78-c548a880142d}";
		public const string GlobalSettings = "{7ea2e1ac-2e61-4728-aaa3-896d9d0a9f0e}";
		public const string BootLoaderSettings = "{6efb52bf-1766-41db-a6b3-0ee5eff72bd7}";
		public const string ResumeLoaderSettings = "{1afa9c49-16ab-4a5c-901b-212802da9460}";
		public const string HypervisorSettings = "{7ff607e0-4395-11db-b0de-0800200c9a66}";
		public const string DbgSettings = "{4636856e-540f-4170-a130-a84776f4c654}";
		public const string EmsSettings = "{0ce4991b-e6b3-4b16-b23c-5e0d9250e5d9}";
		public const string BadMemory = "{5189b25c-5558-4bf2-bca4-289b11bd29e2}";

		/// <summary>Well-known identifiers, alias -> GUID, in the order bcdedit prefers the alias.</summary>
		public static readonly string[,] Aliases =
		{
			{ "{bootmgr}", BootMgr }, { "{fwbootmgr}", FwBootMgr }, { "{memdiag}", MemDiag },
			{ "{ntldr}", "{466f5a88-0af2-4f76-9038-095b170dc21c}" }, { "{legacy}", "{466f5a88-0af2-4f76-9038-095b170dc21c}" },
			{ "{globalsettings}", GlobalSettings }, { "{bootloadersettings}", BootLoaderSettings },
			{ "{resumeloadersettings}", ResumeLoaderSettings }, { "{hypervisorsettings}", HypervisorSettings },
			{ "{dbgsettings}", DbgSettings }, { "{eventsettings}", DbgSettings }, { "{emssettings}", EmsSettings },
			{ "{badmemory}", BadMemory }, { "{ramdiskoptions}", "{ae5534e0-a924-466c-b836-758539a3ee3a}" },
		};

		/// <summary>Element datatypes, for listing elements in datatype order as bcdedit does.</summary>
		public static readonly Dictionary<string, uint> Datatypes = new Dictionary<string, uint>
		{
			{ "device", 0x11000001 }, { "path", 0x12000002 }, { "description", 0x12000004 }, { "locale", 0x12000005 },
			{ "inherit", 0x14000006 }, { "recoverysequence", 0x14000008 }, { "recoveryenabled", 0x16000009 },
			{ "badmemoryaccess", 0x1600000b }, { "debugtype", 0x15000011 }, { "debugport", 0x15000013 },
			{ "baudrate", 0x15000014 }, { "bootems", 0x16000020 }, { "osdevice", 0x21000001 }, { "filedevice", 0x21000001 },
			{ "systemroot", 0x22000002 }, { "filepath", 0x22000002 }, { "default", 0x23000003 }, { "resumeobject", 0x23000003 },
			{ "displayorder", 0x24000001 }, { "bootsequence", 0x24000002 }, { "toolsdisplayorder", 0x24000010 },
			{ "timeout", 0x25000004 }, { "nx", 0x25000020 }, { "debugoptionenabled", 0x26000006 },
			{ "hypervisordebugtype", 0x250000f3 }, { "hypervisordebugport", 0x250000f4 }, { "hypervisorbaudrate", 0x250000f5 },
		};

		public static readonly string[] ObjectNames = { "inherit", "default", "resumeobject", "displayorder", "toolsdisplayorder", "bootsequence", "recoverysequence" };
		public static readonly string[] ListNames = { "inherit", "displayorder", "toolsdisplayorder", "bootsequence", "recoverysequence" };
		public static readonly string[] DeviceNames = { "device", "osdevice", "filedevice", "ramdisksdidevice" };

		public static BcdStore Open(MachineState state, string file)
		{
			string host = file == null
				? (String.IsNullOrEmpty(state.SystemStore) ? null : Path.Combine(state.Folder, state.SystemStore))
				: state.HostPath(file);
			if (host == null || !File.Exists(host))
				throw new ToolException("The boot configuration data store could not be opened.\nThe system cannot find the file specified.", 1);
			BcdStore store;
			try
			{
				using (FileStream stream = File.OpenRead(host))
					store = (BcdStore)new XmlSerializer(typeof(BcdStore)).Deserialize(stream);
			}
			catch (InvalidOperationException)
			{
				throw new ToolException("The boot configuration data store could not be opened.\nThe system cannot find the file specified.", 1);
			}
			store.HostFile = host;
			store.IsSystem = file == null;
			if (!store.IsSystem) store.Current = "";
			return store;
		}

		public void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(HostFile));
			using (FileStream stream = File.Create(HostFile))
				new XmlSerializer(typeof(BcdStore)).Serialize(stream, this);
		}

		public BcdObject Find(string id)
		{
			return Objects.FirstOrDefault(o => o.Id == id);
		}

		/// <summary>The GUID an identifier or alias names, or null.</summary>
		public string Resolve(string text)
		{
			string lower = text.ToLowerInvariant();
			Guid guid;
			if (lower.StartsWith("{") && Guid.TryParse(lower, out guid)) return guid.ToString("B");
			if (lower == "{current}") return String.IsNullOrEmpty(Current) ? null : Current;
			if (lower == "{default}")
			{
				BcdObject bootmgr = Find(BootMgr);
				BcdElement element = bootmgr == null ? null : bootmgr.Get("default");
				return element == null ? null : element.Value;
			}
			for (int i = 0; i < Aliases.GetLength(0); i++)
				if (Aliases[i, 0] == lower) return Aliases[i, 1];
			return null;
		}

		/// <summary>How bcdedit shows an identifier without /v: {current}, a well-known alias, {default}, or the GUID.</summary>
		public string Alias(string id)
		{
			if (!String.IsNullOrEmpty(Current) && id == Current) return "{current}";
			for (int i = 0; i < Aliases.GetLength(0); i++)
				if (Aliases[i, 1] == id) return Aliases[i, 0];
			if (id == Resolve("{default}")) return "{default}";
			return id;
		}
	}

	public class BcdObject
	{
		[XmlAttribute] public string Id;
		[XmlAttribute] public string Type;
		[XmlElement("Element")] public List<BcdElement> Elements = new List<BcdElement>();

		public uint TypeCode { get { return Convert.ToUInt32(Type, 16); } }

		public BcdElement Get(string name)
		{
			return Elements.FirstOrDefault(e => e.Name == name);
		}

		public BcdElement Set(string name, string value)
		{
			BcdElement element = Get(name);
			if (element == null)
			{
				element = new BcdElement { Name = name };
				Elements.Add(element);
			}
			element.Value = value;
			element.Disk = null;
			element.Offset = null;
			return element;
		}
	}

	public class BcdElement
	{
		[XmlAttribute] public string Name;
		[XmlAttribute] public string Value;
		[XmlAttribute] public string Disk;
		[XmlAttribute] public string Offset;
	}

	public static class BcdEdit
	{
		static ToolException Incorrect()
		{
			return new ToolException("The parameter is incorrect.\nRun \"bcdedit /?\" for command line assistance.", 1);
		}

		static ToolException NotFound()
		{
			return new ToolException("An error occurred while attempting to reference the specified entry.\nThe system cannot find the file specified.", 1);
		}

		public static int Run(string[] argv)
		{
			List<string> args = argv.ToList();
			string storeFile = null;
			int at = args.FindIndex(a => a.Equals("/store", StringComparison.OrdinalIgnoreCase));
			if (at >= 0)
			{
				if (at + 1 >= args.Count) throw Incorrect();
				storeFile = args[at + 1];
				args.RemoveRange(at, 2);
			}
			bool verbose = args.RemoveAll(a => a.Equals("/v", StringComparison.OrdinalIgnoreCase)) > 0;
			string command = args.Count == 0 ? "/enum" : args[0].ToLowerInvariant();
			List<string> rest = args.Skip(1).ToList();

			MachineState state = MachineState.Load();
			if (command == "/createstore")
			{
				if (rest.Count != 1) throw Incorrect();
				string host = state.HostPath(rest[0]);
				if (host == null || File.Exists(host))
					throw new ToolException("An error has occurred creating the store.\nThe file exists.", 1);
				new BcdStore { HostFile = host }.Save();
				Console.WriteLine("The operation completed successfully.");
				return 0;
			}
			BcdStore store = BcdStore.Open(state, storeFile);
			switch (command)
			{
				case "/enum": Enum(state, store, rest.Count == 0 ? "active" : rest[0], verbose); return 0;
				case "/set": SetValue(state, store, rest); break;
				case "/deletevalue": DeleteValue(store, rest); break;
				case "/delete": Delete(store, rest); break;
				case "/displayorder": ListValue(store, "displayorder", rest); break;
				case "/bootsequence": ListValue(store, "bootsequence", rest); break;
				case "/toolsdisplayorder": ListValue(store, "toolsdisplayorder", rest); break;
				case "/default":
					if (rest.Count != 1) throw Incorrect();
					BootManager(store).Set("default", Existing(store, rest[0]).Id);
					break;
				case "/timeout":
					uint seconds;
					if (rest.Count != 1 || !UInt32.TryParse(rest[0], out seconds)) throw Incorrect();
					BootManager(store).Set("timeout", seconds.ToString());
					break;
				case "/create": Create(store, rest); return 0;
				default: throw Incorrect();
			}
			store.Save();
			Console.WriteLine("The operation completed successfully.");
			return 0;
		}

		static BcdObject BootManager(BcdStore store)
		{
			BcdObject bootmgr = store.Find(BcdStore.BootMgr);
			if (bootmgr == null) throw NotFound();
			return bootmgr;
		}

		static BcdObject Existing(BcdStore store, string text)
		{
			string id = store.Resolve(text);
			BcdObject found = id == null ? null : store.Find(id);
			if (found == null) throw NotFound();
			return found;
		}

		#region /enum

		static string Title(BcdObject o)
		{
			switch (o.Id)
			{
				case BcdStore.GlobalSettings: return "Global Settings";
				case BcdStore.BootLoaderSettings: return "Boot Loader Settings";
				case BcdStore.ResumeLoaderSettings: return "Resume Loader Settings";
				case BcdStore.HypervisorSettings: return "Hypervisor Settings";
				case BcdStore.DbgSettings: return "Debugger Settings";
				case BcdStore.EmsSettings: return "EMS Settings";
				case BcdStore.BadMemory: return "RAM Defects";
			}
			switch (o.TypeCode)
			{
				case 0x10100001: return "Firmware Boot Manager";
				case 0x10100002: return "Windows Boot Manager";
				case 0x10200003: return "Windows Boot Loader";
				case 0x10200004: return "Resume from Hibernate";
				case 0x10200005: return "Windows Memory Tester";
				case 0x10300006: return "Windows Legacy OS Loader";
				case 0x10400008: return "Real-mode Boot Sector";
				case 0x10400009: return "Real-mode Startup Application";
				case 0x30000000: return "Device options";
			}
			if ((o.TypeCode & 0xF0000000) == 0x20000000) return "Inherit Settings";
			return "Firmware Application (" + o.TypeCode.ToString("x8").Substring(0, 8) + ")";
		}

		static int Rank(BcdObject o)
		{
			if (o.Id == BcdStore.FwBootMgr) return 0;
			if (o.Id == BcdStore.BootMgr) return 1;
			if (o.TypeCode == 0x101fffff) return 2;
			uint kind = o.TypeCode & 0xF0000000;
			return kind == 0x10000000 ? 3 : kind == 0x20000000 ? 4 : 5;
		}

		static List<string> Ids(BcdObject o, string name)
		{
			BcdElement element = o == null ? null : o.Get(name);
			return element == null ? new List<string>() : element.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
		}

		static void Enum(MachineState state, BcdStore store, string type, bool verbose)
		{
			List<BcdObject> all = store.Objects.OrderBy(Rank).ToList();
			List<BcdObject> shown;
			switch (type.ToLowerInvariant())
			{
				case "all": shown = all; break;
				case "bootmgr": shown = all.Where(o => o.Id == BcdStore.BootMgr).ToList(); break;
				case "osloader": shown = all.Where(o => o.TypeCode == 0x10200003).ToList(); break;
				case "resume": shown = all.Where(o => o.TypeCode == 0x10200004).ToList(); break;
				case "inherit": shown = all.Where(o => (o.TypeCode & 0xF0000000) == 0x20000000).ToList(); break;
				case "bootapp": shown = all.Where(o => (o.TypeCode & 0xF0000000) == 0x10000000 && o.Id != BcdStore.FwBootMgr).ToList(); break;
				case "firmware":
				{
					List<string> order = Ids(store.Find(BcdStore.FwBootMgr), "displayorder");
					shown = all.Where(o => o.Id == BcdStore.FwBootMgr).ToList();
					shown.AddRange(order.Select(id => store.Find(id)).Where(o => o != null));
					shown.AddRange(all.Where(o => o.TypeCode == 0x101fffff && !order.Contains(o.Id)));
					break;
				}
				case "active":
				{
					BcdObject bootmgr = store.Find(BcdStore.BootMgr);
					shown = bootmgr == null ? new List<BcdObject>() : new List<BcdObject> { bootmgr };
					shown.AddRange(Ids(bootmgr, "displayorder").Select(id => store.Find(id)).Where(o => o != null));
					break;
				}
				default:
				{
					string id = store.Resolve(type);
					if (id == null && !type.StartsWith("{")) throw Incorrect();
					shown = all.Where(o => o.Id == id).ToList();
					break;
				}
			}
			if (shown.Count == 0)
			{
				Console.WriteLine("There are no matching objects or the store is empty.");
				return;
			}
			foreach (BcdObject o in shown)
			{
				string title = Title(o);
				Console.WriteLine();
				Console.WriteLine(title);
				Console.WriteLine(new string('-', title.Length));
				Console.WriteLine("identifier".PadRight(23) + " " + (verbose ? o.Id : store.Alias(o.Id)));
				foreach (BcdElement e in o.Elements.OrderBy(e => BcdStore.Datatypes.ContainsKey(e.Name) ? BcdStore.Datatypes[e.Name] : UInt32.MaxValue))
				{
					List<string> values;
					if (BcdStore.DeviceNames.Contains(e.Name)) values = new List<string> { Device(state, e) };
					else if (BcdStore.ObjectNames.Contains(e.Name))
						values = e.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(id => verbose ? id : store.Alias(id)).ToList();
					else values = new List<string> { e.Value };
					if (values.Count == 0) values.Add("");
					Console.WriteLine(e.Name.PadRight(23) + " " + values[0]);
					foreach (string more in values.Skip(1)) Console.WriteLine(new string(' ', 24) + more);
				}
			}
		}

		/// <summary>A partition device as bcdedit shows it now: by letter, else by NT device name.</summary>
		public static string Device(MachineState state, BcdElement e)
		{
			if (e.Disk == null) return e.Value;
			foreach (DiskState disk in state.Disks)
				if (String.Equals(disk.DiskId, e.Disk, StringComparison.OrdinalIgnoreCase))
					foreach (PartitionState partition in disk.Partitions)
						if (partition.Offset.ToString() == e.Offset)
						{
							VolumeState volume = state.VolumeOf(partition);
							if (volume == null) break;
							return "partition=" + (String.IsNullOrEmpty(volume.Letter) ? volume.NtDevice : volume.Letter + ":");
						}
			return "unknown";
		}

		/// <summary>Points a device element at the partition of a volume.</summary>
		public static void SetPartition(MachineState state, BcdElement e, VolumeState volume)
		{
			PartitionState partition = state.PartitionOf(volume);
			e.Value = "partition";
			e.Disk = state.DiskOf(partition).DiskId;
			e.Offset = partition.Offset.ToString();
		}

		#endregion

		#region changes

		static void SetValue(MachineState state, BcdStore store, List<string> rest)
		{
			BcdObject target;
			if (rest.Count > 0 && rest[0].StartsWith("{")) { target = Existing(store, rest[0]); rest = rest.Skip(1).ToList(); }
			else target = Existing(store, "{current}");
			if (rest.Count < 2) throw Incorrect();
			string name = rest[0].ToLowerInvariant();
			List<string> values = rest.Skip(1).ToList();
			if (BcdStore.DeviceNames.Contains(name))
			{
				string value = String.Join(" ", values);
				// Only partition= is resolved to a volume here. "boot" or any other text holding
				// "=" is stored as given, whereas bcdedit parses and checks such device values.
				if (value.StartsWith("partition=", StringComparison.OrdinalIgnoreCase))
				{
					string remainder;
					VolumeState volume = state.Resolve(value.Substring("partition=".Length), out remainder);
					if (volume == null || remainder != "" || state.PartitionOf(volume) == null)
						throw new ToolException("An error has occurred setting the element data.\nThe system cannot find the file specified.", 1);
					SetPartition(state, target.Set(name, ""), volume);
				}
				else if (value.Equals("boot", StringComparison.OrdinalIgnoreCase) || value.Contains("="))
					target.Set(name, value);
				else
					throw new ToolException("An error has occurred setting the element data.\nThe parameter is incorrect.", 1);
			}
			else if (BcdStore.ObjectNames.Contains(name))
			{
				if (!BcdStore.ListNames.Contains(name) && values.Count != 1) throw Incorrect();
				target.Set(name, String.Join(" ", values.Select(v => Existing(store, v).Id)));
			}
			else
			{
				// Any element name and value are stored as given. bcdedit rejects element names it
				// does not know and checks each value against the element's datatype.
				target.Set(name, String.Join(" ", values));
			}
		}

		static void DeleteValue(BcdStore store, List<string> rest)
		{
			BcdObject target;
			if (rest.Count > 0 && rest[0].StartsWith("{")) { target = Existing(store, rest[0]); rest = rest.Skip(1).ToList(); }
			else target = Existing(store, "{current}");
			if (rest.Count != 1) throw Incorrect();
			if (target.Elements.RemoveAll(e => e.Name == rest[0].ToLowerInvariant()) == 0)
				throw new ToolException("An error has occurred deleting the element from the specified entry.\nElement not found.", 1);
		}

		static void Delete(BcdStore store, List<string> rest)
		{
			if (rest.Count == 0) throw Incorrect();
			BcdObject target = Existing(store, rest[0]);
			bool force = rest.Any(a => a.Equals("/f", StringComparison.OrdinalIgnoreCase));
			bool cleanup = !rest.Any(a => a.Equals("/nocleanup", StringComparison.OrdinalIgnoreCase));
			bool wellKnown = Enumerable.Range(0, BcdStore.Aliases.GetLength(0)).Any(i => BcdStore.Aliases[i, 1] == target.Id);
			if (wellKnown && !force)
				throw new ToolException("The specified entry is a well-known entry and cannot be deleted without the /f option.\nThe request is not supported.", 1);
			store.Objects.Remove(target);
			if (!cleanup) return;
			RemoveReferences(store, target.Id);
			// An OS loader's resume object goes with it when no other OS loader refers to it.
			BcdElement resume = target.Get("resumeobject");
			if (target.TypeCode == 0x10200003 && resume != null
				&& !store.Objects.Any(o => o.TypeCode == 0x10200003 && o.Get("resumeobject") != null && o.Get("resumeobject").Value == resume.Value))
			{
				store.Objects.RemoveAll(o => o.Id == resume.Value);
				RemoveReferences(store, resume.Value);
			}
		}

		static void RemoveReferences(BcdStore store, string id)
		{
			foreach (BcdObject o in store.Objects)
			{
				o.Elements.RemoveAll(e => BcdStore.ObjectNames.Contains(e.Name) && !BcdStore.ListNames.Contains(e.Name) && e.Value == id);
				foreach (BcdElement e in o.Elements.Where(e => BcdStore.ListNames.Contains(e.Name)).ToList())
				{
					List<string> ids = e.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Where(x => x != id).ToList();
					if (ids.Count == 0) o.Elements.Remove(e);
					else e.Value = String.Join(" ", ids);
				}
			}
		}

		static void ListValue(BcdStore store, string name, List<string> rest)
		{
			bool addFirst = rest.RemoveAll(a => a.Equals("/addfirst", StringComparison.OrdinalIgnoreCase)) > 0;
			bool addLast = rest.RemoveAll(a => a.Equals("/addlast", StringComparison.OrdinalIgnoreCase)) > 0;
			bool remove = rest.RemoveAll(a => a.Equals("/remove", StringComparison.OrdinalIgnoreCase)) > 0;
			if (rest.Count == 0) throw Incorrect();
			BcdObject bootmgr = BootManager(store);
			List<string> given = rest.Select(a => Existing(store, a).Id).ToList();
			List<string> ids = Ids(bootmgr, name);
			if (addFirst) ids = given.Concat(ids.Where(id => !given.Contains(id))).ToList();
			else if (addLast) ids = ids.Where(id => !given.Contains(id)).Concat(given).ToList();
			else if (remove) ids = ids.Where(id => !given.Contains(id)).ToList();
			else ids = given.Distinct().ToList();
			if (ids.Count == 0) bootmgr.Elements.RemoveAll(e => e.Name == name);
			else bootmgr.Set(name, String.Join(" ", ids));
		}

		static void Create(BcdStore store, List<string> rest)
		{
			string id = null, description = null;
			uint type = 0;
			for (int i = 0; i < rest.Count; i++)
			{
				string arg = rest[i].ToLowerInvariant();
				if (arg == "/d" && i + 1 < rest.Count) description = rest[++i];
				else if (arg == "/application" && i + 1 < rest.Count)
				{
					switch (rest[++i].ToLowerInvariant())
					{
						case "bootsector": type = 0x10400008; break;
						case "osloader": type = 0x10200003; break;
						case "resume": type = 0x10200004; break;
						case "startup": type = 0x10400009; break;
						default: throw Incorrect();
					}
				}
				else if (arg == "/inherit")
				{
					type = 0x20100000;
					if (i + 1 < rest.Count && !rest[i + 1].StartsWith("/"))
						switch (rest[++i].ToLowerInvariant())
						{
							case "bootmgr": type = 0x20200002; break;
							case "osloader": type = 0x20200003; break;
							case "resume": type = 0x20200004; break;
							case "memdiag": type = 0x20200005; break;
							case "ntldr": type = 0x20200006; break;
							case "device": type = 0x20300000; break;
							default: throw Incorrect();
						}
				}
				else if (arg == "/device") type = 0x30000000;
				else if (arg.StartsWith("{") && id == null) id = arg;
				else throw Incorrect();
			}
			string guid;
			if (id == null) guid = Guid.NewGuid().ToString("B");
			else
			{
				guid = store.Resolve(id);
				if (guid == null || id == "{current}" || id == "{default}") throw Incorrect();
				if (type == 0)
				{
					if (guid == BcdStore.BootMgr) type = 0x10100002;
					else if (guid == BcdStore.FwBootMgr) type = 0x10100001;
					else if (guid == BcdStore.MemDiag) type = 0x10200005;
					else if (guid == store.Resolve("{ntldr}")) type = 0x10300006;
					else if (guid == store.Resolve("{ramdiskoptions}")) type = 0x30000000;
					else if (id.Contains("settings") || guid == BcdStore.BadMemory) type = 0x20100000;
				}
			}
			if (type == 0 || (description == null && type != 0x30000000 && (type & 0xF0000000) != 0x20000000)) throw Incorrect();
			if (store.Find(guid) != null)
				throw new ToolException("An error has occurred creating the specified entry.\nThe specified entry already exists.", 1);
			BcdObject created = new BcdObject { Id = guid, Type = "0x" + type.ToString("x8") };
			if (description != null) created.Set("description", description);
			store.Objects.Add(created);
			store.Save();
			Console.WriteLine("The entry " + (id ?? guid) + " was successfully created.");
		}

		#endregion
	}

	/// <summary>
	/// bcdboot &lt;X:\Windows&gt; [/l &lt;locale&gt;] [/s &lt;X:&gt;] [/f UEFI|BIOS|ALL]: copies the
	/// boot files of the Windows folder to the system partition (the ESP for UEFI, the active MBR
	/// partition for BIOS, or /s), creates the system store there when it is missing, adds or
	/// updates the OS loader of that Windows folder and makes it the default and first entry.
	/// </summary>
	public static class BcdBoot
	{
		const string EspType = "{c12a7328-f81f-11d2-ba4b-00a0c93ec93b}";

		static ToolException Failure()
		{
			return new ToolException("Failure when attempting to copy boot files.", 1);
		}

		public static int Run(string[] args)
		{
			MachineState state = MachineState.Load();
			if (args.Length == 0 || args[0].StartsWith("/"))
				throw new ToolException("Bcdboot - Bcd boot file creation and repair tool.\n\nThe parameter is incorrect.", 1);
			string source = args[0], locale = "en-us", systemLetter = null, firmware = state.Firmware.ToUpperInvariant();
			// /v is accepted and ignored here, whereas bcdboot prints verbose output with it.
			for (int i = 1; i < args.Length; i++)
			{
				string arg = args[i].ToLowerInvariant();
				if (arg == "/l" && i + 1 < args.Length) locale = args[++i];
				else if (arg == "/s" && i + 1 < args.Length) systemLetter = args[++i];
				else if (arg == "/f" && i + 1 < args.Length) firmware = args[++i].ToUpperInvariant();
				else if (arg != "/v") throw new ToolException("Bcdboot - Bcd boot file creation and repair tool.\n\nThe parameter is incorrect.", 1);
			}
			// /f ALL falls back to the machine's own firmware, so only one set of boot files and
			// entries is written. bcdboot copies both the BIOS and the UEFI files.
			if (firmware == "ALL") firmware = state.Firmware.ToUpperInvariant();
			bool uefi = firmware == "UEFI";

			string windowsPath;
			VolumeState windows = state.Resolve(source, out windowsPath);
			string windowsHost = state.HostPath(source);
			if (windows == null || windowsPath == "" || windowsHost == null || !Directory.Exists(windowsHost)) throw Failure();
			windowsPath = "\\" + windowsPath.TrimEnd('\\');

			VolumeState system = null;
			if (systemLetter != null) system = state.VolumeByLetter(systemLetter);
			else
				foreach (DiskState disk in state.Disks)
				{
					PartitionState found = disk.Partitions.FirstOrDefault(p => state.VolumeOf(p) != null
						&& (uefi ? disk.IsGpt && p.GptType.ToLowerInvariant() == EspType : disk.Style == "MBR" && p.Active));
					if (found == null) continue;
					system = state.VolumeOf(found);
					break;
				}
			if (system == null || system.FileSystem == "RAW") throw Failure();

			// Boot files: Windows\Boot\EFI to \EFI\Microsoft\Boot (UEFI), Windows\Boot\PCAT to \Boot (BIOS).
			string systemFolder = state.VolumeFolder(system);
			string bootFolder = uefi ? Path.Combine(systemFolder, "EFI", "Microsoft", "Boot") : Path.Combine(systemFolder, "Boot");
			Directory.CreateDirectory(bootFolder);
			string sourceBoot = state.HostPath(source.TrimEnd('\\') + "\\Boot\\" + (uefi ? "EFI" : "PCAT"));
			// Only files directly in the source folder are copied. bcdboot also copies its
			// subfolders, such as the language and font folders.
			if (sourceBoot != null && Directory.Exists(sourceBoot))
				foreach (string file in Directory.GetFiles(sourceBoot))
					File.Copy(file, Path.Combine(bootFolder, Path.GetFileName(file)), true);

			string storeHost = Path.Combine(bootFolder, "BCD");
			BcdStore store;
			if (File.Exists(storeHost))
			{
				store = (BcdStore)new XmlSerializer(typeof(BcdStore)).Deserialize(new StringReader(File.ReadAllText(storeHost)));
				store.HostFile = storeHost;
			}
			else store = new BcdStore { HostFile = storeHost };

			string loaderExt = uefi ? ".efi" : ".exe";
			AddSettings(store, uefi);
			BcdObject memdiag = Ensure(store, BcdStore.MemDiag, 0x10200005);
			SetPartition(state, memdiag, "device", system);
			memdiag.Set("path", uefi ? "\\EFI\\Microsoft\\Boot\\memtest.efi" : "\\boot\\memtest.exe");
			memdiag.Set("description", "Windows Memory Diagnostic");
			memdiag.Set("locale", locale);
			memdiag.Set("inherit", BcdStore.GlobalSettings);
			memdiag.Set("badmemoryaccess", "Yes");

			// The loader of this Windows folder is updated when the store has one, else created.
			BcdObject loader = store.Objects.FirstOrDefault(o => o.TypeCode == 0x10200003
				&& o.Get("systemroot") != null && String.Equals(o.Get("systemroot").Value, windowsPath, StringComparison.OrdinalIgnoreCase)
				&& o.Get("osdevice") != null && BcdEdit.Device(state, o.Get("osdevice")) == BcdEdit.Device(state, Partition(state, windows)));
			if (loader == null)
			{
				loader = new BcdObject { Id = Guid.NewGuid().ToString("B"), Type = "0x10200003" };
				store.Objects.Add(loader);
			}
			BcdElement resumeRef = loader.Get("resumeobject");
			BcdObject resume = resumeRef == null ? null : store.Find(resumeRef.Value);
			if (resume == null)
			{
				resume = new BcdObject { Id = Guid.NewGuid().ToString("B"), Type = "0x10200004" };
				store.Objects.Add(resume);
			}
			SetPartition(state, loader, "device", windows);
			loader.Set("path", windowsPath + "\\system32\\winload" + loaderExt);
			loader.Set("description", "Windows 10");
			loader.Set("locale", locale);
			loader.Set("inherit", BcdStore.BootLoaderSettings);
			loader.Set("recoveryenabled", "No");
			SetPartition(state, loader, "osdevice", windows);
			loader.Set("systemroot", windowsPath);
			loader.Set("resumeobject", resume.Id);
			loader.Set("nx", "OptIn");

			SetPartition(state, resume, "device", windows);
			resume.Set("path", windowsPath + "\\system32\\winresume" + loaderExt);
			resume.Set("description", "Windows Resume Application");
			resume.Set("locale", locale);
			resume.Set("inherit", BcdStore.ResumeLoaderSettings);
			resume.Set("recoveryenabled", "No");
			SetPartition(state, resume, "filedevice", windows);
			resume.Set("filepath", "\\hiberfil.sys");
			resume.Set("debugoptionenabled", "No");

			BcdObject bootmgr = Ensure(store, BcdStore.BootMgr, 0x10100002);
			SetPartition(state, bootmgr, "device", system);
			if (uefi) bootmgr.Set("path", "\\EFI\\Microsoft\\Boot\\bootmgfw.efi");
			bootmgr.Set("description", "Windows Boot Manager");
			bootmgr.Set("locale", locale);
			bootmgr.Set("inherit", BcdStore.GlobalSettings);
			bootmgr.Set("default", loader.Id);
			bootmgr.Set("resumeobject", resume.Id);
			bootmgr.Set("displayorder", First(bootmgr, "displayorder", loader.Id));
			bootmgr.Set("toolsdisplayorder", BcdStore.MemDiag);
			if (bootmgr.Get("timeout") == null) bootmgr.Set("timeout", "30");
			if (uefi)
			{
				BcdObject fwbootmgr = Ensure(store, BcdStore.FwBootMgr, 0x10100001);
				fwbootmgr.Set("displayorder", First(fwbootmgr, "displayorder", BcdStore.BootMgr));
				if (fwbootmgr.Get("timeout") == null) fwbootmgr.Set("timeout", "0");
			}

			store.Save();
			state.SystemStore = storeHost.Substring(state.Folder.TrimEnd('/').Length + 1);
			state.Save();
			Console.WriteLine("Boot files successfully created.");
			return 0;
		}

		static string First(BcdObject o, string name, string id)
		{
			BcdElement element = o.Get(name);
			IEnumerable<string> others = element == null ? new string[0] : element.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Where(x => x != id);
			return String.Join(" ", new[] { id }.Concat(others));
		}

		static BcdElement Partition(MachineState state, VolumeState volume)
		{
			BcdElement element = new BcdElement();
			BcdEdit.SetPartition(state, element, volume);
			return element;
		}

		static void SetPartition(MachineState state, BcdObject o, string name, VolumeState volume)
		{
			BcdEdit.SetPartition(state, o.Set(name, ""), volume);
		}

		static BcdObject Ensure(BcdStore store, string id, uint type)
		{
			BcdObject o = store.Find(id);
			if (o != null) return o;
			o = new BcdObject { Id = id, Type = "0x" + type.ToString("x8") };
			store.Objects.Add(o);
			return o;
		}

		/// <summary>The inherited settings objects a new store gets.</summary>
		static void AddSettings(BcdStore store, bool uefi)
		{
			if (store.Find(BcdStore.GlobalSettings) != null) return;
			Ensure(store, BcdStore.EmsSettings, 0x20100000).Set("bootems", uefi ? "No" : "Yes");
			BcdObject debug = Ensure(store, BcdStore.DbgSettings, 0x20100000);
			debug.Set("debugtype", "Serial");
			debug.Set("debugport", "1");
			debug.Set("baudrate", "115200");
			Ensure(store, BcdStore.BadMemory, 0x20100000);
			Ensure(store, BcdStore.GlobalSettings, 0x20100000).Set("inherit", BcdStore.DbgSettings + " " + BcdStore.EmsSettings + " " + BcdStore.BadMemory);
			Ensure(store, BcdStore.BootLoaderSettings, 0x20200003).Set("inherit", BcdStore.GlobalSettings + " " + BcdStore.HypervisorSettings);
			BcdObject hypervisor = Ensure(store, BcdStore.HypervisorSettings, 0x20200003);
			hypervisor.Set("hypervisordebugtype", "Serial");
			hypervisor.Set("hypervisordebugport", "1");
			hypervisor.Set("hypervisorbaudrate", "115200");
			Ensure(store, BcdStore.ResumeLoaderSettings, 0x20200004).Set("inherit", BcdStore.GlobalSettings);
		}
	}
}

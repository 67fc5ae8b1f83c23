/*
 * Command-line entry point that turns dash-prefixed arguments into one operation and runs it. The
 * operations are full or per-level scans through SnapshotManager, section or probe snapshots,
 * ad-hoc queries through Parser.Engine, registration and removal of custom collectors described by
 * manifest files, VPD capture into the registry, and driver install or uninstall. Main records the
 * launch directory and then moves the current directory to the assembly's folder, so user paths
 * resolve against start_dir while files opened by relative name resolve against the assembly
 * folder. Arguments pass through GetParameters, then filters that blank out silent, filename and
 * ignored entries, then PackParameters, which moves the operation to the front. The instance is
 * also the snapshot consumer that scans register to receive progress through Report.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Resources;
using System.Threading;
using System.Globalization;
using System.Reflection;
using System.Xml;
using System.Collections;
using System.Configuration;
using System.Text;
using Microsoft.Win32;
using Source.Provider;
using Source.Util;
using Evritra.TELREVEX.IA.Pub;
namespace Evritra.TELREVEX.IA.IA
{
	/// <summary>
	/// Runs as both the program entry (static Main plus parsing helpers) and an ISnapshotConsumer
	/// instance; Main creates one instance and passes it to every scan, so its verbose and bAbort
	/// fields carry over for the whole run.
	/// </summary>
	public class IAMain: ISnapshotConsumer
	{
		#region native driver methods
		/// <summary>
		/// Native entry called by Install only after the service registry values have been written.
		/// </summary>
		[DllImport("inshper.dll")]
		public static extern void InstallSysDriver();

		/// <summary>
		/// Native entry called by Uninstall after the service registry key tree has been deleted.
		/// </summary>
		[DllImport("inshper.dll")]
		public static extern void RemoveSysDriver();
		#endregion

		#region members
		/// <summary>
		/// Directory the process was started from, captured in Main before SetCurrentDir changes
		/// the current directory; relative file, manifest and output paths are joined to it.
		/// </summary>
		private static string start_dir;//start directory
		/// <summary>
		/// Cached string table, created on the first GetResource call and reused by every later
		/// call.
		/// </summary>
		private static ResourceManager resManager = null;
		/// <summary>
		/// Set once Report sees status -2 and never cleared, so every later Report call on this
		/// instance returns false.
		/// </summary>
		private bool bAbort = false;
		private bool verbose = true;
		#endregion

		#region core methods
		/// <summary>
		/// Uses the location the executing assembly was loaded from, so later relative names such
		/// as level.xml, metadata.xml and Resource.dll are looked up next to the program rather
		/// than where it was launched.
		/// </summary>
		static void SetCurrentDir()
		{
			string strDir = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
			Directory.SetCurrentDirectory(strDir);
		}
	
		/// <summary>
		/// Groups raw arguments into one string per dash switch: a dash token starts a new entry
		/// without its dash, and every following plain token is appended after a space. For example
		/// {"-level", "3", "-filename", "out"} gives {"level 3", "filename out"}. Tokens before the
		/// first dash are joined into an entry that begins with a space.
		/// </summary>
		static private string[] GetParameters (string[] args)
		{
			string field = "";
			ArrayList paramList = new ArrayList();
			for(int i = 0; i < args.Length; i++)
			{
				if(args[i].Trim().StartsWith("-"))
				{
					// The previous switch is stored only when it has text, so a leading non-dash
					// run is kept but an empty start is not.
					if(field.Length > 0)
					{
						paramList.Add(field);
					}
					field = args[i].Substring(1);
				}
				else
				{
					field = field + " " + args[i].Trim();
				}
			}
			// The last switch has no following dash to flush it, so it is added after the loop.
			if(field.Length > 0)
			{
				paramList.Add(field);
			}

			string [] param = new string[paramList.Count];
			for(int i = 0; i < param.Length; i++)
			{
				param[i] = paramList[i].ToString();
			}
			return param;
		}

		// return first main parameter index if there is a main parameter
		// return 0 if there is no main parameter
		// return -1 if there are more than one main parameters
		static private int VerifyParam(string[] args)
		{
			// Starts at -1, and it is returned unchanged when no entry names an operation, which
			// is the same value returned on a conflict; PackParameters turns both into null.
			int mainParam = -1;
			for(int count = 0; count < args.Length; count++)
			{
				// These operations exclude each other: a second match returns -1, so "-vpd
				// -install" is rejected.
				if(args[count].ToLower() == "vpd" || args[count].ToLower() == "install" || args[count].ToLower().StartsWith("level") || args[count].ToLower().StartsWith("query") || args[count].ToLower().StartsWith("section") || args[count].ToLower().StartsWith("probes") || args[count].ToLower().StartsWith("register") || args[count].ToLower() == "uninstall")
				{
					if(mainParam == -1) {mainParam = count;}
					else {return -1;}
				}
				// listsections (and listtables below) may follow a level switch, as in "-level 3
				// -listsections", which keeps the level entry as the main index; with any other
				// earlier operation the input is rejected.
				if(args[count].ToLower().StartsWith("listsections"))
				{
					if(mainParam == -1) {mainParam = count;}
					else if(!args[mainParam].ToLower().StartsWith("level")) {return -1;}
				}
				if(args[count].ToLower().StartsWith("listtables"))
				{
					if(mainParam == -1) {mainParam = count;}
					else if(!args[mainParam].ToLower().StartsWith("level")) {return -1;}
				}
				// unregister and delete may be combined in any number. When an unregister follows
				// an earlier delete or unregister, the two entries are swapped so the slot at
				// mainParam holds an unregister; for {"delete a", "unregister b"} the array
				// becomes {"unregister b", "delete a"} and 0 is returned.
				if(args[count].ToLower().StartsWith("unregister"))
				{
					if(mainParam == -1) {mainParam = count;}
					else 
					{
						if(!args[mainParam].ToLower().StartsWith("delete") && !args[mainParam].ToLower().StartsWith("unregister")) {return -1;}
						else
						{
							string temp = args[mainParam];
							args[mainParam] = args[count];
							args[count] = temp;
						}
					}
				}
				// Runs after the swap above, so for the swapped case args[count] now holds the
				// moved delete entry and args[mainParam] the unregister, which passes this check.
				if(args[count].ToLower().StartsWith("delete"))
				{
					if(mainParam == -1) {mainParam = count;}
					else if(!args[mainParam].ToLower().StartsWith("unregister") && !args[mainParam].ToLower().StartsWith("delete")) {return -1;}
				}
			}
			return mainParam;
		}

		/// <summary>
		/// Blanks entries that are exactly "local" or start with "p " and reports whether any were
		/// found; Main runs the default scan for them when no operation was given.
		/// </summary>
		static private bool TrimInvalidParam(string[] args)
		{
			bool bInvalidParam = false;
			for(int i = 0; i < args.Length; i++)
			{
				if(args[i].ToLower().StartsWith("p ") || args[i].ToLower() == "local")
				{
					bInvalidParam = true;
					args[i] = "";
				}
			}
			return bInvalidParam;
		}

		/// <summary>
		/// Takes the text after the first eight characters ("filename") and blanks the entry so it
		/// is not counted as an operation; if several are given, the last one wins.
		/// </summary>
		static private string ParseFileName(string[] param)
		{
			string fileName = null;
			for(int i = 0; i < param.Length; i++)
			{
				if(param[i].ToLower().StartsWith("filename"))
				{
					fileName = param[i].Substring(8).Trim();
					param[i] = "";
				}
			}
			return fileName;
		}

		/// <summary>
		/// Only an exact "silent" entry matches; the first one found is blanked and the search
		/// stops.
		/// </summary>
		static private bool ParseSilent(string[] param)
		{
			for(int i = 0; i < param.Length; i++)
			{
				if(param[i].ToLower() == "silent")
				{
					param[i] = "";
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Must run after the silent, filename and ignored entries have been blanked, because blank
		/// and null entries are skipped and VerifyParam would otherwise see them.
		/// </summary>
		static private string[] PackParameters (string[] param)
		{
			int mainParam = VerifyParam(param);
			if(mainParam == -1) { return null;} //there are more than 1 main parameter, return null

			// count new parameter number: must > 0
			int count = 0;
			for(int i = 0; i < param.Length; i++)
			{
				if(param[i] != null && param[i].Length > 0)
				{
					count++;
				}
			}

			//put new parameter into array on from mainParam
			string[] newParam = new string[count];
			int index = 0;
			// Copying starts at the operation's index, so newParam[0] is always the operation and
			// any companion switches follow it in order.
			for(int i = mainParam; i < param.Length; i++)
			{
				if(param[i] != null && param[i].Length > 0)
				{
					newParam[index++] = param[i];
				}
			}

			return newParam;
		}

		/// <summary>
		/// Builds vendor_model_serial_timestamp from the global settings with no directory and no
		/// extension; Scan later appends ".xml".
		/// </summary>
		static private string GetResultXmlPath()
		{
			GlobalSetting setting = GlobalSetting.Instance();
			StringBuilder path = new StringBuilder();
			path.Append(setting.GetVendor()).Append("_").Append(setting.GetModel()).Append("_").Append(setting.GetSerial()).Append("_").Append(setting.GetTimestamp());
			return path.ToString();
		}

		/// <summary>
		/// Reads level.xml from the current directory, finds the first LEVEL element whose ID
		/// equals level, and collects the ID of each SECTION read until the reader climbs back to
		/// that LEVEL's depth.
		/// </summary>
		static private string[] GetSections(int level)
		{
			ArrayList sections = new ArrayList();
			XmlTextReader reader = new XmlTextReader("level.xml");
			reader.ProhibitDtd = true;
			try
			{
				while(reader.Read())
				{
					// int.Parse throws when a LEVEL has no numeric ID; the empty catch below then
					// ends the search and the sections gathered so far are returned.
					if(reader.IsStartElement() && reader.Name.ToUpper().Equals("LEVEL") && int.Parse(reader.GetAttribute("ID")) == level)
					{
						int depth = reader.Depth;
						while(reader.Read() && reader.Depth > depth)
						{
							if(reader.Name.ToUpper().Equals("SECTION"))
							{
								sections.Add(reader.GetAttribute("ID"));
							}
						}
						// Only the first matching LEVEL is read.
						break;
					}
				}
			}
			catch(Exception)
			{}
			finally
			{
				reader.Close();
			}
			string [] ret = new string[sections.Count];
			for(int i = 0; i < ret.Length; i++)
			{
				ret[i] = sections[i].ToString();
			}
			return ret;
		}

		/// <summary>
		/// Expects the reader to be positioned on a start element and consumes its descendants,
		/// gathering the ID of every TABLE start element; on return the reader is past that
		/// element.
		/// </summary>
		static private ArrayList LoadTables(XmlReader reader)
		{
			ArrayList tables = new ArrayList();
			int depth = reader.Depth;
			while(reader.Read() && reader.Depth > depth)
			{
				if(reader.IsStartElement() && reader.Name.ToUpper().Equals("TABLE"))
					tables.Add(reader.GetAttribute("ID"));
			}
			return tables;
		}

		/// <summary>
		/// Section IDs are compared case-insensitively. There is no catch here, so a missing
		/// metadata.xml or a SECTION without an ID propagates the exception to the caller.
		/// </summary>
		static private string[] GetTables(string section)
		{
			ArrayList tables = new ArrayList();
			XmlTextReader reader = new XmlTextReader("metadata.xml");
			reader.ProhibitDtd = true;
			try
			{
				while(reader.Read())
				{
					if(reader.IsStartElement() && reader.Name.ToUpper().Equals("SECTION") && reader.GetAttribute("ID").ToUpper().Equals(section.ToUpper()))
					{
						tables = LoadTables(reader);
						break;
					}
				}
			}
			finally
			{
				reader.Close();
			}
			string [] ret = new string[tables.Count];
			for(int i = 0; i < ret.Length; i++)
			{
				ret[i] = tables[i].ToString();
			}
			return ret;

		}

		static private void PrintSections(int level)
		{
			IAMain.PrintCopyrightInfo();
			string [] sections = IAMain.GetSections(level);
			foreach(string section in sections)
			{
				// Spaces become underscores only for display; the stored IDs keep their spaces.
				Console.WriteLine(section.Replace(' ', '_'));
			}
		}

		static private void PrintTables(int level)
		{
			IAMain.PrintCopyrightInfo();
			string [] sections = IAMain.GetSections(level);
			for(int i = 0; i < sections.Length; i++)
			{
				Console.WriteLine(sections[i].Replace(' ', '_'));
				// Looked up with the original ID, spaces included, since the metadata file is
				// keyed by it; tables are printed indented four spaces under their section.
				string [] tables = IAMain.GetTables(sections[i]);
				for(int j = 0; j < tables.Length; j++)
				{
					Console.WriteLine("    " + tables[j].Replace(' ', '_'));
				}
			}
		}

		/// <summary>
		/// Rooted output base path taken from the filename switch in Main; null when none was
		/// given, which makes section and query output fall back to other names.
		/// </summary>
		static private string base_path;

		/// <summary>
		/// Runs a level 5 scan into start_dir with the vendor_model_serial_timestamp name; this is
		/// what a bare invocation, a silent-only call or one with only ignored switches performs.
		/// </summary>
		static private void DefaultOperation(IAMain ia, string start_dir, bool silent)
		{
			string path = IAMain.GetResultXmlPath();
			if(!Path.IsPathRooted(path)) {path = start_dir + "\\" + path;}
			ia.Scan(5, ia, path, silent);
		}

		static private void QueryXml(string xpath, string output)
		{
		}
		#endregion

		#region main function entrance
		[STAThread]
		public static void Main(string[] argsin)
		{
			// Any exception that escapes is caught by the handler, which ends the process with
			// exit code 0.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

			// Must be read before SetCurrentDir, which replaces the current directory with the
			// assembly folder.
			start_dir = Environment.CurrentDirectory;
			try
			{
				SetCurrentDir();
				IAMain ia = new IAMain();
				GlobalSetting setting = GlobalSetting.Instance();
				//set parameter and calculate tableset
				bool bNoParam = false;
				if(argsin.Length == 0) {bNoParam = true;}
				// Gets the raw, unparsed arguments.
				setting.SetParameter(argsin);

				//parse parameters
				string [] args = IAMain.GetParameters(argsin);
				// The three filters below blank the entries they consume, and must run before
				// PackParameters so those entries are not taken as operations.
				bool bInvalidParameter = IAMain.TrimInvalidParam(args);
				bool silent = IAMain.ParseSilent(args);
				string fileName = IAMain.ParseFileName(args);
				string [] param = IAMain.PackParameters(args);

				ia.verbose = !silent;
				ResourceManager rm = GetResource();
				// Null means no operation or conflicting operations. The order decides the
				// fallback: no arguments, then a filename, then silent, then ignored switches all
				// start a level 5 scan; anything else only prints the full help.
				if(param == null)// no operation designated
				{
					if(bNoParam) 
					{
						IAMain.DefaultOperation(ia, start_dir, silent);
					}
					else if(fileName != null)
					{
						if(!Path.IsPathRooted(fileName)) {fileName = start_dir + "\\" + fileName;}
						ia.Scan(5, ia, fileName, silent);
					}
					else if(silent)
					{
						IAMain.DefaultOperation(ia, start_dir, silent);
					}
					else if(bInvalidParameter)
					{
						IAMain.DefaultOperation(ia, start_dir, silent);
					}
					else {ia.PrintHelp();}
					return;
				}
				// From here the filename only steers output: it becomes base_path for section,
				// probe and query output and the scan target for the level switch.
				if(fileName != null && !Path.IsPathRooted(fileName)) {fileName = start_dir + "\\" + fileName;}
				base_path = fileName;

				if(param[0].ToLower()=="listsections")
				{
					IAMain.PrintSections(5);
				}
				else if(param[0].ToLower()=="listtables")
				{
					IAMain.PrintTables(5);
				}
				else if(param[0].ToLower().StartsWith("section"))
				{
					String strSectionNames;
					// Drops the seven characters of "section"; "section cpu,disk" leaves "
					// cpu,disk", which the handler splits on commas and spaces.
					strSectionNames = param[0].Substring(7);
					if (strSectionNames.Length > 0)
					{
						ia.GetSectionsAndWriteOutputFile(strSectionNames);
					}
					else
					{
						ia.PrintHelp("-section");
					}
				}
				else if (param[0].ToLower().StartsWith("probes"))
				{
					String strProbeNames;
					// Drops the six characters of "probes"; probe names go through the same
					// handler as section names.
					strProbeNames = param[0].Substring(6);
					if (strProbeNames.Length > 0)
					{
						ia.GetSectionsAndWriteOutputFile(strProbeNames);
					}
					else
					{
						ia.PrintHelp("-probes");
					}
				}
				else if (param[0].ToLower() == "vpd")
				{
					ia.GetVPD();
				}
				else if (param[0].ToLower().StartsWith("level"))
				{
					int level = -1;
					try
					{
						// "level 3" gives Substring(5) = " 3", trimmed and parsed to 3; a
						// non-numeric value lands in the catch, which prints a message and help
						// unless silent.
						level = int.Parse(param[0].Substring(5).Trim());
					}
					catch
					{
						if(!silent)
						{
							Console.WriteLine(rm.GetString("MSG_005"));
							ia.PrintHelp("-level");
						}
						return;
					}
					// Only levels 1 to 5 are accepted; anything else prints the level help unless
					// silent.
					if (level < 1 || level > 5)
					{
						if(!silent) {ia.PrintHelp("-level");}
						return;
					}

					// A second entry can only be the listsections or listtables switch allowed by
					// VerifyParam; it lists the chosen level instead of scanning.
					if (param.Length > 1)
					{
						if (param[1].ToLower() == "listsections")
						{
							IAMain.PrintSections(level);
						}
						else if (param[1].ToLower() == "listtables")
						{
							IAMain.PrintTables(level);
						}
						else
						{
							if(!silent) {ia.PrintHelp("-level");}
						}
					}
					else
					{
						if(fileName == null)
						{
							// Without a filename the default name is put in start_dir, and Scan
							// appends ".xml".
							ia.Scan(level, ia, start_dir + "\\" + IAMain.GetResultXmlPath(), silent);
						}
						else
						{
							ia.Scan(level, ia, fileName, silent);
						}
					}
				}
				else if(param[0].ToLower().StartsWith("query"))
				{
					// Drops "query"; whatever is left, once trimmed, is passed to Query as either
					// a full select statement or a dotted name.
					string command = param[0].Substring(5);
					command = command.Trim();
					if(command.Length > 0)
					{
						ia.Query(command);
					}
					else
					{
						if(!silent)
						{
							Console.WriteLine(rm.GetString("MSG_017"));
							ia.PrintHelp("-query");
						}
					}
				}
				else if (param[0].ToLower().StartsWith("register"))
				{
					// Drops the eight characters of "register"; a relative manifest path is
					// resolved against start_dir, not the assembly folder.
					string manifest = param[0].Substring(8).Trim();
					if (manifest.Length > 0)
					{
						if(!Path.IsPathRooted(manifest)) {manifest = start_dir + "\\" + manifest;}
						ia.Register(manifest);
					}
					else
					{
						if(!silent)
						{
							Console.WriteLine(rm.GetString("MSG_006"));
							ia.PrintHelp("-register");
						}
					}
				}
				else if (param[0].ToLower().StartsWith("unregister") || param[0].ToLower().StartsWith("delete"))
				{
					// Every entry is visited because VerifyParam lets several unregister and
					// delete switches share one call; each one is carried out in array order.
					for(int i = 0; i < param.Length; i++)
					{
						if (param[i].ToLower().StartsWith("unregister"))
						{
							// Drops "unregister" (10 characters); "delete" below drops 6.
							string manifest = param[i].Substring(10).Trim();
							if (manifest.Length > 0)
							{
								if(!Path.IsPathRooted(manifest)) {manifest = start_dir + "\\" + manifest;}
								ia.Unregister(manifest);
							}
							else
							{
								if(!silent)
								{
									Console.WriteLine(rm.GetString("MSG_006"));
									ia.PrintHelp("-unregister");
								}
							}
						}
						if (param[i].ToLower().StartsWith("delete"))
						{
							string manifest = param[i].Substring(6).Trim();
							if (manifest.Length > 0)
							{
								if(!Path.IsPathRooted(manifest)) {manifest = start_dir + "\\" + manifest;}
								ia.Delete(manifest);
							}
							else
							{
								if(!silent)
								{
									Console.WriteLine(rm.GetString("MSG_006"));
									ia.PrintHelp("-delete");
								}
							}
						}
					}
				}
				else if (param[0].ToLower() == "install")
				{
					ia.Install();
				}
				else if (param[0].ToLower() == "uninstall")
				{
					ia.Uninstall();
				}
				else
				{
					if(!silent)
					{
						Console.WriteLine(rm.GetString("MSG_007"));
						ia.PrintHelp();
					}
				}
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Exit code 0 is returned even for an unhandled exception.
		/// </summary>
		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Environment.Exit(0);
		}
		#endregion
          
		#region public methods
		/// <summary>
		/// Returns the path of the baseline snapshot, or an empty string when the manager holds no
		/// snapshots; any failure is replaced by an exception carrying the MSG_003 text.
		/// </summary>
		public string GetFilePath()
		{
			ResourceManager rm = GetResource();
			try
			{
				SnapshotManager man = SnapshotManager.Instance();
				string strPath = "";
				if(man.GetSnapIndexes().Length > 0)
				{
					strPath = man.GetPath(man.GetBaseline());
				}
				return strPath;
			}
			catch
			{
				throw new Exception(rm.GetString("MSG_003"));
			}
		}

		public void RunSilent()
		{
		}
		#endregion

		#region business methods
		/// <summary>
		/// Create the driver to use telemetry classes.
		/// </summary>
		public void Install()
		{
			ResourceManager rm = GetResource();
			try
			{
				// The banner is suppressed when verbose is off.
				IAMain.PrintCopyrightInfo(!this.verbose);

				//add for driver SDK miserable API of VC6.0
				RegistryKey myKey = Registry.LocalMachine.CreateSubKey("SYSTEM\\CurrentControlSet\\Services\\tvthper");
				if(myKey != null)
				{
					myKey.SetValue("Type", 1);
					myKey.SetValue("Start", 1);
					myKey.SetValue("ErrorControl", 1);
					myKey.SetValue("ImagePath", "System32\\drivers\\tvtdrv.sys");

					myKey.Close();
				}
				//end add
				IAMain.InstallSysDriver();

				this.PrintConsole(rm.GetString("MSG_050"));
				this.PrintConsole(rm.GetString("MSG_055"));
			}
			catch(Exception exc)
			{
				this.PrintConsole(exc.Message);
			}
		}

		/// <summary>
		/// Remove the driver that uses telemetry classes.
		/// </summary>
		public void Uninstall()
		{
			ResourceManager rm = GetResource();
			try
			{
				IAMain.PrintCopyrightInfo(!this.verbose);
				// Throws when the key does not exist, which jumps to the catch, so RemoveSysDriver
				// is then not called.
				Registry.LocalMachine.DeleteSubKeyTree("SYSTEM\\CurrentControlSet\\Services\\tvthper");
				IAMain.RemoveSysDriver();
				this.PrintConsole(rm.GetString("MSG_055"));
			}
			catch (Exception exc)
			{
				this.PrintConsole(exc.Message);
			}
		}
          
		/* Get sections and write to XML file. */
		private void GetSectionsAndWriteOutputFile(string strSectionNames)
		{
			ResourceManager rm = GetResource();
			string strOutputFullName;
			// The output name is base_path plus ".xml" when a filename was given, otherwise
			// section_result.xml in start_dir, or in the current directory if start_dir is null.
			if(base_path != null)
			{
				strOutputFullName = base_path + ".xml";
			}
			else
			{
				if(start_dir != null)
				{
					strOutputFullName = start_dir + "\\section_result.xml";
				}
				else
				{
					strOutputFullName = Environment.CurrentDirectory + "\\section_result.xml";
				}
			}
			try
			{
				IAMain.PrintCopyrightInfo(!this.verbose);

				SnapshotManager man = SnapshotManager.Instance();
				// Registered so SnapSections reports each section's progress through Report.
				man.RegisterConsumer(this);
				//change stringSectionName into string[]
				string[] names;
				ArrayList uniqueNames;
				int i;
				string[] sections;
				int j;
				// Splitting on commas and spaces yields empty strings for repeated separators,
				// which the loop skips. For "cpu.a, cpu.b,Device_Manager" the loop keeps {"cpu",
				// "DEVICE_MANAGER_SETTINGS"}: text after a dot is cut off, the device manager
				// alias is mapped, and exact-case duplicates are dropped.
				names = strSectionNames.Split(new char[]{',', ' '});
				uniqueNames = new ArrayList(names.Length);
				for(i = 0; i < names.Length; i++)
				{
					if(names[i].Length > 0)
					{
						if(names[i].IndexOf('.') >= 0)
							names[i] = names[i].Substring(0, names[i].IndexOf('.'));
						if(names[i].ToUpper() == "DEVICE_MANAGER")
							names[i] = "DEVICE_MANAGER_SETTINGS";
						if(!uniqueNames.Contains(names[i]))
							uniqueNames.Add(names[i]);
					}
				}
				sections = new string[uniqueNames.Count];
				for(j = 0; j < sections.Length; j++)
				{
					sections[j] = uniqueNames[j].ToString();
				}
				man.SnapSections(sections, strOutputFullName);

				man.UnregisterConsumer(this);
				this.PrintConsole("Close output file: " + strOutputFullName);
				this.PrintConsole(rm.GetString("MSG_055"));
			}
			catch(Exception e)
			{
				this.PrintConsole(rm.GetString("MSG_027")+ e.Message);
			}          
		}

		/// <summary>
		/// Builds a query for Parser.Engine and prints each column value of each row; when
		/// base_path is set, the rows are also written to base_path.xml as GATHERED_DATA with one
		/// ITEMS element per row and one ITEM per column, the column name as ID.
		/// </summary>
		private void Query(string strSQL)
		{
			ResourceManager rm = GetResource();

			XmlTextWriter xmlWriter = null;
			string outFile = null;

			try
			{
				IAMain.PrintCopyrightInfo(!this.verbose);

				// Input that does not start with "select" is treated as a name: three
				// dot-separated parts select that field from the first two parts, any other shape
				// selects all columns from the whole name.
				if (!strSQL.ToLower().StartsWith("select"))  
				{
					string[] strArray = strSQL.Split('.');
					if (strArray.Length == 3) 
					{
						strSQL = "Select " + Public.ReplaceName(strSQL) + " From " + Public.ReplaceName(strArray[0]) + "." + Public.ReplaceName(strArray[1]);
					}
					else
					{                           
						strSQL = "Select * From " + Public.ReplaceName(strSQL);
					}
				}

				if(base_path != null)
				{
					outFile = base_path + ".xml";
				}

				if(outFile != null)
				{
					xmlWriter = new XmlTextWriter(outFile,System.Text.Encoding.UTF8);
					xmlWriter.WriteStartDocument();
					xmlWriter.WriteStartElement("GATHERED_DATA");
				}
				Parser.Engine e = new Parser.Engine(-1);//for all parser
				Parser.Relative.IResultSet rs = e.Query(strSQL);

				Parser.Relative.IResultSetMetaData metaData = rs.GetMetaData();

				while (rs.Next())
				{
					if(xmlWriter != null)
					{
						xmlWriter.WriteStartElement("ITEMS");
					}
					for (int i=0; i< metaData.GetColumnCount();i++)
					{
						this.PrintConsole(rs.GetString(i));
						if(xmlWriter != null)
						{
							xmlWriter.WriteStartElement("ITEM");
							xmlWriter.WriteAttributeString("ID",metaData.GetColumnName(i));
							xmlWriter.WriteString(rs.GetString(i));
							xmlWriter.WriteEndElement();
						}
					}
					if(xmlWriter != null)
					{
						xmlWriter.WriteEndElement();
					}
				}

				if(xmlWriter != null)
				{
					xmlWriter.WriteEndElement();
					xmlWriter.WriteEndDocument();
				}
			}
			catch (Exception ex)
			{
				this.PrintConsole(rm.GetString("MSG_027")+ ex.Message);
			}
			// Closed after the catch as well, so a file opened before a failing query is still
			// closed.
			if(xmlWriter != null)
			{
				xmlWriter.Close();
			}
		}
		
		/// <summary>
		/// Builds &lt;current dir&gt;\&lt;DirectoryCustom setting&gt;\&lt;strDirectoryName&gt;\ ,
		/// creates that directory if needed, and returns it with the file name appended.
		/// </summary>
		private string CreateFile(string strDirectoryName, string strFileName)
		{
			string strFullDestinationFileName = System.Environment.CurrentDirectory;
			strFullDestinationFileName = strFullDestinationFileName + "\\" + System.Configuration.ConfigurationSettings.AppSettings["DirectoryCustom"] + "\\" + strDirectoryName + "\\";
			Directory.CreateDirectory(strFullDestinationFileName);
			strFullDestinationFileName = strFullDestinationFileName + strFileName;
			return strFullDestinationFileName;
		}

		/// <summary>
		/// Registers a custom collector from a manifest: reads CCD_MANIFEST/CCD_NAME as the section
		/// name, requires exactly one FILE with ID 0 and uses its text before the first dot as the
		/// collector folder, copies every listed file into that folder, then adds the section to
		/// the metadata and level files.
		/// </summary>
		private void Register(string strCCDFileName)
		{
			ResourceManager rm = GetResource();
			string strSectionName = "";
			string strSTPName = "";
			string strDirectoryName = "";
			string strFileName = "";
			bool bIsDotNetAssembly = false;

			try
			{
				IAMain.PrintCopyrightInfo(!this.verbose);

				if(File.Exists(strCCDFileName))
				{
					XmlDocument manifestDoc = new XmlDocument();
					manifestDoc.XmlResolver = null;
					manifestDoc.Load(strCCDFileName);

					// Parse section name
					XmlNode nameNode = manifestDoc.SelectSingleNode("CCD_MANIFEST/CCD_NAME");
					if (nameNode != null)
					{
						strSectionName = nameNode.InnerText;
					}
					else
					{
						this.PrintConsole(rm.GetString("MSG_027")+ rm.GetString("MSG_074"));
						return;
					}

					// Parse STP name
					XmlNodeList nl = manifestDoc.SelectNodes("CCD_MANIFEST/FILES/FILE[@ID='0']");
					if (nl.Count != 0)
					{
						if (nl.Count == 1)
						{
							strSTPName = nl.Item(0).InnerText.Trim();
							int intIndex = strSTPName.IndexOf(".");
							// For "mycoll.dll" this gives "mycoll". A name without a dot makes
							// IndexOf return -1 and Substring throw, which the outer catch prints.
							strDirectoryName = strSTPName.Substring(0, intIndex);
						}
						else if (nl.Count > 1){
							this.PrintConsole(rm.GetString("MSG_027")+ rm.GetString("MSG_073"));
							return;
						}
					}
					else
					{ 
						this.PrintConsole(rm.GetString("MSG_027")+ rm.GetString("MSG_072"));
						return;
					}

					// Retrieve+copy files
					nl = manifestDoc.SelectNodes("CCD_MANIFEST/FILES/FILE");
					for (int i=0; i< nl.Count; i++){
						strFileName = nl.Item(i).InnerText.Trim();
						// Files are taken from the current directory, which Main set to the
						// assembly folder, not from the manifest's folder; listed files that are
						// missing there are skipped without a message.
						string strCurrentPath = Environment.CurrentDirectory + "\\" + strFileName;

						if (File.Exists(strCurrentPath)){
							FileInfo fi = new FileInfo (strCurrentPath);
							string strFullDestinationFileName = GetFullDestinationFileName(strDirectoryName, strFileName);

							// Overwrites any existing file of the same name in the collector
							// folder.
							fi.CopyTo(strFullDestinationFileName, true);   // copy in written file then physical file										
							// Any name containing "dll" is tried as a managed assembly; a load
							// failure only leaves the flag false.
							if (strFileName.IndexOf("dll") >= 0)
							{
								try
								{
									Assembly.LoadFile(strCurrentPath);
									bIsDotNetAssembly = true;
								}
								catch(Exception)
								{
								}
							}
						}
					}

					if (strSectionName != ""){
						UpdateMetaDataFile("Register", strSectionName, strDirectoryName, bIsDotNetAssembly);
						UpdateLevelFile("Register", strSectionName);
					}
					else
					{
						this.PrintConsole(rm.GetString("MSG_014"));
					}
				}
				else
				{
					this.PrintConsole(String.Format(rm.GetString("MSG_008"), strCCDFileName));
				}
			}
			catch (Exception e)
			{
				this.PrintConsole(rm.GetString("MSG_027")+ e.Message);
			}
		}

		/// <summary>
		/// Reads the same two manifest entries as Register and removes the section from the
		/// metadata and level files; the collector's copied files and folder are left in place.
		/// </summary>
		private void Unregister(string strCCDFileName)
		{
			ResourceManager rm = GetResource();
			string strSectionName = "";
			string strSTPName = "";
			string strDirectoryName = "";

			try
			{
				IAMain.PrintCopyrightInfo(!this.verbose);

				if(File.Exists(strCCDFileName))
				{
					XmlDocument manifestDoc = new XmlDocument();
					manifestDoc.XmlResolver = null;
					manifestDoc.Load(strCCDFileName);

					// Parse section name
					XmlNode nameNode = manifestDoc.SelectSingleNode("CCD_MANIFEST/CCD_NAME");
					if (nameNode != null)
					{
						strSectionName = nameNode.InnerText;
					}
					else
					{
						this.PrintConsole(rm.GetString("MSG_027") + rm.GetString("MSG_074"));
						return;
					}

					// Parse STP name
					XmlNodeList nl = manifestDoc.SelectNodes("CCD_MANIFEST/FILES/FILE[@ID='0']");
					if (nl.Count != 0)
					{
						if (nl.Count == 1)
						{
							strSTPName = nl.Item(0).InnerText.Trim();
							int intIndex = strSTPName.IndexOf(".");
							strDirectoryName = strSTPName.Substring(0, intIndex);
						}
						else if (nl.Count > 1)
						{
							this.PrintConsole(rm.GetString("MSG_027") + rm.GetString("MSG_073"));
							return;
						}
					}
					else
					{ 
						this.PrintConsole(rm.GetString("MSG_027") + rm.GetString("MSG_072"));
						return;
					}

					// to unregister, need only section name and STP file name
					UpdateMetaDataFile ("Unregister", strSectionName, strDirectoryName, false);
					UpdateLevelFile("Unregister", strSectionName);
				}
				else
				{
					this.PrintConsole(String.Format(rm.GetString("MSG_008"), strCCDFileName));
				}
			}

			catch (Exception e)
			{
				this.PrintConsole(rm.GetString("MSG_027")+ e.Message);
			}
		}

		/// <summary>
		/// Reads only the FILE with ID 0 (CCD_NAME is not required) to find the collector folder,
		/// deletes each listed file there, then deletes the folder recursively; the metadata and
		/// level files are not changed.
		/// </summary>
		private void Delete(string strCCDFileName)
		{
			ResourceManager rm = GetResource();
			try
			{
				IAMain.PrintCopyrightInfo(!this.verbose);

				string strSectionName = "";
				string strSTPName = "";
				string strDirectoryName = "";
				string strFileName = "";
				if(File.Exists(strCCDFileName))
				{
					XmlDocument manifestDoc = new XmlDocument();
					manifestDoc.XmlResolver = null;
					manifestDoc.Load(strCCDFileName);

					// parse STP name
					XmlNodeList nl = manifestDoc.SelectNodes("CCD_MANIFEST/FILES/FILE[@ID='0']");
					if (nl.Count != 0)
					{
						if (nl.Count == 1)
						{
							strSTPName = nl.Item(0).InnerText.Trim();
							int intIndex = strSTPName.IndexOf(".");
							strDirectoryName = strSTPName.Substring(0, intIndex);
						}
						else if (nl.Count > 1){
							this.PrintConsole(rm.GetString("MSG_027")+ rm.GetString("MSG_073"));
							return;
						}
					}
					else
					{ 
						this.PrintConsole(rm.GetString("MSG_027")+ rm.GetString("MSG_072"));
						return;
					}

					// retrieve+delete files
					nl = manifestDoc.SelectNodes("CCD_MANIFEST/FILES/FILE");
					for (int i=0; i< nl.Count; i++)
					{
						strFileName = nl.Item(i).InnerText.Trim();
						string strFullDestinationFileName = Environment.CurrentDirectory + "\\" + System.Configuration.ConfigurationSettings.AppSettings["DirectoryCustom"] + "\\" + strDirectoryName + "\\" + strFileName;
						if (File.Exists(strFullDestinationFileName))
						{
							FileInfo fi = new FileInfo (strFullDestinationFileName);
							fi.Delete();
						}
						else
						{
							// A missing file is reported but does not stop deletion of the rest or
							// of the folder.
							this.PrintConsole(String.Format(rm.GetString("MSG_008"), strFileName));
						}
					}

					string strDirectory = Environment.CurrentDirectory + "\\" + System.Configuration.ConfigurationSettings.AppSettings["DirectoryCustom"] + "\\" + strDirectoryName + "\\";
					if (Directory.Exists(strDirectory))
					{
						DirectoryInfo di = new DirectoryInfo(strDirectory);
						di.Delete(true);
					}
					else
					{
						this.PrintConsole(String.Format(rm.GetString("MSG_047"), strDirectory));
					}
				}
				else
				{
					this.PrintConsole(String.Format(rm.GetString("MSG_008"), strCCDFileName));
				}
			}
			catch (Exception e)
			{
				this.PrintConsole(rm.GetString("MSG_027")+ e.Message);
			}
		}

		/// <summary>
		/// Reads vendor, model, serial and UUID from the first row of system_summary and stores
		/// them as HKLM values under the RegistryPathVPD setting. If the query yields no row or
		/// throws, " FAILED" is printed; an Engine constructor failure is outside the try and
		/// reaches Main's catch.
		/// </summary>
		private void GetVPD()
		{
			ResourceManager rm = GetResource();
			IAMain.PrintCopyrightInfo(!this.verbose);
			if(this.verbose)
			{
				Console.Write(rm.GetString("MSG_058"));
			}
			string strVendor = "";
			string strModel = "";
			string strSerial = "";
			string strUUID = "";

			Parser.Engine e = new Parser.Engine(-1);
			try
			{
				Parser.Relative.IResultSet rs = e.Query("select * from system_summary.system_summary");
				while (rs.Next())
				{
					strVendor = rs.GetString("system_summary.system_summary.system_vendor");
					strModel = rs.GetString("system_summary.system_summary.system_model");
					strSerial = rs.GetString("system_summary.system_summary.system_serial_number");
					strUUID = rs.GetString("system_summary.system_summary.UUID");

					this.WriteRegistry("Vendor", strVendor, System.Configuration.ConfigurationSettings.AppSettings["RegistryPathVPD"]);
					this.WriteRegistry("Model", strModel, System.Configuration.ConfigurationSettings.AppSettings["RegistryPathVPD"]);
					this.WriteRegistry("Serial", strSerial, System.Configuration.ConfigurationSettings.AppSettings["RegistryPathVPD"]);
					this.WriteRegistry("UUID", strUUID, System.Configuration.ConfigurationSettings.AppSettings["RegistryPathVPD"]);

					this.PrintConsole(rm.GetString("MSG_059"));
					this.PrintConsole(rm.GetString("MSG_055"));

					// Only the first row is used; returning here skips the FAILED line.
					return;
				}
			}
			catch (Exception ex)
			{
				this.PrintConsole(rm.GetString("MSG_027")+ ex.Message);
			}
			
			this.PrintConsole(" FAILED");
		}

		private void PrintConsole(string message)
		{
			PrintConsole(message, !verbose);
		}

		/// <summary>
		/// The static overload lets callers pass their own silent flag; the instance overload
		/// derives it from verbose.
		/// </summary>
		private static void PrintConsole(string message, bool silent)
		{
			if(!silent)
			Console.WriteLine(message);
		}

		/// <summary>
		/// Creates a snapshot at the given level and prints where it went. An empty path lets the
		/// manager choose the file, whose name is read back with GetPath; otherwise the file is
		/// path plus ".xml". The ia argument is registered as consumer for the scan so Report
		/// receives progress.
		/// </summary>
		private void Scan(int level, IAMain ia, string path, bool silent)
		{
			ResourceManager rm = GetResource();
			try
			{
				IAMain.PrintCopyrightInfo(silent);

				this.PrintConsole(rm.GetString("MSG_050"));
				this.PrintConsole(rm.GetString("MSG_051"));
				SnapshotManager man = SnapshotManager.Instance();
				man.RegisterConsumer(ia);
				int cur = -1;
				if(path.Length  == 0) {cur = man.CreateSnapshot(level);}
				else {cur = man.CreateSnapshot(level, path + ".xml");}

				// Only values below -1 count as failure here; -1 and above are treated as a
				// created snapshot.
				if (cur < -1){
					this.PrintConsole(rm.GetString("MSG_065"));		
				}
				else{
					if(path.Length == 0)
					{
						this.PrintConsole(rm.GetString("MSG_053")+ Public.GetFileNameFromPath(man.GetPath(cur)));
					}
					else
					{
						this.PrintConsole(rm.GetString("MSG_053")+ path + ".xml");
					}
					this.PrintConsole(rm.GetString("MSG_054"));
					this.PrintConsole(rm.GetString("MSG_055"));
				}
				man.UnregisterConsumer(ia);
			}
			catch(Exception e)
			{
				this.PrintConsole(rm.GetString("MSG_027")+ e.Message);
			}
		}

		/// <summary>
		/// Applies the Culture setting (en-US when absent) to the thread's UI and formatting
		/// cultures on every call, then returns the cached manager, loading Resource.dll from the
		/// current directory only on the first call.
		/// </summary>
		private static ResourceManager GetResource()
		{
			string cultureName = ConfigurationSettings.AppSettings["Culture"];
			if(cultureName == null) {cultureName = "en-US";}
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureName);
			Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(cultureName);
			if(resManager == null)
			{
				Assembly satelliteAssembly = Assembly.LoadFrom("Resource.dll");
				resManager = new ResourceManager("Resource.Strings", satelliteAssembly);
			}
			return resManager;
		}

		/// <summary>
		/// Prints the whole parameter list file; a missing setting or file is silently ignored.
		/// </summary>
		private void PrintHelp()
		{
			try
			{
				StreamReader objStreamReader = new StreamReader(ConfigurationSettings.AppSettings["ParameterListFile"]);
				string strLine = "";
				while(strLine != null)
				{
					strLine = objStreamReader.ReadLine();
					if(strLine != null)
					{
						Console.WriteLine(strLine);
					}
				}
				objStreamReader.Close();
			}
			catch(Exception)
			{
			}

		}

		/// <summary>
		/// Prints the first line whose start matches strParameter, ignoring case, and each
		/// following line until the next one that starts with "-". For "-level" that is the level
		/// entry and its description lines.
		/// </summary>
		private void PrintHelp(string strParameter)
		{
			try
			{
				StreamReader objStreamReader = new StreamReader(ConfigurationSettings.AppSettings["ParameterListFile"]);
				string strLine = "";
				while(strLine != null)
				{
					strLine = objStreamReader.ReadLine();
					if(strLine != null && strLine.ToLower().StartsWith(strParameter.ToLower()))
					{
						Console.WriteLine(strLine);
						strLine = objStreamReader.ReadLine();
						while(strLine != null && !strLine.StartsWith("-"))
						{
							Console.WriteLine(strLine);
							strLine = objStreamReader.ReadLine();
						}
						objStreamReader.Close();
						return;
					}
				}
				objStreamReader.Close();
			}
			catch
			{
			}

		}

		private bool CheckAdministratorRights()
		{
			return true;
		}

		/// <summary>
		/// CreateSubKey opens the key if it exists or creates it, so repeated VPD runs overwrite
		/// the same values.
		/// </summary>
		private void WriteRegistry(string strRegistryName, string strRegistryKeyValue, string strRegistryDir)
		{
			RegistryKey rootkey = Registry.LocalMachine;
			RegistryKey key = rootkey.CreateSubKey(strRegistryDir);
			key.SetValue(strRegistryName, strRegistryKeyValue);
		}

		private static void PrintCopyrightInfo()
		{
			IAMain.PrintCopyrightInfo(false);
		}

		private static void PrintCopyrightInfo(bool silent)
		{
			if(silent) {return;}
			try
			{
				StreamReader objStreamReader = new StreamReader(ConfigurationSettings.AppSettings["CopyrightInfoFile"]);
				string strLine = "";
				while(strLine != null)
				{
					strLine = objStreamReader.ReadLine();
					Console.WriteLine(strLine);
				}
				objStreamReader.Close();
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Register appends META/SECTION with ID, CLTNAME set to the collector folder and CLTTYPE
		/// "2", and saves only when no SECTION with that ID exists; a duplicate prints MSG_062.
		/// Unregister removes the matching SECTION if present and saves either way. The section
		/// name is placed inside the XPath quotes as is.
		/// </summary>
		private void UpdateMetaDataFile(string strOperationName, string strSectionName, string strCollectorName, bool bIsDotNetAssembly)
		{
			ResourceManager rm = GetResource();
			string strMetaDataFileName = ConfigurationSettings.AppSettings["MetaDataFileName"];
			XmlDocument doc = new XmlDocument();

			if (File.Exists(strMetaDataFileName))
			{
				doc.Load(strMetaDataFileName);

				if (strOperationName == "Register")
				{
					XmlNode node = doc.SelectSingleNode("META/SECTION[@ID='" + strSectionName + "']");
					if (node == null)
					{
						node = doc.SelectSingleNode("META");
						XmlElement element = doc.CreateElement("SECTION");
						element.SetAttribute("ID", strSectionName);
						element.SetAttribute("CLTNAME", strCollectorName);
						element.SetAttribute("CLTTYPE", "2");

						node.AppendChild(element);
						doc.Save(strMetaDataFileName);
					}
					else
					{
						this.PrintConsole(rm.GetString("MSG_062"));
					}
				}
				else if (strOperationName == "Unregister")
				{
					XmlNode root = doc.SelectSingleNode("META");
					XmlNode node = root.SelectSingleNode("SECTION[@ID='" + strSectionName + "']");
					if (node != null)
					{
						root.RemoveChild(node);
					}
					doc.Save(strMetaDataFileName);
				}
			}
			else
			{
				this.PrintConsole(String.Format(rm.GetString("MSG_013"), strMetaDataFileName));
			}
		}
		
		/// <summary>
		/// Returns &lt;current dir&gt;\&lt;DirectoryCustom
		/// setting&gt;\&lt;strDirectoryName&gt;\&lt;strFileName&gt; and creates the folder part
		/// first, so the copy in Register has a directory to write into.
		/// </summary>
		private string GetFullDestinationFileName(string strDirectoryName, string strFileName)
		{
			string strFullDestinationFileName = System.Environment.CurrentDirectory;
			strFullDestinationFileName = strFullDestinationFileName + "\\" + System.Configuration.ConfigurationSettings.AppSettings["DirectoryCustom"] + "\\" + strDirectoryName + "\\";
			Directory.CreateDirectory(strFullDestinationFileName);
			strFullDestinationFileName = strFullDestinationFileName + strFileName;
			return strFullDestinationFileName;
		}

		/// <summary>
		/// Register adds a SECTION entry to every LEVEL whose ID is "5" when the section appears
		/// under no LEVEL, so a registered collector runs only in level 5 scans, which is also the
		/// default scan. Unregister removes it from the LEVEL with ID 5 only; if that LEVEL is
		/// absent, root is null and the exception reaches the caller's catch.
		/// </summary>
		private void UpdateLevelFile(string strOperationName, string strSectionName)
		{
			ResourceManager rm = GetResource();
			string strLevelFileName = ConfigurationSettings.AppSettings["LevelFileName"];
			if (File.Exists(strLevelFileName))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(strLevelFileName);

				if (strOperationName == "Register")
				{
					XmlNodeList list = doc.SelectNodes("DEFINE/LEVEL/SECTION[@ID='" + strSectionName + "']");
					if (list.Count == 0)
					{
						list = doc.SelectNodes("DEFINE/LEVEL");
						for (int i=0; i< list.Count; i++)
						{
							XmlNode nd = list[i];
							if (nd.Attributes.GetNamedItem("ID").InnerText == "5")
							{
								XmlElement element = doc.CreateElement("SECTION");
								element.SetAttribute("ID", strSectionName);
								nd.AppendChild(element);
							}
						}
						doc.Save(strLevelFileName);
						this.PrintConsole(rm.GetString("MSG_063"));
						this.PrintConsole(rm.GetString("MSG_055"));
					}
					else
					{
						this.PrintConsole(rm.GetString("MSG_064"));

					}
				}
					
				else if (strOperationName == "Unregister")
				{
					XmlNode root = doc.SelectSingleNode("DEFINE/LEVEL[@ID='5']");
					XmlNode node = root.SelectSingleNode("SECTION[@ID='" + strSectionName + "']");
					if (node != null)
					{
						root.RemoveChild(node);
					}
					doc.Save(strLevelFileName);
					this.PrintConsole(strOperationName+ rm.GetString("MSG_057"));
					this.PrintConsole(rm.GetString("MSG_055"));

				}
			}
			else
			{
				this.PrintConsole(String.Format(rm.GetString("MSG_013"), strLevelFileName));
			}
		}

		/// <summary>
		/// True only when the level file exists and its LEVEL with ID 5 holds a SECTION with ID
		/// CUSTOM; a missing file prints MSG_066 and gives false.
		/// </summary>
		private bool CustomCollectorsExist()
		{
			ResourceManager rm = GetResource();
			string strLevelFileName = System.Configuration.ConfigurationSettings.AppSettings["LevelFileName"];
			if (File.Exists(strLevelFileName))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(strLevelFileName);
				XmlNode root = doc.SelectSingleNode("DEFINE/LEVEL[@ID='5']");
				if (root.SelectSingleNode("SECTION[@ID='CUSTOM']") == null)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			else
			{
				this.PrintConsole(String.Format(rm.GetString("MSG_066"), strLevelFileName));
				return false;
			}
		}
		#endregion

		#region ISnapshotConsumer Members

		/* Reports the progress of a section scan; intStatus = -2 means the user aborted.
		   Returns FALSE once the scan has been aborted. */
		public bool Report(string strSection, int intStatus, int intPercentage)
		{
			ResourceManager rm = GetResource();

			// Status 0 prints the start line, status 1 prints nothing, and every other status
			// prints the MSG_060 line; the CUSTOM section gets its own messages instead of the
			// padded name.
			if(intStatus == 0)  //section scanning started
			{
				// Section scanning task reporting log
				if(strSection != "CUSTOM")
					this.PrintConsole(strSection + " " + Public.GetDots(strSection) + rm.GetString("MSG_059"));	// make sure dots amount is equal (points adjustment)
				else
					this.PrintConsole(rm.GetString("MSG_052"));
			}                    
			else if(intStatus != 1)
			{
				// Section scanning task reporting log
				if(strSection != "CUSTOM")
					this.PrintConsole(strSection + " " + Public.GetDots(strSection) + rm.GetString("MSG_060"));	// make sure dots amount is equal (points adjustment)
				else
					this.PrintConsole(rm.GetString("MSG_056"));
			}

			// The abort sticks for this instance, so this call and all later ones return false.
			if(intStatus == -2)
			{
				//user abort
				bAbort = true;
			}

			return (!bAbort);
		}
		#endregion
	}
}

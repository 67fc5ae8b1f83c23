/*
 * Runs IA.exe as a separate process through ProgramFolder and checks its printed output and the
 * files it changes. The tests cover help text, section and table listings, registering and
 * removing a custom collector, and the driver's registry key.
 */
using System.IO;
using Xunit;

namespace IA.Tests
{
	public class CommandTests
	{
		/* A collector's files beside IA.exe, and its manifest in the user's folder. */
		private static void WriteCollector(ProgramFolder ia)
		{
			// The DLL's contents are not a real assembly; these tests only check that files are
			// copied and metadata is edited.
			File.WriteAllText(Path.Combine(ia.Bin, "MyColl.dll"), "not an assembly");
			File.WriteAllText(Path.Combine(ia.Bin, "MyColl.txt"), "notes");
			File.WriteAllText(Path.Combine(ia.User, "M.xml"), "<CCD_MANIFEST><CCD_NAME>MYSECTION</CCD_NAME><FILES><FILE ID='0'>MyColl.dll</FILE><FILE ID='1'>MyColl.txt</FILE></FILES></CCD_MANIFEST>");
		}

		[Fact]
		public void HelpPrintsTheParameterListOrTheOptionsBlock()
		{
			using (ProgramFolder ia = new ProgramFolder())
			{
				string list = File.ReadAllText(Path.Combine(ia.Bin, "parameters.txt"));
				// An unknown option prints parameters.txt exactly as it is, with no preamble.
				Assert.Equal(list, ia.Run("-bogus"));
				Assert.Equal("Invalid parameter.\n" + list, ia.Run("-listsections", "x"));
				// An out-of-range level prints only the -level block of the help text.
				Assert.Equal("-level N\n    Scans the sections of level N (1 to 5); with -listsections or -listtables, lists them.\n", ia.Run("-level", "9"));
				Assert.StartsWith("Name the manifest file.\n-register MANIFEST.xml\n", ia.Run("-register"));
				// The -register block ends before the next option's entry.
				Assert.DoesNotContain("-unregister", ia.Run("-register"));
			}
		}

		[Fact]
		public void ListSectionsOfALevel()
		{
			using (ProgramFolder ia = new ProgramFolder())
			{
				Assert.EndsWith("\n\nSYSTEM_SUMMARY\nDEVICE_MANAGER_SETTINGS\n", ia.Run("-listsections"));
				// The listing starts after a blank line, and at level 1 only SYSTEM_SUMMARY is
				// listed.
				Assert.EndsWith("\n\nSYSTEM_SUMMARY\n", ia.Run("-level", "1", "-listsections"));
			}
		}

		[Fact]
		public void ListTablesOfEachSection()
		{
			using (ProgramFolder ia = new ProgramFolder())
			{
				Assert.EndsWith("\n\nSYSTEM_SUMMARY\n    SYSTEM_SUMMARY\nDEVICE_MANAGER_SETTINGS\n    DEVICES\n", ia.Run("-listtables"));
				// Level 2 still lists only SYSTEM_SUMMARY, so DEVICE_MANAGER_SETTINGS belongs to a
				// higher level.
				Assert.EndsWith("\n\nSYSTEM_SUMMARY\n    SYSTEM_SUMMARY\n", ia.Run("-level", "2", "-listtables"));
			}
		}

		[Fact]
		public void RegisterCopiesTheFilesAndAddsTheSection()
		{
			using (ProgramFolder ia = new ProgramFolder())
			{
				WriteCollector(ia);
				Assert.EndsWith("Register completed.\nDone.\n", ia.Run("-register", "M.xml"));
				// Registering copies every manifest file into Custom/<dll name without extension>
				// beside IA.exe.
				Assert.Equal("notes", File.ReadAllText(Path.Combine(ia.Bin, "Custom/MyColl/MyColl.txt")));
				Assert.Contains("<SECTION ID=\"MYSECTION\" CLTNAME=\"MyColl\" CLTTYPE=\"2\" />", File.ReadAllText(Path.Combine(ia.Bin, "metadata.xml")));
				Assert.EndsWith("DEVICE_MANAGER_SETTINGS\nMYSECTION\n", ia.Run("-listsections"));
				// A second register of the same manifest prints a warning for each of the two
				// places where the section is already recorded.
				Assert.EndsWith("The section is already in the metadata file.\nThe section is already registered.\n", ia.Run("-register", "M.xml"));

				File.WriteAllText(Path.Combine(ia.User, "N.xml"), "<CCD_MANIFEST><FILES/></CCD_MANIFEST>");
				Assert.EndsWith("\nError: The manifest has no CCD_NAME.\n", ia.Run("-register", "N.xml"));
				Assert.EndsWith("nosuch.xml not found.\n", ia.Run("-register", "nosuch.xml"));
			}
		}

		[Fact]
		public void UnregisterAndDeleteUndoRegister()
		{
			using (ProgramFolder ia = new ProgramFolder())
			{
				WriteCollector(ia);
				ia.Run("-register", "M.xml");
				ia.Run("-unregister", "M.xml");
				Assert.DoesNotContain("MYSECTION", File.ReadAllText(Path.Combine(ia.Bin, "metadata.xml")));
				Assert.DoesNotContain("MYSECTION", File.ReadAllText(Path.Combine(ia.Bin, "level.xml")));
				// Unregister removes the section from metadata.xml and level.xml but keeps the
				// copied files; -delete removes them.
				Assert.True(File.Exists(Path.Combine(ia.Bin, "Custom/MyColl/MyColl.txt")));
				ia.Run("-delete", "M.xml");
				Assert.False(Directory.Exists(Path.Combine(ia.Bin, "Custom/MyColl")));

				ia.Run("-register", "M.xml");
				// Both commands can be given in one run, and the unregister message is still
				// printed.
				Assert.Contains("Unregister completed.", ia.Run("-unregister", "M.xml", "-delete", "M.xml"));
				Assert.DoesNotContain("MYSECTION", File.ReadAllText(Path.Combine(ia.Bin, "level.xml")));
				Assert.False(Directory.Exists(Path.Combine(ia.Bin, "Custom/MyColl")));
			}
		}

		[Fact]
		public void InstallAndUninstallTheDriverKey()
		{
			using (ProgramFolder ia = new ProgramFolder())
			{
				string key = Path.Combine(ia.Registry, "LocalMachine/system/currentcontrolset/services/tvthper");
				Assert.EndsWith("Initializing...\nDone.\n", ia.Run("-install"));
				Assert.Contains("System32\\drivers\\tvtdrv.sys", File.ReadAllText(Path.Combine(key, "values.xml")));
				Assert.EndsWith("\n\nDone.\n", ia.Run("-uninstall"));
				Assert.False(Directory.Exists(key));
			}
		}
	}
}

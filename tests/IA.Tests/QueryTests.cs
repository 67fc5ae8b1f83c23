/*
 * Runs -query and -vpd through ProgramFolder and checks the printed values, the XML written by
 * -filename, the registry values, and the error text for bad names or missing source folders.
 */
using System.IO;
using System.Xml;
using Xunit;

namespace IA.Tests
{
	public class QueryTests
	{
		private static string Values(string output)
		{
			// Drops everything up to the first blank line, leaving only what the query printed.
			// For example, "head\n\nBox\n" gives "Box\n".
			return output.Substring(output.IndexOf("\n\n") + 2);
		}

		[Fact]
		public void QueryPrintsAndWritesTheValues()
		{
			using (ProgramFolder ia = new ProgramFolder())
			{
				ia.SetPath("DEVICES", ia.Root + "/pci/*");
				ia.MakeFolder("pci/0000:00:01.0", "vendor=0x8086", "device=0x1237", "class=0x060000");
				// A two-part name prints every column of the table, one value per line. The
				// trailing newline in the sys_vendor file is not printed.
				Assert.Equal("Acme\nBox\nS1\nU1\n", Values(ia.Run("-query", "system_summary.system_summary")));
				Assert.Equal("Box\n", Values(ia.Run("-query", "system_summary.system_summary.system_model")));
				Assert.Equal("0x8086\n0x1237\n", Values(ia.Run("-query", "select vendor, device from device_manager_settings.devices", "-filename", "out")));
				XmlDocument doc = new XmlDocument();
				doc.Load(Path.Combine(ia.User, "out.xml"));
				// Query output names each ITEM by its full dotted column name, unlike a snapshot,
				// which keeps only the last part.
				Assert.Equal("0x1237", doc.SelectSingleNode("GATHERED_DATA/ITEMS/ITEM[@ID='DEVICE_MANAGER_SETTINGS.DEVICES.DEVICE']").InnerText);
				Assert.Equal("Error: unknown section nosuch\n", Values(ia.Run("-query", "nosuch.table")));
				Assert.StartsWith("Give a query.\n-query ", ia.Run("-query"));
			}
		}

		[Fact]
		public void VpdRecordsTheSystemSummaryInTheRegistry()
		{
			using (ProgramFolder ia = new ProgramFolder())
			{
				string key = Path.Combine(ia.Registry, "LocalMachine/software/evritra/telrevex/ia/vpd/values.xml");
				// -vpd records the SYSTEM_SUMMARY values under its own registry key.
				Assert.Equal("Recording VPD in the registry ... OK\nDone.\n", Values(ia.Run("-vpd")));
				string values = File.ReadAllText(key);
				Assert.Contains(">Acme<", values);
				Assert.Contains(">Box<", values);
				Assert.Contains(">S1<", values);
				Assert.Contains(">U1<", values);

				File.Delete(key);
				ia.SetPath("SYSTEM_SUMMARY", ia.Root + "/nodmi");
				// When the source folder is missing, -vpd reports FAILED and writes no values.
				Assert.EndsWith(" FAILED\n", ia.Run("-vpd"));
				Assert.False(File.Exists(key));
			}
		}

		[Fact]
		public void NamesMatchIgnoringCaseAndUnderscores()
		{
			using (ProgramFolder ia = new ProgramFolder())
			{
				// Names match regardless of case and of underscore versus space. An unqualified
				// column is looked up in the FROM table.
				Assert.Equal("U1\nAcme\n", Values(ia.Run("-query", "SELECT system_summary.System Summary.uuid, System Vendor FROM System_Summary.SYSTEM_SUMMARY")));
				// An unknown qualified column is named in full in the error.
				Assert.Equal("Error: unknown column system_summary.other.uuid\n", Values(ia.Run("-query", "select system_summary.other.uuid from system_summary.system_summary")));
			}
		}

		[Fact]
		public void StarPathGivesARowPerSubfolderAndEmptyValuesForMissingFiles()
		{
			using (ProgramFolder ia = new ProgramFolder())
			{
				ia.SetPath("DEVICES", ia.Root + "/pci/*");
				ia.MakeFolder("pci/b", "vendor=0x1af4\n", "device=0x1000");
				ia.MakeFolder("pci/a", "vendor=0x8086", "device=0x7000", "class=0x060100");
				// Rows follow the subfolder names in sorted order (a before b), and a missing
				// class file gives an empty value.
				Assert.Equal("0x8086\n0x7000\n0x060100\n0x1af4\n0x1000\n\n", Values(ia.Run("-query", "device_manager_settings.devices")));
			}
		}

		[Fact]
		public void QueryErrorsSayWhatIsWrong()
		{
			using (ProgramFolder ia = new ProgramFolder())
			{
				Assert.Equal("Error: unknown table nosuch\n", Values(ia.Run("-query", "system_summary.nosuch")));
				Assert.Equal("Error: unknown column model\n", Values(ia.Run("-query", "select vendor, model from device_manager_settings.devices")));
				// A select with no FROM clause is rejected as a whole.
				Assert.Equal("Error: invalid query select vendor\n", Values(ia.Run("-query", "select vendor")));
				ia.SetPath("DEVICES", ia.Root + "/nopci/*");
				Assert.Equal("Error: cannot read table DEVICES\n", Values(ia.Run("-query", "device_manager_settings.devices")));
				ia.SetPath("SYSTEM_SUMMARY", ia.Root + "/nodmi");
				Assert.Equal("Error: cannot read table SYSTEM_SUMMARY\n", Values(ia.Run("-query", "system_summary.system_summary")));
			}
		}
	}
}

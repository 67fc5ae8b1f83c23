/*
 * Checks full scans, scans of named sections, a registered collector and failing sections through
 * the IA.exe command line. One test also drives SnapshotManager in process to cover aborting
 * consumers, the default snapshot path and snapshot indexes.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Xml;
using Evritra.TELREVEX.IA.IA;
using Microsoft.CSharp;
using Source.Provider;
using Xunit;

namespace IA.Tests
{
	public class SnapshotTests
	{
		private class AbortingConsumer : ISnapshotConsumer
		{
			public bool Report(string strSection, int intStatus, int intPercentage)
			{
				// Accepts the status-1 report that comes before a section and rejects the report
				// that comes after it. The first section is therefore collected, and then the
				// snapshot is aborted.
				return intStatus == 1;
			}
		}

		/// <summary>
		/// Returns the IDs of the file's SECTION elements in document order, separated by spaces.
		/// </summary>
		private static string Sections(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			string ids = "";
			foreach (XmlElement section in doc.SelectNodes("GATHERED_DATA/SECTION"))
			{
				ids += section.GetAttribute("ID") + " ";
			}
			return ids.Trim();
		}

		[Fact]
		public void ScanWritesTheLevelsSections()
		{
			using (ProgramFolder ia = new ProgramFolder())
			{
				string output = ia.Run();
				// A run with no options scans the default level and pads each section name with
				// dots to the same width.
				Assert.Contains("\nInitializing...\nScanning sections:\nSYSTEM_SUMMARY .......................... OK\nDEVICE_MANAGER_SETTINGS ................. OK\nOutput file: ", output);
				Assert.EndsWith(".xml\nScan completed.\nDone.\n", output);
				string[] files = Directory.GetFiles(ia.User, "Acme_Box_S1_*.xml");
				Assert.Single(files);
				// The output file name is built from the vendor, model and serial in the test's
				// firmware files, followed by fourteen digits.
				Assert.Matches("Acme_Box_S1_[0-9]{14}.xml$", files[0]);
				Assert.Equal("SYSTEM_SUMMARY DEVICE_MANAGER_SETTINGS", Sections(files[0]));
				File.Delete(files[0]);

				// -silent prints nothing but still writes a new file, which is why exactly one
				// file is found after the first one was deleted.
				Assert.Equal("", ia.Run("-silent"));
				Assert.Single(Directory.GetFiles(ia.User, "Acme_Box_S1_*.xml"));
				ia.Run("-filename", "out");
				Assert.Equal("SYSTEM_SUMMARY DEVICE_MANAGER_SETTINGS", Sections(Path.Combine(ia.User, "out.xml")));
				ia.Run("-level", "1", "-filename", "one");
				Assert.Equal("SYSTEM_SUMMARY", Sections(Path.Combine(ia.User, "one.xml")));
			}
		}

		[Fact]
		public void SectionAndProbesWriteTheNamedSections()
		{
			using (ProgramFolder ia = new ProgramFolder())
			{
				// The partial name DEVICE_MANAGER selects DEVICE_MANAGER_SETTINGS, and without
				// -filename the result goes to section_result.xml.
				ia.Run("-section", "SYSTEM_SUMMARY,DEVICE_MANAGER");
				Assert.Equal("SYSTEM_SUMMARY DEVICE_MANAGER_SETTINGS", Sections(Path.Combine(ia.User, "section_result.xml")));
				string output = ia.Run("-probes", "NOSUCH,SYSTEM_SUMMARY", "-filename", "out");
				// An unknown probe is reported as FAILED and left out of the file, while the other
				// probes are still written.
				Assert.Contains("\nNOSUCH .................................. FAILED\nSYSTEM_SUMMARY .......................... OK\n", output);
				Assert.Equal("SYSTEM_SUMMARY", Sections(Path.Combine(ia.User, "out.xml")));
			}
		}

		[Fact]
		public void RegisteredCollectorIsScanned()
		{
			using (ProgramFolder ia = new ProgramFolder())
			{
				// Builds a real parser against IA.exe, so the registered section can be collected
				// during a scan.
				CompilerParameters options = new CompilerParameters(new[] { "System.dll", "System.Xml.dll", Path.Combine(ia.Bin, "IA.exe") }, Path.Combine(ia.Bin, "MyColl.dll"));
				CompilerResults result = new CSharpCodeProvider().CompileAssemblyFromSource(options,
					"using Evritra.TELREVEX.IA.IA; using Evritra.TELREVEX.IA.Parser.Relative;"
					+ "public class MyColl : Evritra.TELREVEX.IA.Parser.IParser { public TableType[] Parse(System.Xml.XmlElement section) {"
					+ " TableType t = new TableType(section.GetAttribute(\"ID\"), \"T1\"); ResultSet rs = new ResultSet(new string[] {\"ANSWER\"});"
					+ " rs.AddRow(new string[] {\"42\"}); t.AddResultSet(rs); t.SetStatus(true); return new TableType[] {t}; } }");
				Assert.Empty(result.Errors);
				File.WriteAllText(Path.Combine(ia.User, "M.xml"), "<CCD_MANIFEST><CCD_NAME>MYSECTION</CCD_NAME><FILES><FILE ID='0'>MyColl.dll</FILE></FILES></CCD_MANIFEST>");
				ia.Run("-register", "M.xml");
				Assert.Contains("\nMYSECTION ............................... OK\n", ia.Run("-filename", "out"));
				XmlDocument doc = new XmlDocument();
				doc.Load(Path.Combine(ia.User, "out.xml"));
				// The column name ANSWER has no dot, so the snapshot writes it unchanged as the
				// ITEM ID.
				Assert.Equal("42", doc.SelectSingleNode("GATHERED_DATA/SECTION[@ID='MYSECTION']/TABLE[@ID='T1']/ITEMS/ITEM[@ID='ANSWER']").InnerText);
			}
		}

		[Fact]
		public void FailedSectionsAreLeftOutAndTheRestWritten()
		{
			using (ProgramFolder ia = new ProgramFolder())
			{
				string metadata = Path.Combine(ia.Bin, "metadata.xml");
				File.WriteAllText(metadata, File.ReadAllText(metadata).Replace("</META>", "<SECTION ID=\"BROKEN\" CLTNAME=\"NoSuchParser\" CLTTYPE=\"1\" /></META>"));
				ia.SetPath("DEVICES", ia.Root + "/nopci/*");
				string output = ia.Run("-section", "BROKEN,DEVICE_MANAGER,SYSTEM_SUMMARY");
				// The section with an unknown parser and the one with a missing folder both fail,
				// but the scan goes on and writes SYSTEM_SUMMARY.
				Assert.Contains("\nBROKEN .................................. FAILED\nDEVICE_MANAGER_SETTINGS ................. FAILED\nSYSTEM_SUMMARY .......................... OK\n", output);
				Assert.Equal("SYSTEM_SUMMARY", Sections(Path.Combine(ia.User, "section_result.xml")));
			}
		}

		[Fact]
		public void AbortingConsumerFailsTheSnapshotAndBaselineIsTheFirstSnapshot()
		{
			using (ProgramFolder ia = new ProgramFolder())
			{
				string cwd = Environment.CurrentDirectory;
				// Runs in the program's folder, so the relative default SNAPSHOT_n.xml path
				// resolves there, as checked below; the finally block restores the folder.
				Environment.CurrentDirectory = ia.Bin;
				try
				{
					SnapshotManager man = SnapshotManager.Instance();
					AbortingConsumer consumer = new AbortingConsumer();
					man.RegisterConsumer(consumer);
					// The aborted snapshot returns -2, leaves no file and takes no index, so the
					// next snapshot that succeeds gets index 0.
					Assert.Equal(-2, man.CreateSnapshot(5, Path.Combine(ia.User, "aborted.xml")));
					Assert.False(File.Exists(Path.Combine(ia.User, "aborted.xml")));
					man.UnregisterConsumer(consumer);

					int first = man.CreateSnapshot(1, Path.Combine(ia.User, "first.xml"));
					int second = man.CreateSnapshot(1);
					Assert.Equal(first + 1, second);
					Assert.Equal(Path.Combine(ia.Bin, "SNAPSHOT_" + second + ".xml"), man.GetPath(second));
					Assert.Equal("SYSTEM_SUMMARY", Sections(man.GetPath(second)));
					Assert.Equal(0, first);
					// IAMain is expected to report the path of snapshot 0 as its file path.
					Assert.Equal(Path.Combine(ia.User, "first.xml"), new IAMain().GetFilePath());
				}
				finally
				{
					Environment.CurrentDirectory = cwd;
				}
			}
		}
	}
}

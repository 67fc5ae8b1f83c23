/*
 * Writes snapshot XML files from sections collected by the query engine, and reports each
 * section's progress to registered consumers, any of which can abort the scan. One shared instance
 * keeps the consumer list and the paths of the snapshots it has written, and a snapshot's index is
 * its position in that path list. Both CreateSnapshot overloads and SnapSections go through Snap,
 * which writes a GATHERED_DATA root and calls WriteSection once per section. A section whose
 * tables cannot all be collected is left out of the file, so the other sections are still written.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections;
using Evritra.TELREVEX.IA.IA;
using Evritra.TELREVEX.IA.Parser;
using Evritra.TELREVEX.IA.Parser.Relative;

namespace Source.Provider
{
	/// <summary>
	/// Told of each section's progress; returns false to abort the scan.
	/// </summary>
	public interface ISnapshotConsumer
	{
		/// <summary>
		/// intStatus is 1 before a section is collected, then 0 or -1 once it has been written or
		/// skipped.
		/// </summary>
		bool Report(string strSection, int intStatus, int intPercentage);
	}

	/// <summary>
	/// Collects sections through the query engine into snapshot files.
	/// </summary>
	public class SnapshotManager
	{
		/// <summary>
		/// Created on the first Instance call and shared from then on, so consumers and snapshot
		/// paths persist across calls.
		/// </summary>
		private static SnapshotManager instance = null;
		private ArrayList consumers = new ArrayList();
		/// <summary>
		/// Full paths of written snapshots; an index into this list is the snapshot index the other
		/// methods return and accept.
		/// </summary>
		private ArrayList paths = new ArrayList();

		public static SnapshotManager Instance()
		{
			if(instance == null) {instance = new SnapshotManager();}
			return instance;
		}

		public void RegisterConsumer(ISnapshotConsumer consumer)
		{
			// A consumer registered twice is still called only once per report.
			if(!consumers.Contains(consumer)) {consumers.Add(consumer);}
		}

		public void UnregisterConsumer(ISnapshotConsumer consumer)
		{
			consumers.Remove(consumer);
		}

		public int CreateSnapshot(int level)
		{
			// The default name uses paths.Count, which is the index this snapshot gets if it
			// succeeds, e.g. SNAPSHOT_1.xml for index 1.
			return CreateSnapshot(level, Path.GetFullPath("SNAPSHOT_" + paths.Count + ".xml"));
		}

		public int CreateSnapshot(int level, string path)
		{
			Engine engine = new Engine(level);
			return Snap(engine, engine.GetSections(), path);
		}

		public int SnapSections(string[] sections, string path)
		{
			return Snap(new Engine(-1), sections, path);
		}

		public int[] GetSnapIndexes()
		{
			int[] indexes = new int[paths.Count];
			// Snapshots are only ever appended, so the valid indexes are always 0 to Count-1.
			for(int i = 0; i < indexes.Length; i++) {indexes[i] = i;}
			return indexes;
		}

		public string GetPath(int index)
		{
			return (string)paths[index];
		}

		public int GetBaseline()
		{
			// Index 0 is the first snapshot that was written successfully; aborted snapshots are
			// not added to the list.
			return 0;
		}

		/* Returns the new snapshot's index, or -2 when it could not be written or was aborted. */
		private int Snap(Engine engine, string[] sections, string path)
		{
			XmlTextWriter writer;
			try
			{
				writer = new XmlTextWriter(path, Encoding.UTF8);
			}
			catch(Exception)
			{
				return -2;
			}
			writer.Formatting = Formatting.Indented;
			writer.WriteStartDocument();
			writer.WriteStartElement("GATHERED_DATA");
			bool bContinue = true;
			for(int i = 0; i < sections.Length && bContinue; i++)
			{
				// Because of &&, a false reply to the status-1 report skips collecting that
				// section. With 2 sections the percentages run 0, 50, then 50, 100.
				bContinue = Report(sections[i], 1, i * 100 / sections.Length)
					&& Report(sections[i], WriteSection(writer, engine, sections[i]), (i + 1) * 100 / sections.Length);
			}
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Close();
			if(!bContinue)
			{
				// An aborted snapshot leaves no file behind and gets no index.
				File.Delete(path);
				return -2;
			}
			paths.Add(path);
			return paths.Count - 1;
		}

		private bool Report(string strSection, int intStatus, int intPercentage)
		{
			bool bContinue = true;
			foreach(ISnapshotConsumer consumer in consumers)
			{
				// &= does not short-circuit, so every consumer hears every report even after one
				// has voted to abort.
				bContinue &= consumer.Report(strSection, intStatus, intPercentage);
			}
			return bContinue;
		}

		/* Writes a section; returns 0, or -1 where it cannot be collected and nothing is written. */
		private static int WriteSection(XmlTextWriter writer, Engine engine, string strSection)
		{
			TableType[] tables;
			try
			{
				tables = engine.Collect(strSection);
			}
			catch(Exception)
			{
				return -1;
			}
			// All tables are checked before anything is written, so a failed section leaves no
			// partial SECTION element.
			foreach(TableType table in tables)
			{
				if(!table.IsValid) {return -1;}
			}
			writer.WriteStartElement("SECTION");
			writer.WriteAttributeString("ID", strSection);
			foreach(TableType table in tables)
			{
				writer.WriteStartElement("TABLE");
				writer.WriteAttributeString("ID", table.TableName);
				IResultSetMetaData metaData = table.ResultSet.GetMetaData();
				while(table.ResultSet.Next())
				{
					writer.WriteStartElement("ITEMS");
					for(int i = 0; i < metaData.GetColumnCount(); i++)
					{
						string name = metaData.GetColumnName(i);
						writer.WriteStartElement("ITEM");
						// Keeps only the text after the last dot, so
						// DEVICE_MANAGER_SETTINGS.DEVICES.DEVICE becomes DEVICE. A name with no
						// dot is kept whole, because -1 + 1 = 0.
						writer.WriteAttributeString("ID", name.Substring(name.LastIndexOf('.') + 1));
						writer.WriteString(table.ResultSet.GetString(i));
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			return 0;
		}
	}
}

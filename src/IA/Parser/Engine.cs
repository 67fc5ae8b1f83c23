/*
 * Reads a metadata file and answers simple select queries over the tables its sections describe.
 * The constructor fixes the list of section IDs, taken from every section of the metadata or from
 * one level of a second file. Collect finds a section by name, builds its parser and returns the
 * parsed tables. Query parses the statement, gets one table through Collect and copies the chosen
 * columns of each row into a new ResultSet.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Reflection;
using System.Configuration;
using System.Text.RegularExpressions;
using Evritra.TELREVEX.IA.IA;
using Evritra.TELREVEX.IA.Parser.Relative;

namespace Evritra.TELREVEX.IA.Parser
{
	/// <summary>
	/// Collects the tables of one section of metadata.xml.
	/// </summary>
	public interface IParser
	{
		TableType[] Parse(XmlElement section);
	}

	/// <summary>
	/// The query engine over the sections of a level (-1 for every section of metadata.xml).
	/// </summary>
	public class Engine
	{
		private XmlDocument meta = new XmlDocument();
		private string[] sections;

		public Engine(int level)
		{
			// With no resolver, loading fetches no external DTDs or entities.
			meta.XmlResolver = null;
			meta.Load(ConfigurationSettings.AppSettings["MetaDataFileName"]);
			XmlNodeList list = meta.SelectNodes("META/SECTION");
			// A level other than -1 takes its section IDs from the LEVEL with that ID in the level
			// file; if no LEVEL matches, the array is empty.
			if(level != -1)
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(ConfigurationSettings.AppSettings["LevelFileName"]);
				list = doc.SelectNodes("DEFINE/LEVEL[@ID='" + level + "']/SECTION");
			}
			sections = new string[list.Count];
			for(int i = 0; i < sections.Length; i++)
			{
				sections[i] = ((XmlElement)list[i]).GetAttribute("ID");
			}
		}

		public string[] GetSections()
		{
			return sections;
		}

		/* Names match ignoring case, '_' and ' ' alike. */
		public static bool SameName(string a, string b)
		{
			// Each name is trimmed and each '_' becomes ' ' before a case-insensitive compare, so
			// "System_Summary " matches "system summary".
			return string.Compare(a.Trim().Replace('_', ' '), b.Trim().Replace('_', ' '), true) == 0;
		}

		public TableType[] Collect(string strSection)
		{
			// Every section of the metadata is searched, not only those in the chosen level; if no
			// section matches, this throws.
			foreach(XmlElement section in meta.SelectNodes("META/SECTION"))
			{
				if(SameName(section.GetAttribute("ID"), strSection))
				{
					return GetParser(section).Parse(section);
				}
			}
			throw new Exception("unknown section " + strSection);
		}

		private IParser GetParser(XmlElement section)
		{
			string name = section.GetAttribute("CLTNAME");
			// Any CLTTYPE other than "2", including a missing attribute, treats CLTNAME as a class
			// in this namespace; Type.GetType is called with throwOnError set, so a name it cannot
			// resolve throws.
			if(section.GetAttribute("CLTTYPE") != "2")
			{
				return (IParser)Activator.CreateInstance(Type.GetType(typeof(IParser).Namespace + "." + name, true));
			}
			string dir = Path.Combine(ConfigurationSettings.AppSettings["DirectoryCustom"], name);
			// The first exported, non-abstract IParser type found, in the order Directory.GetFiles
			// returns the DLLs, is used; if none is found, this throws.
			foreach(string file in Directory.GetFiles(dir, "*.dll"))
			{
				foreach(Type type in Assembly.LoadFrom(file).GetExportedTypes())
				{
					if(typeof(IParser).IsAssignableFrom(type) && !type.IsAbstract)
					{
						return (IParser)Activator.CreateInstance(type);
					}
				}
			}
			throw new Exception("no collector in " + dir);
		}

		/* select <* | column, ...> from <section>.<table> */
		public IResultSet Query(string strSQL)
		{
			// For "select * from system_summary.system_summary", group 1 is "*", group 2 the
			// section and group 3 the table. Neither of the last two may contain a dot, and
			// SameName trims trailing spaces from group 3.
			Match m = Regex.Match(strSQL, @"^\s*select\s+(.+?)\s+from\s+([^.]+)\.([^.]+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if(!m.Success)
			{
				throw new Exception("invalid query " + strSQL);
			}
			TableType table = null;
			foreach(TableType t in Collect(m.Groups[2].Value))
			{
				// There is no break, so if several tables match, the last one is used.
				if(SameName(t.TableName, m.Groups[3].Value)) {table = t;}
			}
			if(table == null)
			{
				throw new Exception("unknown table " + m.Groups[3].Value.Trim());
			}
			if(!table.IsValid)
			{
				throw new Exception("cannot read table " + table.TableName);
			}
			IResultSetMetaData metaData = table.ResultSet.GetMetaData();
			ArrayList columns = new ArrayList();
			if(m.Groups[1].Value.Trim() == "*")
			{
				for(int i = 0; i < metaData.GetColumnCount(); i++) {columns.Add(i);}
			}
			else
			{
				// Names are split on commas. Each may be a bare ITEM or a full SECTION.TABLE.ITEM,
				// and a repeated name adds the same column twice.
				foreach(string column in m.Groups[1].Value.Split(','))
				{
					int index = ResultSet.FindColumn(metaData, column);
					if(index < 0)
					{
						throw new Exception("unknown column " + column.Trim());
					}
					columns.Add(index);
				}
			}
			string[] names = new string[columns.Count];
			for(int i = 0; i < names.Length; i++)
			{
				names[i] = metaData.GetColumnName((int)columns[i]);
			}
			ResultSet rs = new ResultSet(names);
			// This reads the table's own cursor to its end.
			while(table.ResultSet.Next())
			{
				string[] row = new string[names.Length];
				for(int i = 0; i < row.Length; i++)
				{
					row[i] = table.ResultSet.GetString((int)columns[i]);
				}
				rs.AddRow(row);
			}
			return rs;
		}
	}
}

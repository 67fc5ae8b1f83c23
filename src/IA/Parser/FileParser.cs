/*
 * For each TABLE of a section, builds a TableType whose columns come from its ITEM elements. It
 * fills the table with one row per folder, each cell being the trimmed text of that ITEM's FILE in
 * the folder.
 */
using System;
using System.IO;
using System.Xml;
using Evritra.TELREVEX.IA.IA;
using Evritra.TELREVEX.IA.Parser.Relative;

namespace Evritra.TELREVEX.IA.Parser
{
	/// <summary>
	/// Reads each ITEM of a TABLE from its FILE in the folder PATH, one row;
	/// where PATH ends in '*', one row for each subfolder.
	/// </summary>
	public class FileParser : IParser
	{
		public TableType[] Parse(XmlElement section)
		{
			XmlNodeList tables = section.SelectNodes("TABLE");
			TableType[] ret = new TableType[tables.Count];
			for(int i = 0; i < ret.Length; i++)
			{
				XmlElement table = (XmlElement)tables[i];
				ret[i] = new TableType(section.GetAttribute("ID"), table.GetAttribute("ID"));
				XmlNodeList items = table.SelectNodes("ITEM");
				string[] columns = new string[items.Count];
				for(int j = 0; j < columns.Length; j++)
				{
					// The column name joins the table's SectionName, its TableName and the ITEM's
					// ID with dots, which is the form ResultSet.FindColumn matches.
					columns[j] = ret[i].SectionName + "." + ret[i].TableName + "." + ((XmlElement)items[j]).GetAttribute("ID");
				}
				string path = table.GetAttribute("PATH");
				string[] folders = null;
				// "dir*" makes one row for each subfolder of "dir", while a plain path makes one
				// row for the folder itself. A missing folder marks the table's status false and
				// adds no result set.
				if(path.EndsWith("*"))
				{
					path = path.Substring(0, path.Length - 1);
					if(Directory.Exists(path)) {folders = Directory.GetDirectories(path);}
				}
				else if(Directory.Exists(path)) {folders = new string[] {path};}
				ret[i].SetStatus(folders != null);
				if(folders == null) {continue;}
				// Rows follow the sorted folder paths, so they come in a fixed order.
				Array.Sort(folders);
				ResultSet rs = new ResultSet(columns);
				foreach(string folder in folders)
				{
					string[] row = new string[columns.Length];
					for(int j = 0; j < row.Length; j++)
					{
						row[j] = ReadValue(Path.Combine(folder, ((XmlElement)items[j]).GetAttribute("FILE")));
					}
					rs.AddRow(row);
				}
				ret[i].AddResultSet(rs);
			}
			return ret;
		}

		private static string ReadValue(string file)
		{
			try
			{
				// A file that is missing or cannot be read gives "" instead of failing the whole
				// row or table.
				return File.ReadAllText(file).Trim();
			}
			catch(Exception)
			{
				return "";
			}
		}
	}
}

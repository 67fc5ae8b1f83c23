/*
 * Keeps one shared instance that holds the run's timestamp and the system's vendor, model and
 * serial number. The identity values are read on first use by querying system_summary through
 * Engine.
 */
using System;
using Evritra.TELREVEX.IA.Parser;
using Evritra.TELREVEX.IA.Parser.Relative;

namespace Source.Util
{
	/// <summary>
	/// The run's timestamp, and the system's identity that names the default scan file.
	/// </summary>
	public class GlobalSetting
	{
		private static GlobalSetting instance = null;
		private DateTime timestamp = DateTime.Now;
		private string vendor = null;
		private string model = "";
		private string serial = "";

		public static GlobalSetting Instance()
		{
			if(instance == null) {instance = new GlobalSetting();}
			return instance;
		}

		public void SetParameter(string[] args)
		{
			// The args are not read; only the timestamp is reset.
			timestamp = DateTime.Now;
		}

		public string GetTimestamp()
		{
			// The timestamp is formatted as 14 digits, running from the year down to the second.
			return timestamp.ToString("yyyyMMddHHmmss");
		}

		public string GetVendor()
		{
			LoadSystemSummary();
			return vendor;
		}

		public string GetModel()
		{
			LoadSystemSummary();
			return model;
		}

		public string GetSerial()
		{
			LoadSystemSummary();
			return serial;
		}

		private void LoadSystemSummary()
		{
			// A null vendor means the summary is not loaded yet. Setting it to "" first means a
			// failed query is not retried, and the getters then return "".
			if(vendor != null) {return;}
			vendor = "";
			try
			{
				IResultSet rs = new Engine(-1).Query("select system_vendor, system_model, system_serial_number from system_summary.system_summary");
				// Only the first row is used, with its values in the order of the select list.
				if(rs.Next())
				{
					vendor = rs.GetString(0);
					model = rs.GetString(1);
					serial = rs.GetString(2);
				}
			}
			catch(Exception)
			{
			}
		}
	}
}

using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace IA.Tests
{
	/* A copy of the built program's folder, a user's folder to start it from, a registry
	   of its own, and firmware identity files made for the test (vendor Acme, model Box,
	   serial S1, UUID U1) that SYSTEM_SUMMARY reads. */
	public class ProgramFolder : IDisposable
	{
		/// <summary>
		/// A fresh folder per instance, so tests never see each other's files or registry.
		/// </summary>
		public readonly string Root = Path.Combine(Path.GetTempPath(), "ia-" + Guid.NewGuid().ToString("N"));
		public string Bin { get { return Path.Combine(Root, "bin"); } }
		public string User { get { return Path.Combine(Root, "user"); } }
		public string Registry { get { return Path.Combine(Root, "registry"); } }

		public ProgramFolder()
		{
			Directory.CreateDirectory(Bin);
			Directory.CreateDirectory(User);
			// These files must be built into the test output folder.
			foreach (string name in new[] { "IA.exe", "IA.exe.config", "Resource.dll", "libinshper.so", "level.xml", "metadata.xml", "parameters.txt", "copyright.txt" })
			{
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(Bin, name));
			}
			// The trailing newline on the vendor checks that values are trimmed when read.
			SetPath("SYSTEM_SUMMARY", MakeFolder("dmi", "sys_vendor=Acme\n", "product_name=Box", "product_serial=S1", "product_uuid=U1"));
		}

		/* Starts IA.exe from the user's folder as the README does; returns what it prints. */
		public string Run(params string[] args)
		{
			string line = "\"" + Path.Combine(Bin, "IA.exe") + "\"";
			foreach (string arg in args)
			{
				// Each argument is quoted so one with spaces, such as "System Summary", stays a
				// single argument.
				line += " \"" + arg + "\"";
			}
			ProcessStartInfo info = new ProcessStartInfo("mono", line);
			info.WorkingDirectory = User;
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			// Lets Mono match paths without regard to case or separator style.
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			// Registry writes land in this test's folder.
			info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
			using (Process process = Process.Start(info))
			{
				// Output is read to the end before waiting, so a full pipe cannot stall the child.
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}

		/* Points a table of the program's metadata.xml at another folder. */
		public void SetPath(string table, string path)
		{
			string file = Path.Combine(Bin, "metadata.xml");
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			((XmlElement)doc.SelectSingleNode("META/SECTION/TABLE[@ID='" + table + "']")).SetAttribute("PATH", path);
			doc.Save(file);
		}

		/* Makes a folder under the root holding files given as "name=text". */
		public string MakeFolder(string name, params string[] files)
		{
			string dir = Path.Combine(Root, name);
			Directory.CreateDirectory(dir);
			foreach (string file in files)
			{
				// Splits at the first '=' only, so "a=b=c" writes "b=c" into file a.
				string[] pair = file.Split(new[] { '=' }, 2);
				File.WriteAllText(Path.Combine(dir, pair[0]), pair[1]);
			}
			return dir;
		}

		public void Dispose()
		{
			Directory.Delete(Root, true);
		}
	}
}

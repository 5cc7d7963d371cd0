// Stand-in for the AlraLio libraries of the host: resources, sets, folders, INI files and XSL reports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Xml;
using System.Xml.Xsl;

namespace AlraLio.Localization {
	public interface IResourceBundle {
		string GetString(string key);
	}

	/// <summary>
	/// Reads strings from the named resources of the subclass's own assembly.
	/// </summary>
	public abstract class ResourceBundle : IResourceBundle {
		protected abstract string GetResXStringLocation();

		public string GetString(string key) {
			return new ResourceManager(GetResXStringLocation(), GetType().Assembly).GetString(key);
		}
	}
}

namespace AlraLio.Collections {
	public class Set : HashSet<object> {
	}
}

namespace AlraLio.Utility {
	public static class FileFinder {
		/// <summary>
		/// The program's own folder, where the style sheets are.
		/// </summary>
		public static string GetReportStylesFullPath() {
			return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
		}

		/// <summary>
		/// ATSII_HOME, else the program's own folder.
		/// </summary>
		internal static string GetHome() {
			return Environment.GetEnvironmentVariable("ATSII_HOME") ?? GetReportStylesFullPath();
		}
	}
}

namespace AlraLio.Utility.IniFile {
	public interface IINIFile {
		string GetIniValue(string section, string key, string defaultValue);
		void SetIniValue(string section, string key, string value);
	}

	public class FileLocationHelper {
		public FileLocationHelper(bool isBelrero, bool isCapricorn, bool isDensityOnly) {
		}
	}

	public class INIFileFactory {
		public INIFileFactory(FileLocationHelper fileLocationHelper) {
		}

		public IINIFile GetIniFile(string fileName) {
			return new INIFile(Path.Combine(FileFinder.GetHome(), fileName));
		}

		private class INIFile : IINIFile {
			private readonly string m_path;

			public INIFile(string path) {
				m_path = path;
			}

			public string GetIniValue(string section, string key, string defaultValue) {
				string value;
				return Read().TryGetValue(section + "]" + key, out value) ? value : defaultValue;
			}

			public void SetIniValue(string section, string key, string value) {
				Dictionary<string, string> values = Read();
				values[section + "]" + key] = value;
				File.WriteAllLines(m_path, values.GroupBy(pair => pair.Key.Split(']')[0]).SelectMany(group =>
					new[] { "[" + group.Key + "]" }.Concat(group.Select(pair => pair.Key.Split(']')[1] + "=" + pair.Value))));
			}

			private Dictionary<string, string> Read() {
				Dictionary<string, string> values = new Dictionary<string, string>();
				string section = "";
				foreach (string line in File.Exists(m_path) ? File.ReadAllLines(m_path) : new string[0]) {
					string text = line.Trim();
					int equals = text.IndexOf('=');
					if (text.StartsWith("[")) {
						section = text.Trim('[', ']');
					} else if (equals > 0) {
						values[section + "]" + text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
					}
				}
				return values;
			}
		}
	}
}

namespace AlraLio.Utility.Reporting {
	public interface IReportGenerator {
		string Generate(XmlDocument xmlDoc, string xslFileSpec);
	}

	/// <summary>
	/// Turns report XML with an XSL file into an HTML file under ATSII_HOME/Reports.
	/// </summary>
	public class ReportGenerator : IReportGenerator {
		private readonly string m_reportName;

		public ReportGenerator(string reportName) {
			m_reportName = reportName;
		}

		public string Generate(XmlDocument xmlDoc, string xslFileSpec) {
			XslCompiledTransform transform = new XslCompiledTransform();
			transform.Load(xslFileSpec);
			string folder = Directory.CreateDirectory(Path.Combine(FileFinder.GetHome(), "Reports")).FullName;
			string fileName = Path.Combine(folder, m_reportName + DateTime.Now.ToString("_yyyyMMdd_HHmmss_fff") + ".html");
			using (XmlWriter writer = XmlWriter.Create(fileName, transform.OutputSettings)) {
				transform.Transform(xmlDoc, writer);
			}
			return fileName;
		}
	}
}

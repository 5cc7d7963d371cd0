// Stand-in for the report parts of ATSIICore: the report base, the sheet report's generator and options dialog.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

using ATSIICore.Jobs;
using ATSIICore.Report.Data;
using ATSIICore.SheetReport.SheetReportOptions.Data;
using ATSIICore.SheetReport.SheetReportOptions.UI;
using ATSIICore.Sheets;
using ATSIICore.TargetTolerance;

using GenericGUI;

using AlraLio.Collections;
using AlraLio.Localization;
using AlraLio.Utility.IniFile;
using AlraLio.Utility.Reporting;

namespace ATSIICore.Report {
	public interface IReport {
		string GetName();
		void Run(IWin32Window parent);
	}

	public abstract class ReportController {
		protected readonly IINIFile m_reportIniFile;
		protected string m_strReportFilename;

		protected ReportController(INIFileFactory iniFileFactory, string iniFileName) {
			m_reportIniFile = iniFileFactory.GetIniFile(iniFileName);
		}

		protected abstract void Close();
		protected abstract XmlElement GetXmlReportElement(XmlDocument xmlDoc, Set setAttributes);
		protected abstract Dictionary<EAttributeType, bool> GetAttributeTypeToSelectedMap();
		protected abstract void DisplayPopUp();

		protected void ShowReportResults(ShowerWaitDialog shower) {
			if (!shower.m_bErrorShown) {
				DisplayPopUp();
			}
		}

		/// <summary>
		/// Opens the report just written in the browser, once. Mono's shell execute does not reach
		/// xdg-open, so it is started by name.
		/// </summary>
		protected void LaunchReport() {
			if (m_strReportFilename != null && GetOpenFileInBrowserFromIniFile()) {
				Process.Start("xdg-open", "\"" + m_strReportFilename + "\"");
			}
			m_strReportFilename = null;
		}

		protected bool GetOpenFileInBrowserFromIniFile() {
			return bool.Parse(m_reportIniFile.GetIniValue("Report", "OpenFileInBrowser", "True"));
		}

		protected void SetOpenFileInBrowserFrominiFile(bool openFileInBrowser) {
			m_reportIniFile.SetIniValue("Report", "OpenFileInBrowser", openFileInBrowser.ToString());
		}
	}

	/// <summary>
	/// Shows in the options dialog whether the job measures density only.
	/// </summary>
	public class ReportDensityOnlyController {
		private readonly Control m_densityOnlyView;
		private readonly IJobDataSource m_jobDataSource;

		public ReportDensityOnlyController(Control densityOnlyView, JobDataSourceFactory jobDataSourceFactory) {
			m_densityOnlyView = densityOnlyView;
			m_jobDataSource = jobDataSourceFactory.CreateJobDataSource();
		}

		public void UpdateDensityOnlyView(int jobId) {
			m_densityOnlyView.Visible = (bool)m_jobDataSource.GetJob(jobId).Attribute("DensityOnly");
		}
	}
}

namespace ATSIICore.SheetReport {
	public interface ISheetReportOptionsView {
		bool OpenFileInBrowser { get; set; }
		DialogResult ShowDialog(IWin32Window owner);
	}

	public interface ISheetReportXmlBuilder {
		XmlDocument Build(int jobId, string jobName, string projectName, int sheetNumber, bool isFront, bool actualMode, Set attributes, IResourceBundle resourceBundle);
	}

	/// <summary>
	/// The report XML: what is reported on, and the measurements.
	/// </summary>
	public class SheetReportXmlBuilder : ISheetReportXmlBuilder {
		public XmlDocument Build(int jobId, string jobName, string projectName, int sheetNumber, bool isFront, bool actualMode, Set attributes, IResourceBundle resourceBundle) {
			XmlDocument xmlDoc = new XmlDocument();
			XmlElement root = (XmlElement)xmlDoc.AppendChild(xmlDoc.CreateElement("SheetReport"));
			root.SetAttribute("Project", projectName);
			root.SetAttribute("Job", jobName);
			root.SetAttribute("Sheet", sheetNumber.ToString());
			root.SetAttribute("Side", isFront ? "Front" : "Back");
			root.SetAttribute("Mode", actualMode ? "Actual" : "Target");
			DBSheetReportDataSource dataSource = new DBSheetReportDataSource(ATSIIAppsHelper.GetSqlConnection(), xmlDoc, new RetargetContext(), resourceBundle);
			root.AppendChild(dataSource.Generate(jobId, isFront, sheetNumber, attributes, actualMode));
			return xmlDoc;
		}
	}

	public class DBSheetReportDataSource {
		private readonly XDocument m_database;
		private readonly XmlDocument m_xmlDoc;

		public DBSheetReportDataSource(XDocument database, XmlDocument xmlDoc, RetargetContext retargetContext, IResourceBundle resourceBundle) {
			m_database = database;
			m_xmlDoc = xmlDoc;
		}

		/// <summary>
		/// The sheet side's measurements of the given kinds: actual or target values.
		/// </summary>
		public XmlElement Generate(int jobId, bool isFront, int sheetNumber, Set attributes, bool actualMode) {
			XmlElement measurements = m_xmlDoc.CreateElement("Measurements");
			foreach (XElement record in SheetMeasurements.Read(m_database, jobId, isFront, sheetNumber)) {
				string type = (string)record.Attribute("Type");
				if (attributes.Contains(Enum.Parse(typeof(EAttributeType), type))) {
					XmlElement measurement = (XmlElement)measurements.AppendChild(m_xmlDoc.CreateElement("Measurement"));
					measurement.SetAttribute("Type", type);
					measurement.SetAttribute("Value", (string)record.Attribute(actualMode ? "Actual" : "Target"));
				}
			}
			return measurements;
		}
	}

	/// <summary>
	/// Writes a sheet report while its job is locked; a failure is shown and leaves no file name.
	/// </summary>
	public class SheetReportGenerator {
		private readonly IReportGenerator m_reportGenerator;
		private readonly IJobLocker m_jobLocker;
		private readonly ISheetReportXmlBuilder m_xmlBuilder;
		private readonly IResourceBundle m_resourceBundle;

		public SheetReportGenerator(IReportGenerator reportGenerator, IJobDataSource jobDataSource, IJobLocker jobLocker, ISheetReportXmlBuilder xmlBuilder, IResourceBundle resourceBundle) {
			m_reportGenerator = reportGenerator;
			m_jobLocker = jobLocker;
			m_xmlBuilder = xmlBuilder;
			m_resourceBundle = resourceBundle;
		}

		public string ReportFileName { get; private set; }

		public void Generate(int jobId, string jobName, string projectName, int sheetNumber, bool isJobPerfecting, bool isPerfectingFront, bool actualMode,
				Dictionary<EAttributeType, bool> attributes, string xslFileSpec, ShowerWaitDialog shower, bool lockJob) {
			ReportFileName = null;
			shower.m_bErrorShown = false;
			if (lockJob && !m_jobLocker.Lock(jobId)) {
				return;
			}
			try {
				Set selected = new Set();
				selected.UnionWith(attributes.Where(attribute => attribute.Value).Select(attribute => (object)attribute.Key));
				XmlDocument xmlDoc = m_xmlBuilder.Build(jobId, jobName, projectName, sheetNumber, isPerfectingFront, actualMode, selected, m_resourceBundle);
				ReportFileName = m_reportGenerator.Generate(xmlDoc, xslFileSpec);
			} catch (Exception ex) {
				shower.PopupErrorMessageBox(ex);
			} finally {
				if (lockJob) {
					m_jobLocker.Unlock(jobId);
				}
			}
		}
	}
}

namespace ATSIICore.SheetReport.SheetReportOptions {
	/// <summary>
	/// Fills the options dialog for a job and puts its choices into the model on OK.
	/// </summary>
	public class SheetReportOptionsController {
		public event EventHandler eOkButtonClicked;
		public event Action eOpenFileBrowser;
		private readonly SheetReportOptionsModel m_model;
		private readonly IDlgSheetReportOptions m_dlg;

		public SheetReportOptionsController(SheetReportOptionsModel model, IDlgSheetReportOptions dlg) {
			m_model = model;
			m_dlg = dlg;
			dlg.OkButton.Click += OnOkButtonClicked;
			dlg.OpenFileInBrowserBox.CheckedChanged += (sender, e) => eOpenFileBrowser?.Invoke();
		}

		public void ReInit(int jobId, bool isJobPerfecting) {
			m_dlg.Sheets.Items.Clear();
			m_dlg.Sheets.Items.AddRange(m_model.OKSheets.GetOKSheetNumbers(jobId).Cast<object>().ToArray());
			m_dlg.Sheets.SelectedIndex = 0;
			m_dlg.Side.Visible = isJobPerfecting;
			m_dlg.Side.SelectedIndex = 0;
			m_dlg.Attributes.Items.Clear();
			foreach (KeyValuePair<EAttributeType, bool> attribute in m_model.GetAttributeTypeToSelectedStateMap()) {
				m_dlg.Attributes.Items.Add(attribute.Key, attribute.Value);
			}
		}

		public void Close() {
			m_dlg.Close();
		}

		private void OnOkButtonClicked(object sender, EventArgs e) {
			m_model.SheetNumber = (int)m_dlg.Sheets.SelectedItem;
			m_model.IsFrontPerfecting = m_dlg.Side.SelectedIndex == 0;
			m_model.ActualMode = m_dlg.ActualModeBox.Checked;
			for (int i = 0; i < m_dlg.Attributes.Items.Count; i++) {
				m_model.GetAttributeTypeToSelectedStateMap()[(EAttributeType)m_dlg.Attributes.Items[i]] = m_dlg.Attributes.GetItemChecked(i);
			}
			eOkButtonClicked?.Invoke(this, e);
		}
	}
}

namespace ATSIICore.SheetReport.SheetReportOptions.Data {
	public class SheetReportOptionsModel {
		private Dictionary<EAttributeType, bool> m_hashAttrToSelectionMap;

		public SheetReportOptionsModel(OKSheetDataSource okSheetDataSource, ATS2IniFile ats2IniFile) {
			OKSheets = okSheetDataSource;
		}

		internal OKSheetDataSource OKSheets { get; }
		public int SheetNumber { get; set; }
		public bool IsFrontPerfecting { get; set; } = true;
		public bool ActualMode { get; set; }

		public void InitAttributeInfo(Dictionary<EAttributeType, bool> hashAttrToSelectionMap) {
			m_hashAttrToSelectionMap = hashAttrToSelectionMap;
		}

		public Dictionary<EAttributeType, bool> GetAttributeTypeToSelectedStateMap() {
			return m_hashAttrToSelectionMap;
		}
	}
}

namespace ATSIICore.SheetReport.SheetReportOptions.UI {
	public interface IDlgSheetReportOptions {
		ListBox Sheets { get; }
		ListBox Side { get; }
		CheckBox ActualModeBox { get; }
		CheckedListBox Attributes { get; }
		CheckBox OpenFileInBrowserBox { get; }
		Button OkButton { get; }
		void Close();
	}

	public class DlgSheetReportOptions : Form, IDlgSheetReportOptions, ISheetReportOptionsView {
		public ListBox Sheets { get; } = new ListBox();
		public ListBox Side { get; } = new ListBox { Height = 40, Items = { "Front", "Back" } };
		public CheckBox ActualModeBox { get; } = new CheckBox { Text = "Actual values", AutoSize = true };
		public CheckedListBox Attributes { get; } = new CheckedListBox { Width = 330, Height = 200, CheckOnClick = true };
		public Label DensityOnlyAttributes { get; } = new Label { Text = "Density-only job", AutoSize = true };
		public CheckBox OpenFileInBrowserBox { get; } = new CheckBox { Text = "Open file in browser", AutoSize = true };
		public Button OkButton { get; } = new Button { Text = "OK" };

		public DlgSheetReportOptions(bool showAttributes) {
			Text = "Sheet Report Options";
			AutoSize = true;
			FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
			panel.Controls.AddRange(new Control[] { Sheets, Side, ActualModeBox, Attributes, DensityOnlyAttributes, OpenFileInBrowserBox, OkButton });
			Controls.Add(panel);
		}

		public bool OpenFileInBrowser {
			get { return OpenFileInBrowserBox.Checked; }
			set { OpenFileInBrowserBox.Checked = value; }
		}
	}
}

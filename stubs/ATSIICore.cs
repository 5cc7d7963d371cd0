// Stand-in for the host's core library ATSIICore: its settings, the measurement kinds, and the database,
// here ATSII.xml in ATSII_HOME.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

using ATSIICore.Data;
using ATSIICore.JobList;
using ATSIICore.UI;

using GenericGUI;

using AlraLio.Localization;
using AlraLio.Utility;
using AlraLio.Utility.IniFile;

namespace ATSIICore {
	public enum EAttributeType {
		eAttributeType_ProcessControlBlackDot,
		eAttributeType_ProcessControlCyanDot,
		eAttributeType_ProcessControlMagentaDot,
		eAttributeType_ProcessControlYellowDot,
		eAttributeType_ProcessControlBlackSolid,
		eAttributeType_ProcessControlCyanSolid,
		eAttributeType_ProcessControlMagentaSolid,
		eAttributeType_GrayColorBalanceInformation,
		eAttributeType_SpecColorPatches,
		eAttributeType_Density,
		eAttributeType_OverPrint,
		eAttributeType_Mottle
	}

	public static class ATSIIAppsHelper {
		/// <summary>
		/// The database, loaded from ATSII_HOME/ATSII.xml.
		/// </summary>
		public static XDocument GetSqlConnection() {
			return XDocument.Load(Path.Combine(FileFinder.GetHome(), "ATSII.xml"));
		}

		internal static XElement Job(this XDocument database, int jobId) {
			return database.Root.Elements("Job").Single(job => (int)job.Attribute("ID") == jobId);
		}
	}

	public static class ApplicationLoader {
		public static bool IsCapricorn(EApplicationType eAppType) {
			return eAppType == EApplicationType.Capricorn;
		}
	}

	public class BelreroApplicationLevel {
	}

	public class AUIUtility {
		private readonly EApplicationType m_eAppType;

		public AUIUtility(BelreroApplicationLevel level, EApplicationType eAppType) {
			m_eAppType = eAppType;
		}

		public bool IsBelreroApplication() {
			return m_eAppType == EApplicationType.Belrero;
		}
	}

	public interface IConfigurationSettings {
		bool IsDensityOnly();
	}

	public static class ConfigurationSettingsFactory {
		public static IConfigurationSettings GetConfigurationSettings(EApplicationType eAppType) {
			return new MainConfigurationSettings();
		}

		private class MainConfigurationSettings : IConfigurationSettings {
			public bool IsDensityOnly() {
				return false;
			}
		}
	}

	public class ATS2IniFile {
		public ATS2IniFile(INIFileFactory iniFileFactory) {
			iniFileFactory.GetIniFile("ATS2.ini");
		}
	}

	public class ResourceBundleATSIICore : ResourceBundle {
		protected override string GetResXStringLocation() {
			return "ATSIICore.Strings";
		}
	}

	public class ModelJobChooser {
		public ModelJobChooser(IJobList jobList) {
			JobList = jobList;
		}

		internal IJobList JobList { get; }

		public int JobID { get; internal set; }
	}

	/// <summary>
	/// Fills the job chooser from the job list and tells which job the user picks.
	/// </summary>
	public class ControllerJobChooser {
		public event Action<string> eJobSelectedDelegate;

		public ControllerJobChooser(FrmJobChooser frmJobChooser, ModelJobChooser modelJobChooser, Shower shower) {
			ListBox jobs = frmJobChooser.m_lstJobs;
			XElement[] projectJobs = null;
			frmJobChooser.m_lstProjects.Items.AddRange(modelJobChooser.JobList.Select(job => (string)job.Attribute("Project")).Distinct().ToArray());
			frmJobChooser.eProjectSelected += projectName => {
				projectJobs = modelJobChooser.JobList.Where(job => (string)job.Attribute("Project") == projectName).ToArray();
				jobs.Items.Clear();
				jobs.Items.AddRange(projectJobs.Select(job => (string)job.Attribute("Name")).ToArray());
			};
			jobs.SelectedIndexChanged += (sender, e) => {
				if (jobs.SelectedIndex >= 0) {
					modelJobChooser.JobID = (int)projectJobs[jobs.SelectedIndex].Attribute("ID");
					eJobSelectedDelegate?.Invoke((string)jobs.SelectedItem);
					jobs.ClearSelected();
				}
			};
		}
	}
}

namespace ATSIICore.Data {
	public enum EApplicationType {
		Main,
		Belrero,
		Capricorn
	}

	public class ApplicationTypeModel {
		public EApplicationType ApplicationType {
			get { return EApplicationType.Main; }
		}
	}
}

namespace ATSIICore.Report.Data {
	/// <summary>
	/// The measurement records of one side of a job's sheet.
	/// </summary>
	public static class SheetMeasurements {
		public static IEnumerable<XElement> Read(XDocument database, int jobId, bool isFront, int sheetNumber) {
			return database.Job(jobId).Elements("Sheet")
				.Where(sheet => (int)sheet.Attribute("Number") == sheetNumber && (string)sheet.Attribute("Side") == (isFront ? "Front" : "Back"))
				.Elements("Measurement");
		}
	}
}

namespace ATSIICore.JobList {
	public interface IJobList : IEnumerable<XElement> {
	}

	public class JobListFactory {
		public IJobList CreateJobList() {
			return new DBJobList(ATSIIAppsHelper.GetSqlConnection().Root.Elements("Job"));
		}

		private class DBJobList : List<XElement>, IJobList {
			public DBJobList(IEnumerable<XElement> jobs) : base(jobs) {
			}
		}
	}
}

namespace ATSIICore.Sheets {
	public class OKSheetDataSource {
		private readonly XDocument m_database = ATSIIAppsHelper.GetSqlConnection();

		public List<int> GetOKSheetNumbers(int jobId) {
			return m_database.Job(jobId).Elements("Sheet").Where(sheet => (bool)sheet.Attribute("OK")).Select(sheet => (int)sheet.Attribute("Number")).Distinct().ToList();
		}
	}

	public class SheetsDataSourceFactory {
		public OKSheetDataSource CreateOKSheetDataSource() {
			return new OKSheetDataSource();
		}
	}
}

namespace ATSIICore.Jobs {
	public interface IPerfecting {
		bool IsJobPerfecting(int jobId);
	}

	public interface IJobDataSource {
		XElement GetJob(int jobId);
	}

	public interface IJobLocker {
		bool Lock(int jobId);
		void Unlock(int jobId);
	}

	public class JobDataSourceFactory {
		public IPerfecting CreatePerfectingDataSource() {
			return new DBJobDataSource();
		}

		public IJobDataSource CreateJobDataSource() {
			return new DBJobDataSource();
		}

		private class DBJobDataSource : IJobDataSource, IPerfecting {
			private readonly XDocument m_database = ATSIIAppsHelper.GetSqlConnection();

			public XElement GetJob(int jobId) {
				return m_database.Job(jobId);
			}

			public bool IsJobPerfecting(int jobId) {
				return (bool)GetJob(jobId).Attribute("Perfecting");
			}
		}
	}

	/// <summary>
	/// Marks a job record locked; a job locked already is refused with a message.
	/// </summary>
	public class JobLocker : IJobLocker {
		private readonly IJobDataSource m_jobDataSource;
		private readonly ShowerWaitDialog m_shower;

		public JobLocker(IJobDataSource jobDataSource, ShowerWaitDialog shower) {
			m_jobDataSource = jobDataSource;
			m_shower = shower;
		}

		public bool Lock(int jobId) {
			XElement job = m_jobDataSource.GetJob(jobId);
			if ((bool?)job.Attribute("Locked") == true) {
				m_shower.PopupErrorMessageBox(new InvalidOperationException("Job " + (string)job.Attribute("Name") + " is locked."));
				return false;
			}
			job.SetAttributeValue("Locked", true);
			return true;
		}

		public void Unlock(int jobId) {
			m_jobDataSource.GetJob(jobId).SetAttributeValue("Locked", null);
		}
	}
}

namespace ATSIICore.TargetTolerance {
	public class RetargetContext {
	}
}

namespace ATSIICore.UI {
	public class FrmJobChooser : Form {
		public event Action<string> eProjectSelected;
		internal readonly ListBox m_lstProjects = new ListBox { Dock = DockStyle.Left };
		internal readonly ListBox m_lstJobs = new ListBox { Dock = DockStyle.Fill };

		public FrmJobChooser() {
			Text = "Job Chooser";
			Controls.Add(m_lstJobs);
			Controls.Add(m_lstProjects);
			m_lstProjects.SelectedIndexChanged += (sender, e) => eProjectSelected?.Invoke((string)m_lstProjects.SelectedItem);
		}

		/// <summary>
		/// Mono keeps a form that a modal dialog disabled marked active, so it raises no Activated
		/// when the dialog closes; raise it then, as Windows does.
		/// </summary>
		protected override void OnEnabledChanged(EventArgs e) {
			base.OnEnabledChanged(e);
			if (Enabled) {
				OnActivated(e);
			}
		}
	}
}

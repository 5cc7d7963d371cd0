/*
 * Drives the sheet report dialogs. The constructor stores its collaborators and subscribes to
 * their events. Run then opens the job chooser modally, and all further work happens in event
 * handlers. Choosing a job resets the attribute selection and options and opens the options dialog
 * over the chooser. Pressing OK there generates the report, shows the results and closes the
 * options controller. The shared SheetReportModel carries the job ID, names, sheet number, side
 * and mode from the selection steps to generation and to the ReportController overrides.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

using ATSIICore;
using ATSIICore.Jobs;
using ATSIICore.Report;
using ATSIICore.SheetReport;
using ATSIICore.TargetTolerance;

using GenericGUI;

using AlraLio.Collections;

namespace SheetReport {	
	public class SheetReportController : ReportController {
		private readonly ATSIICore.SheetReport.SheetReportOptions.SheetReportOptionsController m_controllerOptions;
		private readonly ATSIICore.ControllerJobChooser m_controllerJobChooser;
		private readonly ATSIICore.SheetReport.ISheetReportOptionsView m_dlgOptions;
		private readonly Data.SheetReportModel m_model;
		private readonly SheetReportGenerator m_generator;
        private readonly IPerfecting m_perfecting;
		private readonly ShowerWaitDialog m_dlgResults;
		private readonly ATSIICore.UI.FrmJobChooser m_frmJobChooser;
		private readonly ATSIICore.Report.ReportDensityOnlyController m_reportDensityOnlyController;
		/// <summary>
		/// Directory that the default XSL path is built from in OnGenerateReportClicked.
		/// </summary>
		private readonly string _reportsDirectory;

		/// <summary>
		/// The base constructor gets the INI factory and "SheetReport.ini"; its m_reportIniFile is
		/// later read for the XSL file spec.
		/// </summary>
		public SheetReportController( ATSIICore.UI.FrmJobChooser frmJobChooser,
										   ATSIICore.SheetReport.ISheetReportOptionsView dlgOptions,
										   ATSIICore.ControllerJobChooser controllerJobChooser,
										   ATSIICore.SheetReport.SheetReportOptions.SheetReportOptionsController controllerOptions,
										   Data.SheetReportModel model,
										   ATSIICore.Jobs.IPerfecting perfecting,
										   ATSIICore.Report.ReportDensityOnlyController reportDensityOnlyController,
										   ShowerWaitDialog shower,
										   SheetReportGenerator generator,
										   string reportsDirectory,
										   AlraLio.Utility.IniFile.INIFileFactory iniFileFactory):base(iniFileFactory, "SheetReport.ini") {
			
			m_frmJobChooser = frmJobChooser;			
			m_dlgOptions = dlgOptions;
			m_controllerJobChooser = controllerJobChooser;
			m_controllerOptions = controllerOptions;
			m_model = model;
			m_perfecting = perfecting;
			m_reportDensityOnlyController = reportDensityOnlyController;
			m_dlgResults = shower;
			m_generator = generator;
			_reportsDirectory = reportsDirectory;

			// Subscribes only after every field is assigned, because the handlers use those
			// fields.
			AttachListeners();	

		}

		#region ReportController abstract methods
		/// <summary>
		/// ShowDialog blocks until the chooser closes; meanwhile the subscribed handlers do the
		/// work.
		/// </summary>
		public void Run() {
	
			m_frmJobChooser.ShowDialog();
		}



		private void OnJobNameSelected(string strJobName) {

			// This call sits outside the try block, so an exception here is not turned into an
			// error box by this handler.
			m_reportDensityOnlyController.UpdateDensityOnlyView(m_model.JobID);

			try {
				// All twelve attribute types start selected. Add throws on a repeated key, so each
				// type can appear only once.
				Dictionary<EAttributeType, bool> hashAttrToSelectionMap = new Dictionary<EAttributeType, bool>();

				hashAttrToSelectionMap.Add(EAttributeType.eAttributeType_ProcessControlBlackDot, true);
				hashAttrToSelectionMap.Add(EAttributeType.eAttributeType_ProcessControlCyanDot, true);
				hashAttrToSelectionMap.Add(EAttributeType.eAttributeType_ProcessControlMagentaDot, true);
				hashAttrToSelectionMap.Add(EAttributeType.eAttributeType_ProcessControlYellowDot, true);
				hashAttrToSelectionMap.Add(EAttributeType.eAttributeType_ProcessControlBlackSolid, true);
				hashAttrToSelectionMap.Add(EAttributeType.eAttributeType_ProcessControlCyanSolid, true);
				hashAttrToSelectionMap.Add(EAttributeType.eAttributeType_ProcessControlMagentaSolid, true);
				hashAttrToSelectionMap.Add(EAttributeType.eAttributeType_GrayColorBalanceInformation, true);
				hashAttrToSelectionMap.Add(EAttributeType.eAttributeType_SpecColorPatches, true);
				hashAttrToSelectionMap.Add(EAttributeType.eAttributeType_Density, true);
				hashAttrToSelectionMap.Add(EAttributeType.eAttributeType_OverPrint, true);
				hashAttrToSelectionMap.Add(EAttributeType.eAttributeType_Mottle, true);

				m_model.InitAttributeInfo(hashAttrToSelectionMap);
				m_model.JobNameSelected = strJobName;
				// The options controller is reset for the chosen job, with its perfecting state,
				// after the job name is stored in the model.
				m_controllerOptions.ReInit(m_model.JobID, m_perfecting.IsJobPerfecting(m_model.JobID));
				// The browser flag stored in the INI file is pushed into the dialog before the
				// dialog is shown.
				m_dlgOptions.OpenFileInBrowser = GetOpenFileInBrowserFromIniFile();

				// The options dialog is modal and owned by the chooser form. Failures from any
				// step above are reported through the wait dialog.
				m_dlgOptions.ShowDialog(m_frmJobChooser);
			} catch (Exception ex) {
				m_dlgResults.PopupErrorMessageBox(ex);
			}
		}


		private void OnProjectSelected(string strProjectName) {
			m_model.ProjectNameSelected = strProjectName;			
		}
		
		/// <summary>
		/// Builds a new data source on each call, using the app's SQL connection, a fresh
		/// RetargetContext and the report's own bundle. Being virtual, it can be replaced in a
		/// derived controller.
		/// </summary>
		protected virtual DBSheetReportDataSource CreateDBSheetReportDataSource(XmlDocument xmlDoc) {
			return new DBSheetReportDataSource(ATSIIAppsHelper.GetSqlConnection(), xmlDoc, new RetargetContext(), ResourceBundleSheetReport.GetResourceBundle());
		}
		/// <summary>
		/// Closes only the options controller; the chooser form is left as it is.
		/// </summary>
		protected override void Close() {
			m_controllerOptions.Close();
		}


        private void OnGenerateReportClicked(object sender, EventArgs e) {
			// For example, a directory "C:\Styles" gives "C:\Styles\SheetReport.xsl", which is
			// used as the default for Report/XSLFileSpec.
			string strXSLTFilePath = _reportsDirectory + @"\SheetReport.xsl";
			string strXSLFileSpec = m_reportIniFile.GetIniValue("Report", "XSLFileSpec", strXSLTFilePath);

			m_generator.Generate(m_model.JobID,
                m_model.JobNameSelected, 
                m_model.ProjectNameSelected,
                m_model.SheetNumber,
                m_perfecting.IsJobPerfecting(m_model.JobID),
                m_model.IsPerfectingFront,
                m_model.ActualMode, 
                GetAttributeTypeToSelectedMap(), 
                strXSLFileSpec,
				m_dlgResults,
				true
			);
			// Results are shown first. The generator's file name is then copied into the base
			// field, and the options controller is closed.
			ShowReportResults(m_dlgResults);
			
			m_strReportFilename = m_generator.ReportFileName;
			Close();			
        }

		private void OnFrmJobChooserActivated(object sender, EventArgs e) {
			// Each activation of the chooser form launches the report through the base class.
			LaunchReport();
		}
	
		/// <summary>
		/// Called by the base class. Builds the XML for the model's job, side, sheet and mode,
		/// limited to the given attribute set.
		/// </summary>
		protected override XmlElement GetXmlReportElement(XmlDocument xmlDoc, Set setAttributes) {
			return CreateDBSheetReportDataSource(xmlDoc).Generate(m_model.JobID, m_model.IsPerfectingFront, m_model.SheetNumber, setAttributes, m_model.ActualMode);
		}
		#endregion //ReportController abstract methods

		protected override Dictionary<EAttributeType, bool> GetAttributeTypeToSelectedMap() {
			return m_model.GetAttributeTypeToSelectedStateMap();		
		}
		protected override void DisplayPopUp() {
			// With sheet 3 on the front side, the message reads "Successfully Generated Report
			// For:", a blank line, "SheetNumber:  3" and "Perfecting Side:  Top", each string
			// localized.
			string strMsg = ResourceBundleSheetReport.GetResourceBundle().GetString("Successfully Generated Report For:") + "\n\n        " + string.Format(ResourceBundleSheetReport.GetResourceBundle().GetString("SheetNumber:  {0}"), m_model.SheetNumber) + "\n        " + ResourceBundleSheetReport.GetResourceBundle().GetString("Perfecting Side:") + "  ";
			
			if (m_model.IsPerfectingFront)
				strMsg += ResourceBundleSheetReport.GetResourceBundle().GetString("Top");
			else
				strMsg += ResourceBundleSheetReport.GetResourceBundle().GetString("Bottom");
            
			m_dlgResults.PopupMessageBoxWithTitle(strMsg, ResourceBundleSheetReport.GetResourceBundle().GetString("Report Generated"));
		}
		/// <summary>
		/// Calling this a second time would subscribe every handler twice, so each event would fire
		/// it twice.
		/// </summary>
		protected void AttachListeners() {
            m_controllerJobChooser.eJobSelectedDelegate += OnJobNameSelected;			
			m_controllerOptions.eOkButtonClicked += OnGenerateReportClicked;
			m_frmJobChooser.eProjectSelected += OnProjectSelected;
			m_controllerOptions.eOpenFileBrowser += OnOpenFileBrowser;
			m_frmJobChooser.Activated += OnFrmJobChooserActivated;
		}

		private void OnOpenFileBrowser() {
			// The dialog's choice is copied into the model and also written back to the INI file.
			m_model.OpenFileInBrowser = m_dlgOptions.OpenFileInBrowser;
			SetOpenFileInBrowserFrominiFile(m_dlgOptions.OpenFileInBrowser);
		}
	}
}

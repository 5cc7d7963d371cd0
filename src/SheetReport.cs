/*
 * Entry point for the sheet report. GetName returns its localized display name. Run builds every
 * collaborator by hand: configuration, INI files, the job chooser form and model, the options
 * dialog and model, the density-only controller, job locking and the report generator. It passes
 * them to a SheetReportController and starts that controller. One FrmJobChooser is shared by the
 * Shower, the chooser controller and the report controller. One DlgSheetReportOptions serves as
 * options view, wait-dialog owner and source of density-only attributes. Any exception during
 * wiring or the run ends in an error box and does not reach the caller.
 */
using System;
using System.Windows.Forms;

using ATSIICore;
using ATSIICore.Data;
using ATSIICore.Jobs;
using ATSIICore.JobList;
using ATSIICore.Report;
using ATSIICore.SheetReport;
using ATSIICore.SheetReport.SheetReportOptions.Data;
using ATSIICore.SheetReport.SheetReportOptions.UI;
using ATSIICore.Sheets;
using ATSIICore.TargetTolerance;
using ATSIICore.UI;

using GenericGUI;

using SheetReport.Data;

using AlraLio.Localization;
using AlraLio.Utility;
using AlraLio.Utility.IniFile;
using AlraLio.Utility.Reporting;

namespace SheetReport {
    public class SheetReport : IReport {


        #region IReport Members

        /// <summary>
        /// The display name is looked up with the key "Sheet Report" in this report's own bundle.
        /// </summary>
        public string GetName() {
            return ResourceBundleSheetReport.GetResourceBundle().GetString("Sheet Report");
        }
        
        public void Run(IWin32Window parent) {
            try {
                // The application type is read once and reused for the Belrero check, the
                // configuration settings and the Capricorn test.
                EApplicationType eAppType = new ApplicationTypeModel().ApplicationType;
                bool isBelreroApp = new AUIUtility(new BelreroApplicationLevel(), eAppType).IsBelreroApplication();
                IConfigurationSettings configurationSettings = ConfigurationSettingsFactory.GetConfigurationSettings(eAppType);
                // The INI file locations depend on the application type, on whether this is a
                // Belrero application and on the density-only setting, so all three are worked
                // out before the factory is built.
                INIFileFactory iniFileFactory = new INIFileFactory(new FileLocationHelper(isBelreroApp, ApplicationLoader.IsCapricorn(eAppType), configurationSettings.IsDensityOnly()));
                ATS2IniFile ats2iniFile = new ATS2IniFile(iniFileFactory);
                // This chooser model is also passed to SheetReportModel below, so the job picked
                // in the chooser is visible to the report model.
                ModelJobChooser modelJobChooser = new ModelJobChooser(new JobListFactory().CreateJobList());
                FrmJobChooser frmJobChooser = new FrmJobChooser();
                Shower shower = new Shower(frmJobChooser);
                ControllerJobChooser controllerJobChooser = new ControllerJobChooser(frmJobChooser, modelJobChooser, shower);
                SheetReportOptionsModel modelOptions = new SheetReportOptionsModel(new SheetsDataSourceFactory().CreateOKSheetDataSource(), ats2iniFile);
                DlgSheetReportOptions dlgOptions = new DlgSheetReportOptions(true);
                ShowerWaitDialog showerWaitDialog = new ShowerWaitDialog(dlgOptions);
                // The options controller only depends on the dialog's IDlgSheetReportOptions view.
                ATSIICore.SheetReport.SheetReportOptions.SheetReportOptionsController controllerOptions = new ATSIICore.SheetReport.SheetReportOptions.SheetReportOptionsController(modelOptions, dlgOptions);
                SheetReportModel model = new SheetReportModel(modelJobChooser, modelOptions);
                // One factory supplies the perfecting source, the density-only controller's data
                // and the job data source.
                JobDataSourceFactory jobDataSourceFactory = new JobDataSourceFactory();
                IPerfecting perfecting = jobDataSourceFactory.CreatePerfectingDataSource();
                ReportDensityOnlyController reportDensityOnlyController = new ReportDensityOnlyController(dlgOptions.DensityOnlyAttributes, jobDataSourceFactory);
                ReportGenerator generator = new ReportGenerator("SheetReport");
                // The same job data source is handed to both the job locker and the report
                // generator.
                IJobDataSource jobDataSource = jobDataSourceFactory.CreateJobDataSource();
                IJobLocker locker = new JobLocker(jobDataSource, showerWaitDialog);
                // The generator gets the core ATSIICore bundle, while the controller's own
                // messages come from ResourceBundleSheetReport.
                IResourceBundle resourceBundle = new ResourceBundleATSIICore();
                ISheetReportXmlBuilder xmlBuilder = new SheetReportXmlBuilder();
                SheetReportGenerator sheetReportGenerator = new SheetReportGenerator(generator, jobDataSource, locker, xmlBuilder, resourceBundle);
                // The styles path becomes the directory where the controller looks for
                // SheetReport.xsl. The same INI factory is reused, so the controller's report INI
                // resolves to the same locations.
                SheetReportController sheetReportController = new SheetReportController(frmJobChooser, dlgOptions, controllerJobChooser, controllerOptions, model, perfecting, reportDensityOnlyController, showerWaitDialog, sheetReportGenerator, FileFinder.GetReportStylesFullPath(), iniFileFactory);

                // Returns only after the job chooser, shown modally by the controller, is closed.
                sheetReportController.Run();
            } catch (Exception ex) {
                Shower.PopupErrorMessageBox(ex.Message, ex);
            }
        }
        #endregion
    }
}

/*
 * Drives the sheet report through its forms in a new temporary ATSII_HOME for each test (xUnit
 * builds one instance per test). The folder holds a copy of ATSII.xml and a shell script named
 * xdg-open put first on PATH, which logs each report it is asked to open. RunReport arms a chain
 * of 300 ms Windows Forms timers and then calls Run, so each step runs from a timer tick while Run
 * is in progress and acts on the newest form through Top and Pick. A failing step is kept, the
 * remaining steps are dropped and every form is closed, and the failure is asserted after Run
 * returns. Probe and Sheet2Back call the controller's XML hook directly for a fixed job, sheet,
 * side and mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using ATSIICore;
using ATSIICore.JobList;
using ATSIICore.SheetReport.SheetReportOptions;
using ATSIICore.SheetReport.SheetReportOptions.UI;
using ATSIICore.UI;

using AlraLio.Collections;
using AlraLio.Utility.IniFile;

using Xunit;

/// <summary>
/// Runs the report as the host does in a new ATSII_HOME with a recording xdg-open; steps act on the top form.
/// </summary>
public class SheetReportTests {
	/// <summary>
	/// Path.GetTempPath ends in a separator, so the random name is appended directly. The trailing
	/// "/" lets the paths below be built by plain concatenation, as in m_home + "ATSII.xml".
	/// </summary>
	private readonly string m_home = Directory.CreateDirectory(Path.GetTempPath() + Path.GetRandomFileName()).FullName + "/";

	public SheetReportTests() {
		// Each test edits or deletes its own copy of the database, so no change reaches another
		// test.
		File.Copy(AppDomain.CurrentDomain.BaseDirectory + "/ATSII.xml", m_home + "ATSII.xml");
		// $0 is the script's own path, so the log lands beside it as xdg-open.log. $1 is the
		// report path that LaunchReport passes in quotes.
		File.WriteAllText(m_home + "xdg-open", "#!/bin/sh\necho \"$1\" >> \"$0.log\"\n");
		// Waiting for chmod ensures the script is executable before any step can start it.
		Process.Start("chmod", "+x " + m_home + "xdg-open").WaitForExit();
		Environment.SetEnvironmentVariable("ATSII_HOME", m_home);
		// ATSII_HOME makes FileFinder.GetHome resolve the database, the INI files and the Reports
		// folder here. Prepending to PATH makes the started "xdg-open" find this script first.
		Environment.SetEnvironmentVariable("PATH", m_home + ":" + Environment.GetEnvironmentVariable("PATH"));
	}

	[Fact]
	public void RunNamesTheReportAndListsTheProjects() {
		Assert.Equal("Sheet Report", new SheetReport.SheetReport().GetName());
		// The projects list is the last ListBox in Controls because FrmJobChooser adds the jobs
		// list first.
		RunReport(() => Assert.Equal(new[] { "Acme", "Globex" }, Top<FrmJobChooser>().Controls.OfType<ListBox>().Last().Items.Cast<string>()));
	}

	[Fact]
	public void RunShowsAFailureInAnErrorBox() {
		File.Delete(m_home + "ATSII.xml");
		// XDocument.Load on a missing file throws an exception whose message names the path, and
		// the test expects that name in the error box.
		RunReport(() => Assert.Contains("ATSII.xml", BoxText()));
	}

	[Fact]
	public void PickingAJobOpensItsOptions() {
		RunReport(() => Pick("Acme", "Brochure"), () => {
			DlgSheetReportOptions dlg = Top<DlgSheetReportOptions>();
			Assert.Equal(new[] { 1, 2 }, dlg.Sheets.Items.Cast<int>());
			Assert.True(dlg.Side.Visible);
			Assert.False(dlg.DensityOnlyAttributes.Visible);
			// 12 is the number of EAttributeType members, so every kind is expected to start
			// checked.
			Assert.Equal(12, dlg.Attributes.CheckedItems.Count);
			// With no SheetReport.ini, GetOpenFileInBrowserFromIniFile falls back to "True".
			Assert.True(dlg.OpenFileInBrowser);
		});
	}

	[Fact]
	public void OkWritesTheChosenSheetSideAndShowsTheSuccessBox() {
		string message = null;
		RunReport(() => Pick("Acme", "Brochure"), () => {
			DlgSheetReportOptions dlg = Top<DlgSheetReportOptions>();
			dlg.Sheets.SelectedItem = 2;
			dlg.Side.SelectedItem = "Back";
			// Item 10 is expected to be eAttributeType_OverPrint, the eleventh enum member, which
			// the report must then leave out.
			dlg.Attributes.SetItemChecked(10, false);
			dlg.OkButton.PerformClick();
		}, () => message = BoxText());
		Assert.Equal("Successfully Generated Report For:\n\n        SheetNumber:  2\n        Perfecting Side:  Bottom", message);
		// Single() also checks that exactly one report file was written.
		string report = File.ReadAllText(Directory.GetFiles(m_home + "Reports").Single());
		Assert.Contains("Project: Acme<br>", report);
		Assert.Contains("Job: Brochure<br>", report);
		Assert.Contains("1.50</td>", report);
		Assert.DoesNotContain("OverPrint", report);
	}

	[Theory]
	[InlineData("XSLFileSpec=missing.xsl", "")]
	[InlineData("", " Locked=\"true\"")]
	public void AFailedReportShowsOnlyAnErrorBox(string iniLine, string jobAttribute) {
		File.WriteAllText(m_home + "SheetReport.ini", "[Report]\n" + iniLine);
		File.WriteAllText(m_home + "ATSII.xml", File.ReadAllText(m_home + "ATSII.xml").Replace("\"Flyer\"", "\"Flyer\"" + jobAttribute));
		string title = null;
		RunReport(() => Pick("Acme", "Flyer"), () => Top<DlgSheetReportOptions>().OkButton.PerformClick(), () => {
			title = Top<Form>().Text;
			Top<Form>().Close();
		}, () => Top<FrmJobChooser>());
		Assert.Equal("Error", title);
		Assert.False(Directory.Exists(m_home + "Reports"));
	}

	[Fact]
	public void GetXmlReportElementReadsTheModelsSheetSide() {
		Assert.Equal("<Measurements><Measurement Type=\"eAttributeType_Density\" Value=\"1.52\" /><Measurement Type=\"eAttributeType_Mottle\" Value=\"2.12\" /></Measurements>",
			new Probe(new FrmJobChooser(), new DlgSheetReportOptions(true)).GetXml().OuterXml);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void TheBrowserBoxIsKeptAndOpensTheNewReportOnce(bool openFileInBrowser) {
		RunReport(() => Pick("Acme", "Flyer"), () => {
			Top<DlgSheetReportOptions>().OpenFileInBrowser = openFileInBrowser;
			Top<DlgSheetReportOptions>().OkButton.PerformClick();
		}, () => Top<Form>().Close(), () => Pick("Acme", "Flyer"), () => Assert.Equal(openFileInBrowser, Top<DlgSheetReportOptions>().OpenFileInBrowser));
		string log = m_home + "xdg-open.log";
		// When the box is checked, the log must hold exactly the one report written, so xdg-open
		// ran once with its path. When it is unchecked, no log may exist.
		Assert.Equal(openFileInBrowser ? Directory.GetFiles(m_home + "Reports") : new string[0], File.Exists(log) ? File.ReadAllLines(log) : new string[0]);
	}

	/// <summary>
	/// Calls the hook of the host's report base for the back of sheet 2 of job 1 in actual mode.
	/// </summary>
	private class Probe : SheetReport.SheetReportController {
		/// <summary>
		/// Both constructors shown here only store or hook their arguments: the chooser's
		/// controller never touches its shower, and the options controller needs its model only in
		/// ReInit or on OK. So null is passed for those two.
		/// </summary>
		public Probe(FrmJobChooser chooser, DlgSheetReportOptions dlg) : base(chooser, dlg, new ControllerJobChooser(chooser, new ModelJobChooser(new JobListFactory().CreateJobList()), null),
				new SheetReportOptionsController(null, dlg), new Sheet2Back(), null, null, null, null, null, new INIFileFactory(new FileLocationHelper(false, false, false))) {
		}

		public XmlElement GetXml() {
			return GetXmlReportElement(new XmlDocument(), new Set { EAttributeType.eAttributeType_Density, EAttributeType.eAttributeType_Mottle });
		}
	}

	private class Sheet2Back : SheetReport.Data.SheetReportModel {
		public override int JobID => 1;
		public override bool IsPerfectingFront => false;
		public override int SheetNumber => 2;
		public override bool ActualMode => true;
	}

	/// <summary>
	/// The last entry of Application.OpenForms is taken as the form on top. The cast throws when
	/// that form is of another type, which fails the step.
	/// </summary>
	private static T Top<T>() where T : Form {
		return (T)Application.OpenForms[Application.OpenForms.Count - 1];
	}

	private static string BoxText() {
		// GetField gives null when the top form has no non-public instance field named
		// msgbox_text, and GetValue then throws.
		return (string)Top<Form>().GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Top<Form>());
	}

	private static void Pick(string project, string job) {
		ListBox[] lists = Top<FrmJobChooser>().Controls.OfType<ListBox>().ToArray();
		// lists[1] is the projects list because of the order the chooser adds its lists. Selecting
		// a project fills the jobs list through eProjectSelected, so the job can only be picked
		// second.
		lists[1].SelectedItem = project;
		lists[0].SelectedItem = job;
	}

	/// <summary>
	/// A step each 300 ms, timed before the last runs, as it may hold a modal dialog; then every form closes.
	/// </summary>
	private static void RunReport(params Action[] steps) {
		Exception failure = null;
		// Forms close newest first, so dialogs and boxes close before the forms that own them.
		Action closeAll = () => Application.OpenForms.Cast<Form>().Reverse().ToList().ForEach(form => form.Close());
		Queue<Action> queue = new Queue<Action>(steps.Concat(new[] { closeAll }));
		Action next = null;
		next = () => {
			Timer timer = new Timer { Interval = 300 };
			timer.Tick += (sender, e) => {
				timer.Stop();
				if (queue.Count > 0) {
					Action step = queue.Dequeue();
					// The next timer is armed before the step runs. A step that opens a modal
					// dialog or box does not return until that closes, and the later steps must
					// still fire meanwhile. With two steps, the queue holds three actions, each
					// run about 300 ms after the previous one starts.
					next();
					try {
						step();
					} catch (Exception ex) {
						failure = ex;
						// Dropping the queue and closing every form lets Run return, so the
						// failure can be reported below.
						queue.Clear();
						closeAll();
					}
				}
			};
			// These timers tick on the UI thread's message loop, so they run only while Run keeps
			// one going.
			timer.Start();
		};
		next();
		new SheetReport.SheetReport().Run(null);
		Assert.Null(failure);
	}
}

/*
 * Supplies the sheet report's localized strings through one shared bundle, which is created on the
 * first request and reused afterwards.
 */
using AlraLio.Localization;

namespace SheetReport {
	public class ResourceBundleSheetReport : ResourceBundle {
		private static ResourceBundleSheetReport m_resourceBundle;

		private const string RESX_LOCATION = "SheetReport.SheetReportStrings";

		/// <summary>
		/// Get the ResourceBundle for this Report
		/// </summary>
		/// <returns></returns>
		internal static ResourceBundle GetResourceBundle() {
			if (m_resourceBundle == null) {
				m_resourceBundle = new ResourceBundleSheetReport();
			}
			return m_resourceBundle;
		}

		/// <summary>
		/// Gives RESX_LOCATION as the resource location whenever the base class asks for it.
		/// </summary>
		protected override string GetResXStringLocation() {
			return RESX_LOCATION;
		}

	}
}

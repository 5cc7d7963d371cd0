// Stand-in for GenericGUI, the host's message boxes.
using System;
using System.Windows.Forms;

namespace GenericGUI {
	public class Shower {
		protected readonly Form m_owner;

		public Shower(Form owner) {
			m_owner = owner;
		}

		public static void PopupErrorMessageBox(string message, Exception ex) {
			MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}

	/// <summary>
	/// Message boxes over the owner; remembers whether the last generation showed an error.
	/// </summary>
	public class ShowerWaitDialog : Shower {
		internal bool m_bErrorShown;

		public ShowerWaitDialog(Form owner) : base(owner) {
		}

		public void PopupErrorMessageBox(Exception ex) {
			m_bErrorShown = true;
			MessageBox.Show(m_owner, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public void PopupMessageBoxWithTitle(string text, string title) {
			MessageBox.Show(m_owner, text, title);
		}
	}
}

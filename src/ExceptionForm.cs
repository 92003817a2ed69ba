/*
 * Shows an exception in a read-only text box: setting Exception fills the box, and the single OK
 * button closes the form.
 */
using System;
using System.Windows.Forms;

namespace QuickCode2008
{
	/// <summary>
	/// Shows an exception: its message and its full text, read-only
	/// </summary>
	public class ExceptionForm : Form
	{
		private TextBox exceptionText = new TextBox();
		private Exception exception;

		/// <summary>
		/// Constructor
		/// </summary>
		public ExceptionForm()
		{
			Width = 600;
			Height = 400;
			StartPosition = FormStartPosition.CenterScreen;

			exceptionText.Name = "exceptionText";
			exceptionText.Multiline = true;
			exceptionText.ReadOnly = true;
			exceptionText.ScrollBars = ScrollBars.Both;
			exceptionText.Dock = DockStyle.Fill;

			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.Dock = DockStyle.Bottom;

			Controls.Add(exceptionText);
			Controls.Add(ok);
			AcceptButton = ok;
			// OK is also the cancel button, so Esc closes the form.
			CancelButton = ok;
		}

		/// <summary>
		/// The exception shown
		/// </summary>
		public Exception Exception
		{
			get { return exception; }
			set
			{
				exception = value;
				// The message comes first, then a blank line and the full ToString text, which
				// repeats the message with the type and stack trace.
				exceptionText.Text = value.Message + Environment.NewLine + Environment.NewLine + value.ToString();
			}
		}
	}
}

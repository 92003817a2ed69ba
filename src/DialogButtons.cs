using System;
using System.Windows.Forms;

namespace QuickCode2008
{
	/// <summary>
	/// The OK and Cancel buttons at the bottom of the dialogs
	/// </summary>
	internal static class DialogButtons
	{
		/// <summary>
		/// Adds OK (also Enter) and Cancel (also Esc) to a form
		/// </summary>
		/// <param name="form">The form</param>
		/// <param name="ok">What OK does, or null for closing the form with DialogResult.OK</param>
		public static void Add(Form form, EventHandler ok)
		{
			Button okButton = new Button();
			okButton.Text = "OK";
			if (ok == null)
				okButton.DialogResult = DialogResult.OK;
			else
				okButton.Click += ok;
			Button cancelButton = new Button();
			cancelButton.Text = "Cancel";
			cancelButton.DialogResult = DialogResult.Cancel;
			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.FlowDirection = FlowDirection.RightToLeft;
			buttons.Dock = DockStyle.Bottom;
			buttons.Height = 35;
			buttons.Controls.Add(cancelButton);
			buttons.Controls.Add(okButton);
			form.Controls.Add(buttons);
			form.AcceptButton = okButton;
			form.CancelButton = cancelButton;
		}
	}
}

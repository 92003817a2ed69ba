using System;
using System.Windows.Forms;

namespace QuickCode2008
{
	using MiroVel.QuickCode2008;

	/// <summary>
	/// Asks for the values of a QuickCode's arguments and expands it with them
	/// </summary>
	public class InsertQuickCodeForm : Form
	{
		private QuickCode quickCode;
		private string language;
		private TextBox[] values;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="q">The QuickCode to expand</param>
		/// <param name="language">The language to expand it in</param>
		public InsertQuickCodeForm(QuickCode q, string language)
		{
			this.quickCode = q;
			this.language = language;
			Text = q.Description;
			Width = 400;
			StartPosition = FormStartPosition.CenterScreen;

			TableLayoutPanel table = new TableLayoutPanel();
			table.ColumnCount = 2;
			table.Dock = DockStyle.Fill;
			values = new TextBox[q.Arguments.Length];
			for (int i = 0; i < values.Length; i++)
			{
				Label label = new Label();
				label.Text = q.Arguments[i].IsOptional ? q.Arguments[i].Name + " (optional)" : q.Arguments[i].Name;
				label.AutoSize = true;
				values[i] = new TextBox();
				values[i].Name = q.Arguments[i].Name;
				values[i].Width = 250;
				table.Controls.Add(label, 0, i);
				table.Controls.Add(values[i], 1, i);
			}
			Height = 100 + 30 * values.Length;

			Controls.Add(table);
			DialogButtons.Add(this, new EventHandler(OkClick));
		}

		/// <summary>
		/// The QuickCode's expansion with the values given, in pattern order
		/// </summary>
		public string Expansion
		{
			get
			{
				string[] argumentValues = new string[values.Length];
				for (int i = 0; i < values.Length; i++)
					argumentValues[i] = values[i].Text;
				return quickCode.Expand(language, argumentValues);
			}
		}

		private void OkClick(object sender, EventArgs e)
		{
			for (int i = 0; i < values.Length; i++)
			{
				if (!quickCode.Arguments[i].IsOptional && values[i].Text.Length == 0)
				{
					MessageBox.Show(this, "Please enter a value for '" + quickCode.Arguments[i].Name + "'.", Text,
						MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					values[i].Focus();
					return;
				}
			}
			DialogResult = DialogResult.OK;
		}
	}
}

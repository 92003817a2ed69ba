/*
 * Lets the user pick one of several QuickCode matches for a line. The list shows each match's
 * description in the order of choices, so a list index is also an index into choices. Selecting an
 * entry previews that match's expansion in the document's language, and OK, Enter or a double
 * click closes the form with DialogResult.OK.
 */
using System;
using System.Windows.Forms;

namespace QuickCode2008
{
	using MiroVel.QuickCode2008;

	/// <summary>
	/// Asks which of several equally good QuickCode matches is meant
	/// </summary>
	public class MiniQuickCodeForm : Form
	{
		private QuickCodeMatch[] choices;
		private string language;
		private ListBox choiceList = new ListBox();
		private TextBox expansionText = new TextBox();

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="choices">The matches to choose from</param>
		/// <param name="currentLine">The line that was matched</param>
		/// <param name="language">The document's language</param>
		public MiniQuickCodeForm(QuickCodeMatch[] choices, string currentLine, string language)
		{
			this.choices = choices;
			this.language = language;
			Text = "Choose a QuickCode";
			Width = 500;
			Height = 350;
			StartPosition = FormStartPosition.CenterScreen;

			Label line = new Label();
			line.Text = currentLine;
			line.Dock = DockStyle.Top;

			choiceList.Name = "choiceList";
			choiceList.Dock = DockStyle.Left;
			choiceList.Width = 200;
			foreach (QuickCodeMatch choice in choices)
				choiceList.Items.Add(choice.QuickCode.Description);
			choiceList.SelectedIndexChanged += new EventHandler(ChoiceListSelectedIndexChanged);
			choiceList.DoubleClick += new EventHandler(ChoiceListDoubleClick);

			expansionText.Name = "expansionText";
			expansionText.Multiline = true;
			expansionText.ReadOnly = true;
			expansionText.ScrollBars = ScrollBars.Both;
			expansionText.Dock = DockStyle.Fill;

			Controls.Add(expansionText);
			Controls.Add(choiceList);
			Controls.Add(line);
			// Passing null makes OK close the form with DialogResult.OK directly, with no check.
			DialogButtons.Add(this, null);

			// This raises ChoiceListSelectedIndexChanged, so the first match is previewed on
			// opening; choices must hold at least one match for this to succeed.
			choiceList.SelectedIndex = 0;
		}

		/// <summary>
		/// The chosen match
		/// </summary>
		public QuickCodeMatch SelectedMatch
		{
			get { return choices[choiceList.SelectedIndex]; }
		}

		private void ChoiceListSelectedIndexChanged(object sender, EventArgs e)
		{
			expansionText.Text = SelectedMatch.Expand(language);
		}

		private void ChoiceListDoubleClick(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}
	}
}

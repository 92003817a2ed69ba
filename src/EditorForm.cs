/*
 * Edits a QuickCode in a modal dialog and leaves it untouched until OK. Description, pattern and
 * priority sit in their controls. Each language's expansion is kept in a dictionary keyed by
 * language name, and the single expansion text box is swapped in and out of it as the language box
 * changes. OK stores the text still shown, checks the description and pattern, and only then
 * writes everything back to the QuickCode.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace QuickCode2008
{
	using MiroVel.QuickCode2008;

	/// <summary>
	/// Edits a QuickCode: its description, pattern, priority and an expansion per language
	/// </summary>
	public class EditorForm : Form
	{
		private AddIn addIn;
		private QuickCode quickCode;
		private TextBox descriptionText = new TextBox();
		private TextBox patternText = new TextBox();
		private NumericUpDown priorityNumber = new NumericUpDown();
		private ComboBox languageBox = new ComboBox();
		private TextBox expansionText = new TextBox();
		private Dictionary<string, string> expansions = new Dictionary<string, string>();
		private string language;	// The language whose expansion the expansion text box shows

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="addIn">The add-in holding the QuickCodes and the languages</param>
		/// <param name="q">The QuickCode to edit; it changes only on OK</param>
		public EditorForm(AddIn addIn, QuickCode q)
		{
			this.addIn = addIn;
			this.quickCode = q;
			Text = "QuickCode Editor";
			Width = 600;
			Height = 450;
			StartPosition = FormStartPosition.CenterScreen;

			descriptionText.Name = "descriptionText";
			descriptionText.Text = q.Description;
			patternText.Name = "patternText";
			patternText.Text = q.Pattern;
			priorityNumber.Name = "priorityNumber";
			// Minimum stays at the control's default of 0, so a priority outside 0 to 1000 makes
			// the Value assignment below throw.
			priorityNumber.Maximum = 1000;
			priorityNumber.Value = q.Priority;
			languageBox.Name = "languageBox";
			languageBox.DropDownStyle = ComboBoxStyle.DropDownList;
			languageBox.DisplayMember = "DisplayName";
			languageBox.SelectedIndexChanged += new EventHandler(LanguageBoxSelectedIndexChanged);
			expansionText.Name = "expansionText";
			expansionText.Multiline = true;
			expansionText.AcceptsReturn = true;
			expansionText.AcceptsTab = true;
			expansionText.ScrollBars = ScrollBars.Both;
			expansionText.WordWrap = false;
			expansionText.Dock = DockStyle.Fill;

			TableLayoutPanel fields = new TableLayoutPanel();
			fields.ColumnCount = 2;
			fields.Dock = DockStyle.Top;
			fields.Height = 120;
			AddField(fields, "Description", descriptionText);
			AddField(fields, "Pattern", patternText);
			AddField(fields, "Priority", priorityNumber);
			AddField(fields, "Language", languageBox);

			Controls.Add(expansionText);
			Controls.Add(fields);
			DialogButtons.Add(this, new EventHandler(OkClick));

			// Open on the QuickCode's first expanded language
			string first = null;
			foreach (string languageName in q.ExpandedLanguageNames)
			{
				expansions[languageName] = q.ExpansionForLanguage(languageName);
				if (first == null)
					first = languageName;
			}
			// Setting an index raises LanguageBoxSelectedIndexChanged, which loads that language's
			// expansion. The first language listed is selected at once and is replaced if the
			// QuickCode's first expanded language comes later: with CSharp then Basic listed and
			// Basic expanded first, index 0 is chosen, then index 1.
			foreach (QuickCodeLanguage l in addIn.Languages)
			{
				int index = languageBox.Items.Add(l);
				if (l.Name == first || languageBox.SelectedIndex < 0)
					languageBox.SelectedIndex = index;
			}
		}

		private void AddField(TableLayoutPanel fields, string name, Control control)
		{
			Label label = new Label();
			label.Text = name;
			label.AutoSize = true;
			control.Width = 450;
			fields.Controls.Add(label);
			fields.Controls.Add(control);
		}

		private void LanguageBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			// The box still holds the previous language's text, so it is saved under that language
			// before the new one is loaded; language is null only on the first selection.
			if (language != null)
				expansions[language] = expansionText.Text;
			language = ((QuickCodeLanguage)languageBox.SelectedItem).Name;
			expansionText.Text = expansions.ContainsKey(language) ? expansions[language] : "";
		}

		private void OkClick(object sender, EventArgs e)
		{
			// Only language switches save the text box, so the expansion still on screen is stored
			// here.
			if (language != null)
				expansions[language] = expansionText.Text;

			string description = descriptionText.Text.Trim();
			string message = null;
			if (description.Length == 0)
				message = "Please enter a description.";
			else if (addIn.QuickCodes.ContainsDescription(description, quickCode))
				message = "Another QuickCode has the description '" + description + "'.";
			else
			{
				try
				{
					// A throwaway QuickCode is built only to have the pattern checked, and its
					// exception message becomes the warning.
					new QuickCode(patternText.Text, description);
				}
				catch (Exception ex)
				{
					message = ex.Message;
				}
			}
			if (message != null)
			{
				MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				// Returning without a DialogResult keeps the dialog open for correction.
				return;
			}

			quickCode.Description = description;
			quickCode.Pattern = patternText.Text;
			quickCode.Priority = (int)priorityNumber.Value;
			foreach (KeyValuePair<string, string> expansion in expansions)
			{
				// An emptied expansion drops that language from the QuickCode. Languages that were
				// never expanded and never shown are not in the dictionary and are left as they
				// were.
				if (expansion.Value.Length == 0)
					quickCode.RemoveExpansion(expansion.Key);
				else
					quickCode.ReplaceExpansion(expansion.Key, expansion.Value);
			}
			DialogResult = DialogResult.OK;
		}
	}
}

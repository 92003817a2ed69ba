using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace QuickCode2008
{
	using MiroVel.QuickCode2008;

	/// <summary>
	/// The tool window's control: lists the QuickCodes of a language and edits them
	/// </summary>
	public class QuickCodeToolWindowControl : UserControl
	{
		private AddIn addIn;
		private ComboBox languageBox = new ComboBox();
		private QuickCodeListView quickCodeList = new QuickCodeListView(false);

		/// <summary>
		/// Constructor
		/// </summary>
		public QuickCodeToolWindowControl()
		{
			languageBox.Name = "languageBox";
			languageBox.DropDownStyle = ComboBoxStyle.DropDownList;
			languageBox.DisplayMember = "DisplayName";
			languageBox.Dock = DockStyle.Top;
			languageBox.SelectedIndexChanged += new EventHandler(LanguageBoxSelectedIndexChanged);

			quickCodeList.DoubleClick += new EventHandler(EditClick);

			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.Dock = DockStyle.Bottom;
			buttons.Height = 35;
			AddButton(buttons, "New", new EventHandler(NewClick));
			AddButton(buttons, "Edit", new EventHandler(EditClick));
			AddButton(buttons, "Copy", new EventHandler(CopyClick));
			AddButton(buttons, "Delete", new EventHandler(DeleteClick));

			Controls.Add(quickCodeList);
			Controls.Add(languageBox);
			Controls.Add(buttons);
		}

		private void AddButton(FlowLayoutPanel buttons, string text, EventHandler click)
		{
			Button button = new Button();
			button.Name = text;
			button.Text = text;
			button.Click += click;
			buttons.Controls.Add(button);
		}

		/// <summary>
		/// The add-in whose languages and QuickCodes are shown
		/// </summary>
		public AddIn AddIn
		{
			get { return addIn; }
			set
			{
				addIn = value;
				languageBox.Items.Clear();
				foreach (QuickCodeLanguage language in addIn.Languages)
					languageBox.Items.Add(language);
				if (languageBox.Items.Count > 0)
					languageBox.SelectedIndex = 0;
				UpdateList(null);
			}
		}

		/// <summary>
		/// Selects a language by its name
		/// </summary>
		/// <param name="name">The language's name</param>
		public void SetLanguage(string name)
		{
			for (int i = 0; i < languageBox.Items.Count; i++)
				if (((QuickCodeLanguage)languageBox.Items[i]).Name == name)
					languageBox.SelectedIndex = i;
		}

		/// <summary>
		/// Lists the QuickCodes that expand in the selected language
		/// </summary>
		/// <param name="select">The QuickCode to select, or null</param>
		public void UpdateList(QuickCode select)
		{
			quickCodeList.Items.Clear();
			QuickCodeLanguage language = (QuickCodeLanguage)languageBox.SelectedItem;
			if (language == null)
				return;
			quickCodeList.Fill(addIn.QuickCodes, language.Name, select);
		}

		/// <summary>
		/// Writes the QuickCodes to the QuickCodes file
		/// </summary>
		public void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(AddIn.QuickCodesFileName));
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			using (XmlWriter writer = XmlWriter.Create(AddIn.QuickCodesFileName, settings))
				addIn.SaveQuickCodesToXml(writer);
		}

		private void LanguageBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateList(quickCodeList.SelectedQuickCode);
		}

		private void NewClick(object sender, EventArgs e)
		{
			QuickCodeLanguage language = (QuickCodeLanguage)languageBox.SelectedItem;
			if (language == null)
				return;
			QuickCode q = new QuickCode("<Pattern>", "<Description>");
			q.AddExpansion(language.Name, "");
			Edit(q, null);
		}

		private void EditClick(object sender, EventArgs e)
		{
			QuickCode q = quickCodeList.SelectedQuickCode;
			if (q != null)
				Edit(q, q.Description);
		}

		/// <summary>
		/// Edits q in EditorForm and, on OK, adds it under its description, having taken it out under
		/// oldDescription (null for a new QuickCode): QuickCodeList is keyed by description
		/// </summary>
		private void Edit(QuickCode q, string oldDescription)
		{
			using (EditorForm f = new EditorForm(addIn, q))
			{
				if (f.ShowDialog(this) == DialogResult.OK)
				{
					if (oldDescription != null)
						addIn.QuickCodes.Remove(oldDescription);
					addIn.QuickCodes.Add(q);
					UpdateList(q);
					Save();
				}
			}
		}

		private void CopyClick(object sender, EventArgs e)
		{
			QuickCode q = quickCodeList.SelectedQuickCode;
			if (q == null)
				return;
			QuickCode copy = new QuickCode(q.Pattern, addIn.QuickCodes.MakeUniqueDescription(q.Description));
			copy.Priority = q.Priority;
			foreach (string language in q.ExpandedLanguageNames)
				copy.AddExpansion(language, q.ExpansionForLanguage(language));
			addIn.QuickCodes.Add(copy);
			UpdateList(copy);
			Save();
		}

		private void DeleteClick(object sender, EventArgs e)
		{
			QuickCode q = quickCodeList.SelectedQuickCode;
			if (q == null)
				return;
			if (MessageBox.Show(this, "Delete the QuickCode '" + q.Description + "'?", "Delete QuickCode",
				MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				addIn.QuickCodes.Remove(q.Description);
				UpdateList(null);
				Save();
			}
		}
	}
}

using System;
using System.Windows.Forms;

namespace QuickCode2008
{
	using MiroVel.QuickCode2008;

	/// <summary>
	/// Lets the user choose one of the QuickCodes that expand in a language
	/// </summary>
	public class ChooseQuickCodeForm : Form
	{
		private ListView quickCodeList = new ListView();

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="addIn">The add-in holding the QuickCodes</param>
		/// <param name="language">The language the QuickCode must expand in</param>
		public ChooseQuickCodeForm(AddIn addIn, string language)
		{
			Text = "Insert QuickCode";
			Width = 500;
			Height = 400;
			StartPosition = FormStartPosition.CenterScreen;

			quickCodeList.Name = "quickCodeList";
			quickCodeList.View = View.Details;
			quickCodeList.FullRowSelect = true;
			quickCodeList.MultiSelect = false;
			quickCodeList.HideSelection = false;
			quickCodeList.Dock = DockStyle.Fill;
			quickCodeList.Columns.Add("Description", 200);
			quickCodeList.Columns.Add("Pattern", 250);
			foreach (QuickCode q in addIn.QuickCodes.Values)
			{
				if (q.ExpansionForLanguage(language) != null)
				{
					ListViewItem item = quickCodeList.Items.Add(q.Description);
					item.SubItems.Add(q.Pattern);
					item.Tag = q;
				}
			}
			quickCodeList.DoubleClick += new EventHandler(OkClick);

			Controls.Add(quickCodeList);
			DialogButtons.Add(this, new EventHandler(OkClick));
		}

		/// <summary>
		/// The chosen QuickCode, or null when none is selected
		/// </summary>
		public QuickCode SelectedQuickCode
		{
			get { return quickCodeList.SelectedItems.Count == 0 ? null : (QuickCode)quickCodeList.SelectedItems[0].Tag; }
		}

		private void OkClick(object sender, EventArgs e)
		{
			if (SelectedQuickCode != null)
				DialogResult = DialogResult.OK;
		}
	}
}

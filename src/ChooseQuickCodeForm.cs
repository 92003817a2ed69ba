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
		private QuickCodeListView quickCodeList = new QuickCodeListView(true);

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

			quickCodeList.Fill(addIn.QuickCodes, language, null);
			quickCodeList.DoubleClick += new EventHandler(OkClick);

			Controls.Add(quickCodeList);
			DialogButtons.Add(this, new EventHandler(OkClick));
		}

		/// <summary>
		/// The chosen QuickCode, or null when none is selected
		/// </summary>
		public QuickCode SelectedQuickCode
		{
			get { return quickCodeList.SelectedQuickCode; }
		}

		private void OkClick(object sender, EventArgs e)
		{
			if (SelectedQuickCode != null)
				DialogResult = DialogResult.OK;
		}
	}
}

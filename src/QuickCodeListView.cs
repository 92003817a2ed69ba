using System.Windows.Forms;

namespace QuickCode2008
{
	using MiroVel.QuickCode2008;

	/// <summary>
	/// The list of the QuickCodes that expand in a language, shown by pattern and description
	/// </summary>
	internal class QuickCodeListView : ListView
	{
		private bool descriptionFirst;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="descriptionFirst">Whether the Description column comes before the Pattern column</param>
		public QuickCodeListView(bool descriptionFirst)
		{
			this.descriptionFirst = descriptionFirst;
			Name = "quickCodeList";
			View = View.Details;
			FullRowSelect = true;
			MultiSelect = false;
			HideSelection = false;
			Dock = DockStyle.Fill;
			Columns.Add(descriptionFirst ? "Description" : "Pattern", 200);
			Columns.Add(descriptionFirst ? "Pattern" : "Description", descriptionFirst ? 250 : 200);
		}

		/// <summary>
		/// Lists the QuickCodes that have an expansion for language
		/// </summary>
		/// <param name="quickCodes">The QuickCodes</param>
		/// <param name="language">The language's name</param>
		/// <param name="select">The QuickCode to select, or null</param>
		public void Fill(QuickCodeList quickCodes, string language, QuickCode select)
		{
			Items.Clear();
			foreach (QuickCode q in quickCodes.Values)
			{
				if (q.ExpansionForLanguage(language) != null)
				{
					ListViewItem item = Items.Add(descriptionFirst ? q.Description : q.Pattern);
					item.SubItems.Add(descriptionFirst ? q.Pattern : q.Description);
					item.Tag = q;
					item.Selected = q == select;
				}
			}
		}

		/// <summary>
		/// The selected QuickCode, or null when none is selected
		/// </summary>
		public QuickCode SelectedQuickCode
		{
			get { return SelectedItems.Count == 0 ? null : (QuickCode)SelectedItems[0].Tag; }
		}
	}
}

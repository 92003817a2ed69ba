// Stand-in for the Visual Studio 2008 IDE, not part of QuickCode2008: see Ide.cs.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VisualStudio
{
	/// <summary>
	/// The stand-in IDE's window: the document in a text box and a Tools menu of the add-ins' commands
	/// </summary>
	public class MainForm : Form
	{
		private Ide ide;
		private TextBox textBox = new TextBox();

		public MainForm(Ide ide)
		{
			this.ide = ide;
			Text = "Visual Studio 2008 (stand-in)";
			Width = 800;
			Height = 600;

			textBox.Multiline = true;
			textBox.AcceptsReturn = true;
			textBox.AcceptsTab = true;
			textBox.WordWrap = false;
			textBox.ScrollBars = ScrollBars.Both;
			textBox.Font = new Font(FontFamily.GenericMonospace, 10);
			textBox.Dock = DockStyle.Fill;
			textBox.KeyPress += new KeyPressEventHandler(TextBoxKeyPress);

			MenuStrip menu = new MenuStrip();
			ToolStripMenuItem tools = new ToolStripMenuItem("Tools");
			foreach (NamedCommand command in ide.NamedCommands)
			{
				ToolStripMenuItem item = new ToolStripMenuItem(command.ButtonText);
				item.Tag = command.Name;
				item.Click += new EventHandler(ToolsItemClick);
				tools.DropDownItems.Add(item);
			}
			menu.Items.Add(tools);

			Controls.Add(textBox);
			Controls.Add(menu);
			MainMenuStrip = menu;
			ShowDocument();
		}

		/// <summary>
		/// Opens the document named on the command line and the add-ins beside the exe
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Ide ide = new Ide();
			ide.OpenDocument(args.Length > 0 ? args[0] : "Example.cs");
			ide.LoadAddIns(AppDomain.CurrentDomain.BaseDirectory);
			Application.Run(new MainForm(ide));
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			ReadDocument();
			ide.Shutdown();
			base.OnFormClosed(e);
		}

		private void ReadDocument()
		{
			ide.Editor.DocumentText = textBox.Text.Replace("\r\n", "\n");
			ide.Editor.Select(textBox.SelectionStart, textBox.SelectionStart + textBox.SelectionLength);
		}

		private void ShowDocument()
		{
			textBox.Text = ide.Editor.DocumentText;
			int start = Math.Min(ide.Editor.Anchor, ide.Editor.Active);
			textBox.Select(start, Math.Max(ide.Editor.Anchor, ide.Editor.Active) - start);
		}

		private void TextBoxKeyPress(object sender, KeyPressEventArgs e)
		{
			// Other control keys, such as Backspace, are left to the text box
			if (e.KeyChar >= ' ' || e.KeyChar == '\t' || e.KeyChar == '\r')
			{
				ReadDocument();
				ide.TypeKey(e.KeyChar.ToString());
				ShowDocument();
				e.Handled = true;
			}
		}

		private void ToolsItemClick(object sender, EventArgs e)
		{
			ReadDocument();
			ide.Run((string)((ToolStripMenuItem)sender).Tag);
			ShowDocument();
		}
	}
}

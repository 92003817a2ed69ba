/*
 * Runs InsertQuickCode through its chooser and argument forms, and also checks the argument form
 * on its own.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using MiroVel.QuickCode2008;
using VisualStudio;
using Xunit;

namespace QuickCode2008.Tests
{
	public class InsertTests
	{
		[Fact]
		public void InsertQuickCodeExpandsTheChosenQuickCodeWithTheGivenArguments()
		{
			// Sub has no expansion for the document's language, so the chooser lists only
			// Property.
			Ide ide = Host.Start(Host.Property + "<quickcode description='Sub' pattern='sub %%name%%'><expansion language='OTHER'>Sub</expansion></quickcode>", "class A\n{\n\n}");
			// Offset 10 is the empty third line, which the expansion replaces. The caret ends at
			// 10 plus the 30 characters of the expansion, giving 40, where %. sits.
			ide.Editor.Select(10, 10);
			List<string> listed = new List<string>();
			Choose(listed, "OK");
			Host.Answer("InsertQuickCodeForm", delegate(Form f)
			{
				Host.Set(f, "type", "int");
				Host.Set(f, "name", "count");
				Host.Press(f, "OK");
			});
			Assert.True(ide.Run("QuickCode2008.AddIn.InsertQuickCode"));
			Assert.Equal(new string[] { "Property" }, listed.ToArray());
			Assert.Equal("class A\n{\npublic int Count { get; set; }\n}", ide.Editor.DocumentText);
			Assert.Equal(40, ide.Editor.Active);

			// Cancelling either the chooser or the argument form leaves the document unchanged.
			ide.Editor.Select(0, 0);
			Choose(listed, "Cancel");
			ide.Run("QuickCode2008.AddIn.InsertQuickCode");
			Choose(listed, "OK");
			Host.Answer("InsertQuickCodeForm", delegate(Form f) { Host.Press(f, "Cancel"); });
			ide.Run("QuickCode2008.AddIn.InsertQuickCode");
			Assert.Equal("class A\n{\npublic int Count { get; set; }\n}", ide.Editor.DocumentText);
		}

		private static void Choose(List<string> listed, string button)
		{
			Host.Answer("ChooseQuickCodeForm", delegate(Form f)
			{
				ListView list = (ListView)f.Controls.Find("quickCodeList", true)[0];
				foreach (ListViewItem item in list.Items)
					listed.Add(item.Text);
				list.Items[0].Selected = true;
				Host.Press(f, button);
			});
		}

		[Fact]
		public void InsertQuickCodeFormRefusesAnEmptyRequiredArgument()
		{
			QuickCode q = new QuickCode("new %%type%% %{args}%", "New");
			q.AddExpansion("L", "new %%type%%(%%args%%)");
			InsertQuickCodeForm form = new InsertQuickCodeForm(q, "L");
			List<string> said = new List<string>();
			Host.Answer("InsertQuickCodeForm", delegate(Form f)
			{
				// With the required type empty, OK is refused with a message and the form stays
				// open. Once type is set, the empty optional args gives 'new List()'.
				Host.AnswerMessage(said, "OK");
				Host.Press(f, "OK");
				Host.Set(f, "type", "List");
				Host.Press(f, "OK");
			});
			Assert.Equal(DialogResult.OK, form.ShowDialog());
			Assert.Equal(new string[] { "Please enter a value for 'type'." }, said.ToArray());
			Assert.Equal("new List()", form.Expansion);
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using MiroVel.QuickCode2008;
using VisualStudio;
using Xunit;

namespace QuickCode2008.Tests
{
	public class EditorTests
	{
		[Fact]
		public void TheToolWindowAddsEditsCopiesAndDeletesQuickCodes()
		{
			Ide ide = Host.Start(Host.Property, "");
			Assert.True(ide.Run("QuickCode2008.AddIn.QuickCodeEditor"));
			QuickCodeToolWindowControl control = Host.AddIn(ide).ToolWindowControl;
			Assert.True(control.Visible);
			control.SetLanguage(ide.Editor.Language);
			ListView list = (ListView)control.Controls.Find("quickCodeList", true)[0];
			Assert.Equal("prop %%type%% %%name%%", list.Items[0].Text);

			// Set up before New, because the timer fires while the EditorForm is shown and Press
			// returns only once that form has closed.
			Host.Answer("EditorForm", delegate(Form f)
			{
				Host.Set(f, "descriptionText", "Field");
				Host.Set(f, "patternText", "fld %%name%%");
				Host.Set(f, "expansionText", "private int %%name%%;");
				Host.Press(f, "OK");
			});
			Host.Press(control, "New");
			Assert.Contains("description=\"Field\"", File.ReadAllText(AddIn.QuickCodesFileName));

			// This row is the Field quick code: the keys checked below show it renamed to Field2
			// while Property is unchanged.
			list.Items[0].Selected = true;
			Host.Answer("EditorForm", delegate(Form f)
			{
				Host.Set(f, "descriptionText", "Field2");
				Host.Press(f, "OK");
			});
			Host.Press(control, "Edit");
			// Each Copy duplicates the still-selected Field2, first as 'Copy of Field2', then as
			// 'Copy (2) of Field2'. The keys come out sorted, and '(' sorts before 'o', so the
			// second copy comes first.
			Host.Press(control, "Copy");
			Host.Press(control, "Copy");
			Assert.Equal(new string[] { "Copy (2) of Field2", "Copy of Field2", "Field2", "Property" }, Keys(Host.AddIn(ide)));

			List<string> said = new List<string>();
			Host.AnswerMessage(said, "Yes");
			Host.Press(control, "Delete");
			Assert.Equal(3, list.Items.Count);
			ide.Shutdown();

			// A new Ide and add-in read the same QuickCodes file, so these asserts check what was
			// saved rather than what the first add-in holds: the deleted 'Copy (2) of Field2' is
			// gone.
			Ide again = new Ide();
			again.OpenDocument(Path.Combine(Path.GetTempPath(), "Example.cs"));
			again.LoadAddIns(AppDomain.CurrentDomain.BaseDirectory);
			Assert.Equal(new string[] { "Copy of Field2", "Field2", "Property" }, Keys(Host.AddIn(again)));
			Assert.Equal("private int %%name%%;", Host.AddIn(again).QuickCodes["Field2"].ExpansionForLanguage(ide.Editor.Language));
		}

		private static string[] Keys(AddIn addIn)
		{
			return new List<string>(addIn.QuickCodes.Keys).ToArray();
		}

		[Fact]
		public void CreateQuickCodeMakesOneOfTheSelectedLines()
		{
			Ide ide = Host.Start(null, "class A\n{\n\t\tint x;\n\t\t  int y;\n}\n");
			// The selection spans offsets 14, inside 'int' on the x line, to 22, within the y
			// line's indentation. Both whole lines are taken, without the two tabs they share but
			// with y's extra two spaces.
			ide.Editor.Select(22, 14);
			string expansion = null;
			Host.Answer("EditorForm", delegate(Form f)
			{
				expansion = f.Controls.Find("expansionText", true)[0].Text;
				Host.Set(f, "patternText", "xy");
				Host.Set(f, "descriptionText", "XY");
				Host.Press(f, "OK");
			});
			Assert.True(ide.Run("QuickCode2008.AddIn.CreateQuickCode"));
			Assert.Equal("int x;\n  int y;", expansion.Replace("\r\n", "\n"));
			Assert.Contains("description=\"XY\"", File.ReadAllText(AddIn.QuickCodesFileName));
			Host.Type(ide, "xy\t");
			Assert.EndsWith("}\nint x;\n  int y;", ide.Editor.DocumentText);

			List<string> said = new List<string>();
			Host.AnswerMessage(said, "OK");
			// The added newline leaves the caret, which Type with an empty string puts at the end,
			// on an empty line with nothing selected, so there is no text to take.
			ide.Editor.DocumentText += "\n";
			Host.Type(ide, "");
			ide.Run("QuickCode2008.AddIn.CreateQuickCode");
			Assert.StartsWith("No text selected!", said[0]);

			// A QuickCodes file that can't be written: the error is shown
			string folder = Path.GetDirectoryName(AddIn.QuickCodesFileName);
			// A plain file where the QuickCodes folder was makes saving fail, and the error
			// appears in an ExceptionForm captioned 'Error in Exec'.
			Directory.Delete(folder, true);
			File.WriteAllText(folder, "");
			ide.Editor.Select(0, 0);
			string caption = null;
			Host.Answer("EditorForm", delegate(Form f)
			{
				Host.Set(f, "patternText", "cls");
				Host.Set(f, "descriptionText", "Class");
				Host.Press(f, "OK");
			});
			Host.Answer("ExceptionForm", delegate(Form f)
			{
				caption = f.Text;
				Host.Press(f, "OK");
			});
			ide.Run("QuickCode2008.AddIn.CreateQuickCode");
			Assert.Equal("Error in Exec", caption);
		}

		[Fact]
		public void EditorFormRefusesAnEmptyOrTakenDescriptionAndABadPattern()
		{
			AddIn addIn = new AddIn();
			addIn.QuickCodes.Add(new QuickCode("taken", "Taken"));
			QuickCode q = new QuickCode("<Pattern>", "<Description>");
			List<string> said = new List<string>();
			Host.Answer("EditorForm", delegate(Form f)
			{
				// Each entry fails one check: a blank description, a taken description, or two
				// optional arguments. Each refusal is a message box answered OK, and the form
				// stays open for the next entry.
				foreach (string[] entry in new string[][] { new string[] { " ", "a" }, new string[] { "Taken", "a" }, new string[] { "New", "a %{x}% %{y}%" } })
				{
					Host.Set(f, "descriptionText", entry[0]);
					Host.Set(f, "patternText", entry[1]);
					Host.AnswerMessage(said, "OK");
					Host.Press(f, "OK");
				}
				Host.Press(f, "Cancel");
			});
			Assert.Equal(DialogResult.Cancel, new EditorForm(addIn, q).ShowDialog());
			Assert.Equal("Please enter a description.", said[0]);
			Assert.Contains("'Taken'", said[1]);
			Assert.StartsWith("A pattern cannot contain more than one optional argument.", said[2]);
			Assert.Equal("<Description>", q.Description);
			Assert.Equal("<Pattern>", q.Pattern);
		}

		[Fact]
		public void TheQuickCodesFileIsWrittenAndReadBack()
		{
			AddIn addIn = new AddIn();
			QuickCode q = new QuickCode("prop %%type%% %%name%%", "Property");
			q.Priority = 7;
			q.AddExpansion("CSharp", "a <b> & c");
			addIn.QuickCodes.Add(q);
			StringWriter text = new StringWriter();
			using (XmlWriter writer = XmlWriter.Create(text))
				addIn.SaveQuickCodesToXml(writer);
			QuickCode read = addIn.ReadQuickCodesFromXml(Document(text.ToString()))[0];
			Assert.Equal(new object[] { "Property", "prop %%type%% %%name%%", 7, "a <b> & c" },
				new object[] { read.Description, read.Pattern, read.Priority, read.ExpansionForLanguage("CSharp") });

			// A version 1.0 file: its language names C# and VB are read as CSharp and Basic.
			QuickCode[] old = addIn.ReadQuickCodesFromXml(Document("<quickcodes version='1.0'>"
				+ "<quickcode description='P' pattern='p'><expansion language='C#'>c</expansion><expansion language='VB'>v</expansion></quickcode>"
				+ "<quickcode pattern='a %%x%% %%X%%'><expansion language='C#'>x</expansion></quickcode>"
				+ "<quickcode><expansion language='C#'>d</expansion></quickcode></quickcodes>"));
			Assert.Equal(new string[] { "c", "v" }, new string[] { old[0].ExpansionForLanguage("CSharp"), old[0].ExpansionForLanguage("Basic") });
			// The second pattern names x twice in different case, so it reads as null, and the
			// entry after it is still read.
			Assert.Null(old[1]);
			// The third entry has nothing set, so it gets defaults numbered by its position, 3,
			// and priority 50.
			Assert.Equal(new object[] { "QuickCode #3", "Pattern #3", 50 }, new object[] { old[2].Description, old[2].Pattern, old[2].Priority });
		}

		private static XmlDocument Document(string xml)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(xml);
			return document;
		}

		[Fact]
		public void MakeUniqueDescriptionCountsTheCopies()
		{
			QuickCodeList list = new QuickCodeList();
			// 'X' is free, so it comes back as is. Once taken, it gives 'Copy of X', and with that
			// taken too it gives 'Copy (2) of X'. 'Copy (2) of X' counts on to 3 instead of adding
			// another prefix.
			Assert.Equal("X", list.MakeUniqueDescription("X"));
			list.Add(new QuickCode("x", "X"));
			list.Add(new QuickCode("x", list.MakeUniqueDescription("X")));
			list.Add(new QuickCode("x", list.MakeUniqueDescription("Copy of X")));
			Assert.Equal("Copy (3) of X", list.MakeUniqueDescription("Copy (2) of X"));
			Assert.Equal(new string[] { "Copy (2) of X", "Copy of X", "X" }, new List<string>(list.Keys).ToArray());
		}
	}
}

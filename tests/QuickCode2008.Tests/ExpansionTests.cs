using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MiroVel.QuickCode2008;
using VisualStudio;
using Xunit;

namespace QuickCode2008.Tests
{
	public class ExpansionTests
	{
		/// <summary>
		/// #USER# and #DATE# become the user name and today's short date. %. marks where the caret
		/// ends, and #LINE# becomes the typed line, here 'stamp'.
		/// </summary>
		private const string Stamp = "<quickcode description='Stamp' pattern='stamp'><expansion language='LANG'>// #USER# #DATE#%. #LINE#</expansion></quickcode>";

		[Fact]
		public void TabExpandsAMatchingLineAndIsTypedOnOthers()
		{
			Ide ide = Host.Start(Host.Property + Stamp, "");
			// The leading spaces go with the matched line, and :u capitalises the name, so count
			// becomes Count.
			Host.Type(ide, "  prop int count\t");
			Assert.Equal("public int Count { get; set; }", ide.Editor.DocumentText);

			Host.Type(ide, "\nstamp\t");
			string stamped = "public int Count { get; set; }\n// " + Environment.UserName + " " + DateTime.Today.ToShortDateString();
			Assert.Equal(stamped + " stamp", ide.Editor.DocumentText);
			Assert.Equal(stamped.Length, ide.Editor.Active);

			// 'prop int' lacks the name argument, so Tab is typed as a character, and so are the
			// newline and the Tab after it.
			Host.Type(ide, "\nprop int\t\n\t");
			Assert.Equal(stamped + " stamp\nprop int\t\n\t", ide.Editor.DocumentText);
		}

		[Fact]
		public void ReplaceQuickCodeExpandsTheCaretsLine()
		{
			Ide ide = Host.Start(Host.Property, "prop string name\n");
			// The caret sits inside the line, yet the whole line is expanded and its newline kept.
			ide.Editor.Select(4, 4);
			Assert.True(ide.Run("QuickCode2008.AddIn.ReplaceQuickCode"));
			Assert.Equal("public string Name { get; set; }\n", ide.Editor.DocumentText);
		}

		[Fact]
		public void MostArgumentsWinAndATieIsAsked()
		{
			Ide ide = Host.Start("<quickcode description='Any' pattern='new %{rest}%'><expansion language='LANG'>any</expansion></quickcode>"
				+ "<quickcode description='Field' pattern='new %%type%% %%name%%'><expansion language='LANG'>field %%name%%</expansion></quickcode>"
				+ "<quickcode description='Init' pattern='new %%type%% %%name%% = %%value%%'><expansion language='LANG'>init %%value%%</expansion></quickcode>"
				+ "<quickcode description='Local' pattern='new %%type%% %%name%%'><expansion language='LANG'>local %%name%%</expansion></quickcode>", "");
			// Init, with three arguments, wins over Any, which has one.
			Host.Type(ide, "new int x = 1\t");
			Assert.Equal("init 1", ide.Editor.DocumentText);

			List<string> choices = new List<string>();
			Host.Answer("MiniQuickCodeForm", delegate(Form f)
			{
				ListBox list = (ListBox)f.Controls.Find("choiceList", true)[0];
				foreach (string choice in list.Items)
					choices.Add(choice);
				list.SelectedIndex = 1;
				choices.Add(f.Controls.Find("expansionText", true)[0].Text);
				Host.Press(f, "OK");
			});
			// Field and Local tie at two arguments, so a MiniQuickCodeForm lists only those two
			// and previews the chosen one's expansion.
			Host.Type(ide, "\nnew int y\t");
			Assert.Equal(new string[] { "Field", "Local", "local y" }, choices.ToArray());
			Assert.Equal("init 1\nlocal y", ide.Editor.DocumentText);

			Host.Answer("MiniQuickCodeForm", delegate(Form f) { Host.Press(f, "Cancel"); });
			// Cancel leaves the line as typed, without the Tab.
			Host.Type(ide, "\nnew int z\t");
			Assert.Equal("init 1\nlocal y\nnew int z", ide.Editor.DocumentText);
		}

		[Fact]
		public void PatternsRefuseDuplicateNamesAndMisplacedOptionalArguments()
		{
			// Each pattern is refused: a name repeated in another case, two optional arguments, or
			// an optional argument before a required one.
			foreach (string pattern in new string[] { "a %%x%% %%X%%", "a %{x}% %{y}%", "a %{x}% %%y%%" })
				Assert.Throws<ApplicationException>(delegate { new QuickCode(pattern, "d"); });
		}

		[Fact]
		public void ArgumentsAreMatchedAndReplaced()
		{
			QuickCode underscore = new QuickCode("for_each %%my_var%%", "d");
			underscore.AddExpansion("L", "%%my_var%%");
			Assert.Equal("item", underscore.TryMatch("for_each item").Expand("L"));

			QuickCode optional = new QuickCode("new %%type%% %{args}%", "d");
			optional.AddExpansion("L", "new %%type%%(%%args%%)");
			Assert.Equal("new List()", optional.TryMatch("new List").Expand("L"));
			Assert.Equal("new List(1, 2)", optional.TryMatch("new List 1, 2").Expand("L"));

			QuickCode cases = new QuickCode("p %%n%%", "d");
			cases.AddExpansion("L", "%%n:u%% %%n:U%% %%n:l%% %%N:L%% %%n%%");
			// Argument names match regardless of case; :u and :l change only the first letter,
			// while :U and :L change the whole value.
			Assert.Equal("COunt COUNT cOunt count COunt", cases.TryMatch("p COunt").Expand("L"));

			Assert.Equal("aa-aa", QuickCodeMatch.ReplaceIgnoreCase("a-A", "a", "aa"));
		}
	}
}

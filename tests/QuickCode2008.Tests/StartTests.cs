/*
 * Starts the IDE with the Property quick code and checks what the add-in offers once it is loaded.
 */
using System;
using System.Collections.Generic;
using VisualStudio;
using Xunit;

namespace QuickCode2008.Tests
{
	public class StartTests
	{
		[Fact]
		public void TheIdeLoadsTheAddInWithItsCommandsLanguagesAndQuickCodes()
		{
			Ide ide = Host.Start(Host.Property, "");

			List<string> names = new List<string>();
			foreach (NamedCommand command in ide.NamedCommands)
			{
				names.Add(command.Name);
				// Every command is reported as enabled and supported, and they are listed in this
				// order.
				Assert.Equal(EnvDTE.vsCommandStatus.vsCommandStatusEnabled | EnvDTE.vsCommandStatus.vsCommandStatusSupported, ide.QueryStatus(command.Name));
			}
			Assert.Equal(new string[] { "QuickCode2008.AddIn.QuickCodeEditor", "QuickCode2008.AddIn.InsertQuickCode",
				"QuickCode2008.AddIn.CreateQuickCode", "QuickCode2008.AddIn.ReplaceQuickCode" }, names.ToArray());

			List<string> languages = new List<string>(Host.AddIn(ide).LanguageNames);
			// There are four languages, including the document's, and none is named Disassembly in
			// any letter case.
			Assert.Equal(4, languages.Count);
			Assert.Contains(ide.Editor.Language, languages);
			Assert.DoesNotContain(languages, delegate(string l) { return l.Equals("Disassembly", StringComparison.OrdinalIgnoreCase); });

			// Property was read from the QuickCodes file that Host.Start wrote.
			Assert.True(Host.AddIn(ide).QuickCodes.ContainsKey("Property"));
		}
	}
}

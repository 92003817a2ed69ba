using System;
using System.Collections.Generic;
using System.Xml;
using System.Resources;
using System.Text.RegularExpressions;

namespace MiroVel.QuickCode2008
{
	public class QuickCodeLanguage
	{
		protected string name;

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public QuickCodeLanguage(string name) { this.name = name; }

		public string DisplayName
		{
			// A name ending in "Sharp" is shown with "#", so "CSharp" is shown as "C#".
			get { return Name.EndsWith("Sharp")? Name.Substring(0, Name.Length - "Sharp".Length) + "#": Name; }
		}
	}

	public class QuickCodeParameter
	{
		public const string ARGUMENTPATTERN = @"[_A-Za-z]+[_0-9A-Za-z]*";

		private string name;
		private bool isOptional;
		private string text;

		public QuickCodeParameter(string name, string text, bool isOptional)
		{
			this.name = name;
			this.text = text;
			this.isOptional = isOptional;
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		public bool IsOptional
		{
			get { return isOptional; }
			set { isOptional = value; }
		}
	}

	/// <summary>
	/// A QuickCode, defined by a pattern and a set of expansions
	/// </summary>
	public class QuickCode
	{
		protected string description;			// The QuickCode's description
		protected string pattern;				// The 'trigger' to expand this QuickCode
		protected QuickCodeParameter[] arguments;	// A parse of the pattern. Pattern elements that need to be substituted are put into QuickCodeParameter objects
		protected int priority;
		protected Regex regularExpression = null;	// The regular expression object used to match input to the pattern

		protected Dictionary<string, string> expansions = new Dictionary<string, string>();	// Expansions: for every supported language, there's a possible expansion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="pattern">The pattern</param>
		/// <param name="description">The description</param>
		public QuickCode(string pattern, string description)
		{
			this.description = description;
			this.pattern = pattern;

			this.regularExpression = CompilePattern(pattern);
		}

		//
		// Properties
		//

		public string Pattern
		{
			get { return pattern; }
			set
			{
				if (pattern != value)
				{
					pattern = value;
					this.regularExpression = CompilePattern(pattern);
				}
			}
		}

		public string Description { get { return description; } set { description = value; } }
		public int Priority { get { return priority; } set { priority = value; } }

		public void AddExpansion(string languagename, string expansion)
		{
			expansions.Add(languagename, expansion);
		}

		public void RemoveExpansion(string languagename)
		{
			expansions.Remove(languagename);
		}

		public void ReplaceExpansion(string languagename, string expansion)
		{
			expansions[languagename] = expansion;
		}

		public string ExpansionForLanguage(string languagename)
		{
			if (expansions.ContainsKey(languagename))
				return expansions[languagename];
			else
				return null;
		}

		public QuickCodeParameter[] Arguments { get { return arguments; } }
		public IEnumerable<string> ExpandedLanguageNames { get { return expansions.Keys; } }

		//
		// Methods
		//

		/// <summary>
		/// Try to match a line to this QuickCode
		/// </summary>
		/// <param name="line">The line (of input) to match against this QuickCode</param>
		/// <returns>A QuickCodeMatch if a match is found, otherwise null</returns>
		public QuickCodeMatch TryMatch(string line)
		{
			Match match = regularExpression.Match(line);
			if (match.Success)
				return new QuickCodeMatch(this, match);
			else
				return null;
		}

		/// <summary>
		/// Parses %%name%% (required) and %{name}% (optional) tokens, rejects duplicate names
		/// case-insensitively, and allows at most one optional argument, which must come last.
		/// Example: "prop %%type%% %%name%%" compiles to
		/// ^prop\s+(?&lt;type&gt;[^\s]+)\s+(?&lt;name&gt;[^\s]+)$ with IgnoreCase.
		/// </summary>
		protected Regex CompilePattern(string pattern)
		{
			// Parse arguments
			Regex argumentParser = new Regex(@"(%%(?<arg>" + QuickCodeParameter.ARGUMENTPATTERN + @")%%)|(%{(?<optarg>" + QuickCodeParameter.ARGUMENTPATTERN + @")}%)",
				RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline);

			MatchCollection matches = argumentParser.Matches(pattern);
			// The array is rebuilt on every compile, so Arguments always reflects the current
			// Pattern, in the order the tokens appear.
			arguments = new QuickCodeParameter[matches.Count];

			int pos = 0;
			foreach (Match match in matches)
			{
				if (match.Groups["arg"].Success)
					arguments[pos] = new QuickCodeParameter(match.Groups["arg"].Value, match.Captures[0].Value, false);
				else if (match.Groups["optarg"].Success)
					arguments[pos] = new QuickCodeParameter(match.Groups["optarg"].Value, match.Captures[0].Value, true);

				pos++;
			}

			// Check for duplicates (case insensitive)
			List<string> found = new List<string>();
			List<string> duplicates = new List<string>();
			foreach (QuickCodeParameter parameter in arguments)
			{
				string name = parameter.Name.ToLowerInvariant();
				if (found.Contains(name))
				{
					if (!duplicates.Contains(name))
						duplicates.Add(name);
				}
				else
					found.Add(name);
			}

			// If there are any duplicates, throw an exception
			string message;
			if (duplicates.Count > 0)
			{
				message = "Duplicate argument name(s) found: ";
				for (int i = 0; i < duplicates.Count; i++)
				{
					if (i == 0)
						message += duplicates[i];
					else
						message += ", " + duplicates[i];
				}
				message += "." + Environment.NewLine + "Pattern: " + pattern;
				throw new ApplicationException(message);
			}

			// Check for multiple optional arguments
			int optargs = 0;
			// Only the last argument's flag survives the loop, so this
			// tells whether the optional argument is the final one.
			bool lastOneIsOptional = false;
			foreach (QuickCodeParameter parameter in arguments)
			{
				if (parameter.IsOptional)
					optargs++;
				lastOneIsOptional = parameter.IsOptional;
			}
			if (optargs > 1)
				throw new ApplicationException(
					"A pattern cannot contain more than one optional argument." + Environment.NewLine +
					"Pattern: '" + pattern + "'");
			else if (optargs == 1 && lastOneIsOptional == false)
				throw new ApplicationException(
					"The optional argument must be the last argument in the pattern." + Environment.NewLine +
					"Pattern: '" + pattern + "'");

			// Build the regular expression
			string r = pattern;
			// Tabs and runs of spaces collapse to one space, so each
			// gap in the pattern becomes a single " " that the
			// argument substitution below can turn into \s+.
			r = r.Replace('\t', ' ');
			while (r.IndexOf("  ") >= 0)
				r = r.Replace("  ", " ");

			// Escape all special characters
			// Percent signs and braces are not in this list, so
			// the %%name%% and %{name}% tokens are still found
			// by the Replace calls below. Braces are escaped
			// only after substitution.
			string sourceExtra = @"\~`!@#$^&*()-+=[]|'"":;<>,./?";
			foreach (char c in sourceExtra)
				r = r.Replace(c.ToString(), @"\" + c.ToString());

			// Substitute for quickcode arguments: "%%name%%" becomes "(?<name>[^\s]+)"
			for (int i = 0; i < arguments.Length; i++)
			{
				string replacement;
				if (arguments[i].IsOptional)
					// This is the optional argument, and is matched using two regular expression clauses: first, with preceding whitespace...
					replacement = @"(\s+(?<" + arguments[i].Name + ">.+))?";
				else
					// ... then, without (in case of no optional-argument specified)
					replacement = @"\s+(?<" + arguments[i].Name + ">[^\\s]+)";

				// The form with a leading space goes first, so the
				// space is absorbed into the group. For an optional
				// argument, this lets the whole "\s+value" part be
				// absent.
				r = r.Replace(" " + arguments[i].Text, replacement);

				if (arguments[i].IsOptional)
					replacement = @"(?<" + arguments[i].Name + ">.+)?";
				else
					replacement = @"(?<" + arguments[i].Name + ">[^\\s]+)";
				// This second pass catches a token with no space
				// before it, such as one at the very start of the
				// pattern.
				r = r.Replace(arguments[i].Text, replacement);
			}

			// Optional-argument tokens contain braces. Escaping
			// braces before the substitution would stop those
			// tokens from matching their Text.
			r = r.Replace("{", @"\{");
			r = r.Replace("}", @"\}");

			// Return it!
			return new Regex("^" + r + "$", RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Using the matched arguments, expand this QuickCode for a given language
		/// </summary>
		/// <param name="languagename">The language to expand to</param>
		/// <param name="argumentValues">The values of the arguments, in pattern order</param>
		/// <returns>The QuickCode's expansion for the language, with all arguments replaced by their actual value, or null if the language is not supported by this QuickCode</returns>
		public string Expand(string languagename, string[] argumentValues)
		{
			string expansion = ExpansionForLanguage(languagename);
			if (expansion == null)
				return null;

			// argumentValues is indexed in pattern order and must hold at least Arguments.Length
			// entries.
			for (int i = 0; i < Arguments.Length; i++)
				expansion = QuickCodeMatch.ReplaceArgument(expansion, Arguments[i].Name, argumentValues[i]);

			return expansion;
		}
	}

	public class QuickCodeMatch
	{
		protected QuickCode quickCode;
		protected Match match;

		public QuickCodeMatch(QuickCode quickCode, Match match)
		{
			this.quickCode = quickCode;
			this.match = match;
		}

		public QuickCode QuickCode { get { return quickCode; } }

		/// <summary>
		/// Replaces every case-insensitive occurrence of argument. The scan resumes after the
		/// inserted text, so a replacement that contains the search string is not replaced again.
		/// </summary>
		public static string ReplaceIgnoreCase(string expansion, string argument, string replacement)
		{
			int index = 0;
			while (true)
			{
				index = expansion.IndexOf(argument,
					index, StringComparison.InvariantCultureIgnoreCase);
				if (index < 0)
					break;

				expansion = expansion.Substring(0, index) + replacement + expansion.Substring(index + argument.Length);
				index += replacement.Length;
			}
			return expansion;
		}

		public static string FirstUpper(string s)
		{
			if (s.Length < 2)
				return s.ToUpper();
			else
				return s.Substring(0, 1).ToUpper() + s.Substring(1);
		}

		public static string FirstLower(string s)
		{
			if (s.Length < 2)
				return s.ToLower();
			else
				return s.Substring(0, 1).ToLower() + s.Substring(1);
		}

		/// <summary>
		/// Case specs act on the replacement text: :l and :u change only the first character, and
		/// :L and :U change all of it. Example: value "count" with %%name:u%% gives "Count", and
		/// with %%name:U%% gives "COUNT".
		/// </summary>
		public static string ReplaceArgument(string expansion, string argument, string replacement)
		{
			// Do a quick replacement (insensitive to case)
			expansion = ReplaceIgnoreCase(expansion, "%%" + argument + "%%", replacement);

			// Check if there's any case spec
			expansion = ReplaceIgnoreCase(expansion, "%%" + argument + ":", "%%" + argument.ToLower() + ":");
			// Now replace *any* casing
			Regex re = new Regex("%%(?<name>" + argument.ToLower() + ")(?<casespec>[:][UuLl]){0,1}%%");
			MatchCollection matches = re.Matches(expansion);
			foreach (Match m in matches)
			{
				string repl = replacement;
				switch (m.Groups["casespec"].Value)
				{
					case ":l":
						repl = FirstLower(repl);
						break;

					case ":u":
						repl = FirstUpper(repl);
						break;

					case ":L":
						repl = repl.ToLower();
						break;

					case ":U":
						repl = repl.ToUpper();
						break;
				}
				// Each matched token text is replaced everywhere it occurs. A later match of the
				// same text then finds nothing left to replace.
				expansion = expansion.Replace(m.Captures[0].Value, repl);
			}

			return expansion;
		}

		/// <summary>
		/// Using the matched arguments, expand this QuickCode for a given language
		/// </summary>
		/// <param name="languagename">The language to expand to</param>
		/// <returns>The QuickCode's expansion for the language, with all arguments replaced by their actual value, or null if the language is not supported by this QuickCode</returns>
		public string Expand(string languagename)
		{
			string expansion = quickCode.ExpansionForLanguage(languagename);
			if (expansion == null)
				return null;

			for (int i = 0; i < quickCode.Arguments.Length; i++)
				expansion = ReplaceArgument(expansion, quickCode.Arguments[i].Name, match.Groups[quickCode.Arguments[i].Name].Value);

			return expansion;
		}
	}

	/// <summary>
	/// Keyed by Description, so two QuickCodes cannot share a description. Add throws on a
	/// duplicate, and MakeUniqueDescription exists to avoid that.
	/// </summary>
	public class QuickCodeList : SortedList<string, QuickCode>
	{
		public QuickCode Add(QuickCode quickCode)
		{
			Add(quickCode.Description, quickCode);
			return quickCode;
		}

		/// <summary>
		/// Returns an array of QuickCodeMatch objects that match a given input and language pair
		/// </summary>
		/// <param name="line">The input line</param>
		/// <param name="language">The input line's language</param>
		/// <returns>An array of QuickCodeMatch objects; the array may be empty if no matches were found</returns>
		public QuickCodeMatch[] Matches(string line, string language)
		{
			List<QuickCodeMatch> result = new List<QuickCodeMatch>();

			// Input is trimmed because the compiled regex is anchored with ^ and $ and does not
			// allow surrounding whitespace.
			line = line.Trim();
			foreach (QuickCode quickCode in Values)
			{
				if (quickCode.ExpansionForLanguage(language) != null)   // No use trying to match the input with a quickcode that doesn't handle this language
				{
					QuickCodeMatch quickCodeMatch = quickCode.TryMatch(line);
					if (quickCodeMatch != null)
						result.Add(quickCodeMatch);
				}
			}

			return result.ToArray();
		}

		public bool ContainsDescription(string description, QuickCode skipThisQuickCode)
		{
			foreach (QuickCode q in Values)
			{
				if (q != skipThisQuickCode && q.Description.Equals(description))
					return true;
			}
			return false;
		}

		public string MakeUniqueDescription(string description)
		{
			// Remove annoying prefixes

			string name = description;
			// "Copy of " is 8 characters long.
			if (name.StartsWith("Copy of "))
				name = name.Substring(8);
			else if (name.StartsWith("Copy ("))
			{
				int end = name.IndexOf(") of ");
				// "Copy (" is 6 characters long, so ") of " begins at index 7 for a one-digit
				// count and at 9 for three digits.
				if (end >= 7 && end <= 9)	// Usually 7: "Copy (X)...". Goes to 9 for 1000-+ Copies!
					name = name.Substring(end + 5);
			}

			// Create a unique name

			int count = 0;
			// The first pass (count 0) keeps the description unchanged. Next comes "Copy of name",
			// then "Copy (2) of name", "Copy (3) of name", and so on, until no other entry uses
			// the text.
			while (ContainsDescription(description, null))
			{
				if (count == 1)
					description = "Copy of " + name;
				else if (count > 1)
					description = "Copy (" + count.ToString() + ") of " + name;
				count++;
			}
			return description;
		}
	}
}

namespace QuickCode2008
{
	using MiroVel.QuickCode2008;

	public partial class AddIn : Extensibility.IDTExtensibility2, EnvDTE.IDTCommandTarget
	{
		private EnvDTE80.DTE2 _applicationObject;
		private EnvDTE.AddIn _addInInstance;
		private EnvDTE.Window toolWindow;
		private QuickCodeToolWindowControl toolWindowControl;
		private EnvDTE80.TextDocumentKeyPressEvents keyPressEvents;

		public QuickCodeLanguage LanguageByName(string name)
		{
			if (languages.ContainsKey(name))
				return languages[name];
			else
				return null;
		}

		public QuickCodeList QuickCodes = new QuickCodeList();
		protected Dictionary<string, QuickCodeLanguage> languages = new Dictionary<string, QuickCodeLanguage>();

		/// <summary>
		/// Constructor
		/// </summary>
		public AddIn()
		{
		}

		private void LoadQuickCodes(string filename)
		{
			XmlDocument doc = new XmlDocument();
			// No resolver is set, so external entities and DTDs in the file are not fetched.
			doc.XmlResolver = null;
			doc.Load(filename);

			QuickCode[] q = ReadQuickCodesFromXml(doc);
			// Entries the reader could not build come back as null and are skipped here.
			foreach (QuickCode quickCode in q)
				if (quickCode != null)
					QuickCodes.Add(quickCode);
		}

		/// <summary>
		/// Handler for an Exception: show the exception in a form
		/// </summary>
		/// <param name="ex">The exception</param>
		/// <param name="caption">The form's title</param>
		public void HandleException(Exception ex, string caption)
		{
			using (ExceptionForm f = new ExceptionForm())
			{
				f.Text = caption;
				f.Exception = ex;
				f.ShowDialog();
			}
		}

		/// <summary>
		/// Implements IDTExtensibility2::OnDisconnection
		/// </summary>
		/// <param name="disconnectMode">The disconnect mode</param>
		/// <param name="custom">Custom data</param>
		public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref Array custom)
		{
		}

		/// <summary>
		/// Implements IDTExtensibility2::OnAddInsUpdate
		/// </summary>
		/// <param name="custom">Custom data</param>
		public void OnAddInsUpdate(ref Array custom)
		{
		}

		/// <summary>
		/// Implements IDTExtensibility2::OnStartupComplete
		/// </summary>
		/// <param name="custom">Custom data</param>
		public void OnStartupComplete(ref Array custom)
		{
		}

		/// <summary>
		/// Implements IDTExtensibility2::OnBeginShutdown
		/// </summary>
		/// <param name="custom">Custom data</param>
		public void OnBeginShutdown(ref Array custom)
		{
		}

		/// <summary>
		/// Implements IDTCommandTarget::QueryStatus to maintain the state of this command
		/// </summary>
		/// <param name="commandName">The name of the command to determine state for</param>
		/// <param name="neededText">Indicates what StatusOption is needed</param>
		/// <param name="status">The state of the command</param>
		/// <param name="commandText">Text requested by neededText</param>
		public void QueryStatus(string commandName, EnvDTE.vsCommandStatusTextWanted neededText, ref EnvDTE.vsCommandStatus status, ref object commandText)
		{
			try
			{
				// Status is only reported when no text is requested. Otherwise the host's default
				// applies.
				if (neededText == EnvDTE.vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
				{
					switch (commandName)
					{
						case "QuickCode2008.AddIn.QuickCodeEditor":
						case "QuickCode2008.AddIn.InsertQuickCode":
						case "QuickCode2008.AddIn.CreateQuickCode":
						case "QuickCode2008.AddIn.ReplaceQuickCode":
							status = EnvDTE.vsCommandStatus.vsCommandStatusEnabled | EnvDTE.vsCommandStatus.vsCommandStatusSupported;
							return;
					}
				}
			}
			catch (Exception e)
			{
				HandleException(e, "Error in QueryStatus");
			}
		}

		/// <summary>
		/// Implements IDTCommandTarget::Exec to execute the given command
		/// </summary>
		/// <param name="commandName">The name of the command to execute</param>
		/// <param name="executeOption">Describes how the command should be run</param>
		/// <param name="varIn">Parameters passed from the caller to the command handler</param>
		/// <param name="varOut">Parameters passed from the command handler to the caller</param>
		/// <param name="handled">Informs the caller if the command was handled or not</param>
		public void Exec(string commandName,
			EnvDTE.vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
		{
			try
			{
				handled = false;
				if (executeOption == EnvDTE.vsCommandExecOption.vsCommandExecOptionDoDefault)
				{
					switch (commandName)
					{
						case "QuickCode2008.AddIn.QuickCodeEditor":
							toolWindow.Activate();
							handled = true;
							return;

						case "QuickCode2008.AddIn.InsertQuickCode":
							// The command counts as handled even when expired, so the host does
							// not fall back to another handler.
							if (!IsExpired())
								ChooseAndInsertQuickCode();
							handled = true;
							return;

						case "QuickCode2008.AddIn.CreateQuickCode":
							if (!IsExpired())
								CreateQuickCodeFromSelection();
							handled = true;
							return;

						case "QuickCode2008.AddIn.ReplaceQuickCode":
							if (!IsExpired())
								ReplaceQuickCode();
							handled = true;
							return;
					}
				}
			}
			catch (Exception e)
			{
				HandleException(e, "Error in Exec");
			}
		}

		public static readonly DateTime ExpiryDate = new DateTime(2999, 01, 01);

		public bool IsExpired()
		{
			if (DateTime.Today >= ExpiryDate)
			{
				System.Windows.Forms.MessageBox.Show(
					"This copy of QuickCode.NET 2008 expired on " + ExpiryDate.ToShortDateString() + "." + Environment.NewLine +
					Environment.NewLine +
					"See http://www.tools.example/Tools/QuickCode.aspx for more information.",
					"QuickCode.NET 2008 has expired",
					System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Warning);
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Determine the current selection's language, load *all* QuickCodes for that
		/// languages and produce a list for the user to choose from.
		/// After a choice is made, expand the QuickCode at that position in the TextDocument
		/// </summary>
		private void ChooseAndInsertQuickCode()
		{
			// We can only expand text documents
			if (_applicationObject.ActiveWindow.Type == EnvDTE.vsWindowType.vsWindowTypeDocument
				&& _applicationObject.ActiveDocument.Kind == EnvDTE.Constants.vsDocumentKindText
				&& !_applicationObject.ActiveDocument.ReadOnly
				&& _applicationObject.ActiveDocument.Language != null
				&& _applicationObject.ActiveDocument.Language != "")
			{
				string language = _applicationObject.ActiveDocument.Language;
				using (ChooseQuickCodeForm f = new ChooseQuickCodeForm(this, language))
				{
					if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						QuickCode q = f.SelectedQuickCode;
						using (InsertQuickCodeForm form = new InsertQuickCodeForm(q, language))
						{
							if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
							{
								EnvDTE.TextSelection selection = (EnvDTE.TextSelection)_applicationObject.ActiveDocument.Selection;
								EnvDTE.EditPoint endPoint = selection.ActivePoint.CreateEditPoint();
								EnvDTE.EditPoint startPoint = endPoint.CreateEditPoint();
								startPoint.StartOfLine();
								string currentLine = startPoint.GetText(endPoint).Trim();
								Expand(form.Expansion, selection, startPoint, endPoint, language, currentLine);
							}
						}
					}
				}
			}
		}

		private void CreateQuickCodeFromSelection()
		{
			// We can only expand text documents
			if (_applicationObject.ActiveWindow.Type == EnvDTE.vsWindowType.vsWindowTypeDocument
				&& _applicationObject.ActiveDocument.Kind == EnvDTE.Constants.vsDocumentKindText
				&& _applicationObject.ActiveDocument.Language != null
				&& _applicationObject.ActiveDocument.Language != "")
			{
				EnvDTE.TextSelection selection = (EnvDTE.TextSelection)_applicationObject.ActiveDocument.Selection;

				// The anchor is moved to the top and the active end to the bottom, so the
				// selection grows to whole lines: from the first column of the first line to the
				// end of the last line.
				if (selection.IsActiveEndGreater)
					selection.SwapAnchor();
				selection.StartOfLine(EnvDTE.vsStartOfLineOptions.vsStartOfLineOptionsFirstColumn, true);
				selection.SwapAnchor();
				selection.EndOfLine(true);
				string value = selection.Text;

				if (value.Length == 0)
				{
					System.Windows.Forms.MessageBox.Show(this.ToolWindowControl,
						"No text selected! Please select some text, then try again.", "Create QuickCode from selection",
						System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
					return;
				}

				// Carriage returns are stripped before splitting on \n. The lines are joined again
				// with \r\n.
				value = value.Replace("\r", "");
				value = value.Replace('\t', ' ');

				// Remove indent
				{
					string[] lines = value.Split('\n');
					int indent = -1;
					foreach (string line in lines)
					{
						// A whitespace-only line counts its full length as indent. An empty line
						// counts 0, which stops any indent from being removed.
						int l = line.Length - line.TrimStart().Length;
						if ((indent == -1) || (l < indent))
							indent = l;
					}

					for (int i = 0; i < lines.Length; i++)
						lines[i] = lines[i].Substring(indent).TrimEnd();

					value = string.Join("\r\n", lines);
				}

				// The placeholder pattern contains no argument tokens, so it compiles. The editor
				// form is expected to set the real pattern and description.
				QuickCode q = new QuickCode("<Pattern>", "<Description>");
				string language = _applicationObject.ActiveDocument.Language;
				q.AddExpansion(language, value);

				using (EditorForm f = new EditorForm(this, q))
				{
					if (f.ShowDialog(this.ToolWindowControl) == System.Windows.Forms.DialogResult.OK)
					{
						this.QuickCodes.Add(q);
						this.toolWindowControl.UpdateList(q);
						this.toolWindowControl.Save();
					}
				}
			}
		}

		public QuickCodeToolWindowControl ToolWindowControl
		{
			get
			{
				return toolWindowControl;
			}
		}

		protected void Expand(string expansion, EnvDTE.TextSelection selection, EnvDTE.EditPoint startPoint, EnvDTE.EditPoint endPoint, string language, string originalLine)
		{
			if (expansion == null)
			{
				System.Windows.Forms.MessageBox.Show(null,
					"No expansion for language '" + language + "'",
					"QuickCode.NET 2008",
					System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
				return;
			}

			// An undo context already open belongs to the caller. Only a context opened here is
			// closed here, so the whole insertion undoes as one step.
			bool mustCloseUndoContext;
			if (startPoint.DTE.UndoContext.IsOpen)
				mustCloseUndoContext = false;
			else
			{
				mustCloseUndoContext = true;
				selection.DTE.UndoContext.Open("QuickCode.NET 2008", false);
			}

			try
			{
				// Expansions created by QuickCode 2008 v2 or earlier may have the wrong line formatting: with \n instead of \r\n
				expansion = expansion.Replace("\r\n", "\n");

				// Substitute for magic constants
				expansion = expansion.Replace("#USER#", Environment.UserName);
				expansion = expansion.Replace("#LINE#", originalLine);
				expansion = expansion.Replace("#DATE#", DateTime.Today.ToShortDateString());

				// Find the new cursor position
				string cursorMarker = "%.";
				// "%." marks where the cursor should end up. The offset is counted in characters of
				// the \n-only text.
				int position = expansion.IndexOf(cursorMarker);

				startPoint.ReplaceText(endPoint, expansion, (int)EnvDTE.vsEPReplaceTextOptions.vsEPReplaceTextNormalizeNewlines);

				if (position >= 0)
				{
					// The cursor is moved before SmartFormat, so formatting shifts it along with the
					// text and it stays on the marker.
					selection.MoveToAbsoluteOffset(startPoint.AbsoluteCharOffset + position, false);
				}

				startPoint.SmartFormat(endPoint);

				// Move cursor to required position if such position was specified
				if (position >= 0)
				{
					// Delete the cursor marker
					selection.Delete(cursorMarker.Length);

					startPoint.SmartFormat(endPoint);
				}
			}
			finally
			{
				if (mustCloseUndoContext)
					selection.DTE.UndoContext.Close();
			}
		}

		private void BeforeKeyPress(string keypress, EnvDTE.TextSelection selection, bool inStatementCompletion, ref bool cancelKeypress)
		{
			if (inStatementCompletion)
				return;

			try
			{
				// Only a Tab typed at the end of a line triggers expansion. Cancelling the
				// keypress keeps the Tab out of the document when a QuickCode was applied.
				if (keypress == "\t" && selection.ActivePoint.AtEndOfLine)
				{
					if (PerformQuickCode(selection))
						cancelKeypress = true;
				}
			}
			catch (Exception ex)
			{
				HandleException(ex, "Error in BeforeKeyPress");
			}
		}

		private void ReplaceQuickCode()
		{
			// We can only expand text documents
			if (_applicationObject.ActiveWindow.Type == EnvDTE.vsWindowType.vsWindowTypeDocument
				&& _applicationObject.ActiveDocument.Kind == EnvDTE.Constants.vsDocumentKindText
				&& !_applicationObject.ActiveDocument.ReadOnly
				&& _applicationObject.ActiveDocument.Language != null
				&& _applicationObject.ActiveDocument.Language != "")
			{
				PerformQuickCode((EnvDTE.TextSelection)(_applicationObject.ActiveDocument.Selection));
			}
		}

		// Returns true if match found, otherwise false
		private bool PerformQuickCode(EnvDTE.TextSelection selection)
		{
			// Expand QuickCode only when text has been entered on the line

			EnvDTE.EditPoint currentLineEndPoint = selection.ActivePoint.CreateEditPoint();
			EnvDTE.EditPoint currentLineStartPoint = currentLineEndPoint.CreateEditPoint();
			currentLineStartPoint.StartOfLine();
			currentLineEndPoint.EndOfLine();

			string currentLine = currentLineStartPoint.GetText(currentLineEndPoint).Trim();

			// Blank lines never expand, so Tab keeps its normal meaning on them.
			if (currentLine.Trim().Length > 0)
			{
				string language = currentLineStartPoint.DTE.ActiveWindow.Document.Language;

				ToolWindowControl.SetLanguage(language);
				QuickCodeMatch[] matches = QuickCodes.Matches(currentLine, language);

				if (matches.Length > 0 && !IsExpired())
				{
					QuickCodeMatch match;
					if (matches.Length == 1)
					{
						match = matches[0];
						Expand(match.Expand(language), selection, currentLineStartPoint, currentLineEndPoint, language, currentLine);
						return true; // Handled
					}
					else
					{
						// Find the quickcode with the most arguments
						match = matches[0];
						int arguments = match.QuickCode.Arguments.Length;
						int count = 1;
						for (int i = 1; i < matches.Length; i++)
						{
							if (matches[i].QuickCode.Arguments.Length > arguments)
							{
								match = matches[i];
								arguments = match.QuickCode.Arguments.Length;
								count = 1;
							}
							else if (matches[i].QuickCode.Arguments.Length == arguments)
								count++;
						}

						if (count > 1)
						{
							// More than 1: create array of matches
							QuickCodeMatch[] choices = new QuickCodeMatch[count];
							int j = 0;
							foreach (QuickCodeMatch m in matches)
							{
								// Collects exactly count matches, in list order, that share the
								// top argument count.
								if (m.QuickCode.Arguments.Length == arguments)
									choices[j++] = m;
							}

							// Ask user
							using (MiniQuickCodeForm f = new MiniQuickCodeForm(choices, currentLine, language))
							{
								if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
									match = f.SelectedMatch;
								else
									match = null;
							}
						}

						if (match != null)
							Expand(match.Expand(language), selection, currentLineStartPoint, currentLineEndPoint, language, currentLine);

						// Returns true even when the user cancels the choice, so the Tab is still
						// swallowed.
						return true;
					}
				}
			}

			return false;
		}

		public EnvDTE80.DTE2 DTE()
		{
			return _applicationObject;
		}

		protected void ReadLanguages(EnvDTE80.DTE2 dte)
		{
			// Get the languages supported by the selected SKU of Visual Studio .NET

			Microsoft.Win32.RegistryKey languageServicesKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
				dte.RegistryRoot + @"\Text Editor");

			// Each subkey name under Text Editor becomes a language name. The names removed below,
			// compared ignoring case as the registry does, are not treated as snippet languages.
			string[] languageServices = languageServicesKey.GetSubKeyNames();
			languageServicesKey.Close();
			HashSet<string> languageNames = new HashSet<string>(languageServices, StringComparer.OrdinalIgnoreCase);
			languageNames.Remove("Disassembly");
			languageNames.Remove("ENC");
			languageNames.Remove("MDX");
			languageNames.Remove("Memory");
			languageNames.Remove("Printing");
			languageNames.Remove("RDL Expression");
			languageNames.Remove("Register");
			languageNames.Remove("SQL RDL Expression");
			languageNames.Remove("T-SQL7");
			languageNames.Remove("T-SQL80");
			languageNames.Remove("T-SQL90");
			languageNames.Remove("XMLA");

			foreach (string languageName in languageNames)
			{
				// Dictionary.Add throws if the same name appears twice, which could happen if this
				// ran more than once.
				languages.Add(languageName, new QuickCodeLanguage(languageName));
			}
		}

		public IEnumerable<QuickCodeLanguage> Languages
		{
			get { return languages.Values; }
		}

		public IEnumerable<string> LanguageNames
		{
			get { return languages.Keys; }
		}

		public void SaveQuickCodesToXml(QuickCodeList quickCodes, XmlWriter writer)
		{
			writer.WriteStartDocument();
			writer.WriteStartElement("quickcodes");
			// Files written here are version 3.0. Only 1.x files get the language renaming when
			// read back.
			writer.WriteAttributeString("version", "3.0");

			foreach (QuickCode q in quickCodes.Values)
			{
				writer.WriteStartElement("quickcode");

				writer.WriteAttributeString("description", q.Description);
				writer.WriteAttributeString("pattern", q.Pattern);
				writer.WriteAttributeString("priority", q.Priority.ToString());

				foreach (string language in q.ExpandedLanguageNames)
				{
					string expansion = q.ExpansionForLanguage(language);
					if (expansion != null)
					{
						writer.WriteStartElement("expansion");
						writer.WriteAttributeString("language", language);
						// CDATA keeps expansion text as written, without escaping markup
						// characters.
						writer.WriteCData(expansion);
						writer.WriteEndElement();
					}
				}

				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			writer.WriteEndDocument();
		}

		public void SaveQuickCodesToXml(XmlWriter writer)
		{
			SaveQuickCodesToXml(QuickCodes, writer);
		}

		public QuickCode[] ReadQuickCodesFromXml(XmlDocument document)
		{
			if (document.DocumentElement.Name != "quickcodes")
				throw new ApplicationException("Quickcode file should start with element 'quickcodes'");

			string version = document.DocumentElement.Attributes["version"] != null ? document.DocumentElement.Attributes["version"].Value : null;

			bool upgrade = false;
			// In 1.x files the languages were named "C#" and "VB". They are mapped to the editor
			// names "CSharp" and "Basic".
			if (version != null && version.StartsWith("1."))
				upgrade = true;

			XmlNodeList quickcodenodes = document.DocumentElement.SelectNodes("quickcode");
			QuickCode[] quickcodes = new QuickCode[quickcodenodes.Count];
			for (int i = 0; i < quickcodes.Length; i++)
			{
				XmlNode quickcodenode = quickcodenodes[i];
				// Missing attributes get numbered defaults. Example: the third node with no
				// description becomes "QuickCode #3".
				string description =
					quickcodenode.Attributes["description"] == null
						? "QuickCode #" + (i + 1).ToString()
						: quickcodenode.Attributes["description"].Value;
				string pattern =
					quickcodenode.Attributes["pattern"] == null
						? "Pattern #" + (i + 1).ToString()
						: quickcodenode.Attributes["pattern"].Value;
				int priority =
					quickcodenode.Attributes["priority"] == null
						? 50
						: int.Parse(quickcodenode.Attributes["priority"].Value);
				QuickCode quickCode;
				try
				{
					// A pattern that fails to compile throws here. The catch below leaves that
					// slot null instead of failing the whole file.
					quickCode = new QuickCode(pattern, description);
					quickCode.Priority = priority;
					XmlNodeList expansions = quickcodenode.SelectNodes("expansion");
					foreach (XmlNode expansionnode in expansions)
					{
						string expandedlanguage = expansionnode.Attributes["language"] == null
							? null
							: expansionnode.Attributes["language"].Value;
						if (expandedlanguage != null)
						{
							string expansion = expansionnode.InnerText;

							if (upgrade)
								switch (expandedlanguage)
								{
									case "C#":
										expandedlanguage = "CSharp";
										break;
									case "VB":
										expandedlanguage = "Basic";
										break;
								}

							quickCode.AddExpansion(expandedlanguage, expansion);
						}
					}
					quickcodes[i] = quickCode;
				}
				catch (Exception)
				{
				}
			}

			return quickcodes;
		}
	}
}

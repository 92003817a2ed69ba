using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using VisualStudio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuickCode2008.Tests
{
	/// <summary>
	/// Starts the stand-in IDE as its Main does, with a QuickCodes folder and a document of the test's own,
	/// and answers the dialogs the add-in shows
	/// </summary>
	public static class Host
	{
		public const string Property = "<quickcode description='Property' pattern='prop %%type%% %%name%%'><expansion language='LANG'><![CDATA[public %%type%% %%name:u%% { get; set; }%.]]></expansion></quickcode>";

		/// <summary>
		/// Starts the IDE on Example.cs holding document; quickCodes, with LANG for the document's language,
		/// is written to the QuickCodes file first unless it is null
		/// </summary>
		public static Ide Start(string quickCodes, string document)
		{
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(folder);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
			string file = Path.Combine(folder, "Example.cs");
			File.WriteAllText(file, document);
			Ide ide = new Ide();
			ide.OpenDocument(file);
			if (quickCodes != null)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(QuickCode2008.AddIn.QuickCodesFileName));
				File.WriteAllText(QuickCode2008.AddIn.QuickCodesFileName, "<quickcodes version='3.0'>" + quickCodes.Replace("LANG", ide.Editor.Language) + "</quickcodes>");
			}
			ide.LoadAddIns(AppDomain.CurrentDomain.BaseDirectory);
			return ide;
		}

		public static AddIn AddIn(Ide ide)
		{
			return (AddIn)ide.AddIns[0].Object;
		}

		/// <summary>
		/// Places the caret at the end of the text and types text key by key
		/// </summary>
		public static void Type(Ide ide, string text)
		{
			ide.Editor.Select(ide.Editor.DocumentText.Length, ide.Editor.DocumentText.Length);
			foreach (char c in text)
				ide.TypeKey(c.ToString());
		}

		/// <summary>
		/// Once a visible form of the type named is open, answer is called with it
		/// </summary>
		public static void Answer(string formType, Action<Form> answer)
		{
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				Form found = null;
				foreach (Form f in Application.OpenForms)
					if (f.GetType().Name == formType && f.Visible)
						found = f;
				if (found != null)
				{
					timer.Stop();
					answer(found);
				}
			};
			timer.Start();
		}

		/// <summary>
		/// Clicks the button of form whose text is text
		/// </summary>
		public static void Press(Control form, string text)
		{
			foreach (Control c in form.Controls)
			{
				if (c is Button && c.Text.Replace("&", "") == text)
					((Button)c).PerformClick();
				else
					Press(c, text);
			}
		}

		/// <summary>
		/// Once a message box is open, adds its text to said and presses button
		/// </summary>
		public static void AnswerMessage(List<string> said, string button)
		{
			Answer("MessageBoxForm", delegate(Form box)
			{
				// Mono's message box keeps its text in msgbox_text
				said.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
				Press(box, button);
			});
		}

		public static void Set(Control form, string name, string text)
		{
			form.Controls.Find(name, true)[0].Text = text;
		}
	}
}

using System;
using System.IO;

namespace QuickCode2008
{
	public partial class AddIn
	{
		/// <summary>
		/// The file the QuickCodes are loaded from and saved to
		/// </summary>
		public static string QuickCodesFileName
		{
			get
			{
				return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuickCode2008"), "QuickCodes.xml");
			}
		}

		/// <summary>
		/// Implements IDTExtensibility2::OnConnection: reads the languages and the QuickCodes, adds the
		/// commands, creates the tool window and hooks the key presses
		/// </summary>
		/// <param name="application">The host's DTE2 object</param>
		/// <param name="connectMode">How the add-in is loaded</param>
		/// <param name="addInInst">The host's object for this add-in</param>
		/// <param name="custom">Custom data</param>
		public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			try
			{
				_applicationObject = (EnvDTE80.DTE2)application;
				_addInInstance = (EnvDTE.AddIn)addInInst;

				ReadLanguages(_applicationObject);
				if (File.Exists(QuickCodesFileName))
					LoadQuickCodes(QuickCodesFileName);

				EnvDTE80.Commands2 commands = (EnvDTE80.Commands2)_applicationObject.Commands;
				AddCommand(commands, "QuickCodeEditor", "QuickCode Editor", "Shows the QuickCode editor");
				AddCommand(commands, "InsertQuickCode", "Insert QuickCode", "Chooses a QuickCode and inserts its expansion");
				AddCommand(commands, "CreateQuickCode", "Create QuickCode", "Creates a QuickCode from the selected lines");
				AddCommand(commands, "ReplaceQuickCode", "Replace QuickCode", "Replaces the current line by its QuickCode's expansion");

				object control = null;
				toolWindow = ((EnvDTE80.Windows2)_applicationObject.Windows).CreateToolWindow2(_addInInstance,
					System.Reflection.Assembly.GetExecutingAssembly().Location, "QuickCode2008.QuickCodeToolWindowControl",
					"QuickCode Editor", "{4C1D9B3E-6A52-4F0B-9E47-2D8C61A0F3B5}", ref control);
				toolWindowControl = (QuickCodeToolWindowControl)control;
				toolWindowControl.AddIn = this;

				keyPressEvents = ((EnvDTE80.Events2)_applicationObject.Events).get_TextDocumentKeyPressEvents(null);
				keyPressEvents.BeforeKeyPress += new EnvDTE80._dispTextDocumentKeyPressEvents_BeforeKeyPressEventHandler(BeforeKeyPress);
			}
			catch (Exception e)
			{
				HandleException(e, "Error in OnConnection");
			}
		}

		private void AddCommand(EnvDTE80.Commands2 commands, string name, string buttonText, string tooltip)
		{
			object[] contextGuids = new object[] { };
			try
			{
				commands.AddNamedCommand2(_addInInstance, name, buttonText, tooltip, true, 59, ref contextGuids,
					(int)EnvDTE.vsCommandStatus.vsCommandStatusSupported + (int)EnvDTE.vsCommandStatus.vsCommandStatusEnabled,
					(int)EnvDTE80.vsCommandStyle.vsCommandStyleText, EnvDTE80.vsCommandControlType.vsCommandControlTypeButton);
			}
			catch (ArgumentException)
			{
				// The command exists already: it is left as it is
			}
		}
	}
}

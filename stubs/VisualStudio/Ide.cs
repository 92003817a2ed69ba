// Stand-in for the Visual Studio 2008 IDE, not part of QuickCode2008. It is not a rebuild of the IDE: it
// holds only what the add-in's own code calls, so that the add-in can be loaded, driven and tested here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;

namespace VisualStudio
{
	/// <summary>
	/// Stand-in IDE: the object behind the DTE2, Events2, Commands2, Windows2 and
	/// TextDocumentKeyPressEvents proxies, and the methods the main window and the tests drive it with.
	/// </summary>
	public class Ide
	{
		public const string RegistryRootName = @"Software\Microsoft\VisualStudio\9.0";

		private EnvDTE80.DTE2 dte;
		private Editor editor;
		private UndoContext undoContext = new UndoContext();
		private List<LoadedAddIn> addIns = new List<LoadedAddIn>();
		private List<NamedCommand> namedCommands = new List<NamedCommand>();

		/// <summary>
		/// Constructor: makes sure the Text Editor keys are in the registry, as the IDE's setup leaves them
		/// </summary>
		public Ide()
		{
			dte = Proxy.Create<EnvDTE80.DTE2>(this);
			RegistryKey textEditor = Registry.CurrentUser.CreateSubKey(RegistryRootName + @"\Text Editor");
			foreach (string name in new string[] { "Basic", "CSharp", "HTML", "XML", "Disassembly" })
				textEditor.CreateSubKey(name).Close();
			textEditor.Close();
		}

		//
		// Driven by the main window and the tests
		//

		public EnvDTE80.DTE2 DTE { get { return dte; } }
		public Editor Editor { get { return editor; } }
		public List<NamedCommand> NamedCommands { get { return namedCommands; } }
		public List<LoadedAddIn> AddIns { get { return addIns; } }

		/// <summary>
		/// Opens a document, created empty when missing; its language is the Text Editor key of its extension's
		/// language, named as the registry gives it back
		/// </summary>
		public void OpenDocument(string path)
		{
			if (!File.Exists(path))
				File.WriteAllText(path, "");
			string extension = Path.GetExtension(path).ToLowerInvariant();
			string language = extension == ".cs" ? "CSharp" : extension == ".vb" ? "Basic"
				: extension == ".htm" || extension == ".html" ? "HTML" : extension == ".xml" ? "XML" : "";
			string found = "";
			using (RegistryKey textEditor = Registry.CurrentUser.OpenSubKey(RegistryRootName + @"\Text Editor"))
				foreach (string name in textEditor.GetSubKeyNames())
					if (string.Equals(name, language, StringComparison.OrdinalIgnoreCase))
						found = name;
			editor = new Editor(this, path, found);
		}

		/// <summary>
		/// Loads each add-in whose .AddIn file is in folder and connects it
		/// </summary>
		public void LoadAddIns(string folder)
		{
			foreach (string file in Directory.GetFiles(folder, "*.AddIn"))
			{
				XmlDocument document = new XmlDocument();
				document.Load(file);
				string assembly = document.GetElementsByTagName("Assembly")[0].InnerText.Trim();
				string className = document.GetElementsByTagName("FullClassName")[0].InnerText.Trim();
				LoadedAddIn addIn = new LoadedAddIn(className,
					Assembly.LoadFrom(Path.Combine(folder, assembly)).CreateInstance(className));
				addIns.Add(addIn);
				Array custom = new object[0];
				Extensibility.IDTExtensibility2 extensibility = (Extensibility.IDTExtensibility2)addIn.Object;
				extensibility.OnConnection(dte, Extensibility.ext_ConnectMode.ext_cm_Startup, Proxy.Create<EnvDTE.AddIn>(addIn), ref custom);
				extensibility.OnStartupComplete(ref custom);
			}
		}

		/// <summary>
		/// Disconnects the add-ins and writes the document back to its file
		/// </summary>
		public void Shutdown()
		{
			Array custom = new object[0];
			foreach (LoadedAddIn addIn in addIns)
			{
				((Extensibility.IDTExtensibility2)addIn.Object).OnBeginShutdown(ref custom);
				((Extensibility.IDTExtensibility2)addIn.Object).OnDisconnection(Extensibility.ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
			}
			if (editor != null)
				editor.Save();
		}

		/// <summary>
		/// Asks the command's add-in for the command's status
		/// </summary>
		public EnvDTE.vsCommandStatus QueryStatus(string commandName)
		{
			EnvDTE.vsCommandStatus status = EnvDTE.vsCommandStatus.vsCommandStatusUnsupported;
			object commandText = null;
			Find(commandName).Target.QueryStatus(commandName, EnvDTE.vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref commandText);
			return status;
		}

		/// <summary>
		/// Runs a command when its add-in reports it enabled; returns whether the add-in handled it
		/// </summary>
		public bool Run(string commandName)
		{
			bool handled = false;
			if ((QueryStatus(commandName) & EnvDTE.vsCommandStatus.vsCommandStatusEnabled) != 0)
			{
				object varIn = null;
				object varOut = null;
				Find(commandName).Target.Exec(commandName, EnvDTE.vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
			}
			return handled;
		}

		private NamedCommand Find(string commandName)
		{
			foreach (NamedCommand command in namedCommands)
				if (command.Name == commandName)
					return command;
			throw new ArgumentException("No command " + commandName);
		}

		/// <summary>
		/// Types a key at the caret: raises BeforeKeyPress, then types the key unless it was cancelled
		/// </summary>
		public void TypeKey(string key)
		{
			bool cancel = false;
			if (BeforeKeyPress != null)
				BeforeKeyPress(key, (EnvDTE.TextSelection)editor.Selection, false, ref cancel);
			if (!cancel)
				editor.Replace(Math.Min(editor.Anchor, editor.Active), Math.Max(editor.Anchor, editor.Active), key == "\r" ? "\n" : key);
		}

		//
		// DTE2
		//

		public EnvDTE.Window ActiveWindow { get { return Proxy.Create<EnvDTE.Window>(editor); } }
		public EnvDTE.Document ActiveDocument { get { return editor.Document; } }
		public string RegistryRoot { get { return RegistryRootName; } }
		public EnvDTE.UndoContext UndoContext { get { return Proxy.Create<EnvDTE.UndoContext>(undoContext); } }
		public EnvDTE.Events Events { get { return Proxy.Create<EnvDTE80.Events2>(this); } }
		public EnvDTE.Commands Commands { get { return Proxy.Create<EnvDTE80.Commands2>(this); } }
		public EnvDTE.Windows Windows { get { return Proxy.Create<EnvDTE80.Windows2>(this); } }

		//
		// Events2 and TextDocumentKeyPressEvents
		//

		public EnvDTE80.TextDocumentKeyPressEvents get_TextDocumentKeyPressEvents(EnvDTE.TextDocument textDocument)
		{
			return Proxy.Create<EnvDTE80.TextDocumentKeyPressEvents>(this);
		}

		public event EnvDTE80._dispTextDocumentKeyPressEvents_BeforeKeyPressEventHandler BeforeKeyPress;

		//
		// Commands2
		//

		public EnvDTE.Command AddNamedCommand2(EnvDTE.AddIn addInInstance, string name, string buttonText, string tooltip, bool msoButton, object bitmap,
			ref object[] contextUIGuids, int vsCommandStatusValue, int commandStyleFlags, EnvDTE80.vsCommandControlType controlType)
		{
			LoadedAddIn addIn = (LoadedAddIn)Proxy.TargetOf(addInInstance);
			string fullName = addIn.ProgID + "." + name;
			foreach (NamedCommand command in namedCommands)
				if (command.Name == fullName)
					throw new ArgumentException("The command " + fullName + " exists already.");
			NamedCommand added = new NamedCommand(fullName, buttonText, (EnvDTE.IDTCommandTarget)addIn.Object);
			namedCommands.Add(added);
			return Proxy.Create<EnvDTE.Command>(added);
		}

		//
		// Windows2
		//

		public EnvDTE.Window CreateToolWindow2(EnvDTE.AddIn addin, string assembly, string className, string caption, string guidPosition, ref object controlObject)
		{
			controlObject = Assembly.LoadFrom(assembly).CreateInstance(className);
			return Proxy.Create<EnvDTE.Window>(new ToolWindow((Control)controlObject, caption));
		}
	}

	/// <summary>
	/// Stand-in UndoContext: only whether it is open
	/// </summary>
	public class UndoContext
	{
		private bool isOpen;

		public bool IsOpen { get { return isOpen; } }
		public void Open(string name, bool strict) { isOpen = true; }
		public void Close() { isOpen = false; }
	}

	/// <summary>
	/// Stand-in AddIn: a loaded add-in, its ProgID being its full class name
	/// </summary>
	public class LoadedAddIn
	{
		private string progID;
		private object instance;

		public LoadedAddIn(string progID, object instance)
		{
			this.progID = progID;
			this.instance = instance;
		}

		public string ProgID { get { return progID; } }
		public object Object { get { return instance; } }
	}

	/// <summary>
	/// Stand-in Command: a command an add-in added, listed in the Tools menu
	/// </summary>
	public class NamedCommand
	{
		private string name;
		private string buttonText;
		private EnvDTE.IDTCommandTarget target;

		public NamedCommand(string name, string buttonText, EnvDTE.IDTCommandTarget target)
		{
			this.name = name;
			this.buttonText = buttonText;
			this.target = target;
		}

		public string Name { get { return name; } }
		public string ButtonText { get { return buttonText; } }
		public EnvDTE.IDTCommandTarget Target { get { return target; } }
	}

	/// <summary>
	/// Stand-in tool Window: a form of its own holding the add-in's control
	/// </summary>
	public class ToolWindow
	{
		private Form form = new Form();

		public ToolWindow(Control control, string caption)
		{
			form.Text = caption;
			form.Width = 450;
			form.Height = 500;
			control.Dock = DockStyle.Fill;
			form.Controls.Add(control);
			// Closing only hides it, so that the control lives on
			form.FormClosing += delegate(object sender, FormClosingEventArgs e)
			{
				if (e.CloseReason == CloseReason.UserClosing)
				{
					e.Cancel = true;
					form.Hide();
				}
			};
		}

		public EnvDTE.vsWindowType Type { get { return EnvDTE.vsWindowType.vsWindowTypeToolWindow; } }
		public bool Visible { get { return form.Visible; } set { form.Visible = value; } }

		public void Activate()
		{
			form.Show();
			form.Activate();
		}
	}
}

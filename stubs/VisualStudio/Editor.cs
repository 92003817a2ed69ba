// Stand-in for the Visual Studio 2008 IDE, not part of QuickCode2008: see Ide.cs.
using System;
using System.IO;

namespace VisualStudio
{
	/// <summary>
	/// Stand-in text document: the object behind the document's Window, Document and TextSelection proxies.
	/// Its text breaks lines with "\n" alone, so a line break counts as one character.
	/// </summary>
	public class Editor
	{
		private Ide ide;
		private string path;
		private string language;
		private string documentText;
		private int anchor;	// Offsets from 0
		private int active;

		public Editor(Ide ide, string path, string language)
		{
			this.ide = ide;
			this.path = path;
			this.language = language;
			documentText = File.ReadAllText(path).Replace("\r\n", "\n");
		}

		//
		// Driven by the main window and the tests
		//

		public string DocumentText { get { return documentText; } set { documentText = value; Select(anchor, active); } }
		public int Anchor { get { return anchor; } }
		public int Active { get { return active; } }

		/// <summary>
		/// Places the selection; with anchor equal to active, the caret
		/// </summary>
		public void Select(int anchor, int active)
		{
			this.anchor = Math.Min(anchor, documentText.Length);
			this.active = Math.Min(active, documentText.Length);
		}

		public void Save()
		{
			File.WriteAllText(path, documentText);
		}

		/// <summary>
		/// Replaces the text from start to end; the selection's ends after the range move with the text, and
		/// those inside it go to the end of the new text
		/// </summary>
		public void Replace(int start, int end, string text)
		{
			documentText = documentText.Substring(0, start) + text + documentText.Substring(end);
			anchor = Moved(anchor, start, end, text.Length);
			active = Moved(active, start, end, text.Length);
		}

		private static int Moved(int offset, int start, int end, int length)
		{
			if (offset >= end)
				return offset + length - (end - start);
			return offset > start ? start + length : offset;
		}

		public int LineStart(int offset)
		{
			return offset == 0 ? 0 : documentText.LastIndexOf('\n', offset - 1) + 1;
		}

		public int LineEnd(int offset)
		{
			int end = documentText.IndexOf('\n', offset);
			return end < 0 ? documentText.Length : end;
		}

		//
		// Window
		//

		public EnvDTE.vsWindowType Type { get { return EnvDTE.vsWindowType.vsWindowTypeDocument; } }
		public EnvDTE.Document Document { get { return Proxy.Create<EnvDTE.Document>(this); } }

		//
		// Document
		//

		public string Kind { get { return EnvDTE.Constants.vsDocumentKindText; } }
		public bool ReadOnly { get { return false; } }
		public string Language { get { return language; } }
		public object Selection { get { return Proxy.Create<EnvDTE.TextSelection>(this); } }

		//
		// TextSelection
		//

		public EnvDTE.DTE DTE { get { return ide.DTE; } }
		public EnvDTE.VirtualPoint ActivePoint { get { return Proxy.Create<EnvDTE.VirtualPoint>(new Point(this, active)); } }
		public bool IsActiveEndGreater { get { return active > anchor; } }
		public string Text { get { return documentText.Substring(Math.Min(anchor, active), Math.Abs(active - anchor)); } }

		public void SwapAnchor()
		{
			Select(active, anchor);
		}

		public void StartOfLine(EnvDTE.vsStartOfLineOptions where, bool extend)
		{
			MoveTo(LineStart(active), extend);
		}

		public void EndOfLine(bool extend)
		{
			MoveTo(LineEnd(active), extend);
		}

		public void MoveToAbsoluteOffset(int offset, bool extend)
		{
			MoveTo(offset - 1, extend);
		}

		private void MoveTo(int offset, bool extend)
		{
			Select(extend ? anchor : offset, offset);
		}

		public void Delete(int count)
		{
			if (anchor == active)
				Replace(active, Math.Min(active + count, documentText.Length), "");
			else
				Replace(Math.Min(anchor, active), Math.Max(anchor, active), "");
		}
	}

	/// <summary>
	/// Stand-in VirtualPoint and EditPoint: an offset in an Editor's text
	/// </summary>
	public class Point
	{
		private Editor editor;
		private int offset;

		public Point(Editor editor, int offset)
		{
			this.editor = editor;
			this.offset = offset;
		}

		public EnvDTE.DTE DTE { get { return editor.DTE; } }
		public int AbsoluteCharOffset { get { return offset + 1; } }
		public bool AtEndOfLine { get { return offset == editor.LineEnd(offset); } }

		public EnvDTE.EditPoint CreateEditPoint()
		{
			return Proxy.Create<EnvDTE.EditPoint>(new Point(editor, offset));
		}

		public void StartOfLine()
		{
			offset = editor.LineStart(offset);
		}

		public void EndOfLine()
		{
			offset = editor.LineEnd(offset);
		}

		public string GetText(object pointOrCount)
		{
			Point other = (Point)Proxy.TargetOf(pointOrCount);
			return editor.DocumentText.Substring(Math.Min(offset, other.offset), Math.Abs(other.offset - offset));
		}

		/// <summary>
		/// Replaces the text between this point and another with text, its line breaks made "\n"; the first
		/// point stays at the start of the new text, the other goes to its end
		/// </summary>
		public void ReplaceText(object pointOrCount, string text, int flags)
		{
			Point other = (Point)Proxy.TargetOf(pointOrCount);
			Point first = offset <= other.offset ? this : other;
			Point last = first == this ? other : this;
			text = text.Replace("\r\n", "\n");
			editor.Replace(first.offset, last.offset, text);
			last.offset = first.offset + text.Length;
		}

		/// <summary>
		/// The stand-in leaves the text as it is
		/// </summary>
		public void SmartFormat(EnvDTE.TextPoint point)
		{
		}
	}
}

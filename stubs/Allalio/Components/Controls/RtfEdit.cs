// Stand-in for the maker's framework: the rich text editor of detail views (an editor hosting the rich edit control;
// EditValue is the RTF text, or plain text when formats are disabled) and its document variables (merge fields offered
// on the editor's context menu).
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraRichEdit;

namespace Allalio.Components.Controls.RtfEditor
{
	/// <summary>A merge field the user can insert: its name (the field code) and display name.</summary>
	[Serializable]
	public class AllalioRtfEditDocumentVariable : IEquatable<AllalioRtfEditDocumentVariable>
	{
		public AllalioRtfEditDocumentVariable(string name, string displayName)
		{
			Name = name;
			DisplayName = displayName ?? name;
		}

		public string Name { get; private set; }

		public string DisplayName { get; private set; }

		public bool Equals(AllalioRtfEditDocumentVariable other)
		{
			return other != null && string.Equals(Name, other.Name, StringComparison.Ordinal);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as AllalioRtfEditDocumentVariable);
		}

		public override int GetHashCode()
		{
			return (Name ?? string.Empty).GetHashCode();
		}

		public override string ToString()
		{
			return DisplayName;
		}
	}

	/// <summary>Settings of RtfEdit.</summary>
	public class RepositoryItemRtfEdit : RepositoryItem
	{
		private bool disableFormats;
		private bool showToolbars = true;
		private AllalioRtfEditDocumentVariable[] documentVariables = new AllalioRtfEditDocumentVariable[0];

		/// <summary>Plain text only: EditValue is the text without formatting.</summary>
		public bool DisableFormats
		{
			get { return disableFormats; }
			set { disableFormats = value; OnPropertiesChanged(); }
		}

		/// <summary>Shows the formatting toolbar (bold, italic, underline) above the text.</summary>
		public bool ShowToolbars
		{
			get { return showToolbars; }
			set { showToolbars = value; OnPropertiesChanged(); }
		}

		/// <summary>The merge fields offered on the context menu.</summary>
		public AllalioRtfEditDocumentVariable[] DocumentVariables
		{
			get { return documentVariables; }
			set { documentVariables = value ?? new AllalioRtfEditDocumentVariable[0]; OnPropertiesChanged(); }
		}

		public override void Assign(RepositoryItem item)
		{
			base.Assign(item);
			var source = item as RepositoryItemRtfEdit;
			if (source != null)
			{
				disableFormats = source.disableFormats;
				showToolbars = source.showToolbars;
				documentVariables = source.documentVariables;
			}
		}
	}

	public class RtfEdit : BaseEdit
	{
		private const string RtfHeader = @"{\rtf";
		private ToolStrip toolbar;

		public RtfEdit()
		{
			var control = InnerRichEditControl;
			toolbar = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
			AddStyleButton("B", System.Drawing.FontStyle.Bold);
			AddStyleButton("I", System.Drawing.FontStyle.Italic);
			AddStyleButton("U", System.Drawing.FontStyle.Underline);
			Controls.Add(toolbar);
			control.BringToFront();
			UpdateToolbar();
		}

		/// <summary>Room for a few lines of text below the toolbar.</summary>
		protected override System.Drawing.Size DefaultSize
		{
			get { return new System.Drawing.Size(100, 90); }
		}

		/// <summary>The text of an RTF value (a value that is no RTF as it is): what a list shows of it.</summary>
		public static string PlainText(string value)
		{
			if (value == null || !value.StartsWith(RtfHeader, StringComparison.Ordinal))
				return value;
			using (var box = new RichTextBox())
			{
				try { box.Rtf = value; }
				catch (ArgumentException) { return value; }
				return box.Text.TrimEnd();
			}
		}

		private void AddStyleButton(string text, System.Drawing.FontStyle style)
		{
			var button = new ToolStripButton(text) { Name = "style" + style };
			button.Click += (s, e) =>
			{
				var control = InnerRichEditControl;
				if (control.ReadOnly)
					return;
				var font = control.SelectionFont ?? control.Font;
				control.SelectionFont = new System.Drawing.Font(font, font.Style ^ style);
				// a style alone changes no text: the value changes with it
				OnUserValue(CurrentValue(control));
			};
			toolbar.Items.Add(button);
		}

		private void UpdateToolbar()
		{
			if (toolbar != null)
				toolbar.Visible = Properties.ShowToolbars && !Properties.DisableFormats;
		}

		protected override RepositoryItem CreateRepositoryItem()
		{
			return new RepositoryItemRtfEdit();
		}

		protected override Control CreateInnerControl()
		{
			var control = new RichEditControl { BorderStyle = BorderStyle.None };
			control.TextChanged += (s, e) =>
			{
				if (!IsShowingValue)
					OnUserValue(CurrentValue(control));
			};
			return control;
		}

		public new RepositoryItemRtfEdit Properties
		{
			get { return (RepositoryItemRtfEdit)base.Properties; }
		}

		public RichEditControl InnerRichEditControl
		{
			get { return (RichEditControl)InnerControl; }
		}

		private string CurrentValue(RichEditControl control)
		{
			return Properties.DisableFormats ? control.Text : control.Rtf;
		}

		protected override void ShowValue(object value)
		{
			var control = InnerRichEditControl;
			if (control == null)
				return;
			var text = value as string ?? string.Empty;
			// the value the user has just typed is shown already (set again, the text would be read back from its RTF at every key)
			if (text == CurrentValue(control))
				return;
			if (text.StartsWith(RtfHeader, StringComparison.Ordinal))
			{
				try
				{
					control.Rtf = text;
					return;
				}
				catch (ArgumentException)
				{
					// Not valid RTF: shown as plain text.
				}
			}
			control.Text = text;
		}

		protected override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();
			var control = InnerRichEditControl;
			if (control == null)
				return;
			control.ReadOnly = Properties.ReadOnly;
			UpdateToolbar();
			var variables = Properties.DocumentVariables;
			if (variables.Length == 0)
			{
				control.ContextMenuStrip = null;
				return;
			}
			var menu = new ContextMenuStrip();
			foreach (var variable in variables.OrderBy(i => i.DisplayName, StringComparer.CurrentCulture))
			{
				var v = variable;
				menu.Items.Add(v.DisplayName, null, (s, e) =>
				{
					if (!control.ReadOnly)
						control.Document.Fields.Create(control.Document.CaretPosition, v.Name);
				});
			}
			control.ContextMenuStrip = menu;
		}
	}
}

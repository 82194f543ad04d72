// Stand-in for DevExpress XtraRichEdit: RichEditControl is a RichTextBox with a Document (caret position, positions,
// merge fields) and the show-all-field-codes command.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils.Commands;
using DevExpress.XtraRichEdit.API.Native;

namespace DevExpress.XtraRichEdit
{
    public interface IRichEditControl
    {
        Document Document { get; }
    }

    public class RichEditControl : RichTextBox, IRichEditControl
    {
        Document document;
        public RichEditControl() { }
        public Document Document { get { return document ?? (document = new Document(this)); } }
        public string RtfText { get { return Rtf; } set { Rtf = value; } }

        /// <summary>
        /// The text as RTF. Mono's writer leaves a brace at the end of a run unescaped when the run holds another one
        /// ("{User}" before a bold word reads back as "{User"); its body (after the generator group) holds no group of its
        /// own, so each brace there but the closing one is text and is escaped here.
        /// </summary>
        public new string Rtf
        {
            get
            {
                var rtf = base.Rtf;
                const string generator = @"{\*\generator Mono RichTextBox;}";
                var body = rtf.IndexOf(generator, StringComparison.Ordinal);
                if (body < 0)
                    return rtf;
                body += generator.Length;
                var end = rtf.LastIndexOf('}');
                var result = new System.Text.StringBuilder(rtf.Substring(0, body));
                for (var i = body; i < end; i++)
                {
                    if (rtf[i] == '\\' && i + 1 < end)
                        result.Append(rtf[i++]);
                    else if (rtf[i] == '{' || rtf[i] == '}')
                        result.Append('\\');
                    result.Append(rtf[i]);
                }
                return result.Append(rtf.Substring(end)).ToString();
            }
            set { base.Rtf = value; }
        }
    }
}

namespace DevExpress.XtraRichEdit.API.Native
{
    using DevExpress.XtraRichEdit;

    /// <summary>A character offset in the document.</summary>
    public class DocumentPosition
    {
        readonly int position;
        public DocumentPosition(int position) { this.position = Math.Max(0, position); }
        public int ToInt() { return position; }
        public override string ToString() { return position.ToString(); }
        public override bool Equals(object obj) { var o = obj as DocumentPosition; return o != null && o.position == position; }
        public override int GetHashCode() { return position; }
    }

    public class DocumentRange
    {
        public DocumentRange(DocumentPosition start, int length) { Start = start; Length = length; }
        public DocumentPosition Start { get; private set; }
        public int Length { get; private set; }
        public DocumentPosition End { get { return new DocumentPosition(Start.ToInt() + Length); } }
    }

    /// <summary>A merge field: its code, its last result, and whether codes rather than results are shown.</summary>
    public class Field
    {
        internal Field(FieldCollection owner, DocumentRange range, string code) { Owner = owner; Range = range; Code = code; ShowCodes = true; }
        internal FieldCollection Owner { get; private set; }
        public DocumentRange Range { get; private set; }
        public string Code { get; private set; }
        public string Result { get; set; }
        public bool ShowCodes { get; set; }
        public void Update() { }
    }

    public class FieldCollection : List<Field>
    {
        readonly Document document;
        internal FieldCollection(Document document) { this.document = document; }

        /// <summary>Inserts "{ code }" at the position and records it as a field.</summary>
        public Field Create(DocumentPosition start, string code)
        {
            string text = "{ " + code + " }";
            document.InsertText(start, text);
            var field = new Field(this, new DocumentRange(start, text.Length), code);
            Add(field);
            return field;
        }

        public void Update() { foreach (var f in this) f.Update(); }
    }

    /// <summary>The document of a rich edit control.</summary>
    public class Document
    {
        readonly RichEditControl control;
        readonly FieldCollection fields;
        internal Document(RichEditControl control) { this.control = control; fields = new FieldCollection(this); }

        public FieldCollection Fields { get { return fields; } }
        public string Text { get { return control.Text; } set { control.Text = value; } }
        public string RtfText { get { return control.Rtf; } set { control.Rtf = value; } }
        public DocumentRange Range { get { return new DocumentRange(new DocumentPosition(0), control.TextLength); } }

        public DocumentPosition CaretPosition
        {
            get { return new DocumentPosition(control.SelectionStart); }
            set { control.SelectionStart = Math.Min(value == null ? 0 : value.ToInt(), control.TextLength); control.SelectionLength = 0; }
        }

        public DocumentPosition CreatePosition(int start) { return new DocumentPosition(Math.Min(start, control.TextLength)); }
        public void InsertText(DocumentPosition position, string text)
        {
            control.SelectionStart = Math.Min(position.ToInt(), control.TextLength);
            control.SelectionLength = 0;
            control.SelectedText = text ?? string.Empty;
        }
        public void AppendText(string text) { control.AppendText(text ?? string.Empty); }
        public void BeginUpdate() { }
        public void EndUpdate() { }
    }
}

namespace DevExpress.XtraRichEdit.Commands
{
    public abstract class RichEditCommand
    {
        protected RichEditCommand(IRichEditControl control) { Control = control; }
        public IRichEditControl Control { get; private set; }
        public virtual ICommandUIState CreateDefaultCommandUIState() { return new DefaultCommandUIState(); }
        public void Execute() { ForceExecute(CreateDefaultCommandUIState()); }
        public abstract void ForceExecute(ICommandUIState state);
    }

    /// <summary>Switches every field of the document to show its code.</summary>
    public class ShowAllFieldCodesCommand : RichEditCommand
    {
        public ShowAllFieldCodesCommand(IRichEditControl control) : base(control) { }
        public override void ForceExecute(ICommandUIState state)
        {
            if (state != null && !state.Enabled) return;
            foreach (var field in Control.Document.Fields) field.ShowCodes = true;
        }
    }
}

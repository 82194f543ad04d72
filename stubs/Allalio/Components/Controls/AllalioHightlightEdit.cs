// Stand-in for the maker's framework: text made of plain and highlighted pieces (search results) and the drawing of
// such text in grid row previews.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace Allalio.Components.Controls.HightlightEdit
{
	/// <summary>A piece of text, highlighted or not.</summary>
	[Serializable]
	public class AllalioStringChunk
	{
		public AllalioStringChunk(string text, bool highlighted)
		{
			Text = text ?? string.Empty;
			Highlighted = highlighted;
		}

		public string Text { get; private set; }

		public bool Highlighted { get; private set; }

		public override string ToString()
		{
			return Text;
		}
	}

	/// <summary>Measures and draws the highlighted text of a grid row's preview.</summary>
	public static class AllalioHightlightEditPainter
	{
		private const int MaxPreviewLines = 3;
		private static readonly Color HighlightBackColor = Color.Yellow;

		private static AllalioStringChunk[] Chunks<T>(object sender, int rowHandle, Func<T, AllalioStringChunk[]> getChunks)
		{
			var view = sender as GridView;
			var row = view == null ? null : view.GetRow(rowHandle);
			return row is T ? getChunks((T)row) ?? new AllalioStringChunk[0] : new AllalioStringChunk[0];
		}

		/// <summary>Sets the preview height to the lines the row's text needs (at most three).</summary>
		public static void CalcGridPreviewHeight<T>(object sender, RowHeightEventArgs e, Func<T, AllalioStringChunk[]> getChunks)
		{
			var chunks = Chunks(sender, e.RowHandle, getChunks);
			var text = string.Concat(chunks.Select(i => i.Text));
			var lines = text.Length == 0 ? 0 : Math.Min(MaxPreviewLines, text.Split('\n').Length);
			e.RowHeight = lines * Control.DefaultFont.Height + (lines > 0 ? 4 : 0);
		}

		/// <summary>Draws the row's text piece by piece, highlighted pieces in bold on a highlight background.</summary>
		public static void CustomDrawGridRowPreview<T>(object sender, RowObjectCustomDrawEventArgs e, Func<T, AllalioStringChunk[]> getChunks)
		{
			var chunks = Chunks(sender, e.RowHandle, getChunks);
			if (chunks.Length == 0 || e.Graphics == null)
				return;
			var font = e.Appearance != null && e.Appearance.Font != null ? e.Appearance.Font : Control.DefaultFont;
			var color = e.Appearance != null && !e.Appearance.ForeColor.IsEmpty ? e.Appearance.ForeColor : SystemColors.WindowText;
			using (var bold = new Font(font, FontStyle.Bold))
			{
				int x = e.Bounds.Left + 2, y = e.Bounds.Top + 2, lineHeight = font.Height;
				const TextFormatFlags flags = TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix;
				foreach (var chunk in chunks)
				{
					var parts = chunk.Text.Replace("\r", string.Empty).Split('\n');
					for (int p = 0; p < parts.Length; p++)
					{
						if (p > 0)
						{
							x = e.Bounds.Left + 2;
							y += lineHeight;
						}
						if (y + lineHeight > e.Bounds.Bottom + 1)
						{
							e.Handled = true;
							return;
						}
						if (parts[p].Length == 0)
							continue;
						var f = chunk.Highlighted ? bold : font;
						var size = TextRenderer.MeasureText(e.Graphics, parts[p], f, new Size(int.MaxValue, lineHeight), flags);
						var rect = new Rectangle(x, y, size.Width, lineHeight);
						if (chunk.Highlighted)
							using (var brush = new SolidBrush(HighlightBackColor))
								e.Graphics.FillRectangle(brush, rect);
						TextRenderer.DrawText(e.Graphics, parts[p], f, rect, color, flags);
						x += size.Width;
					}
				}
			}
			e.Handled = true;
		}
	}
}

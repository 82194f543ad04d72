// Stand-in for the maker's framework: filter column descriptions for the filter editor, a label control holder,
// images by name, the external-file watcher, and the e-mail template entity.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using Allalio.Components.DataObject;
using Allalio.Configuration;
using Allalio.Bf.Configuration;
using Allalio.Bf.Server.EntityManager.Configuration;

namespace Allalio.Components.Controls.FilterControl
{
	/// <summary>A clause the filter editor offers for a column besides the usual comparisons.</summary>
	public class AllalioFilterClauseInfo
	{
		public AllalioFilterClauseInfo(string name, string caption, int operandCount)
		{
			Name = name;
			Caption = caption;
			OperandCount = operandCount;
		}

		public string Name { get; private set; }

		public string Caption { get; private set; }

		/// <summary>The number of values the clause takes.</summary>
		public int OperandCount { get; private set; }

		public override string ToString()
		{
			return Caption;
		}
	}

	/// <summary>A column the filter editor offers: field name, caption, value type, editor and extra clauses.</summary>
	public class AllalioFilterColumnInfo
	{
		private readonly List<AllalioFilterClauseInfo> clauses = new List<AllalioFilterClauseInfo>();

		public AllalioFilterColumnInfo(string fieldName, string caption, Type valueType, RepositoryItem editor)
		{
			FieldName = fieldName;
			Caption = caption ?? fieldName;
			ValueType = valueType ?? typeof(object);
			Editor = editor;
		}

		public string FieldName { get; private set; }

		public string Caption { get; private set; }

		public Type ValueType { get; private set; }

		public RepositoryItem Editor { get; private set; }

		public IEnumerable<AllalioFilterClauseInfo> Clauses
		{
			get { return clauses; }
		}

		public void AddClauseInfo(string name, string caption, int operandCount)
		{
			clauses.RemoveAll(i => i.Name == name);
			clauses.Add(new AllalioFilterClauseInfo(name, caption, operandCount));
		}

		public override string ToString()
		{
			return Caption;
		}
	}

	/// <summary>Filter columns common to the entities.</summary>
	public static class CfgAdminExtensions
	{
		public const string ActionKindFieldName = "ActionKind";

		/// <summary>The interfaces every root entity item implements.</summary>
		public static Type[] BaseRootEntityItemInterafces
		{
			get { return new[] { typeof(IAllalioBaseRecord), typeof(IBfBaseEntityItem) }; }
		}

		/// <summary>Adds the column of the kind of change of an entity (the kinds of its history: created, edited), chosen from a list.</summary>
		public static void AddEntityActionKind(this List<AllalioFilterColumnInfo> columns, IAllalioConfiguration configuration,
			Func<ICfgRepositoryItem, RepositoryItem> getRepositoryItem)
		{
			if (columns.Any(i => i.FieldName == ActionKindFieldName))
				return;
			var kinds = new RepositoryItemComboBox();
			kinds.Items.AddRange(new object[] { Allalio.Bf.Dtl.BfdHystoryActionKind.Create.ToString(), Allalio.Bf.Dtl.BfdHystoryActionKind.Edit.ToString() });
			columns.Add(new AllalioFilterColumnInfo(ActionKindFieldName, ActionKindFieldName, typeof(string), kinds));
		}
	}
}

namespace Allalio.Components.Controls
{
	/// <summary>A captioned label used in detail views; the inner LabelControl does the drawing.</summary>
	public class AllalioLabelEx : UserControl
	{
		public AllalioLabelEx()
		{
			LabelControl = new LabelControl { Dock = DockStyle.Fill };
			Controls.Add(LabelControl);
		}

		public LabelControl LabelControl { get; private set; }

		public override string Text
		{
			get { return LabelControl.Text; }
			set { LabelControl.Text = value; }
		}
	}
}

namespace Allalio.Bf.Client.Actions
{
	/// <summary>Images by name.</summary>
	public static class CfgImagesExtensions
	{
		/// <summary>The image embedded (as name.png) in a loaded assembly, else a blank 16x16 placeholder.</summary>
		public static Image ImageSafe(string name)
		{
			return AllalioImageExtensions.ImageSafe(name);
		}
	}
}

namespace Allalio.Bf.Client.Ext.Utils
{
	/// <summary>Opens stored files in their program and reports when the user saves a change.</summary>
	public interface IBfcFileWatcher
	{
		void OpenFile(string fileName, Guid entityId, byte[] data);
	}

	/// <summary>A file opened for an entity changed on disk.</summary>
	public class BfcWatchedFileChangedEventArgs : EventArgs
	{
		public BfcWatchedFileChangedEventArgs(string path, Guid entityId, byte[] data)
		{
			Path = path;
			EntityId = entityId;
			Data = data;
		}

		public string Path { get; private set; }

		public Guid EntityId { get; private set; }

		public byte[] Data { get; private set; }
	}

	/// <summary>
	/// Writes the file into a per-entity folder under the user's temp folder, opens it with its program and watches it;
	/// FileChanged is raised with the new content when the file is saved.
	/// </summary>
	[Ninject.Core.Singleton]
	public class BfcFileWatcher : IBfcFileWatcher, IDisposable
	{
		private readonly List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();

		public event EventHandler<BfcWatchedFileChangedEventArgs> FileChanged;

		public string RootFolder
		{
			get { return Path.Combine(Path.GetTempPath(), "AllalioOpenedFiles"); }
		}

		public void OpenFile(string fileName, Guid entityId, byte[] data)
		{
			var folder = Path.Combine(RootFolder, entityId.ToString("N"));
			Directory.CreateDirectory(folder);
			var path = Path.Combine(folder, Path.GetFileName(fileName));
			File.WriteAllBytes(path, data ?? new byte[0]);
			var watcher = new FileSystemWatcher(folder, Path.GetFileName(path)) { NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size };
			watcher.Changed += (s, e) => OnChanged(path, entityId);
			watcher.EnableRaisingEvents = true;
			lock (watchers)
				watchers.Add(watcher);
			try
			{
				Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
			}
			catch (Exception ex)
			{
				// the caller's error path shows the user why no program opened it
				log4net.LogManager.GetLogger(typeof(BfcFileWatcher)).Warn("Cannot open " + path, ex);
				throw;
			}
		}

		private void OnChanged(string path, Guid entityId)
		{
			byte[] data;
			try
			{
				data = File.ReadAllBytes(path);
			}
			catch (IOException)
			{
				return;
			}
			var handler = FileChanged;
			if (handler != null)
				handler(this, new BfcWatchedFileChangedEventArgs(path, entityId, data));
		}

		public void Dispose()
		{
			lock (watchers)
			{
				foreach (var watcher in watchers)
					watcher.Dispose();
				watchers.Clear();
			}
		}
	}
}

namespace Allalio.Cm.Shared
{
	/// <summary>An e-mail template entity item: subject and body with merge fields.</summary>
	public interface IDBfEmailTemplate : IBfBaseEntityItem
	{
		string Subject { get; set; }

		string Body { get; set; }
	}
}

namespace Allalio
{
	/// <summary>Images by name, and fonts of another style.</summary>
	public static class AllalioImageExtensions
	{
		private static readonly Dictionary<string, Image> cache = new Dictionary<string, Image>(StringComparer.OrdinalIgnoreCase);

		/// <summary>The image embedded (as name.png) in a loaded assembly, else a blank 16x16 placeholder.</summary>
		public static Image ImageSafe(this string name)
		{
			lock (cache)
			{
				Image image;
				if (name != null && cache.TryGetValue(name, out image))
					return image;
				image = Find(name) ?? new Bitmap(16, 16);
				if (name != null)
					cache[name] = image;
				return image;
			}
		}

		private static Image Find(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			var suffix = "." + name + ".png";
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
			{
				string resource;
				try
				{
					resource = asm.GetManifestResourceNames().FirstOrDefault(r => r.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));
				}
				catch (NotSupportedException)
				{
					continue;
				}
				if (resource == null)
					continue;
				using (var stream = asm.GetManifestResourceStream(resource))
					if (stream != null)
						return new Bitmap(Image.FromStream(stream));
			}
			return null;
		}

		/// <summary>The font with the given style (same family and size), from a shared cache.</summary>
		public static Font GetFontDef(this Font font, FontStyle style)
		{
			return FontDictionary.GetFont(font, style);
		}

		private static readonly Allalio.Components.MessageBroker.AllalioFontDictionary FontDictionary = new Allalio.Components.MessageBroker.AllalioFontDictionary();
	}
}

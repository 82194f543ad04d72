// Stand-in for the maker's framework: smaller helpers (window messages to forms, the older data object base,
// domain user and group lists on a machine without a domain, interface property lists, module loading, embedded images,
// icons of files, image combo items, data object binding lists, service holders).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Allalio.Components.AppEnv;
using Allalio.Components.MessageDialog;

namespace Allalio
{
	/// <summary>Window messages to WinForms controls.</summary>
	public static class AllalioControlExtensions
	{
		private const int SC_MINIMIZE = 0xF020, SC_MAXIMIZE = 0xF030, SC_CLOSE = 0xF060, SC_RESTORE = 0xF120;

		/// <summary>Carries out the message on the control (system commands: minimize, maximize, restore, close).</summary>
		public static int SendMessage(this Control control, AllalioMessageKind message, int wParam, int lParam)
		{
			var form = control as Form;
			if (message != AllalioMessageKind.SysCommand || form == null)
				return 0;
			switch (wParam & 0xFFF0)
			{
				case SC_MINIMIZE: form.WindowState = FormWindowState.Minimized; break;
				case SC_MAXIMIZE: form.WindowState = FormWindowState.Maximized; break;
				case SC_RESTORE: form.WindowState = FormWindowState.Normal; break;
				case SC_CLOSE: form.Close(); break;
				default: return 0;
			}
			return 1;
		}
	}
}

namespace Vqs.Components.DataObject
{
	/// <summary>The older name of the base data object.</summary>
	[Serializable]
	public class VqsBaseDataObject : Allalio.Components.DataObject.AllalioBaseDataObject
	{
		protected VqsBaseDataObject() { }

		protected VqsBaseDataObject(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}

namespace Vqs.Components.DataObjectTracker
{
	/// <summary>The older name of the property change arguments of the tracker; the tracker's arguments
	/// (AllalioObjectPropertyChangedEventArgs) derive from it, so handlers written for it accept them.</summary>
	public class VqsObjectPropertyChangedEventArgs : AllalioObjectPropertyEventArgs
	{
		public VqsObjectPropertyChangedEventArgs(object dataObject, string propertyName) : base(dataObject, propertyName) { }
	}
}

namespace Allalio.Components.ActiveDirectory
{
	/// <summary>Users and groups of the domain. This machine has no directory: the domain is the user's own, with the local user and the machine's groups.</summary>
	public static class AllalioActiveDirectoryHelper
	{
		/// <summary>The directory domain: none here (no directory service), so this machine's own, the user's domain name.</summary>
		public static string CurrentDomain
		{
			get { return Environment.UserDomainName; }
		}

		/// <summary>The user names of the domain (here: the current user when the domain is the user's own).</summary>
		public static string[] GetUserNames(string domainName)
		{
			return string.Equals(domainName, Environment.UserDomainName, StringComparison.OrdinalIgnoreCase)
				? new[] { Environment.UserName }
				: new string[0];
		}

		/// <summary>
		/// The group names of the domain (here: the groups of this machine's /etc/group when the domain is the user's own); as in
		/// a directory a name names one account, so a group named as a user (the user's own group) is left to the user.
		/// </summary>
		public static string[] GetGroupNames(string domainName)
		{
			return string.Equals(domainName, Environment.UserDomainName, StringComparison.OrdinalIgnoreCase) && File.Exists("/etc/group")
				? File.ReadLines("/etc/group").Select(i => i.Split(':')[0]).Where(i => i.Length > 0)
					.Except(GetUserNames(domainName), StringComparer.OrdinalIgnoreCase).ToArray()
				: new string[0];
		}
	}
}

namespace Allalio.Components.InterfaceParser
{
	/// <summary>An interface with its properties (its own and those of the interfaces it extends), by name.</summary>
	public class AllalioInterfaceInfo
	{
		public AllalioInterfaceInfo(Type type)
		{
			Type = type;
			Properties = new Dictionary<string, PropertyInfo>();
			foreach (var t in new[] { type }.Concat(type.GetInterfaces()))
				foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
					if (!Properties.ContainsKey(p.Name))
						Properties.Add(p.Name, p);
		}

		public Type Type { get; private set; }

		public Dictionary<string, PropertyInfo> Properties { get; private set; }

		public override string ToString()
		{
			return Type.Name;
		}
	}

	public static class AllalioInterfaceParser
	{
		/// <summary>One info per distinct interface type given.</summary>
		public static AllalioInterfaceInfo[] ParseInterfaces(IEnumerable<Type> interfaces)
		{
			return (interfaces ?? new Type[0]).Where(i => i != null && i.IsInterface).Distinct().Select(i => new AllalioInterfaceInfo(i)).ToArray();
		}
	}
}

namespace Allalio.Components.ModuleSupport
{
	/// <summary>A module assembly file found beside the program.</summary>
	public class AllalioModuleInfo
	{
		public AllalioModuleInfo(string assemblyName, string path)
		{
			AssemblyName = assemblyName;
			Path = path;
		}

		public string AssemblyName { get; private set; }

		public string Path { get; private set; }
	}

	public static class AllalioModuleTools
	{
		/// <summary>The assemblies (*.dll) in the program folder whose names start with "Allalio.".</summary>
		public static AllalioModuleInfo[] FindModules()
		{
			var dir = AppDomain.CurrentDomain.BaseDirectory;
			return Directory.GetFiles(dir, "Allalio.*.dll")
				.Select(f => new AllalioModuleInfo(System.IO.Path.GetFileNameWithoutExtension(f), f))
				.ToArray();
		}

		/// <summary>Loads the module's assembly.</summary>
		public static Assembly LoadModule(AllalioModuleInfo module)
		{
			return Assembly.LoadFrom(module.Path);
		}
	}
}

namespace Allalio.Components.ModuleSupport
{
	/// <summary>
	/// Makes the configuration's strings available before a module runs. In this stand-in a string's value is its key,
	/// so there are no string items to add and the configuration is left as it is.
	/// </summary>
	public class AllalioConfigurationStringItemUpdater : Allalio.Configuration.IAllalioConfigurationUpdater
	{
		public void UpdateConfiguration(Allalio.Configuration.IAllalioConfiguration configuration)
		{
			if (configuration == null)
				throw new ArgumentNullException("configuration");
		}
	}
}

namespace Allalio.Components.ResourceTools
{
	/// <summary>Images embedded in assemblies.</summary>
	public static class AllalioResourceTools
	{
		public static Image FindImageStrong<T>(string name, string extension)
		{
			return FindImageStrong(typeof(T).Assembly, name, extension);
		}

		/// <summary>The embedded image whose resource name ends with "name.extension"; a blank 16x16 image when there is none.</summary>
		public static Image FindImageStrong(Assembly assembly, string name, string extension)
		{
			var suffix = "." + name + extension;
			var resource = assembly.GetManifestResourceNames().FirstOrDefault(r => r.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));
			if (resource != null)
				using (var stream = assembly.GetManifestResourceStream(resource))
					if (stream != null)
						return new Bitmap(Image.FromStream(stream));
			return new Bitmap(16, 16);
		}
	}
}

namespace Allalio.Components.Controls
{
	public static class AllalioIcons2
	{
		/// <summary>The icon the system associates with the file, or a blank icon.</summary>
		public static Icon IconFromFile(string fileName)
		{
			try
			{
				var icon = File.Exists(fileName) ? Icon.ExtractAssociatedIcon(fileName) : null;
				if (icon != null)
					return icon;
			}
			catch (Exception)
			{
			}
			using (var bmp = new Bitmap(16, 16))
				return Icon.FromHandle(bmp.GetHicon());
		}
	}
}

namespace Allalio.Components.Controls.ImageComboLookupEditor
{
	/// <summary>An item of an image combo box: value, text, image.</summary>
	public interface IAllalioImageComboBoxItem
	{
		object Value { get; }

		string Description { get; }

		Image Image { get; }
	}

	public class AllalioImageComboBoxItem : IAllalioImageComboBoxItem
	{
		public AllalioImageComboBoxItem(object value, string description, Image image)
		{
			Value = value;
			Description = description;
			Image = image;
		}

		public object Value { get; private set; }

		public string Description { get; private set; }

		public Image Image { get; private set; }

		/// <summary>An item whose value is the lookup value (value, description).</summary>
		public static AllalioImageComboBoxItem CreateWithValueAsLookup(object value, string description, Image image)
		{
			return new AllalioImageComboBoxItem(new Allalio.Components.Data.AllalioLookupValue(value, description), description, image);
		}

		public override bool Equals(object obj)
		{
			var other = obj as IAllalioImageComboBoxItem;
			return other != null && Equals(Value, other.Value);
		}

		public override int GetHashCode()
		{
			return Value == null ? 0 : Value.GetHashCode();
		}

		public override string ToString()
		{
			return Description;
		}
	}
}

namespace Allalio.Components.BindingList
{
	/// <summary>A binding list of data objects; AddNew makes a new object of T's implementation.</summary>
	public class AllalioDataObjectBindingList<T> : BindingList<T>
	{
		public AllalioDataObjectBindingList() { }

		public AllalioDataObjectBindingList(IList<T> items) : base(items) { }

		/// <summary>Makes the new items (T may be an interface); without it, T's public parameterless constructor is used.</summary>
		public Func<T> ItemFactory { get; set; }

		protected override object AddNewCore()
		{
			// an interface's items are data objects made for it
			if (ItemFactory == null && typeof(T).IsInterface)
				ItemFactory = () => (T)Activator.CreateInstance(Allalio.Bf.Client.Mvc.Controllers.NewDataSource.MvcDataObjectTypeBuilder.Build(
					typeof(Allalio.Components.DataObject.AllalioBaseDataObject), new[] { typeof(T) }));
			if (ItemFactory == null)
				return base.AddNewCore();
			var item = ItemFactory();
			Add(item);
			return item;
		}

		// a change of an item's property is a change of the list (as BindingList does for items of a T that tells its changes)
		protected override void InsertItem(int index, T item) { base.InsertItem(index, item); Watch(item, true); }
		protected override void SetItem(int index, T item) { Watch(this[index], false); base.SetItem(index, item); Watch(item, true); }
		protected override void RemoveItem(int index) { Watch(this[index], false); base.RemoveItem(index); }
		protected override void ClearItems() { foreach (var item in this) Watch(item, false); base.ClearItems(); }

		private void Watch(T item, bool watch)
		{
			var notifying = item as INotifyPropertyChanged;
			if (notifying == null || typeof(INotifyPropertyChanged).IsAssignableFrom(typeof(T))) return;
			notifying.PropertyChanged -= ItemPropertyChanged;
			if (watch) notifying.PropertyChanged += ItemPropertyChanged;
		}

		private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var index = IndexOf((T)sender);
			if (index >= 0 && RaiseListChangedEvents)
				OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index, TypeDescriptor.GetProperties(sender).Find(e.PropertyName ?? string.Empty, false)));
		}
	}
}

namespace Allalio.Components.ServiceProvider
{
	/// <summary>An object holding the services of a view template.</summary>
	public interface IAllalioServiceProviderHolder
	{
		Allalio.Bf.Client.Mvc.MvcTemplateServices Services { get; }
	}
}

namespace Allalio.Diagnostics
{
	/// <summary>A connection string that cannot be used.</summary>
	[Serializable]
	public class AllalioInvalidConnectionStringException : Exception
	{
		public AllalioInvalidConnectionStringException() { }

		public AllalioInvalidConnectionStringException(string message) : base(message) { }

		public AllalioInvalidConnectionStringException(string message, Exception inner) : base(message, inner) { }

		protected AllalioInvalidConnectionStringException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}

// Stand-in for the maker's framework: message broker attributes (the event key a member publishes or subscribes;
// the controllers' host connects them), UI colours and fonts, database provider names.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Allalio.Components.MessageBroker
{
	/// <summary>The method handles the event published under the key (a name or an enum value); lower priorities run first.</summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
	public class SubscribeAttribute : Attribute
	{
		public SubscribeAttribute(object eventKey) : this(eventKey, 0) { }

		public SubscribeAttribute(object eventKey, int priority)
		{
			EventKey = eventKey;
			Priority = priority;
		}

		public object EventKey { get; private set; }

		public int Priority { get; private set; }
	}

	/// <summary>The event publishes under the key (a name or an enum value).</summary>
	[AttributeUsage(AttributeTargets.Event | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
	public class PublishAttribute : Attribute
	{
		public PublishAttribute(object eventKey)
		{
			EventKey = eventKey;
		}

		public object EventKey { get; private set; }
	}

	/// <summary>Text colours used by the views.</summary>
	public static class AllalioColors
	{
		public static Color GrayedTextColor
		{
			get { return SystemColors.GrayText; }
		}

		public static Color LinkTextColor
		{
			get { return Color.Blue; }
		}
	}

	/// <summary>Fonts derived from other fonts, cached.</summary>
	public class AllalioFontDictionary
	{
		private static readonly AllalioFontDictionary shared = new AllalioFontDictionary();
		private readonly Dictionary<Tuple<string, float, GraphicsUnit, FontStyle>, Font> fonts = new Dictionary<Tuple<string, float, GraphicsUnit, FontStyle>, Font>();

		/// <summary>The font with the given style (same family and size).</summary>
		public Font GetFont(Font font, FontStyle style)
		{
			if (font.Style == style)
				return font;
			var key = Tuple.Create(font.FontFamily.Name, font.Size, font.Unit, style);
			lock (fonts)
			{
				Font result;
				if (!fonts.TryGetValue(key, out result))
					fonts[key] = result = new Font(font, style);
				return result;
			}
		}

		/// <summary>The bold variant of the font, from a shared cache.</summary>
		public static Font GetBoldFontDef(Font font)
		{
			return shared.GetFont(font, font.Style | FontStyle.Bold);
		}
	}

	/// <summary>Database provider names from connection strings.</summary>
	public static class AllalioDatabaseProviders
	{
		public const string Firebird = "Firebird";
		public const string MsSql = "MSSQL";

		/// <summary>"Firebird" or "MSSQL" as the connection string shows (an explicit Provider= value wins); empty when unknown.</summary>
		public static string GetProviderName(string connectionString)
		{
			if (string.IsNullOrEmpty(connectionString))
				return string.Empty;
			foreach (var part in connectionString.Split(';'))
			{
				var kv = part.Split(new[] { '=' }, 2);
				if (kv.Length == 2 && kv[0].Trim().Equals("Provider", StringComparison.OrdinalIgnoreCase))
					return kv[1].Trim();
			}
			var s = connectionString.ToLowerInvariant();
			if (s.Contains(".fdb") || s.Contains(".gdb") || s.Contains("servertype") || s.Contains("firebird"))
				return Firebird;
			if (s.Contains("initial catalog") || s.Contains("integrated security") || s.Contains("data source") || s.Contains("sqlserver"))
				return MsSql;
			return string.Empty;
		}
	}
}

namespace Vqs.Components.MessageBroker
{
	/// <summary>The older name of Allalio.Components.MessageBroker.SubscribeAttribute.</summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
	public class SubscribeAttribute : Allalio.Components.MessageBroker.SubscribeAttribute
	{
		public SubscribeAttribute(object eventKey) : base(eventKey) { }

		public SubscribeAttribute(object eventKey, int priority) : base(eventKey, priority) { }
	}
}

namespace System
{
	/// <summary>The older name of the views' text colours.</summary>
	public static class VqsColors
	{
		public static Drawing.Color GrayedTextColor
		{
			get { return Allalio.Components.MessageBroker.AllalioColors.GrayedTextColor; }
		}
	}
}

namespace Allalio
{
	/// <summary>A three-state flag: not set (use the default), true or false.</summary>
	public enum AllalioDefBool
	{
		Default,
		True,
		False
	}
}

namespace Allalio.Components.MessageDialog
{
	/// <summary>The symbol of a message box.</summary>
	public enum AllalioMessageBoxSymbol
	{
		None,
		Information,
		Question,
		Warning,
		Error
	}

	/// <summary>Window messages the programs send to their forms.</summary>
	public enum AllalioMessageKind
	{
		SysCommand = 0x0112
	}
}

// Stand-in for the maker's application server: an in-process server whose state lives in one data folder (XML files and backup files).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.BasicTypes;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Dtl.Exceptions;
using ProtoBuf;

namespace Allalio.Bf.Client.Connection
{
	/// <summary>
	/// The application server stand-in. One instance per data folder: the folder named by the environment variable
	/// ALLALIO_SERVER_DATA, else LocalApplicationData/Allalio/ServerData. A new folder is seeded from the embedded ServerSeed.xml.
	/// Files: server.xml (port, first-use date, licence keys, mail settings, shared folder), databases.xml, users.xml,
	/// content/&lt;id&gt;.xml (configuration and records of a database), events.xml, backups/*.dbk, uploads/.
	/// </summary>
	internal sealed partial class BfcServerStandIn
	{
		public const string DataFolderVariable = "ALLALIO_SERVER_DATA";
		public const string PortVariable = "ALLALIO_SERVER_PORT";
		public const int DefaultPort = 6495;
		const string SeedResourceName = "Allalio.ServerSeed.xml";
		const int TrialDays = 30;

		static readonly Dictionary<string, BfcServerStandIn> servers = new Dictionary<string, BfcServerStandIn>(StringComparer.OrdinalIgnoreCase);

		readonly object sync = new object();
		readonly List<BfcConnectionSession> sessions = new List<BfcConnectionSession>();
		XDocument server, databases, users, events;

		BfcServerStandIn(string folder)
		{
			DataFolder = folder;
			// the first turn loads the folder (and seeds a new one)
			OnSharedFolder(() => { });
			// a program that ends drops its connections (its locks and logged-on users are left to the others)
			System.Windows.Forms.Application.ApplicationExit += (sender, e) => OnSharedFolder(() => sessions.Clear());
		}

		public string DataFolder { get; private set; }

		/// <summary>The server of the data folder currently configured.</summary>
		public static BfcServerStandIn Current
		{
			get
			{
				var folder = Environment.GetEnvironmentVariable(DataFolderVariable);
				if (string.IsNullOrEmpty(folder))
					folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Allalio", "ServerData");
				folder = Path.GetFullPath(folder);
				lock (servers)
				{
					BfcServerStandIn instance;
					if (!servers.TryGetValue(folder, out instance)) servers[folder] = instance = new BfcServerStandIn(folder);
					return instance;
				}
			}
		}

		public int Port
		{
			get
			{
				int port;
				var variable = Environment.GetEnvironmentVariable(PortVariable);
				if (!string.IsNullOrEmpty(variable) && int.TryParse(variable, out port)) return port;
				return (int?)server.Root.Attribute("Port") ?? DefaultPort;
			}
		}

		public Version ServerVersion
		{
			get { return new Version((string)server.Root.Attribute("ServerVersion") ?? "3.0.0.0"); }
		}

		#region Connect and log on

		/// <summary>Accepts a connection on this machine's names and the server port; anything else is refused like a closed TCP port.</summary>
		public void Accept(BfcConnectionSession session, string host, int port)
		{
			if (!IsLocalHost(host) || port != Port)
				throw new SocketException((int)SocketError.ConnectionRefused);
			lock (sync)
			{
				if (!sessions.Contains(session)) sessions.Add(session);
			}
			Log("Info", "ClientConnected", null, null, host + ":" + port);
		}

		public void Release(BfcConnectionSession session)
		{
			OnSharedFolder(() => { sessions.Remove(session); });
		}

		static bool IsLocalHost(string host)
		{
			if (string.IsNullOrEmpty(host)) return false;
			host = host.Trim().TrimEnd('.');
			if (host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || host == "127.0.0.1" || host == "::1"
				|| host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase)) return true;
			try
			{
				var name = Dns.GetHostName();
				if (host.Equals(name, StringComparison.OrdinalIgnoreCase)) return true;
				var first = name.Split('.')[0];
				return host.Split('.')[0].Equals(first, StringComparison.OrdinalIgnoreCase) && host.Contains(".");
			}
			catch (SocketException)
			{
				return false;
			}
		}

		/// <summary>Checks the password of a user of the database and returns the session's user info.</summary>
		public BfcAuthUserInfo LogOn(Guid databaseId, string userName, string password)
		{
			return OnSharedFolder(() =>
			{
				var database = FindDatabase(databaseId);
				if (database == null) throw new BfdServerException("DatabaseNotFound", databaseId);
				if (!(bool)database.Attribute("Active")) throw new BfdServerException("DatabaseIsNotActive", (string)database.Attribute("Name"));
				var user = users.Root.Elements("User").FirstOrDefault(u => (Guid)u.Attribute("Database") == databaseId
					&& string.Equals((string)u.Attribute("Name"), userName ?? string.Empty, StringComparison.OrdinalIgnoreCase));
				if (user == null || (user.Attribute("Hash") == null || Hash((string)user.Attribute("Salt"), password) != (string)user.Attribute("Hash")) && !HasCodeHash(user, password))
				{
					Log("Warning", "AuthenticationFailed", databaseId, userName, null);
					throw new BfdAuthenticationException("InvalidUserNameOrPassword");
				}
				Log("Info", "UserLoggedOn", databaseId, userName, null);
				return new BfcAuthUserInfo
				{
					DatabaseId = databaseId,
					UserId = (Guid)user.Attribute("Id"),
					UserName = (string)user.Attribute("Name"),
					UserDisplayName = (string)user.Attribute("DisplayName") ?? (string)user.Attribute("Name"),
					IsAdministrator = (bool?)user.Attribute("Administrator") ?? false
				};
			});
		}

		public bool IsDatabaseActive(Guid databaseId)
		{
			return OnSharedFolder(() =>
			{
				var database = FindDatabase(databaseId);
				return database != null && (bool)database.Attribute("Active");
			});
		}

		static string Hash(string salt, string password)
		{
			using (var sha = SHA256.Create())
				return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes((salt ?? string.Empty) + (password ?? string.Empty))).Select(b => b.ToString("x2")));
		}

		#endregion

		#region Storage

		string FilePath(string name) { return Path.Combine(DataFolder, name); }
		string BackupFolder { get { return Path.Combine(DataFolder, "backups"); } }
		string ContentPath(Guid databaseId) { return Path.Combine(DataFolder, "content", databaseId.ToString("D") + ".xml"); }

		void Load()
		{
			Directory.CreateDirectory(DataFolder);
			if (!File.Exists(FilePath("databases.xml"))) Seed();
			server = XDocument.Load(FilePath("server.xml"));
			databases = XDocument.Load(FilePath("databases.xml"));
			users = XDocument.Load(FilePath("users.xml"));
			events = File.Exists(FilePath("events.xml")) ? XDocument.Load(FilePath("events.xml")) : new XDocument(new XElement("Events"));
		}

		void Seed()
		{
			XDocument seed;
			using (var stream = OpenSeed())
				seed = XDocument.Load(stream);
			var root = seed.Root;
			var serverElement = new XElement(root.Element("Server"));
			serverElement.SetAttributeValue("FirstUse", DateTime.UtcNow.ToString("o"));
			serverElement.SetAttributeValue("SharedBufferFolder", BackupFolder);
			Save(new XDocument(serverElement), FilePath("server.xml"));
			Save(new XDocument(new XElement(root.Element("Users"))), FilePath("users.xml"));
			Directory.CreateDirectory(Path.Combine(DataFolder, "content"));
			Directory.CreateDirectory(BackupFolder);
			foreach (var content in root.Element("Contents").Elements("Content"))
			{
				var copy = new XElement("Content", content.Elements());
				// every record carries the time it was last written (its ModifiedStamp)
				foreach (var record in copy.Elements("Records").Elements("Record"))
					record.SetAttributeValue("Stamp", DateTimeOffset.Now.ToString("o", System.Globalization.CultureInfo.InvariantCulture));
				Save(new XDocument(copy), ContentPath((Guid)content.Attribute("Database")));
			}
			Save(new XDocument(new XElement(root.Element("Databases"))), FilePath("databases.xml"));
		}

		static Stream OpenSeed()
		{
			var assembly = typeof(BfcServerStandIn).Assembly;
			var stream = assembly.GetManifestResourceStream(SeedResourceName)
				?? assembly.GetManifestResourceNames().Where(n => n.EndsWith("ServerSeed.xml", StringComparison.OrdinalIgnoreCase))
					.Select(n => assembly.GetManifestResourceStream(n)).FirstOrDefault();
			if (stream != null) return stream;
			var file = Path.Combine(Path.GetDirectoryName(assembly.Location) ?? ".", "ServerSeed.xml");
			if (File.Exists(file)) return File.OpenRead(file);
			throw new InvalidOperationException("The server seed data (ServerSeed.xml) is missing from " + assembly.FullName + ".");
		}

		void SaveServer() { Save(server, FilePath("server.xml")); }
		void SaveDatabases() { Save(databases, FilePath("databases.xml")); }
		void SaveUsers() { Save(users, FilePath("users.xml")); }

		XElement FindDatabase(Guid id)
		{
			return databases.Root.Elements("Database").FirstOrDefault(d => (Guid)d.Attribute("Id") == id);
		}

		XElement GetDatabase(Guid id)
		{
			var database = FindDatabase(id);
			if (database == null) throw new BfdServerException("DatabaseNotFound", id);
			return database;
		}

		XElement LoadContent(Guid databaseId)
		{
			var path = ContentPath(databaseId);
			return File.Exists(path) ? XDocument.Load(path).Root : new XElement("Content", new XElement("Entities"), new XElement("Records"));
		}

		void SaveContent(Guid databaseId, XElement content)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(ContentPath(databaseId)));
			Save(new XDocument(new XElement(content)), ContentPath(databaseId));
		}

		/// <summary>A copy of the stored content (entity configuration, records, committed configuration) of a database.</summary>
		public XElement GetDatabaseContent(Guid databaseId)
		{
			lock (sync) return new XElement(LoadContent(databaseId));
		}

		void Log(string level, string message, Guid? databaseId, string user, string description)
		{
			OnSharedFolder(() =>
			{
				var database = databaseId.HasValue ? FindDatabase(databaseId.Value) : null;
				events.Root.AddFirst(new XElement("Event",
					new XAttribute("Id", Guid.NewGuid()),
					new XAttribute("TimeStamp", DateTime.Now.ToString("o")),
					new XAttribute("Level", level),
					new XAttribute("Message", message),
					new XAttribute("Database", database == null ? string.Empty : (string)database.Attribute("Name")),
					new XAttribute("DatabaseUser", user ?? string.Empty),
					new XAttribute("ScopeName", "Server"),
					new XAttribute("Description", description ?? string.Empty)));
				foreach (var old in events.Root.Elements("Event").Skip(1000).ToList()) old.Remove();
				Save(events, FilePath("events.xml"));
			});
		}

		#endregion
	}
}

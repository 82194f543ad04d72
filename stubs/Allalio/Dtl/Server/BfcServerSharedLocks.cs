// Stand-in for the maker's application server: programs on one data folder (a second start with /multiple) see each other's edit locks and logged-on users.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Allalio.Bf.Client.Connection
{
	internal sealed partial class BfcServerStandIn
	{
		readonly Guid program = Guid.NewGuid();
		readonly int process = Process.GetCurrentProcess().Id;
		XElement[] otherLocks = new XElement[0], otherLogOns = new XElement[0];
		string sharedLocks = new XDocument(new XElement("Locks")).ToString();

		/// <summary>
		/// At the start of a turn: the edit locks the other programs on the data folder hold (locks.xml, a Lock with the
		/// entity, the program and its user) replace those read at the last turn in entityLocks, each held by a session
		/// standing for its user, so the existing checks refuse them with the user's name.
		/// </summary>
		void ReadSharedLocks()
		{
			foreach (var held in otherLocks) entityLocks.Remove((Guid)held.Attribute("Entity"));
			var path = FilePath("locks.xml");
			var locks = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("Locks"));
			sharedLocks = locks.ToString();
			// those of a program whose process has ended (without disconnecting) are dropped
			var others = locks.Root.Elements().Where(l => (Guid)l.Attribute("Program") != program && Running((int?)l.Attribute("Process"))).ToList();
			otherLocks = others.Where(l => l.Name == "Lock").ToArray();
			otherLogOns = others.Where(l => l.Name == "LogOn").ToArray();
			foreach (var held in otherLocks)
			{
				var owner = new BfcConnectionSession();
				owner.SetLogOn(Guid.Empty, new BfcAuthUserInfo { UserId = (Guid)held.Attribute("UserId"), UserDisplayName = (string)held.Attribute("User") });
				entityLocks[(Guid)held.Attribute("Entity")] = owner;
			}
		}

		/// <summary>At the end of a turn: writes the other programs' locks and logged-on users (LogOn, a database and user)
		/// and those of this program's connected sessions (a program that ends disconnects, and so leaves its locks to the others).</summary>
		void WriteSharedLocks()
		{
			var own = entityLocks.Where(l => sessions.Contains(l.Value)).Select(l =>
			{
				var user = l.Value.AuthenticatedUserInfos.FirstOrDefault() ?? new BfcAuthUserInfo();
				return new XElement("Lock", new XAttribute("Entity", l.Key), new XAttribute("Program", program), new XAttribute("Process", process), new XAttribute("UserId", user.UserId), new XAttribute("User", user.UserDisplayName ?? user.UserName ?? ""));
			}).Concat(sessions.SelectMany(s => s.AuthenticatedUserInfos).Select(i =>
				new XElement("LogOn", new XAttribute("Program", program), new XAttribute("Process", process), new XAttribute("Database", i.DatabaseId), new XAttribute("UserId", i.UserId))));
			// in the order of the programs, so that the file is written only when something in it changed
			var locks = new XDocument(new XElement("Locks", otherLocks.Concat(otherLogOns).Concat(own).OrderBy(e => (string)e.Attribute("Program"))));
			if (locks.ToString() != sharedLocks) Save(locks, FilePath("locks.xml"));
		}

		static bool Running(int? id)
		{
			try { return id == null || !Process.GetProcessById(id.Value).HasExited; }
			catch (ArgumentException) { return false; }
		}
	}
}

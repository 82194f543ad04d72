// Stand-in for the maker's framework: configuration-side contracts of the host (auto-save, local settings).
using System;
using Allalio.Bf;
using Allalio.Bf.Server.EntityManager.Configuration;

namespace Allalio.Bf.Client.Mvc.Configuration
{
    /// <summary>Saves the configuration differences on a timer.</summary>
    public interface IMvcAutoSaveConfigurationService
    {
        int Timeout { get; set; }
        bool Enabled { get; set; }
        /// <summary>Saves soon, without waiting for the timeout.</summary>
        void ForceSave();
    }

    /// <summary>The default auto-save service: it keeps its values and saves nothing.</summary>
    public class MvcAutoSaveConfigurationServiceNull : IMvcAutoSaveConfigurationService
    {
        public int Timeout { get; set; }
        public bool Enabled { get; set; }
        public void ForceSave() { }
    }

    /// <summary>Settings of the program stored on this machine.</summary>
    public interface IMvcLocalApplicationConfiguration : Allalio.Bf.Client.Configuration.IBfcLocalApplicationSettingsProvider
    {
        bool IsInitialized { get; }
        void SaveDifference();
        /// <summary>Keeps the language of the user interface (a culture name) for the next starts.</summary>
        void SetLanguage(string cultureInfoName);
    }

    /// <summary>Creates the sub views of an options page (named by BfOptionsSubviewInitializer on the page's row interface).</summary>
    public interface IMvcOptionsSubViewInitializer
    {
        System.Collections.Generic.IEnumerable<Allalio.Bf.Configuration.ICfgView> Init(Allalio.Bf.Configuration.Views.GridView.IBfViewsBuilder viewsBuilder);
    }
    public interface ICfgPrintSettings { }
    public interface ICfgViewPrintSettings { }
}

namespace Allalio.Bf.Client.Mvc
{
    using Allalio.Bf.Client.AdminView.Controllers.AdminView;
    using Allalio.Configuration;

    /// <summary>The views configuration of one database, as the client sees it.</summary>
    public interface IBfcDatabaseClientViewsConfiguration : IAllalioConfiguration, IBfcBaseDatabaseConfiguration
    {
        void Reload();
        /// <summary>The database the configuration belongs to (null until loaded).</summary>
        Allalio.Bf.Dtl.BfDatabaseFilesMetaData DatabaseInfo { get; }
        Allalio.Bf.Server.EntityManager.Configuration.ICfgEntityInfo FindEntityInfo(string metaName);
        Allalio.Bf.Configuration.RibbonBar.BfFavoriteViewItem[] GetFavoriteViews();
        /// <summary>The localized text of the key (the key itself in the stand-in).</summary>
        string GetStringValueOrDefault(string key);
    }

    /// <summary>Searches configuration trees.</summary>
    public static class MvcConfigurationSearch
    {
        /// <summary>The first node of type T below the root (depth first) matching the predicate; null when none.</summary>
        public static T FindNode<T>(IAllalioConfiguration configuration, System.Func<T, bool> predicate) where T : class
        {
            return configuration == null || configuration.Root == null ? null : FindNode(configuration.Root, predicate);
        }

        public static T FindNode<T>(IAllalioConfigurationNode node, System.Func<T, bool> predicate) where T : class
        {
            var t = node as T;
            if (t != null && predicate(t)) return t;
            foreach (var child in node.ChildNodes)
            {
                var found = FindNode(child, predicate);
                if (found != null) return found;
            }
            return null;
        }
    }

    /// <summary>The views configuration of the server's system database.</summary>
    public interface IBfcSystemDatabaseClientViewsConfiguration : IBfcDatabaseClientViewsConfiguration
    {
    }

    /// <summary>
    /// The client views configuration of one database. Setting CurrentDatabaseId loads it through Loader (the data
    /// layer sets DefaultLoader); Guid.Empty unloads it.
    /// </summary>
    [Ninject.Core.Singleton]
    public class BfcDatabaseClientViewsConfiguration : AllalioConfiguration, IBfcDatabaseClientViewsConfiguration,
        Allalio.Bf.Client.Mvc.Controllers.Common.IMvcCommonViewsConfiguration
    {
        /// <summary>The category that holds the database's views and their layouts: the whole configuration.</summary>
        public Allalio.Configuration.IAllalioConfigurationNode MainCategory { get { return Root; } }

        private System.Guid currentDatabaseId;

        /// <summary>Loads a database's configuration into the given one (set by the data layer).</summary>
        public static System.Action<BfcDatabaseClientViewsConfiguration, System.Guid> DefaultLoader { get; set; }

        public System.Action<BfcDatabaseClientViewsConfiguration, System.Guid> Loader { get; set; }

        public System.Guid CurrentDatabaseId
        {
            get { return currentDatabaseId; }
            set
            {
                if (currentDatabaseId == value) return;
                currentDatabaseId = value;
                if (value == System.Guid.Empty) Unload(); else Reload();
            }
        }

        public bool IsInitialized { get; private set; }
        public Allalio.Bf.Dtl.BfDatabaseFilesMetaData DatabaseInfo { get; set; }

        public void Unload()
        {
            Clear();
            DatabaseInfo = null;
            IsInitialized = false;
        }

        public void Reload()
        {
            Unload();
            if (currentDatabaseId == System.Guid.Empty) return;
            // the user's copy of the database's views configuration is kept with the user's settings
            StorePath = Allalio.Components.AllalioPaths.UserAppDataPath;
            FileName = currentDatabaseId.ToString("D") + ".views.xml";
            var loader = Loader ?? DefaultLoader;
            if (loader != null) loader(this, currentDatabaseId);
            // the user's options are read back from the user's copy (the views themselves come from the database)
            var copy = System.IO.File.Exists(FullFileName) ? System.Xml.Linq.XDocument.Load(FullFileName).Root : null;
            var saved = copy == null ? null : copy.Element(typeof(Allalio.Bf.Configuration.OptionsViews.ICfgUserOptions).Name);
            // and so are the user's dashboards
            var dashboards = copy == null ? new System.Xml.Linq.XElement[0] : System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(copy.Elements(), i => System.Linq.Enumerable.Any(i.Elements("_v"),
                v => (string)v.Attribute("n") == "RowType" && v.Value.StartsWith(typeof(Allalio.Bf.Configuration.Dashboard.IDBfDashboardView).FullName + ","))));
            // and the duplicate options last chosen (kept with the options view, a view of the database)
            var duplicateOptions = copy == null ? new System.Xml.Linq.XElement[0] : System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(
                copy.Descendants(typeof(Allalio.Bf.Configuration.DuplicateEntity.ICfgDuplicateOptionsViewData).Name), i => i.Parent.Parent == copy && Allalio.Bf.CfgViewModel.FindView(this, (string)i.Parent.Attribute("ViewName") ?? "") != null),
                i => new System.Xml.Linq.XElement(i.Parent.Name, i.Parent.Attribute("ViewName"), i)));
            if (saved != null || dashboards.Length > 0 || duplicateOptions.Length > 0)
            {
                Allalio.Configuration.AllalioConfigurationDataTypesExtensions.RegisterControlsData(this);
                Merge(new System.Xml.Linq.XDocument(new System.Xml.Linq.XElement("Configuration", saved, dashboards, duplicateOptions)));
            }
            // and the user's switches of the views' additional views (the options' detail panels)
            foreach (var element in copy == null ? new System.Xml.Linq.XElement[0] : copy.Descendants("ICfgAdditionalViewInfo"))
            {
                var owner = Allalio.Bf.CfgViewModel.FindView(this, (string)element.Parent.Attribute("ViewName") ?? "");
                var info = owner == null ? null : System.Linq.Enumerable.FirstOrDefault(Allalio.Bf.CfgViewModel.AdditionalViewInfos(owner, false), i => i.AdditionalViewName == (string)element.Attribute("AdditionalViewName"));
                if (info != null && element.Attribute("Enabled") != null) info.Enabled = (bool)element.Attribute("Enabled");
            }
            // the options views of the database, then the default bars, menus and ribbons of the views
            var kernel = Allalio.Components.AllalioAppKernel.Kernel;
            if (kernel != null)
                foreach (var kind in new[] { "UserOptions", "DefaultBarManagerLayoutUpdater" })
                    Allalio.Configuration.AllalioConfigurationUpdaterExtensions.RunUpdaters(kernel, this, kind,
                        System.Linq.Enumerable.Where(System.AppDomain.CurrentDomain.GetAssemblies(), a => !a.IsDynamic), false);
            IsInitialized = true;
        }

        public Allalio.Bf.Server.EntityManager.Configuration.ICfgEntityInfo FindEntityInfo(string metaName)
        {
            return this.FindEntityInfoByMetaName(metaName, false);
        }

        /// <summary>The favourite views of the user (kept in the user's options).</summary>
        public Allalio.Bf.Configuration.RibbonBar.BfFavoriteViewItem[] GetFavoriteViews()
        {
            var favorites = this.UserOptions().FavoriteViews();
            var names = favorites.ViewNames ?? new string[0];
            return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(names, (name, i) =>
                new Allalio.Bf.Configuration.RibbonBar.BfFavoriteViewItem(name, favorites.LargeIcons != null && i < favorites.LargeIcons.Length && favorites.LargeIcons[i])));
        }

        public string GetStringValueOrDefault(string key) { return key; }
    }

    /// <summary>The client views configuration of the server's system database.</summary>
    [Ninject.Core.Singleton]
    public class BfcSystemDatabaseClientViewsConfiguration : BfcDatabaseClientViewsConfiguration, IBfcSystemDatabaseClientViewsConfiguration
    {
    }
}

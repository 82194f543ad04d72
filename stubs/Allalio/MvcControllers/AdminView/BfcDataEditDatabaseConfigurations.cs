// Stand-in for the maker's framework: the editable configurations (object model and views) of the database opened in the admin window.
using System;
using System.Collections.Generic;
using System.Linq;
using Allalio.Bf.Client.AdminView.Controllers.AdminView;
using Allalio.Bf.Client.Mvc.Controllers.GridView;
using Allalio.Configuration;
using Allalio.Configuration.Validation;
using Ninject.Core;

namespace Allalio.Bf.Client.AdminView
{
    /// <summary>An editable configuration of the database opened in the admin window.</summary>
    public interface IBfcBaseDataEditDatabaseConfiguration : IBfcBaseDatabaseConfiguration, IAllalioConfiguration
    {
        void Reload();
        /// <summary>Checks the configuration tree down to depth levels.</summary>
        AllalioValidationResult Validate(int depth);
        /// <summary>The configuration as data to send to the server (only the changes when onlyDifference).</summary>
        object GetConfigurationData(bool onlyDifference);
    }

    /// <summary>The editable object model (entities, enums, workflows ...) of the opened database.</summary>
    public interface IBfcObjectDataEditDatabaseConfiguration : IBfcBaseDataEditDatabaseConfiguration
    {
    }

    /// <summary>The editable views configuration of the opened database.</summary>
    public interface IBfcViewsDataEditDatabaseConfiguration : IBfcBaseDataEditDatabaseConfiguration
    {
        void ResetModified();
    }

    /// <summary>
    /// Keeps the configuration tree of one database: setting CurrentDatabaseId loads it through Loader (or DefaultLoader,
    /// which the data layer sets; the tree stays empty when there is none), Guid.Empty unloads it.
    /// </summary>
    public abstract class BfcBaseDataEditDatabaseConfiguration : AllalioConfiguration, IBfcBaseDataEditDatabaseConfiguration, IBfcConfigurationReloadSupport
    {
        Guid currentDatabaseId;

        /// <summary>Fills the configuration of a database: (configuration, database id); the configuration's class tells the kind.</summary>
        public static Action<BfcBaseDataEditDatabaseConfiguration, Guid> DefaultLoader { get; set; }

        public Action<BfcBaseDataEditDatabaseConfiguration, Guid> Loader { get; set; }

        public Guid CurrentDatabaseId
        {
            get { return currentDatabaseId; }
            set
            {
                if (currentDatabaseId == value)
                    return;
                currentDatabaseId = value;
                if (value == Guid.Empty)
                    Unload();
                else
                    Reload();
            }
        }

        public bool IsInitialized { get; private set; }

        public void Unload()
        {
            Clear();
            IsInitialized = false;
        }

        public void Reload()
        {
            Clear();
            IsInitialized = false;
            if (currentDatabaseId == Guid.Empty)
                return;
            var loader = Loader ?? DefaultLoader;
            if (loader != null)
                loader(this, currentDatabaseId);
            ResetModified();
            IsInitialized = true;
        }

        /// <summary>Checks the nodes down to depth levels: a list item needs its key values, and siblings of one kind need different keys.</summary>
        public AllalioValidationResult Validate(int depth)
        {
            var result = new AllalioValidationResult();
            Validate(Root as AllalioConfigurationNode, depth, result);
            return result;
        }

        static void Validate(AllalioConfigurationNode node, int depth, AllalioValidationResult result)
        {
            if (node == null || depth <= 0)
                return;
            var seen = new HashSet<string>();
            foreach (var child in node.ChildNodes.OfType<AllalioConfigurationNode>())
            {
                var keyProperties = AllalioConfigurationNodeFactory.KeyProperties(child.NodeType);
                if (keyProperties.Length > 0)
                {
                    var keys = keyProperties.Select(p => Convert.ToString(child.GetPropertyValue(p.Name, p.PropertyType))).ToArray();
                    if (keys.Any(string.IsNullOrEmpty))
                        result.Add(AllalioValidationResultKind.Error, "KeyIsEmpty", child.ToString());
                    else if (!seen.Add(child.NodeType.FullName + "|" + string.Join("|", keys)))
                        result.Add(AllalioValidationResultKind.Error, "KeyIsNotUnique", child.ToString());
                }
                Validate(child, depth - 1, result);
            }
        }

        public object GetConfigurationData(bool onlyDifference)
        {
            return ToXml().ToString();
        }
    }

    [Singleton]
    public class BfcObjectDataEditDatabaseConfiguration : BfcBaseDataEditDatabaseConfiguration, IBfcObjectDataEditDatabaseConfiguration
    {
    }

    [Singleton]
    public class BfcViewsDataEditDatabaseConfiguration : BfcBaseDataEditDatabaseConfiguration, IBfcViewsDataEditDatabaseConfiguration
    {
    }
}

// Stand-in for the maker's framework: url handlers (classes marked [MvcUrlHandler(pattern)]), the urls the program
// builds for them and the kernel extensions that find and run a handler or create a window.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Host;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Configuration;
using Allalio.Components.Data;
using Allalio.Components.Definition;
using DevExpress.Data.Filtering;
using Ninject.Core;

namespace Allalio.Bf.Client.Mvc
{
    /// <summary>A url could not be handled; the message is shown to the user.</summary>
    [Serializable]
    public class MvcUrlHandleException : Exception
    {
        public MvcUrlHandleException(string message) : base(message) { }
    }

    /// <summary>Base of the url handlers: the url must match the class's [MvcUrlHandler] pattern.</summary>
    public abstract class MvcBaseUrlHandler
    {
        [Inject]
        public IMvcMessagingService MessagingService { get; set; }

        public Regex Pattern
        {
            get
            {
                var a = (MvcUrlHandlerAttribute)Attribute.GetCustomAttribute(GetType(), typeof(MvcUrlHandlerAttribute), true);
                return a == null ? null : new Regex(a.Pattern, RegexOptions.IgnoreCase);
            }
        }

        /// <summary>Throws MvcUrlHandleException with the message when the condition fails.</summary>
        public static void Assert(bool condition, string message)
        {
            if (!condition) throw new MvcUrlHandleException(message);
        }

        protected Match GetMatchResults(string url)
        {
            var pattern = Pattern;
            return pattern == null || url == null ? Match.Empty : pattern.Match(url);
        }

        /// <summary>True when the url fits the pattern and the handler may run now.</summary>
        public bool CanHandle(string url)
        {
            return GetMatchResults(url).Success && DoAllowHandle();
        }

        protected virtual bool DoAllowHandle() { return true; }

        protected abstract void DoHandle(Match match);

        protected virtual ICfgView DoFindTargetView(string url) { return null; }

        /// <summary>The view the url opens (the program can start with it), or null.</summary>
        public ICfgView FindTargetView(string url)
        {
            try { return DoFindTargetView(url); }
            catch (MvcUrlHandleException) { return null; }
        }

        /// <summary>Runs the handler; a failed assertion is shown as a warning.</summary>
        public bool Handle(string url)
        {
            try
            {
                DoHandle(GetMatchResults(url));
                return true;
            }
            catch (MvcUrlHandleException ex)
            {
                if (MessagingService != null && !string.IsNullOrEmpty(ex.Message)) MessagingService.ShowLocalizedWarning(ex.Message);
                return false;
            }
        }
    }

    /// <summary>Urls of the entity commands the url handlers accept.</summary>
    public static class BfdUrlBuilder
    {
        private static readonly Regex codePattern = new Regex(@"^\w+://(viewentity|findentity)/(?<code>[a-zA-Z]{1,5}[0-9]+)$", RegexOptions.IgnoreCase);

        public static string ViewEntity(string code) { return "centriqs://viewentity/" + code; }
        public static string FindEntity(string code) { return "pritenex://findentity/" + code; }
        public static string CreateEntity(string entityName) { return "pritenex://createentity/" + entityName; }

        public static string ViewEntities(string entityName, CriteriaOperator filter)
        {
            return "centriqs://viewentities/" + entityName + "/" + HttpUtility.UrlEncode(AllalioCriteriaCoder.EncodeCriteria(filter));
        }

        /// <summary>The entity code of a view / find url, else null.</summary>
        public static string TryGetCode(string url)
        {
            var m = url == null ? Match.Empty : codePattern.Match(url);
            return m.Success ? m.Groups["code"].Value : null;
        }
    }

    /// <summary>Kernel extensions of the host: url handlers and windows.</summary>
    public static class MvcKernelExtensions
    {
        private static List<Type> handlerTypes;

        private static IEnumerable<Type> HandlerTypes
        {
            get
            {
                if (handlerTypes != null) return handlerTypes;
                var result = new List<Type>();
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
                {
                    Type[] types;
                    try { types = asm.GetTypes(); }
                    catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                    catch { continue; }
                    result.AddRange(types.Where(t => !t.IsAbstract && typeof(MvcBaseUrlHandler).IsAssignableFrom(t) && t.IsDefined(typeof(MvcUrlHandlerAttribute), true)));
                }
                return handlerTypes = result;
            }
        }

        /// <summary>The first handler whose pattern matches the url and that may run now; null when none.</summary>
        public static MvcBaseUrlHandler FindUrlHandler(this IKernel kernel, string url)
        {
            if (string.IsNullOrEmpty(url)) return null;
            foreach (var type in HandlerTypes)
            {
                var handler = (MvcBaseUrlHandler)kernel.Get(type);
                if (handler.CanHandle(url)) return handler;
            }
            return null;
        }

        /// <summary>Handles the url; without a handler the url is reported as wrong when showError is set.</summary>
        public static bool HandleUrl(this IKernel kernel, string url, bool showError = true)
        {
            var handler = kernel.FindUrlHandler(url);
            if (handler != null) return handler.Handle(url);
            if (showError) kernel.Get<IMvcMessagingService>().ShowLocalizedWarning("UrlHasWrongFormat", url);
            return false;
        }

        /// <summary>Creates a window through the kernel.</summary>
        public static T CreateForm<T>(this IKernel kernel) where T : Form
        {
            return kernel.Get<T>();
        }
    }
}

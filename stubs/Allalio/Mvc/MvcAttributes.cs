// Stand-in for the maker's framework: controller / view-service / url-handler attributes, their flags and the
// application kind the controllers' checkers read.
using System;

namespace Allalio.Bf.Client.Mvc
{
    [Flags]
    public enum MvcControllerFlags : long
    {
        None = 0, AttachForced = 1, Manual = 1 << 1, RoleViewAtach = 1 << 2, Template = 1 << 3, ClientOnly = 1 << 4,
        AllowWithoutConfiguration = 1 << 5, GridViewData = 1 << 6, DataUpdateControllerFromView = 1 << 7,
        ParentViewUpdateEnabled = 1 << 8, DependOnEntityObjects = 1 << 9, DataSource = 1 << 10, DoShowInController = 1 << 11,
        SingleInstance = 1 << 12, UseChecker = 1 << 13, NotSerializable = 1 << 14, SuppressActivation = 1 << 15,
        Singleton = 1 << 16, CoreController = 1 << 17, DoAccessTrackingImplicit = 1 << 18, AutoSubscribe = 1 << 19,
        NotCloned = 1 << 20, AttachConditional = 1 << 21, DoNotAutoInit = 1 << 22, ServiceController = 1 << 23,
        HasControlBindings = 1 << 24, HasDataSource = 1 << 25
    }

    /// <summary>Marks a class the host attaches to views whose checker accepts them.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class MvcControllerAttribute : Attribute
    {
        public MvcControllerAttribute() { }
        public MvcControllerAttribute(MvcControllerFlags flags) { Flags = flags; }
        public MvcControllerFlags Flags { get; set; }
    }

    /// <summary>Marks an interface a controller offers to the other controllers of its view.</summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public class MvcViewServiceAttribute : Attribute { }

    /// <summary>Marks a url handler with the pattern of the urls it handles.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MvcUrlHandlerAttribute : Attribute
    {
        public MvcUrlHandlerAttribute(string pattern) { Pattern = pattern; }
        public string Pattern { get; private set; }
    }

    /// <summary>Decides whether a controller is attached to a view.</summary>
    public interface IChecker
    {
        bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template);
    }

    public enum BfcMainFormKind { Standart, MDI, ServerManager }

    /// <summary>The kind of the running program.</summary>
    public static class BfcApplication
    {
        public static BfcMainFormKind ApplicationKind { get; set; }

        public static bool IsClientApp(IMvcTemplate template)
        {
            return ApplicationKind != BfcMainFormKind.ServerManager;
        }
    }

    public class MvcFirstEventEventArgs : EventArgs
    {
        public MvcFirstEventEventArgs(bool firstEvent) { FirstEvent = firstEvent; }
        public bool FirstEvent { get; private set; }
    }
}

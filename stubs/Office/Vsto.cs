// Stand-in for the VSTO runtime (Microsoft.Office.Tools, Microsoft.VisualStudio.Tools.Applications)
// that the generated code in ThisAddIn.cs and Globals.Designer.cs calls. VSTO can't be had here.
// The host calls IEntryPoint in VSTO's order and RequestService for the ribbon object.
using System;
using System.Collections.Generic;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index) { }
    }

    public interface IEntryPoint
    {
        void Initialize();
        void InitializeDataBindings();
        void FinishInitialization();
        void OnShutdown();
    }

    public interface ICachedDataProvider
    {
        bool IsCacheInitialized { get; }
        void FillCachedData(object component);
        void StartCaching(object component, string memberName);
        void StopCaching(object component, string memberName);
        bool IsCached(object component, string memberName);
        bool NeedsFill(object component, string memberName);
    }
}

namespace Microsoft.Office.Tools
{
    public class CustomTaskPaneCollection : IDisposable
    {
        public void BeginInit() { }
        public void EndInit() { }
        public void Dispose() { }
    }

    public abstract class AddInBase : Microsoft.VisualStudio.Tools.Applications.Runtime.IEntryPoint
    {
        private readonly IServiceProvider serviceProvider;

        protected AddInBase(IServiceProvider serviceProvider) { this.serviceProvider = serviceProvider; }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        /// <summary>Not cached here: the generated code returns at once when this is null.</summary>
        protected Microsoft.VisualStudio.Tools.Applications.Runtime.ICachedDataProvider DataHost { get { return null; } }

        protected virtual void Initialize() { }
        protected virtual void InitializeDataBindings() { }
        protected virtual void FinishInitialization() { }
        protected virtual void OnStartup() { Startup?.Invoke(this, EventArgs.Empty); }
        protected virtual void OnShutdown() { Shutdown?.Invoke(this, EventArgs.Empty); }
        protected virtual Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject() { return null; }
        protected void BeginInit() { }
        protected void EndInit() { }

        protected T GetHostItem<T>(Type type, string primaryCookie) { return (T)serviceProvider.GetService(type); }

        /// <summary>What Office asks the add-in for its ribbon object.</summary>
        public object RequestService(Guid serviceGuid)
        {
            // Only the ribbon GUID gives an object here; VSTO's AddInBase also answers for other
            // services, such as form regions and custom task panes.
            return serviceGuid == typeof(Microsoft.Office.Core.IRibbonExtensibility).GUID ? CreateRibbonExtensibilityObject() : null;
        }

        void Microsoft.VisualStudio.Tools.Applications.Runtime.IEntryPoint.Initialize() { Initialize(); }
        void Microsoft.VisualStudio.Tools.Applications.Runtime.IEntryPoint.InitializeDataBindings() { InitializeDataBindings(); }
        void Microsoft.VisualStudio.Tools.Applications.Runtime.IEntryPoint.FinishInitialization() { FinishInitialization(); }
        void Microsoft.VisualStudio.Tools.Applications.Runtime.IEntryPoint.OnShutdown() { OnShutdown(); }
    }

    namespace Ribbon
    {
        public class RibbonFactory { }

        public abstract class RibbonCollectionBase
        {
            protected RibbonCollectionBase(RibbonFactory factory) { }
        }
    }

    namespace Outlook
    {
        public interface IFormRegion { }

        public abstract class FormRegionCollectionBase
        {
            protected FormRegionCollectionBase(IList<IFormRegion> list) { }
        }

        public class Factory
        {
            public Microsoft.Office.Tools.Ribbon.RibbonFactory GetRibbonFactory() { return new Microsoft.Office.Tools.Ribbon.RibbonFactory(); }

            public CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object hostItem, string primaryCookie, string identifier, object container)
            {
                return new CustomTaskPaneCollection();
            }
        }

        public abstract class OutlookAddInBase : AddInBase
        {
            protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
                : base(serviceProvider) { }
        }
    }
}

// Stands in for ArcGIS.Desktop.Framework.Contracts.Module, the add-in module that the host creates from the DAML insertModule.
namespace ArcGIS.Desktop.Framework.Contracts
{
    public abstract class Module : PropertyChangedBase
    {
        /// <summary>The DAML id of the module.</summary>
        public string ID { get; internal set; }

        /// <summary>Called once after the module is created; false makes the host refuse the module.</summary>
        protected internal virtual bool Initialize() => true;

        /// <summary>Called when the host closes, if CanUnload agreed.</summary>
        protected internal virtual void Uninitialize()
        {
        }

        protected internal virtual bool CanUnload() => true;
    }
}

using Evdania.Gui.Controls.Events;
using Evdania.Gui.Forms;

namespace FogProModule.Project.ObjectDialog
{
    /// <summary>
    ///  Factory zum Erzeugen der FogProObjectDialogCustomActions.
    ///  Denn diese Klasse ist ein Singleton.
    /// </summary>
    internal class FogProObjectDialogCustomActionsFactory : IObjectDialogCustomActionsFactory
    {
        /// <summary>
        /// One factory per project. The cached instance is bound to this project.
        /// </summary>
        readonly FogProProject _project;
        /// <summary>
        /// Created lazily and shared, so the suspend flag and the pending interaction state are the
        /// same for every dialog that uses this factory.
        /// </summary>
        FogProObjectDialogCustomActions _instance;
        
        public FogProObjectDialogCustomActionsFactory(FogProProject project)
        {
            _project = project;
        }

        /// <summary>
        ///  Gibt die Instanz der FogProObjectDialogCustomActions zurück.
        /// </summary>
        public FogProObjectDialogCustomActions Instance
        {
            get
            {
                // The null check is not synchronized, so first access is expected from a single
                // thread.
                if (_instance == null)
                {
                    _instance = new FogProObjectDialogCustomActions(_project);
                }

                return _instance;
            }
        }

        /// <summary>
        ///  Creates an instance of the custom behavior
        /// </summary>
        public IObjektDialogCustomActions Create()
        {
            // Every dialog gets the same instance rather than a new one.
            return Instance;
        }
    }
}

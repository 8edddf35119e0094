using System.Threading.Tasks;

namespace Evdania.HE_Editor.Core
{
    /// <summary>What the program does when a simulation process was started.</summary>
    public interface IEvdaniaSimulationCustomActions
    {
        void OnProcessStarted(int processId, string resultName);
    }

    /// <summary>The network view of the main window (the map).</summary>
    public interface IFrmEditorMain
    {
    }

    public interface INetzansichtOwner { }
    public interface IEvdaniaSucheInNetzansicht { }

    /// <summary>A network view that can show an object's dialog.</summary>
    public interface IEvdaniaShowObjDialog { }

    /// <summary>A network view that can show rasters.</summary>
    public interface IRasterView { }
    public interface INetzansichtGruppe { }
}

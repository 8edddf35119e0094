/*
 * Serves longitudinal-section requests from the Evdania section view using data from the project's
 * EvdaniaSystem. ShowLaengsschnitt loads a GipsLaengsschnittDO by id and bundles it with the
 * editor catalog and the current project's ExtranSystem and map. It then hands that bundle to
 * LaengsschnittViewModel.Show. Name lookups wrap KanteDO and KnotenDO objects in NetzansichtLSLink
 * and NetzansichtLSNode, or return null when no object has that name. The main form, node set and
 * database name are null. Start and end node selection return empty strings, and
 * CheckIsDbAvailable returns true.
 */
using Evdania.Basestructures;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using Evdania.Gui.Controls;
using Evdania.HE_Editor.Core;

namespace FogProModule.Laengsschnitt;

internal partial class FogProLaengsschnittOwner : IEvdaniaLaengsschnittNetzansicht
{
    private EvdaniaSystem _evdaniaSystem;

    public FogProLaengsschnittOwner(EvdaniaSystem evdaniaSystem)
    {
        _evdaniaSystem = evdaniaSystem;
    }

    public System.Windows.Forms.Form Hauptformular => null;

    public HashSet<string> NetzansichtNodes => null;

    public string DatenbankName => null;

    public void ShowLaengsschnitt(int id, TypLaengsschnitt laengsschnittDefintion)
    {
        // The catalog, ExtranSystem and map are read at call time, so the view gets whatever
        // project is current when the section is opened.
        GipsLaengsschnittDO laengsschnitt = this._evdaniaSystem.GetById<GipsLaengsschnittDO>(id);

        Katalogdefinition katalog = EditorManager.Manager.Katalog;
        ExtranSystem extranSystem = FogProModule.Project.ProjectRepository.Instance.CurrentProject.ExtranSystem;
        FogProModule.Project.FogProMap map = FogProModule.Project.ProjectRepository.Instance.CurrentProject.FogProMap;
        LaengsschnittArgs parameter = new()
        {
            Laengsschnitt = laengsschnitt,
            Katalog = katalog,
            ExtranSystem = extranSystem,
            Map = map
        };
        LaengsschnittViewModel.Show(parameter);
    }

    /// <summary>
    /// Immutable after construction: each property can be set only in an object initializer.
    /// </summary>
    internal sealed class LaengsschnittArgs
    {
        public GipsLaengsschnittDO Laengsschnitt { get; init; }

        public Katalogdefinition Katalog { get; init; }

        public ExtranSystem ExtranSystem { get; init; }

        public FogProModule.Project.FogProMap Map { get; init; }
    }

    public bool CheckIsDbAvailable()
    {
        return true;
    }

    public string GetSelectedStartNodeForLaengsschnitt(string skipThisNode)
    {
        return string.Empty;
    }

    public string GetSelectedEndNodeForLaengsschnitt(string skipThisNode)
    {
        return string.Empty;
    }

    /// <summary>
    /// Returns null when the system has no KanteDO with this name.
    /// </summary>
    public IEvdaniaNetzansichtLSLink GetNetzansichtLink(string linkName)
    {
        KanteDO kante = _evdaniaSystem.GetByName<KanteDO>(linkName);

        if (kante is null)
        {
            return null;
        }

        return new NetzansichtLSLink(kante);
    }

    public IEvdaniaNetzansichtLSNode GetNetzansichtNode(string nodeName)
    {
        KnotenDO knoten = _evdaniaSystem.GetByName<KnotenDO>(nodeName);

        if (knoten is null)
        {
            return null;
        }

        return new NetzansichtLSNode(knoten);
    }

    /// <summary>
    /// With a node, returns the names of all its links except the one whose name matches linkKnown.
    /// A null linkKnown compares against "", so normally every link is returned. Without a node,
    /// returns the names of all KanteDO objects.
    /// </summary>
    public List<string> GetAllOtherLinksOfNode(IEvdaniaNetzansichtLSNode node, IEvdaniaNetzansichtLSLink linkKnown)
    {
        List<string> result = null;

        if (node is not null)
        {
            result = [];

            string nameOfKnownLink = "";
            if (linkKnown is not null)
            {
                nameOfKnownLink = linkKnown.Name;
            }

            List<IEvdaniaNetzansichtLSLink> angebundeneLinks = node.ListIthwLinks;
            foreach (IEvdaniaNetzansichtLSLink curLink in angebundeneLinks)
            {
                string name = curLink.Name;
                if (nameOfKnownLink != name)
                {
                    result.Add(name);
                }
            }
        }
        else
        {
            result = GetListeNetzansicht<KanteDO>();
        }

        return result;
    }

    /// <summary>
    /// The predicate admits KanteDO or KnotenDO, so for T = KanteDO only edges pass. Names keep the
    /// order that GetList returns.
    /// </summary>
    private List<string> GetListeNetzansicht<T>() where T : EvdaniaObjektDO
    {
        List<T> list = _evdaniaSystem.GetList<T>((obj) => obj is KanteDO || obj is KnotenDO);

        List<string> result = [];

        foreach (T obj in list)
        {
            result.Add(obj.Name);
        }

        return result;
    }
}

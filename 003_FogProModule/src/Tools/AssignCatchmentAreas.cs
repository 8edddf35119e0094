/*
 * Gathers the inputs for assigning GipsEinzugsflaecheDO objects to RohrDO objects from the current
 * project's Extran system, filtered by the dialog properties. GetHaltungen narrows RohrDO by
 * Gruppe, Transporthaltung and Kanalart. GetEinzugsflaechen keeps only IsEinzugsflaeche objects,
 * optionally limited to chosen IDs and to those without a HaltungRef. Both return an empty
 * collection when no project is open.
 */
using System.Collections.Generic;
using System.Linq;
using FogProModule.Project;
using FogProModule.Tools.UI.ViewModels;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Tools;

internal class AssignCatchmentAreas
{
    internal static IEnumerable<RohrDO> GetHaltungen(IAssigCatchmentAreasProperties properties)
    {
        var haltungen = new List<RohrDO>();

        var extranSystem = ProjectRepository.Instance.CurrentProject?.ExtranSystem;

        if (extranSystem == null)
        {
            return haltungen;
        }

        if (!string.IsNullOrEmpty(properties.Gruppe))
        {
            // With a Gruppe name, only the RohrDO members of that group are taken; other element
            // types in the group are skipped.
            extranSystem.GetByName<GruppeDO>(properties.Gruppe).GetElementListe().ForEach(ent =>
            {
                if (ent is RohrDO haltung)
                {
                    haltungen.Add(haltung);
                }
            });
        }
        else
        {
            haltungen = extranSystem.GetList<RohrDO>();
        }

        List<EKanalart> kanalarten = new();

        if (properties.Regenwasser)
        {
            kanalarten.Add(EKanalart.Regenwasser);
        }

        if (properties.Mischwaser)
        {
            kanalarten.Add(EKanalart.Mischwasser);
        }

        if (properties.Schmutzwasser)
        {
            kanalarten.Add(EKanalart.Schmutzwasser);
        }

        // With all three Kanalart boxes checked, no Kanalart filter applies, so RohrDO of any
        // other Kanalart value pass too; with none checked the list is empty and Contains rejects
        // every RohrDO.
        var keineKanalartAuswahl = kanalarten.Count == 3;

        // Returns a deferred Where query over haltungen, which is evaluated by the caller.
        return haltungen.Where(ent =>
            (!properties.TransporthaltungenIgnorieren || !ent.Transporthaltung) &&
            (keineKanalartAuswahl || kanalarten.Contains(ent.Kanalart)));
    }

    internal static IEnumerable<GipsEinzugsflaecheDO> GetEinzugsflaechen(IAssigCatchmentAreasProperties properties)
    {
        var extranSystem = ProjectRepository.Instance.CurrentProject?.ExtranSystem;

        if (extranSystem == null)
        {
            return new List<GipsEinzugsflaecheDO>();
        }

        if (!properties.NurAusgewaehlteEinzugsflaechen)
        {
            if (properties.NurUnzugeordnete)
            {
                return extranSystem.GetEnum<GipsEinzugsflaecheDO>(ent => ent.HaltungRef == null && ent.IsEinzugsflaeche);
            }

            return extranSystem.GetEnum<GipsEinzugsflaecheDO>(ent => ent.IsEinzugsflaeche);
        }

        var einzugsflaechen = new List<GipsEinzugsflaecheDO>();

        // Selected IDs that are not found or not IsEinzugsflaeche are dropped, and so are those
        // that already have a HaltungRef when NurUnzugeordnete is set.
        foreach (var oid in properties.AusgewaehlteEinzugsflaechen)
        {
            var maybeEinzugsflaeche = extranSystem.GetById<GipsEinzugsflaecheDO>(oid);

            if (maybeEinzugsflaeche != null && maybeEinzugsflaeche.IsEinzugsflaeche)
            {
                if (!properties.NurUnzugeordnete || maybeEinzugsflaeche.HaltungRef == null)
                {
                    einzugsflaechen.Add(maybeEinzugsflaeche);
                }
            }
        }

        return einzugsflaechen;
    }
}

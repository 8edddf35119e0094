/*
 * Renames entities of one chosen type according to a text file of old-name/new-name lines
 * separated by tabs. ExecuteAsync queues the work on the ArcGIS Pro worker thread. Rename reads
 * the file and picks the generic Rename<T> from ObjectType. Rename<T> checks the pairs against the
 * entities the project holds, then runs two renaming passes between the project's
 * BeforeExtranOperation and AfterExtranOperation calls. The second pass lets swaps and chains go
 * through temporary GUID names, and any ValidationException is thrown before BeforeExtranOperation
 * is reached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using FogProModule.Common.ProgressBars;
using FogProModule.Exceptions;
using FogProModule.Project;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using Evdania.Gis.Interfaces;

namespace FogProModule.BulkRename;

internal class BulkRenameTool
{
    /// <summary>
    /// Supplies the entity lists through ExtranSystem and the two hooks that must bracket the
    /// renaming.
    /// </summary>
    private readonly FogProProject _project;

    public BulkRenameTool(FogProProject project)
    {
        _project = project;
    }

    /// <summary>
    /// Selects which of the seven types Rename dispatches to; any other type, or null, makes a run
    /// read the file and then do nothing.
    /// </summary>
    public Type ObjectType { get; init; }

    /// <summary>
    /// Text file with one old name and one new name per line, separated by a tab; it is read again
    /// on every run.
    /// </summary>
    public string MappingFilePath { get; init; }

    /// <summary>
    /// The whole read, validate and rename sequence runs inside QueuedTask.Run and is awaited, so a
    /// ValidationException reaches the caller of ExecuteAsync.
    /// </summary>
    public async Task ExecuteAsync()
    {
        await QueuedTask.Run(async () =>
        {
            await Rename();
        });
    }

    /// <summary>
    /// Turns every line into a (first column, second column) pair in file order and keeps
    /// duplicates for ValidateMapping to report; columns after the second are ignored, so
    /// A&lt;tab&gt;B&lt;tab&gt;X yields (A, B).
    /// </summary>
    private List<KeyValuePair<string, string>> ReadMapping()
    {
        string line;
        // One-based line number for the error message; it only has to advance after an accepted
        // line, because a bad line ends the read.
        int lineCounter = 1;
        List<KeyValuePair<string, string>> pairs = new();
        using var reader = new StreamReader(MappingFilePath);
        while ((line = reader.ReadLine()) != null)
        {
            string[] lineValues = line.Split('\t');

            // A line without a tab, including a blank line, splits into a single element and is
            // rejected, so one blank line anywhere fails the whole run.
            if (lineValues.Length < 2)
            {
                throw new ValidationException(string.Format(Properties.Resources.ZeileEnthaeltWenigerAlsZweiSpaltenTemplate, lineCounter));
            }

            pairs.Add(new KeyValuePair<string, string>(lineValues[0], lineValues[1]));
            lineCounter++;
        }

        return pairs;
    }

    private async Task Rename()
    {
        // The file is read before the type check, so a malformed file is reported even when
        // ObjectType matches no branch.
        List<KeyValuePair<string, string>> pairs = ReadMapping();

        if (ObjectType == typeof(KnotenDO))
        {
            await Rename<KnotenDO>(pairs);
        }
        else if (ObjectType == typeof(KanteDO))
        {
            await Rename<KanteDO>(pairs);
        }
        else if (ObjectType == typeof(StrassenablaufDO))
        {
            await Rename<StrassenablaufDO>(pairs);
        }
        else if (ObjectType == typeof(RegenwasserbehandlungDO))
        {
            await Rename<RegenwasserbehandlungDO>(pairs);
        }
        else if (ObjectType == typeof(EinzeleinleiterDO))
        {
            await Rename<EinzeleinleiterDO>(pairs);
        }
        else if (ObjectType == typeof(GipsEinzugsflaecheDO))
        {
            await Rename<GipsEinzugsflaecheDO>(pairs);
        }
        else if (ObjectType == typeof(FlaecheDO))
        {
            await Rename<FlaecheDO>(pairs);
        }
    }

    /// <summary>
    /// Validation comes first, so a rejected mapping throws before BeforeExtranOperation. The
    /// second pass must follow the first because it renames the temporary names the first pass
    /// assigned.
    /// </summary>
    private async Task Rename<T>(List<KeyValuePair<string, string>> pairs) where T : BusinessEntity
    {
        Dictionary<string, string> firstMapping, secondMapping;
        ValidateMapping<T>(pairs, out firstMapping, out secondMapping);

        await _project.BeforeExtranOperation();

        DoSingleRename<T>(firstMapping);
        DoSingleRename<T>(secondMapping);

        DummyProgressor emptyProgress = new();
        // AfterExtranOperation receives the operation's display name and a progressor that shows
        // nothing.
        await _project.AfterExtranOperation(Properties.Resources.Massenumbenennung, emptyProgress);
    }

    /// <summary>
    /// Each entity is visited once and looked up by its current name, so within one pass an entity
    /// renamed to a value is not renamed again; names missing from the mapping stay as they are.
    /// </summary>
    private void DoSingleRename<T>(Dictionary<string, string> mapping) where T : BusinessEntity
    {
        var objList = ((EvdaniaSystem)_project.ExtranSystem).GetList<T>();
        foreach (T extranObject in objList)
        {
            if (mapping.ContainsKey(extranObject.Name))
            {
                extranObject.Name = mapping[extranObject.Name];
            }
        }
    }

    /// <summary>
    /// Produces two mappings to apply in order: firstMapping from each existing old name to its
    /// final or temporary name, and secondMapping from temporary names to final ones. It throws on
    /// duplicate old names, empty or unchanged pairs, non-unique existing names and new names that
    /// would clash.
    /// </summary>
    private void ValidateMapping<T>(List<KeyValuePair<string, string>> pairs, out Dictionary<string, string> firstMapping, out Dictionary<string, string> secondMapping) where T : BusinessEntity
    {
        firstMapping = new Dictionary<string, string>();
        for (int i = 0; i < pairs.Count; i++)
        {
            KeyValuePair<string, string> pair = pairs[i];
            // A repeated old name is reported with its one-based position in pairs, which equals
            // its line number because ReadMapping adds one pair per line.
            if (firstMapping.ContainsKey(pair.Key))
            {
                throw new ValidationException(
                    String.Format(
                        Properties.Resources.Massenumbenennung_DerNameKommtEinZweitesMailVor,
                        pair.Key,
                        i + 1
                    )
                );
            }

            firstMapping[pair.Key] = pair.Value;
        }

        // pairIndex counts positions in firstMapping's enumeration, not file lines. These checks
        // run before unknown names are removed, so an empty or unchanged pair fails even if it
        // matches no entity.
        for (int pairIndex = 0; pairIndex < firstMapping.Count; pairIndex++)
        {
            KeyValuePair<string, string> pair = firstMapping.ElementAt(pairIndex);
            if (pair.Key == String.Empty || pair.Value == String.Empty)
            {
                throw new ValidationException(
                    String.Format(
                        Properties.Resources.Massenumbenennung_InZeileWurdeEinLeererStringGefunden,
                        pairIndex + 1
                    )
                );
            }

            if (pair.Value == pair.Key)
            {
                throw new ValidationException(
                    String.Format(
                        Properties.Resources.Massenumbenennung_InZeileIstDerAlteNameUndDerNeueNameGleich,
                        pairIndex + 1
                    )
                );
            }
        }

        // Existing names of type T must be unique, because renaming works by name and a duplicate
        // would rename several entities at once.
        HashSet<string> existingNames = new();

        var entities = ((EvdaniaSystem)_project.ExtranSystem).GetList<T>();
        foreach (T entity in entities)
        {
            string name = entity.Name;
            if (existingNames.Contains(name))
            {
                throw new ValidationException(
                    String.Format(
                        Properties.Resources.Massenumbenennung_KeinEindeutigerName,
                        name,
                        entity.TypeDisplayName
                    )
                );
            }

            existingNames.Add(name);
        }

        // Old names that match no entity are dropped silently. The keys are copied to an array
        // because removing entries while enumerating the dictionary itself would throw.
        foreach (string key in firstMapping.Keys.ToArray())
        {
            if (!existingNames.Contains(key))
            {
                firstMapping.Remove(key);
            }
        }

        // namesAfterRename starts with the names that stay and then takes each new name; a new
        // name already present would leave two entities sharing it. Example: entities A, B, C with
        // A→B and B→A start from {C} and add B and A without conflict, whereas A→C throws, as does
        // mapping both A and B to X.
        HashSet<string> namesAfterRename = new();
        foreach (string name in existingNames)
        {
            if (!firstMapping.ContainsKey(name))
            {
                namesAfterRename.Add(name);
            }
        }

        foreach (string value in firstMapping.Values.ToArray())
        {
            if (namesAfterRename.Contains(value))
            {
                throw new ValidationException(
                    String.Format(
                        Properties.Resources.Massenumbenennung_NeuerNameNichtGueltigDaBereitsBestehend,
                        value
                    )
                );
            }

            namesAfterRename.Add(value);
        }

        // A new name that an entity currently holds is routed through a fresh GUID. For example,
        // A→B and B→A become A→g1 and B→g2 in the first pass, then g1→B and g2→A in the second, so
        // no entity takes a name another still holds at that moment.
        secondMapping = new Dictionary<string, string>();
        for (int firstPairIndex = 0; firstPairIndex < firstMapping.Count; firstPairIndex++)
        {
            KeyValuePair<string, string> pair = firstMapping.ElementAt(firstPairIndex);
            if (existingNames.Contains(pair.Value))
            {
                string newName = Guid.NewGuid().ToString();
                firstMapping[pair.Key] = newName;
                secondMapping[newName] = pair.Value;
            }
        }
    }
}

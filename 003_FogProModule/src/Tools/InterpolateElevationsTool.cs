/*
 * Assigns interpolated elevation values to selected network elements, either on the project's live
 * system or as a dry run on a cloned subset. ExecuteAsync shows a progress indicator, calls the
 * project's before and after hooks around the work, and runs InternalExecute on a queued task.
 * ValidateExecution clones the Laengsschnittpfad's nodes and lines, plus the lines and end nodes
 * directly attached to them, into a separate ExtranSystem. It then runs the same interpolation
 * there and reports only the findings that are new. Both paths expect ElementsToProcess and
 * Laengsschnittpfad to be set first.
 */
using FogProModule.Common.ProgressBars;
using FogProModule.Project;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FogProModule.Tools;

internal class InterpolateElevationsTool
{
    private readonly FogProProject _project;

    public HashSet<ElementDO> ElementsToProcess { get; set; }
    public GipsLaengsschnittPfad Laengsschnittpfad { get; set; }
    public EInterpolationModes InterpolationMode { get; set; }
    public EInterpolationTargetTypes TargetProperty { get; set; }
    public bool PipeSlopeOrientationLeftToRight { get; set; }
    public double PipeSlopeInPercent { get; set; }
    public bool ApplyPipeSlopeAlsoToNodes { get; set; }


    public InterpolateElevationsTool(FogProProject project)
    {
        _project = project;
    }

    public async Task ExecuteAsync()
    {
        using var mainProgressor = new RootProgressor(Properties.Resources.HoehenwerteZuweisen, false);
        {
            await _project.BeforeExtranOperation();

            // The interpolation runs between the two hooks, and the after hook receives the
            // progressor that is still open.
            await Proxies.QueuedTaskProxy.Run(() => InternalExecute(_project.ExtranSystem, ElementsToProcess));

            await _project.AfterExtranOperation(Properties.Resources.HoehenwerteInterpolieren, mainProgressor);
        }
    }

    public List<ValidateResult> ValidateExecution()
    {
        var testSystem = CreateTestSystem();
        testSystem.ValidateAll();
        // Findings of Warning level or higher that exist before interpolating are captured. This
        // lets the later filter drop them, so the list shows only what the interpolation itself
        // introduced.
        var errorsBefore = testSystem.Validator.ResultList.Where(r => r.Typ >= Evdania.Basestructures.Enums.ValidationType.Warning).ToHashSet();


        // Elements are mapped by name onto their clones, so the dry run never changes the
        // project's own objects. Any selected node or line that is not in the test system is
        // dropped. Selected elements that are neither KnotenDO nor KanteDO are ignored.
        var testElementsToProcess = new HashSet<ElementDO>();

        var nodesToProcess = ElementsToProcess.OfType<KnotenDO>();
        foreach (var node in nodesToProcess)
        {
            var test = testSystem.GetByName<KnotenDO>(node.Name);
            if (test != null)
            {
                testElementsToProcess.Add(test);
            }
        }

        var lines = ElementsToProcess.OfType<KanteDO>();
        foreach (var line in lines)
        {
            var test = testSystem.GetByName<KanteDO>(line.Name);
            if (test != null)
            {
                testElementsToProcess.Add(test);
            }
        }

        var results = InternalExecute(testSystem, testElementsToProcess);

        testSystem.ValidateAll();
        var validateResults = testSystem.Validator.ResultList.Where(r => r.Typ >= Evdania.Basestructures.Enums.ValidationType.Warning)
            .Where(e => !errorsBefore.Contains(e))
            .ToList();

        // New validation findings are reported as warnings whatever their original severity.
        // Results from the interpolator keep their own Typ.
        foreach (var result in validateResults)
        {
            result.Typ = Evdania.Basestructures.Enums.ValidationType.Warning;
        }

        foreach (var result in results)
        {
            validateResults.Add(result);
        }

        // The comparison is reversed so the highest Typ comes first.
        validateResults.Sort((r1, r2) => r2.Typ.CompareTo(r1.Typ)); // Descending

        return validateResults;
    }

    private List<ValidateResult> InternalExecute(ExtranSystem extranSystem, HashSet<ElementDO> elementsToProcess)
    {
        var interpolator = new ElementInterpolator(extranSystem)
        {
            Laengsschnittpfad = Laengsschnittpfad,
            InterpolationMode = InterpolationMode,
            TargetProperty = TargetProperty,
            ElementsToProcess = elementsToProcess,
            ApplyPipeSlopeAlsoToNodes = ApplyPipeSlopeAlsoToNodes,
            PipeSlopeInPercent = PipeSlopeInPercent,
            PipeSlopeOrientationLeftToRight = PipeSlopeOrientationLeftToRight
        };

        return interpolator.Execute();
    }

    /// <summary>
    /// Every name in Knotenliste and Kantenliste is looked up in the project system and cloned
    /// right away, so each name has to resolve there. Only the original nodes are kept, because the
    /// neighbour search starts from them.
    /// </summary>
    private ExtranSystem CreateTestSystem()
    {
        var testSystem = new ExtranSystem();

        var originalNodes = new List<KnotenDO>();

        foreach (var name in Laengsschnittpfad.Knotenliste)
        {
            var node = _project.ExtranSystem.GetByName<KnotenDO>(name);
            var cloned = node.Clone(testSystem);
            testSystem.Add(cloned);

            originalNodes.Add(node);
        }

        foreach (var name in Laengsschnittpfad.Kantenliste)
        {
            var line = _project.ExtranSystem.GetByName<KanteDO>(name);
            var cloned = line.Clone(testSystem);
            testSystem.Add(cloned);
        }

        AddNeigborhoodToTestSystem(testSystem, originalNodes);

        return testSystem;
    }

    /// <summary>
    /// Adds context around the path. Each line attached to a path node but not yet in the test
    /// system is cloned, along with any of its end nodes that are still missing.
    /// </summary>
    private void AddNeigborhoodToTestSystem(ExtranSystem testSystem, List<KnotenDO> originalNodes)
    {
        var neighborhood = new List<KanteDO>();
        var neighborNodes = new List<KnotenDO>();

        foreach (var node in originalNodes)
        {
            foreach (var line in node.ListRefs.OfType<KanteDO>())
            {
                // The lookup runs against the test system, so lines already on the path are
                // skipped.
                var testLine = testSystem.GetByName<KanteDO>(line.Name);
                if (testLine == null)
                {
                    neighborhood.Add(line);

                    var testStartNode = testSystem.GetByName<KnotenDO>(line.SchachtOben);
                    if (testStartNode == null)
                    {
                        neighborNodes.Add(line.SchachtObenRef);
                    }

                    var testEndNode = testSystem.GetByName<KnotenDO>(line.SchachtUnten);
                    if (testEndNode == null)
                    {
                        neighborNodes.Add(line.SchachtUntenRef);
                    }
                }
            }
        }

        // Nodes are added before lines, in the same order CreateTestSystem uses.
        foreach (var nghbrNode in neighborNodes)
        {
            var cloned = nghbrNode.Clone(testSystem);
            testSystem.Add(cloned);
        }

        foreach (var nghbrLine in neighborhood)
        {
            var cloned = nghbrLine.Clone(testSystem);
            testSystem.Add(cloned);
        }
    }
}

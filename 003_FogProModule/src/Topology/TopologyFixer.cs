/*
 * Repairs topology errors on the ArcGIS worker thread, one rule at a time. ExecuteAsync groups the
 * errors by rule. Overlap errors go to the overlap fixers, gap errors go to the longest-edge gap
 * fixer, and errors of any other rule type are left untouched. For overlaps, the priority pass
 * runs first when that strategy is chosen. Whatever it leaves with IsFixed false, or every overlap
 * under another strategy, then goes to the Thiessen fixer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Topology;

internal class TopologyFixer
{
    private readonly List<TopologyError> _errors;
    private readonly EGapFixingStrategy _gapFixingStrategy;
    private readonly EOverlapFixingStrategy _overlapFixingStrategy;
    private readonly Geodatabase _geodatabase;
    private readonly ExtranSystem _extranSystem;
    private readonly Geodatabase _scratchWorkspace;
    /// <summary>
    /// Passed on to every fixer so that they can also rewrite stored area values.
    /// </summary>
    private readonly bool _updateNumericArea;

    public TopologyFixer(
        List<TopologyError> errors,
        TopologyFixingParameters parameters,
        Geodatabase geodatabase,
        ExtranSystem extranSystem,
        Geodatabase scratchWorkspace)
    {
        _errors = errors;
        _gapFixingStrategy = parameters.GapFixingStrategy;
        _overlapFixingStrategy = parameters.OverlapFixingStrategy;
        _updateNumericArea = parameters.UpdateNumericArea;
        _geodatabase = geodatabase;
        _extranSystem = extranSystem;
        _scratchWorkspace = scratchWorkspace;
    }

    public async Task ExecuteAsync(global::ArcGIS.Desktop.Framework.Threading.Tasks.Progressor progress)
    {
        // Passing the progressor lets the platform show it while the queued work runs.
        await QueuedTask.Run(async () =>
        {
            // Groups are processed one after another, and each overlap fix is awaited before the
            // next rule starts.
            foreach (IGrouping<TopologyRule, TopologyError> grouping in _errors.GroupBy(e => e.Rule))
            {
                TopologyRule actualRule = grouping.Key;
                List<TopologyError> errorsFromRule = grouping.ToList();

                if (actualRule.RuleType == TopologyRuleType.AreaNoOverlap)
                {
                    await FixOverlaps(errorsFromRule);
                }
                else if (actualRule.RuleType == TopologyRuleType.AreaNoGap)
                {
                    FixGaps(errorsFromRule);
                }
            }
        }, progress);
    }

    private async Task FixOverlaps(List<TopologyError> overlaps)
    {
        if (!overlaps.Any())
        {
            return;
        }

        // Only the ByPriority strategy runs this pass; any other value leaves all overlaps for the
        // Thiessen fixer.
        if (_overlapFixingStrategy == EOverlapFixingStrategy.ByPriority)
        {
            TopologyFixerOverlapByPriority overlapFixerByPriority = new TopologyFixerOverlapByPriority(overlaps, _geodatabase, _updateNumericArea);
            overlapFixerByPriority.Execute();
        }

        // Errors the priority pass already marked fixed are excluded, so no overlap is repaired
        // twice.
        List<TopologyError> remainingErrors = overlaps.Where(e => !e.IsFixed).ToList();
        if (remainingErrors.Any())
        {
            TopologyOverlapFixerThiessen overlapFixerThiessen = new TopologyOverlapFixerThiessen(remainingErrors, _geodatabase, _extranSystem, _scratchWorkspace, _updateNumericArea);
            await overlapFixerThiessen.ExecuteAsync();
        }
    }

    private void FixGaps(List<TopologyError> gaps)
    {
        if (!gaps.Any())
        {
            return;
        }

        // The gap strategy is handed through; the gap fixer decides with it how to pick the
        // neighbouring edge.
        TopologyFixerGapsLongestEdge gapsFixer = new TopologyFixerGapsLongestEdge(gaps, _gapFixingStrategy, _geodatabase, _updateNumericArea);
        gapsFixer.Execute();
    }
}

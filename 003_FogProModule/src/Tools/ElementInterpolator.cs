/*
 * Writes elevation values onto nodes and pipe ends along a longitudinal-section path, either by
 * linear interpolation between sampled values or by projecting a fixed slope from the path's
 * start. Execute picks the route: SetPipeSlope mode goes to SetPipeSlope, and otherwise
 * TargetProperty chooses between node targets and pipe targets. Both interpolation routes first
 * build a list of (distance along path, value) samples, then look up the distance of each element
 * in ElementsToProcess and write the computed value. Distances come from GetLengths, which
 * accumulates edge lengths in Kantenliste order so that Knotenliste index i lines up with
 * lengths[i]. Problems are returned as ValidateResult warnings, and a run in which no element is
 * reported as processed returns a single error instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FogProModule.Properties;
using Evdania.Basestructures;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using NetTopologySuite.Geometries;

namespace FogProModule.Tools
{
    /// <summary>
    /// Set the properties before calling Execute. Samples are read from the whole Laengsschnittpfad
    /// through the ExtranSystem, while ElementsToProcess limits which nodes and pipes may be
    /// written.
    /// </summary>
    class ElementInterpolator
    {
        private readonly ExtranSystem _extranSystem;
        public HashSet<ElementDO> ElementsToProcess { get; set; }
        public GipsLaengsschnittPfad Laengsschnittpfad { get; set; }

        public EInterpolationModes InterpolationMode { get; set; }
        public bool PipeSlopeOrientationLeftToRight { get; set; }
        public double PipeSlopeInPercent { get; set; }
        /// <summary>
        /// The sign is flipped and the value scaled so that a positive percentage lowers elevations
        /// along the slope direction; for example 2 gives -0.02, a drop of 0.02 per unit of path
        /// distance.
        /// </summary>
        private double PipeSlope => -PipeSlopeInPercent / 100.0;
        public bool ApplyPipeSlopeAlsoToNodes { get; set; }

        public EInterpolationTargetTypes TargetProperty { get; set; }

        public ElementInterpolator(ExtranSystem extranSystem)
        {
            _extranSystem = extranSystem;
        }

        /// <summary>
        /// Returns the warnings and errors of the run; the element data objects are changed in
        /// place as a side effect.
        /// </summary>
        public List<ValidateResult> Execute()
        {
            if (InterpolationMode == EInterpolationModes.SetPipeSlope)
            {
                return SetPipeSlope();
            }
            switch (TargetProperty)
            {
                case EInterpolationTargetTypes.Schachtsohle:
                case EInterpolationTargetTypes.Deckelhoehe:
                    return InterpolateNodes();
                case EInterpolationTargetTypes.Haltungssohle:
                case EInterpolationTargetTypes.Haltungsscheitel:
                    return InterpolateLinks();
                // Reached for target types that have no node or pipe handling here.
                default:
                    return new List<ValidateResult>
                    {
                        new ValidateResult
                        {
                            Typ = Evdania.Basestructures.Enums.ValidationType.Error,
                            Message = Resources.KeineWerteInterpoliert
                        }
                    };
            }
        }

        /// <summary>
        /// Samples come from the path's nodes, but only KnotenDO entries in ElementsToProcess are
        /// written. A node off the path, or without samples on both sides, gets a warning; a node
        /// refused by IsWritingAllowed is skipped without one.
        /// </summary>
        private List<ValidateResult> InterpolateNodes()
        {
            var result = new List<ValidateResult>();
            var valueByDistance = GetKnotenValueByDistance();

            // Interpolation needs a sample on each side of a position, so fewer than two samples
            // cannot produce any value.
            if (valueByDistance.Count < 2)
            {
                result.Add(new ValidateResult
                           {
                               Typ = Evdania.Basestructures.Enums.ValidationType.Error,
                               Message = Resources.ZuWenigeKnotenwerteZumInterpolieren
                           });
                return result;
            }

            var anyProcessed = false;
            foreach (var element in ElementsToProcess.OfType<KnotenDO>())
            {
                var position = GetKnotenPosition(element);

                if (!position.HasValue)
                {
                    AddNodeNotInterpolatedWarning(result, element);
                    continue;
                }
                
                // Checked after the position lookup so that nodes off the path still produce their
                // warning.
                if (!IsWritingAllowed(element)) continue;

                var value = GetInterpolatedValue(position.Value, valueByDistance);

                if (!value.HasValue)
                {
                    AddNodeNotInterpolatedWarning(result, element);
                    continue;
                }

                SetNodeValue(element, value.Value);
                anyProcessed = true;
            }

            // Warnings collected so far are discarded in favour of the single error.
            if (!anyProcessed)
            {
                result.Clear();
                result.Add(new ValidateResult
                           {
                               Typ = Evdania.Basestructures.Enums.ValidationType.Error,
                               Message = Resources.KeineWerteInterpoliert
                           });
            }

            return result;
        }

        private void AddNodeNotInterpolatedWarning(List<ValidateResult> result, KnotenDO node)
        {
            result.Add(new ValidateResult
                       {
                           Typ = Evdania.Basestructures.Enums.ValidationType.Warning,
                           Message = string.Format(Resources.KnotenNichtInterpoliert, node.Name),
                           Objekttyp = node.GetDisplayName(),
                           Objektname = node.Name
                       });
        }

        /// <summary>
        /// Expects valueByDistance in ascending key order, which holds because samples are added in
        /// path order and cumulative lengths do not decrease. Neighbours are chosen with strict
        /// comparisons, so an element's own sample at the same distance is not used, and a position
        /// at or before the first sample has no left neighbour and returns null. Because left key
        /// &lt; position &lt; right key, the divisor stays positive even when two samples share a
        /// distance. Example: samples (10, 100.0) and (35, 99.5) at position 20 give 100.0 - 0.5 *
        /// 10 / 25 = 99.8.
        /// </summary>
        private double? GetInterpolatedValue(double position, List<EvdaniaKeyValuePair<double, double>> valueByDistance)
        {
            var left = valueByDistance.LastOrDefault(k => k.Key < position);
            var right = valueByDistance.FirstOrDefault(k => k.Key > position);

            if (left is null || right is null)
            {
                return null;
            }

            var leftValue = left.Value;
            var rightValue = right.Value;

            var leftPosition = left.Key;
            var rightPosition = right.Key;

            return Math.Round(leftValue + (rightValue - leftValue)
                * (position - leftPosition)
                / (rightPosition - leftPosition), 3);
        }

        /// <summary>
        /// Uses the same target choice as GetKnotenValue, but writes Sohlhoehe, Deckelhoehe and
        /// Gelaendehoehe, while GetKnotenValue reads the properties ending in 0.
        /// </summary>
        private void SetNodeValue(KnotenDO knoten, double value)
        {
            switch (TargetProperty)
            {
                case EInterpolationTargetTypes.Schachtsohle:
                    knoten.Sohlhoehe = value;
                    break;
                // Shafts receive the cover level; other node types receive the ground level
                // instead.
                case EInterpolationTargetTypes.Deckelhoehe:
                    var schacht = knoten as SchachtDO;
                    if (schacht != null)
                    {
                        schacht.Deckelhoehe = value;
                    }
                    else
                    {
                        knoten.Gelaendehoehe = value;
                    }
                    break;
            }
        }

        /// <summary>
        /// Decides per mode whether a node may be overwritten. BeetweenFirstAndLast protects the
        /// two path ends, SetPipeSlope protects the start end of the slope, and
        /// MissingValuesFromExistingValues protects nodes that already have a value; any other mode
        /// allows the write.
        /// </summary>
        private bool IsWritingAllowed(KnotenDO knoten)
        {
            switch (InterpolationMode)
            {
                case EInterpolationModes.BeetweenFirstAndLast:
                {
                    if (knoten.Name == Laengsschnittpfad.Knotenliste.First() || knoten.Name == Laengsschnittpfad.Knotenliste.Last())
                    {
                        return false;
                    }

                    break;
                }

                case EInterpolationModes.SetPipeSlope:
                {
                    if (PipeSlopeOrientationLeftToRight)
                    {
                        if (knoten.Name == Laengsschnittpfad.Knotenliste.First())
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (knoten.Name == Laengsschnittpfad.Knotenliste.Last())
                        {
                            return false;
                        }
                    }

                    break;
                }

                case EInterpolationModes.MissingValuesFromExistingValues:
                {
                    if (GetKnotenValue(knoten).HasValue)
                    {
                        return false;
                    }

                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Follows the same flow as InterpolateNodes, but per pipe end. Each RohrDO in
        /// ElementsToProcess is tried at its upper and lower end, and the run counts as processed
        /// if any end was written.
        /// </summary>
        private List<ValidateResult> InterpolateLinks()
        {
            var result = new List<ValidateResult>();
            var valueByDistance = GetKantenValueByDistance();
            if (valueByDistance.Count < 2)
            {
                result.Add(new ValidateResult
                {
                    Typ = Evdania.Basestructures.Enums.ValidationType.Error,
                    Message = Resources.ZuWenigeKantenwerteZumInterpolieren
                });
                return result;
            }

            var anyProcessed = false;
            foreach (var element in ElementsToProcess.OfType<RohrDO>())
            {
                // The non-short-circuit |= ensures the lower end is still tried when the upper end
                // succeeded.
                anyProcessed |= TryInterpolateSide(element, oben: true, valueByDistance, ref result);
                anyProcessed |= TryInterpolateSide(element, oben: false, valueByDistance, ref result);
            }

            if (!anyProcessed)
            {
                result.Clear();
                result.Add(new ValidateResult
                {
                    Typ = Evdania.Basestructures.Enums.ValidationType.Error,
                    Message = Resources.KeineWerteInterpoliert
                });
            }

            return result;
        }

        /// <summary>
        /// Returns true once a value has been passed to SetKantenValue. An end refused by
        /// IsWritingAllowed returns false without a warning, while a missing position or value adds
        /// a warning.
        /// </summary>
        private bool TryInterpolateSide(RohrDO rohr, bool oben, List<EvdaniaKeyValuePair<double, double>> valueByDistance, ref List<ValidateResult> result)
        {
            if (!IsWritingAllowed(rohr, oben)) return false;

            var position = GetKantenPosition(rohr, isOben: oben);

            if (position is null)
            {
                AddLinkNotInterpolatedWarning(result, rohr, oben);
                return false;
            }

            double? value = GetInterpolatedValue(position.Value, valueByDistance);

            if (value is null)
            {
                AddLinkNotInterpolatedWarning(result, rohr, oben);
                return false;
            }

            SetKantenValue(rohr, oben, value.Value);
            return true;
        }

        private void AddLinkNotInterpolatedWarning(List<ValidateResult> result, RohrDO rohr, bool oben)
        {
            result.Add(new ValidateResult
            {
                Typ = Evdania.Basestructures.Enums.ValidationType.Warning,
                Message = string.Format(oben ? Resources.KanteObenNichtInterpoliert : Resources.KanteUntenNichtInterpoliert, rohr.Name),
                Objekttyp = rohr.GetDisplayName(),
                Objektname = rohr.Name
            });
        }

        /// <summary>
        /// Works on the path index from GetKantenIndex, where -1 means the end is not on the path.
        /// BeetweenFirstAndLast allows only interior path nodes, so ends at the first or last node
        /// and ends off the path are refused. SetPipeSlope refuses the end at the start node: index
        /// 0 left to right, and the last node index right to left. In the right-to-left case -1
        /// passes this check, and the position lookup then reports that end with a warning.
        /// </summary>
        private bool IsWritingAllowed(RohrDO rohr, bool oben)
        {
            switch (InterpolationMode)
            {
                case EInterpolationModes.BeetweenFirstAndLast:
                {
                    var kantenIndex = GetKantenIndex(rohr, oben);
                    return kantenIndex > 0 && kantenIndex < Laengsschnittpfad.Knotenliste.Count - 1;
                }

                case EInterpolationModes.SetPipeSlope:
                {
                    var kantenIndex = GetKantenIndex(rohr, oben);
                    if (PipeSlopeOrientationLeftToRight)
                    {
                        return kantenIndex > 0;
                    }
                    else
                    {
                        return kantenIndex < Laengsschnittpfad.Knotenliste.Count - 1;
                    }
                }

                case EInterpolationModes.MissingValuesFromExistingValues:
                {
                    // Only ends without a current value are filled in.
                    return !GetKantenValue(rohr, oben).HasValue;
                }
            }

            return true;
        }

        /// <summary>
        /// Produces one sample per path node that has a value, keyed by its distance from the path
        /// start. In BeetweenFirstAndLast only the first and last node are sampled, so interior
        /// values come purely from the two ends.
        /// </summary>
        private List<EvdaniaKeyValuePair<double, double>> GetKnotenValueByDistance()
        {
            var lengths = GetLengths();
            var result = new List<EvdaniaKeyValuePair<double, double>>();

            for (int i = 0; i < Laengsschnittpfad.Knotenliste.Count; i++)
            {
                if (InterpolationMode != EInterpolationModes.BeetweenFirstAndLast || i == 0 || i == Laengsschnittpfad.Knotenliste.Count - 1)
                {
                    var knotenName = Laengsschnittpfad.Knotenliste[i];
                    var knoten = _extranSystem.GetByName<KnotenDO>(knotenName);
                    var value = GetKnotenValue(knoten);

                    if (value.HasValue)
                    {
                        result.Add(new EvdaniaKeyValuePair<double, double>(lengths[i], value.Value));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the distance of the node's first occurrence in Knotenliste, or null when the
        /// node is not on the path.
        /// </summary>
        private double? GetKnotenPosition(KnotenDO knoten)
        {
            var lengths = GetLengths();

            for (int i = 0; i < Laengsschnittpfad.Knotenliste.Count; i++)
            {
                if (Laengsschnittpfad.Knotenliste[i] == knoten.Name)
                {
                    return lengths[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the properties ending in 0 for the chosen target; pipe target types give null.
        /// </summary>
        private double? GetKnotenValue(KnotenDO knoten)
        {
            switch (TargetProperty)
            {
                case EInterpolationTargetTypes.Schachtsohle:
                    return knoten.Sohlhoehe0;
                case EInterpolationTargetTypes.Deckelhoehe:
                    if (knoten is SchachtDO schacht)
                    {
                        return schacht.Deckelhoehe0;
                    }
                    return knoten.Gelaendehoehe0;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds up to two samples per path edge, one at each of its path nodes, so an interior
        /// node can carry two samples at the same distance, one from each neighbouring edge. The
        /// edge's stored direction is compared with the path direction: if they agree, its upper
        /// end sits at Knotenliste[i]; if reversed, its lower end does. Edges that match neither
        /// node pair contribute nothing. In BeetweenFirstAndLast only the start of the first edge
        /// and the end of the last edge are sampled.
        /// </summary>
        private List<EvdaniaKeyValuePair<double, double>> GetKantenValueByDistance()
        {
            var lengths = GetLengths();
            var result = new List<EvdaniaKeyValuePair<double, double>>();

            for (var i = 0; i < Laengsschnittpfad.Kantenliste.Count; i++)
            {
                var kantenName = Laengsschnittpfad.Kantenliste[i];
                var kante = _extranSystem.GetByName<KanteDO>(kantenName);

                var kanteOben = kante.SchachtOben;
                var kanteUnten = kante.SchachtUnten;

                var knotenOben = Laengsschnittpfad.Knotenliste[i];
                var knotenUnten = Laengsschnittpfad.Knotenliste[i + 1];

                var isDirectDirection = kanteOben == knotenOben && kanteUnten == knotenUnten;
                var isReverseDirection = kanteOben == knotenUnten && kanteUnten == knotenOben;

                if (isDirectDirection || isReverseDirection)
                {
                    if (InterpolationMode != EInterpolationModes.BeetweenFirstAndLast ||
                        i == 0)
                    {
                        // oben equals isDirectDirection, so this reads whichever end lies at
                        // lengths[i]; the next read takes the end at lengths[i + 1].
                        var valueOben = GetKantenValue(kante, oben: isDirectDirection);
                        if (valueOben.HasValue)
                        {
                            result.Add(new EvdaniaKeyValuePair<double, double>(lengths[i], valueOben.Value));
                        }
                    }

                    if (InterpolationMode != EInterpolationModes.BeetweenFirstAndLast ||
                        i == Laengsschnittpfad.Kantenliste.Count - 1)
                    {
                        var valueUnten = GetKantenValue(kante, oben: !isDirectDirection);
                        if (valueUnten.HasValue)
                        {
                            result.Add(new EvdaniaKeyValuePair<double, double>(lengths[i + 1], valueUnten.Value));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sets pipe end values from a single start value and the slope instead of interpolating.
        /// The start value comes from the first pipe at the orientation's start end of the path;
        /// without it the run fails with an error.
        /// </summary>
        private List<ValidateResult> SetPipeSlope()
        {
            var result = new List<ValidateResult>();
            var startValue = GetFirstPipeElevationValue();
            if (!startValue.HasValue)
            {
                result.Add(new ValidateResult
                {
                    Typ = Evdania.Basestructures.Enums.ValidationType.Error,
                    Message = Resources.ZuWenigeKantenwerteZumInterpolieren
                });
                return result;
            }

            var anyProcessed = false;
            foreach (var element in ElementsToProcess.OfType<RohrDO>())
            {
                anyProcessed |= TrySetSlopeForOneSide(element, true, startValue.Value, result);
                anyProcessed |= TrySetSlopeForOneSide(element, false, startValue.Value, result);
            }

            if (!anyProcessed)
            {
                result.Clear();
                result.Add(new ValidateResult
                {
                    Typ = Evdania.Basestructures.Enums.ValidationType.Error,
                    Message = Resources.KeineWerteInterpoliert
                });
            }

            return result;
        }

        private bool TrySetSlopeForOneSide(RohrDO rohr, bool oben, double startValue, List<ValidateResult> result)
        {
            if (!IsWritingAllowed(rohr, oben)) return false;

            var position = GetKantenPosition(rohr, isOben: oben);

            if (position is null)
            {
                AddLinkNotInterpolatedWarning(result, rohr, oben);
                return false;
            }

            // For right-to-left, the distance is measured back from the last path node so that the
            // slope runs from that end. Example: a total length of 35 and a position of 10 give
            // 25.
            if (!PipeSlopeOrientationLeftToRight)
            {
                var totalLength = GetLengths().Last();
                position = totalLength - position;
            }

            // Example: start 100.0, a slope of 2 percent and a distance of 25 give 100.0 + 25 *
            // -0.02 = 99.5.
            double value = startValue + (position.Value) * PipeSlope;
            value = Math.Round(value, 3);

            SetKantenValue(rohr, oben, value);

            // The node's invert is set to the lowest pipe invert among all pipes connected to it,
            // as they stand right after this end is written, so a node shared by two path pipes is
            // recomputed again when the second pipe's end is written. Only nodes contained in
            // ElementsToProcess are changed.
            if (ApplyPipeSlopeAlsoToNodes)
            {
                var nodeToModify = oben ? rohr.SchachtObenRef : rohr.SchachtUntenRef;

                if (ElementsToProcess.Contains(nodeToModify))
                {
                    var sohlhoeheValue = GetMinimumPipeElevationAtNode(nodeToModify);
                    if (sohlhoeheValue is not null)
                    {
                        nodeToModify.Sohlhoehe = sohlhoeheValue.Value;
                    }
                }
            }


            return true;
        }

        /// <summary>
        /// Scans the node's ListRefs for pipes that end at it, takes the invert of the end touching
        /// the node, and returns the smallest non-null value, or null if none has one. A pipe with
        /// both ends at this node contributes its upper end.
        /// </summary>
        private double? GetMinimumPipeElevationAtNode(KnotenDO knoten)
        {
            double? minimumElevation = null;

            foreach (var pipe in knoten.ListRefs.OfType<RohrDO>())
            {
                if (pipe.SchachtObenRef == knoten || pipe.SchachtUntenRef == knoten)
                {
                    var sohlhoeheValue = pipe.SchachtObenRef == knoten
                        ? pipe.SohlhoeheObenNullable
                        : pipe.SohlhoeheUntenNullable;

                    if (sohlhoeheValue is not null)
                    {
                        if (minimumElevation is null || sohlhoeheValue.Value < minimumElevation)
                        {
                            minimumElevation = sohlhoeheValue.Value;
                        }
                    }
                }
            }

            return minimumElevation;
        }

        /// <summary>
        /// The start node and start edge are the first entries of their lists for left-to-right and
        /// the last entries for right-to-left. The start edge must be a RohrDO in
        /// ElementsToProcess; otherwise the result is null. Its end touching the start node is
        /// read: the upper end when SchachtOben names the start node, and the lower end otherwise.
        /// </summary>
        private double? GetFirstPipeElevationValue()
        {
            var knotenIndex = PipeSlopeOrientationLeftToRight ? 0 : Laengsschnittpfad.Knotenliste.Count - 1;
            var knotenName = Laengsschnittpfad.Knotenliste[knotenIndex];
            var kantenIndex = PipeSlopeOrientationLeftToRight ? 0 : Laengsschnittpfad.Kantenliste.Count - 1;
            var edgeName = Laengsschnittpfad.Kantenliste[kantenIndex];


            var rohr = ElementsToProcess.OfType<RohrDO>().FirstOrDefault(r => r.Name == edgeName);
            if (rohr is null)
            {
                return null;
            }

            var isOben = rohr.SchachtOben == knotenName;
            return GetKantenValue(rohr, oben: isOben);

        }

        /// <summary>
        /// Converts the stored invert into the requested target value. For the crown, the profile
        /// height is scaled by 0.001 and added; for example, invert 98.5 and profile height 300
        /// give 98.8. The result is null for non-pipe edges, a missing invert or profile height,
        /// and node target types.
        /// </summary>
        private double? GetKantenValue(KanteDO kante, bool oben)
        {
            if (kante is not RohrDO rohr)
            {
                return null;
            }
            var sohlhoehe = oben ? rohr.SohlhoeheObenNullable : rohr.SohlhoeheUntenNullable;

            switch (TargetProperty)
            {
                case EInterpolationTargetTypes.Haltungssohle:
                    return sohlhoehe;
                case EInterpolationTargetTypes.Haltungsscheitel:
                    var profilhoehe = rohr.GetProfilHoeheMM();
                    if (sohlhoehe.HasValue && profilhoehe.HasValue)
                    {
                        return sohlhoehe.Value + profilhoehe.Value * 0.001;
                    }

                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reverses GetKantenValue: a crown value is turned back into an invert by subtracting the
        /// scaled profile height. Without a profile height nothing is written.
        /// </summary>
        private void SetKantenValue(RohrDO rohr, bool oben, double value)
        {
            switch (TargetProperty)
            {
                case EInterpolationTargetTypes.Haltungssohle:
                    if (oben)
                    {
                        rohr.SohlhoeheOben = value;
                    }
                    else
                    {
                        rohr.SohlhoeheUnten = value;
                    }
                    break;
                case EInterpolationTargetTypes.Haltungsscheitel:
                {
                    var profilhoehe = rohr.GetProfilHoeheMM();
                    if (profilhoehe.HasValue)
                    {
                        var sohlhoehe = value - (profilhoehe.Value * 0.001);

                        if (oben)
                        {
                            rohr.SohlhoeheOben = sohlhoehe;
                        }
                        else
                        {
                            rohr.SohlhoeheUnten = sohlhoehe;
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Returns the distance from the path start to the given pipe end, or null when
        /// GetKantenIndex finds no matching edge or the index lies beyond lengths.
        /// </summary>
        private double? GetKantenPosition(KanteDO kante, bool isOben)
        {
            var kantenIndex = GetKantenIndex(kante, isOben);

            if (kantenIndex < 0)
            {
                return null;
            }

            var lengths = GetLengths();

            if (kantenIndex >= lengths.Count)
            {
                return null;
            }

            return lengths[kantenIndex];
        }

        /// <summary>
        /// Finds the pipe by name in Kantenliste and returns the index of the path node where the
        /// requested end sits. For edge i, the upper end is at i if the pipe runs with the path and
        /// at i + 1 if it runs against it; the lower end is the opposite. Example: a reversed pipe
        /// at Kantenliste[2] has its upper end at node 3. A name match with neither orientation
        /// keeps the search going, and -1 means not found.
        /// </summary>
        private int GetKantenIndex(KanteDO kante, bool oben)
        {
            var kanteOben = kante.SchachtOben;
            var kanteUnten = kante.SchachtUnten;

            for (var i = 0; i < Laengsschnittpfad.Kantenliste.Count; i++)
            {
                if (Laengsschnittpfad.Kantenliste[i] == kante.Name)
                {
                    var knotenOben = Laengsschnittpfad.Knotenliste[i];
                    var knotenUnten = Laengsschnittpfad.Knotenliste[i + 1];

                    var isDirectDirection = kanteOben == knotenOben && kanteUnten == knotenUnten;
                    var isReverseDirection = kanteOben == knotenUnten && kanteUnten == knotenOben;

                    if (oben && isDirectDirection || !oben && isReverseDirection)
                    {
                        return i;
                    }

                    if (oben && isReverseDirection || !oben && isDirectDirection)
                    {
                        return i + 1;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Holds the cumulative distance of each path node from the start. It begins with 0 and
        /// adds one entry per edge, so it has one more entry than Kantenliste. An edge without a
        /// length adds nothing, which places its two nodes at the same distance. Example: edges of
        /// 10 and 25 give [0, 10, 35].
        /// </summary>
        private List<double> GetLengths()
        {
            var result = new List<double>();

            var currentLength = 0.0;
            result.Add(currentLength);
            foreach (var kantenName in Laengsschnittpfad.Kantenliste)
            {
                var kante = _extranSystem.GetByName<KanteDO>(kantenName);

                var kantenLength = GetLength(kante);

                if (kantenLength.HasValue)
                {
                    currentLength += kantenLength.Value;
                }

                result.Add(currentLength);
            }

            return result;
        }

        /// <summary>
        /// Pipes report their own Laenge; other edges fall back to their geometry length, or null
        /// when they have no geometry.
        /// </summary>
        private double? GetLength(KanteDO kante)
        {
            if (kante is RohrDO rohr)
            {
                return rohr.Laenge;
            }

            return kante.Geometry?.Length;
        }
    }
}

/*
 * Splits a stream network into segments using D8 flow directions and flow accumulation. Cells with
 * accumulation at or above the threshold form the network. Extract flattens both rasters and
 * counts, for each stream cell, how many stream neighbors flow into it. It starts segments at
 * heads (no inflow) and at confluences (two or more inflows), then traces each segment downstream.
 * The array fields stay null until Extract fills them, so the private steps depend on its call
 * order.
 */
using System;
using System.Collections.Generic;
using Evdania.RasterAnalysis;

public class StreamSegmentExtractor
{
    private readonly IRasterValueProvider<byte> _flowDirProvider;
    private readonly IRasterValueProvider<int> _accumulationProvider;
    private readonly int _threshold;
    private readonly int _width;
    private readonly int _height;
    private readonly int _size;

    private byte[] _flowDir1D;
    private int[] _accumulation1D;
    private int[] _d8ToOffset;
    private int[] _validInDegree;

    public StreamSegmentExtractor(
        IRasterValueProvider<byte> flowDirProvider, 
        IRasterValueProvider<int> accumulationProvider, 
        int threshold)
    {
        _flowDirProvider = flowDirProvider;
        _accumulationProvider = accumulationProvider;
        _threshold = threshold;
        
        _width = flowDirProvider.Width;
        _height = flowDirProvider.Height;
        _size = _width * _height;
    }

    public List<StreamSegment> Extract()
    {
        InitializeArrays();
        CalculateInDegrees();
        var startPoints = FindStartPoints();
        return TrackAllSegments(startPoints);
    }

    private void InitializeArrays()
    {
        _flowDir1D = new byte[_size];
        _accumulation1D = new int[_size];

        int idx = 0;
        for (int y = 0; y < _height; y++) 
        {
            for (int x = 0; x < _width; x++) 
            {
                _flowDir1D[idx] = _flowDirProvider[x, y];
                _accumulation1D[idx] = _accumulationProvider[x, y];
                idx++;
            }
        }

        // Maps each D8 code to a step in the flat row-major array. Example: with width 100,
        // SouthWest is 99. Unlisted codes keep 0.
        _d8ToOffset = new int[129];
        _d8ToOffset[(int)FlowDirection.East]      = 1;
        _d8ToOffset[(int)FlowDirection.SouthEast] = _width + 1;
        _d8ToOffset[(int)FlowDirection.South]     = _width;
        _d8ToOffset[(int)FlowDirection.SouthWest] = _width - 1;
        _d8ToOffset[(int)FlowDirection.West]      = -1;
        _d8ToOffset[(int)FlowDirection.NorthWest] = -_width - 1;
        _d8ToOffset[(int)FlowDirection.North]     = -_width;
        _d8ToOffset[(int)FlowDirection.NorthEast] = -_width + 1;
    }

    private void CalculateInDegrees()
    {
        _validInDegree = new int[_size];

        for (int i = 0; i < _size; i++)
        {
            if (_accumulation1D[i] >= _threshold)
            {
                byte dir = _flowDir1D[i];
                
                // An in-range code that is not a direction has offset 0. IsValidTarget then
                // rejects it, because the target equals the source.
                if (dir >= 1 && dir <= 128)
                {
                    int targetIdx = i + _d8ToOffset[dir];

                    // Only flows between two stream cells count, so inflow from below-threshold
                    // cells is ignored.
                    if (IsValidTarget(i, targetIdx))
                    {
                        _validInDegree[targetIdx]++;
                    }
                }
            }
        }
    }

    private bool IsValidTarget(int sourceIdx, int targetIdx)
    {
        if (targetIdx < 0 || targetIdx >= _size) return false;

        if (targetIdx == sourceIdx) return false;
        
        if (_accumulation1D[targetIdx] < _threshold) 
            return false;

        // Catches row wraps. Example: East from the last column lands in column 0 of the next row,
        // the difference is width - 1, and the step is rejected.
        return Math.Abs((sourceIdx % _width) - (targetIdx % _width)) <= 1;
    }

    private List<int> FindStartPoints()
    {
        var startPoints = new List<int>();
        for (int i = 0; i < _size; i++)
        {
            if (_accumulation1D[i] >= _threshold)
            {
                // A cell with exactly one inflow lies in the middle of a run and is reached by
                // tracing from upstream, so it is not a start point.
                if (_validInDegree[i] == 0 || _validInDegree[i] >= 2)
                {
                    startPoints.Add(i);
                }
            }
        }
        return startPoints;
    }

    private List<StreamSegment> TrackAllSegments(List<int> startPoints)
    {
        var segmentsList = new List<StreamSegment>();
        // Ids follow start-point order and are consumed even when a segment is dropped.
        int currentId = 0;

        foreach (int startPt in startPoints)
        {
            StreamSegment segment = TrackSingleSegment(startPt, currentId++);

            if (segment != null)
            {
                segmentsList.Add(segment);
            }
        }

        return segmentsList;
    }

    private StreamSegment TrackSingleSegment(int startCell, int id)
    {
        var segment = new StreamSegment { Id = id };
        
        int curIdx = startCell;

        while (curIdx >= 0 && curIdx < _size && _accumulation1D[curIdx] >= _threshold)
        {
            int px = curIdx % _width;
            int py = curIdx / _width;
            
            segment.PixelCoordinates.Add(new GridPosition(px, py));

            byte dir = _flowDir1D[curIdx];
            int nextIdx = (dir >= 1 && dir <= 128) ? curIdx + _d8ToOffset[dir] : -1;
            
            if (nextIdx != -1 && !IsValidTarget(curIdx, nextIdx))
            {
                nextIdx = -1;
            }
            
            // The confluence cell is added as the endpoint but not followed further, because it
            // starts its own segment.
            if (nextIdx != -1 && _validInDegree[nextIdx] >= 2)
            {
                segment.PixelCoordinates.Add(new GridPosition(nextIdx % _width, nextIdx / _width));
                segment.EndsAtConfluence = true;
                break;
            }
            
            if (nextIdx == -1)
            {
                // This flag is set for every stop other than a confluence, including a missing
                // direction, a below-threshold next cell, and leaving the raster.
                segment.EndsAtBorder = true;
                break;
            }
            
            curIdx = nextIdx;
        }

        if (segment.PixelCoordinates.Count == 0) return null;

        SetFinalAccumulation(segment);
        return segment;
    }

    private void SetFinalAccumulation(StreamSegment segment)
    {
        int count = segment.PixelCoordinates.Count;
        int finalAccIdx;

        // At a confluence the last point belongs to the downstream segment, so the value is read
        // from the point before it. Example: for points A, B, C with confluence C, B's
        // accumulation is used.
        if (segment.EndsAtConfluence && count > 1)
        {
            finalAccIdx = count - 2;
        }
        else 
        {
            finalAccIdx = count - 1;
        }

        var coord = segment.PixelCoordinates[finalAccIdx];
        int arrayIdx = coord.Y * _width + coord.X;
        segment.FinalAccumulation = _accumulation1D[arrayIdx];
    }
}

// Stands in for the catalog browse dialog of the ArcGIS Pro SDK (ArcGIS.Desktop.Catalog.OpenItemDialog, BrowseProjectFilter, ItemFilters): no one can pick, so it answers "cancel" unless a test's own call set the answer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ArcGIS.Desktop.Core;

namespace ArcGIS.Desktop.Catalog
{
    /// <summary>The ids of the host's predefined browse filters.</summary>
    public static class ItemFilters
    {
        public const string Projects = "esri_browseDialogFilters_projects";
        public const string FeatureClasses_All = "esri_browseDialogFilters_featureClasses_all";
        public const string Shapefiles = "esri_browseDialogFilters_shapefiles";
        public const string Geodatabases = "esri_browseDialogFilters_geodatabases";
        public const string Rasters = "esri_browseDialogFilters_rasters";
        public const string Folders = "esri_browseDialogFilters_folders";
    }

    /// <summary>Which items a browse dialog offers: item type ids it shows, and containers it may browse into.</summary>
    public class BrowseProjectFilter
    {
        private readonly List<BrowseProjectFilter> _filters = new List<BrowseProjectFilter>();
        private readonly List<string> _canBeTypeIds = new List<string>();
        private readonly List<string> _browseIntoTypeIds = new List<string>();

        public BrowseProjectFilter()
        {
        }

        public BrowseProjectFilter(string filterId)
        {
            Name = filterId;
            FilterId = filterId;
        }

        public string Name { get; set; }

        public string FilterId { get; }

        public List<string> Includes { get; } = new List<string>();

        public List<string> Excludes { get; } = new List<string>();

        public IReadOnlyList<BrowseProjectFilter> Filters => _filters;

        public IReadOnlyList<string> CanBeTypeIds => _canBeTypeIds;

        public IReadOnlyList<string> DoBrowseIntoTypeIds => _browseIntoTypeIds;

        /// <summary>A predefined filter by its id (see ItemFilters).</summary>
        public static BrowseProjectFilter GetFilter(string filterId)
        {
            if (string.IsNullOrEmpty(filterId))
            {
                throw new ArgumentException("A filter id is needed.", nameof(filterId));
            }
            return new BrowseProjectFilter(filterId);
        }

        public void AddFilter(BrowseProjectFilter filter) => _filters.Add(filter ?? throw new ArgumentNullException(nameof(filter)));

        public void AddCanBeTypeId(string typeId) => _canBeTypeIds.Add(typeId);

        public void AddDoBrowseIntoTypeId(string typeId) => _browseIntoTypeIds.Add(typeId);
    }

    public class OpenItemDialog
    {
        private static readonly AsyncLocal<Func<OpenItemDialog, IEnumerable<Item>>> AnswerOfCaller = new AsyncLocal<Func<OpenItemDialog, IEnumerable<Item>>>();

        /// <summary>
        /// The user's pick for the dialogs of the calling flow, set by a test for its own calls: the items chosen,
        /// or null to cancel. When no answer is set, every dialog is cancelled.
        /// </summary>
        public static Func<OpenItemDialog, IEnumerable<Item>> Answer
        {
            get => AnswerOfCaller.Value;
            set => AnswerOfCaller.Value = value;
        }

        public string Title { get; set; }

        public bool MultiSelect { get; set; }

        public string InitialLocation { get; set; }

        public string Filter { get; set; }

        public BrowseProjectFilter BrowseFilter { get; set; }

        /// <summary>The items picked by the last ShowDialog; empty after a cancel.</summary>
        public IEnumerable<Item> Items { get; private set; } = new List<Item>();

        /// <summary>True with the items picked, or false (cancel).</summary>
        public bool? ShowDialog()
        {
            var picked = Answer?.Invoke(this)?.ToList();
            if (picked == null)
            {
                Items = new List<Item>();
                return false;
            }
            Items = MultiSelect ? picked : picked.Take(1).ToList();
            return true;
        }
    }
}

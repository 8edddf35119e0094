// Stands in for ArcGIS.Desktop.Mapping.SelectionSet and SelectionCombinationMethod of the ArcGIS Pro SDK: selected object ids by map member.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ArcGIS.Desktop.Mapping
{
    /// <summary>
    /// Keeps the selected object ids per map member, dropping null keys and duplicate ids when
    /// built and handing out copies of its lists; Combine merges one member's ids with others by a
    /// method, keeping the current order, and New yields just the others.
    /// </summary>
    public enum SelectionCombinationMethod
    {
        New,
        Add,
        Subtract,
        And,
        XOR,
    }

    public sealed class SelectionSet
    {
        private readonly Dictionary<MapMember, List<long>> _ids;

        private SelectionSet(Dictionary<MapMember, List<long>> ids)
        {
            _ids = ids;
        }

        public bool IsEmpty => _ids.Values.All(ids => ids.Count == 0);

        public int Count => _ids.Values.Sum(ids => ids.Count);

        public IEnumerable<MapMember> MapMembers => _ids.Where(kv => kv.Value.Count > 0).Select(kv => kv.Key).ToList();

        public IReadOnlyList<long> this[MapMember mapMember] => _ids.TryGetValue(mapMember, out var ids) ? ids.AsReadOnly() : new List<long>().AsReadOnly();

        public bool Contains(MapMember mapMember) => _ids.TryGetValue(mapMember, out var ids) && ids.Count > 0;

        public static SelectionSet FromDictionary<T>(IDictionary<T, List<long>> dictionary) where T : MapMember
            => new SelectionSet(dictionary.Where(kv => kv.Key != null).ToDictionary(kv => (MapMember)kv.Key, kv => kv.Value.Distinct().ToList()));

        public Dictionary<MapMember, List<long>> ToDictionary() => _ids.ToDictionary(kv => kv.Key, kv => kv.Value.ToList());

        public Dictionary<T, List<long>> ToDictionary<T>() where T : MapMember
            => _ids.Where(kv => kv.Key is T).ToDictionary(kv => (T)kv.Key, kv => kv.Value.ToList());

        /// <summary>The ids of a selection changed by others with the method.</summary>
        internal static List<long> Combine(IEnumerable<long> current, IEnumerable<long> others, SelectionCombinationMethod method)
        {
            var set = new List<long>(current);
            var other = new HashSet<long>(others);
            switch (method)
            {
                case SelectionCombinationMethod.Add:
                    set.AddRange(other.Where(id => !set.Contains(id)));
                    return set;
                case SelectionCombinationMethod.Subtract:
                    return set.Where(id => !other.Contains(id)).ToList();
                case SelectionCombinationMethod.And:
                    return set.Where(other.Contains).ToList();
                case SelectionCombinationMethod.XOR:
                    return set.Where(id => !other.Contains(id)).Concat(other.Where(id => !set.Contains(id))).ToList();
                default:
                    return other.ToList();
            }
        }
    }
}

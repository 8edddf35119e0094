using System.Collections;
using System.Collections.Generic;

namespace Thiessen.Construction.Components;

/// <summary>
/// Bindings in insertion order; the indexer finds one by id and gives null for an unknown id.
/// </summary>
public class ThiessenLineBindingCollection : IThiessenLineBindingCollection
{
    private readonly List<IThiessenLineBinding> m_bindings = [];
    private readonly Dictionary<int, IThiessenLineBinding> m_bindingsById = [];

    /// <summary>
    /// A second binding with the same id throws.
    /// </summary>
    public void Add(IThiessenLineBinding binding)
    {
        m_bindingsById.Add(binding.Id, binding);
        m_bindings.Add(binding);
    }

    public IThiessenLineBinding this[int id] => m_bindingsById.TryGetValue(id, out IThiessenLineBinding binding) ? binding : null;

    public IEnumerator<IThiessenLineBinding> GetEnumerator()
    {
        return m_bindings.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}

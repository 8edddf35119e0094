/*
 * Read-only wrapper over a platform field that exposes its name, type, editability and length,
 * reading each from the field every time.
 */
using ArcGIS.Core.Data;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Proxies;

internal class FieldProxy : IField
{
    private readonly Field _field;

    public FieldProxy(Field field)
    {
        _field = field;
    }

    public string Name => _field.Name;
    public FieldType FieldType => _field.FieldType;
    public bool IsEditable => _field.IsEditable;
    public int Length => _field.Length;
}

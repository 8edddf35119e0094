namespace FogProModule.Common.UI;

/// <summary>
/// An entry of a combo box or list: the value, the text shown for it and an optional extra object.
/// </summary>
public class UiHelper<T>
{
    public UiHelper(T value, string description) : this(value, description, null)
    {
    }

    public UiHelper(T value, string description, object tag)
    {
        Value = value;
        Description = description;
        Tag = tag;
    }

    public T Value { get; }

    /// <summary>
    /// The value as object, for SelectedValuePath="Object" in the views.
    /// </summary>
    public object Object => Value;

    public string Description { get; }

    public object Tag { get; }

    public override string ToString()
    {
        return Description;
    }
}

/*
 * Immutable description of one field: the property name it maps to, its position index and an
 * optional length.
 */
namespace FogProModule.ImportExport
{
    internal class FieldDefinition
    {
        private readonly int? _length;

        public FieldDefinition(string name, int index)
        {
            PropertyName = name;
            Index = index;
            // The two-argument constructor leaves the length null, meaning no length is given.
            _length = null;
        }

        public FieldDefinition(string name, int index, int? length)
        {
            PropertyName = name;
            Index = index;
            _length = length;
        }

        public string PropertyName { get; }


        public int Index { get; }


        public int? Length => _length;
    }
}

namespace FogProModule.Visualization2D
{
    /// <summary>
    /// A 2D model or 2D result of the project: a folder "Name.model" or "Name.result" in the
    /// project's 2D workspace.
    /// </summary>
    public class Item2D
    {
        public Item2D(Item2DType type, string name, string fullPath)
        {
            Type = type;
            Name = name;
            FullPath = fullPath;
        }

        public Item2DType Type { get; }

        /// <summary>
        /// The folder name without its ending, e.g. "Storm" for "Storm.result".
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The full path of the folder.
        /// </summary>
        public string FullPath { get; }
    }
}

// Stand-in for the maker's starter of the HYSTEM-EXTRAN model editor, which is not available here: it is never startable.
using System;

namespace Evdania.ProgramManagement
{
    /// <summary>Starts the model editor on a database file. The editor is not installed here.</summary>
    public class StarterHEEditor
    {
        /// <summary>The model database to open.</summary>
        public string FileName { get; set; }

        public bool IsStartable => false;

        public void Start()
        {
            throw new InvalidOperationException($"Der HYSTEM-EXTRAN-Editor ist nicht installiert; {FileName} kann nicht geöffnet werden.");
        }
    }
}

// Stands in for ArcGIS.Core.Data.DDL.SchemaBuilder of the ArcGIS Pro SDK: queues schema changes of a geodatabase and carries them out in one build.
using System;
using System.Collections.Generic;
using System.IO;

namespace ArcGIS.Core.Data.DDL
{
    public sealed class SchemaBuilder
    {
        private readonly Geodatabase _geodatabase;
        private readonly List<Action<SchemaWriter>> _steps = new List<Action<SchemaWriter>>();
        private readonly List<string> _errorMessages = new List<string>();

        public SchemaBuilder(Geodatabase geodatabase)
        {
            _geodatabase = geodatabase ?? throw new ArgumentNullException(nameof(geodatabase));
        }

        /// <summary>The errors of the last <see cref="Build"/>.</summary>
        public IReadOnlyList<string> ErrorMessages => _errorMessages.AsReadOnly();

        /// <summary>Queues the creation of a table or (for a FeatureClassDescription) a feature class.</summary>
        public TableToken Create(TableDescription tableDescription)
        {
            _steps.Add(writer => writer.CreateTable(tableDescription));
            return new TableToken(tableDescription);
        }

        public AttributeIndexToken Create(AttributeIndexDescription attributeIndexDescription)
        {
            _steps.Add(writer => writer.CreateIndex(attributeIndexDescription));
            return new AttributeIndexToken();
        }

        /// <summary>Queues a change of a table's fields to the ones described: new fields are added, missing ones dropped.</summary>
        public TableToken Modify(TableDescription tableDescription)
        {
            _steps.Add(writer => writer.ModifyTable(tableDescription));
            return new TableToken(tableDescription);
        }

        public void Delete(TableDescription tableDescription)
        {
            _steps.Add(writer => writer.DeleteTable(tableDescription.Name));
        }

        /// <summary>Carries out the queued steps in one transaction; on an error nothing is changed and false is returned.</summary>
        public bool Build()
        {
            _errorMessages.Clear();
            var steps = new List<Action<SchemaWriter>>(_steps);
            _steps.Clear();
            var writer = new SchemaWriter(_geodatabase);
            try
            {
                _geodatabase.Store.InTransaction(() =>
                {
                    foreach (var step in steps)
                    {
                        step(writer);
                    }
                });
                return true;
            }
            catch (Exception e) when (e is InvalidOperationException || e is Microsoft.Data.Sqlite.SqliteException || e is Exceptions.GeodatabaseException)
            {
                _errorMessages.Add(e.Message);
                return false;
            }
        }

        /// <summary>Makes a new, empty file geodatabase folder.</summary>
        public static Geodatabase CreateGeodatabase(FileGeodatabaseConnectionPath fileGeodatabaseConnectionPath)
        {
            string folder = fileGeodatabaseConnectionPath.Path.LocalPath;
            if (Directory.Exists(folder))
            {
                throw new Exceptions.GeodatabaseException("The geodatabase " + folder + " already exists.");
            }
            Directory.CreateDirectory(folder);
            return new Geodatabase(fileGeodatabaseConnectionPath);
        }

        /// <summary>Removes a file geodatabase folder with everything in it.</summary>
        public static void DeleteGeodatabase(FileGeodatabaseConnectionPath fileGeodatabaseConnectionPath)
        {
            string folder = fileGeodatabaseConnectionPath.Path.LocalPath;
            if (!Directory.Exists(folder))
            {
                throw new Exceptions.GeodatabaseException("The geodatabase " + folder + " does not exist.");
            }
            SqliteStore.Close(Path.Combine(folder, Geodatabase.DatabaseFileName));
            Directory.Delete(folder, recursive: true);
        }
    }
}

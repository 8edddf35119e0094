/*
 * Creates a fixed catalogue of 2D soil classes in the project's extran system in one step. The
 * constructor fills a list of named parameter sets and records the names of soil classes already
 * stored. ExecuteInnerOperation, called later by the inherited Execute, turns each set into one
 * new entity. It gives the entity a name unique against those names and sets a Manning-Strickler
 * coefficient, or a table of coefficients when a set has several ranges.
 */
using Evdania.Extran.Data.DataObjects;
using System.Collections.Generic;
using Evdania.Basestructures;

namespace FogProModule.Project.ExtranOperations
{
    internal class OperationAssistant2DBodenklassen : BaseOperation
    {
        readonly List<ParameterSet> _parameters = new List<ParameterSet>();

        /// <summary>
        /// Holds the names read once at construction plus every name assigned during
        /// ExecuteInnerOperation, so the sets of one run collide neither with stored classes nor
        /// with each other.
        /// </summary>
        private readonly HashSet<string> _existingNames = new HashSet<string>();

        public OperationAssistant2DBodenklassen(FogProProject project) : base(project)
        {
            // Range(min, max, x): the midpoint of min and max is the value and x the table key, so
            // here 8–12 gives 10 at key 0.02 and 15–30 gives 22.5 at key 0.1.
            _parameters.Add(new ParameterSet(Properties.Resources.Bodenlasse_2D_Ackerland,
                new Range(8, 12, 0.02),
                new Range(15, 30, 0.1)));

            _parameters.Add(new ParameterSet(Properties.Resources.Bodenklasse_2D_AckerlandVerschlaemmt,
                new Range(10, 15, 0.02),
                new Range(20, 35, 0.1)));

            _parameters.Add(new ParameterSet(Properties.Resources.Bodenklasse_2D_Gartenland,
                new Range(3, 6, 0.02),
                new Range(5, 15, 0.1)));

            _parameters.Add(new ParameterSet(Properties.Resources.Bodenklasse_2D_Wald,
                new Range(3, 6, 0.02),
                new Range(5, 20, 0.1)));

            _parameters.Add(new ParameterSet(Properties.Resources.Bodenklasse_Gruenland,
                new Range(5, 10, 0.02),
                new Range(20, 35, 0.1)));

            _parameters.Add(new ParameterSet(Properties.Resources.Bodenklasse_2D_Rasen,
                new Range(3, 8, 0.02),
                new Range(20, 35, 0.1)));

            _parameters.Add(new ParameterSet(Properties.Resources.Bodenklasse_2D_Siedlungsflaeche,
                new Range(6, 15, 0.02),
                new Range(10, 20, 0.1)));

            // A single range with the default x of 0 leads to a constant coefficient instead of a
            // table, e.g. 50–60 gives 55.
            _parameters.Add(new ParameterSet(Properties.Resources.Bodenklasse_2D_Dachflaechen,
                new Range(50, 60)));

            _parameters.Add(new ParameterSet(Properties.Resources.Bodenklasse_2D_FliessgewaesserStehendesGewaesser,
                new Range(15, 35)));

            _parameters.Add(new ParameterSet(Properties.Resources.Bodenklasse_2D_FliessgewaesserVerschlammt,
                new Range(25, 50)));

            _parameters.Add(new ParameterSet(Properties.Resources.Bodenklasse_2D_FliessgewaesserStarkBewachsen,
                new Range(5, 20)));

            _parameters.Add(new ParameterSet(Properties.Resources.Bodenklasse_2D_Wildbach,
                new Range(10, 15)));

            _parameters.Add(new ParameterSet(Properties.Resources.Bodenklasse_2D_GerinneGemauertBeton,
                new Range(50, 80)));

            _parameters.Add(new ParameterSet(Properties.Resources.Bodenklasse_2D_LandwirtschaftlicherWeg,
                new Range(20, 40)));

            _parameters.Add(new ParameterSet(Properties.Resources.Bodenklasse_2D_StrasseWegAsphalt,
                new Range(40, 60)));

            _parameters.Add(new ParameterSet(Properties.Resources.Bodenklasse_2D_StrasseWegGepflastert,
                new Range(30, 50)));

            // Reads _project.ExtranSystem, so this constructor needs a project with an extran
            // system; classes stored after this point are not in the name set.
            GetExistingNames();
        }

        /// <summary>
        /// False makes the inherited Execute use a DummyProgressor for the map update.
        /// </summary>
        protected override bool ShowProgressBar { get => false; }

        protected override void ExecuteInnerOperation()
        {
            ExtranSystem system = _project.ExtranSystem;
            
            foreach (var parameters in _parameters)
            {
                Bodenklasse2DDO entity = system.CreateEntity<Bodenklasse2DDO>();
                entity.Name = GetNewUniqueName(parameters.Name);
                // Recording the name before the next iteration keeps later sets from receiving the
                // same name.
                _existingNames.Add(entity.Name);
                entity.Kommentar = Properties.Resources.ErzeugtMitAssistent2DBodenklassenNachGalmevik;

                // More than one range means depth-dependent; a set with no ranges would set
                // neither table nor coefficient, but every set above has at least one.
                entity.IstTiefenabhaengig = parameters.Ranges.Length > 1;
                if (entity.IstTiefenabhaengig)
                {
                    entity.Tabelle = new FullyObservableCollection<EvdaniaKeyValuePair<double, double>>();
                    foreach (Range range in parameters.Ranges)
                    {
                        // One row per range, keyed by its x, in list order; the first set yields
                        // (0.02, 10) and (0.1, 22.5).
                        entity.Tabelle.Add(new EvdaniaKeyValuePair<double, double>(range.X, range.GetAverage()));
                    }
                }
                else if (parameters.Ranges.Length == 1)
                {
                    entity.ManningStricklerBeiwert = parameters.Ranges[0].GetAverage();
                }
            }
        }

        private void GetExistingNames()
        {
            List<Bodenklasse2DDO> list = _project.ExtranSystem.GetList<Bodenklasse2DDO>();
            foreach (var ent in list)
            {
                _existingNames.Add(ent.Name);
            }
        }

        /// <summary>
        /// Tries the desired name, then appends _2, _3 and so on until the result is not in
        /// _existingNames; with Wald and Wald_2 present the result is Wald_3.
        /// </summary>
        private string GetNewUniqueName(string desiredName)
        {
            string result = desiredName;
            int counter = 2;

            while (_existingNames.Contains(result))
            {
                string suffix = $"_{counter}";

                const int max = 30;
                int capacity = max - suffix.Length;
                
                string baseName = desiredName;
                // Above 30 minus the suffix length, as many trailing characters as the suffix has
                // are cut from the desired name each round: a 29-character name with _2 keeps 27
                // characters.
                if (desiredName.Length > capacity)
                {
                    baseName = desiredName[..^(suffix.Length)];
                }

                result = baseName + suffix;
                counter++;
            }

            return result;
        }

        protected override string GetOperationName()
        {
            return Properties.Resources.Assistent2DBodenklassen;
        }

        private class Range
        {
            public Range(double min, double max, double x = 0d)
            {
                Min = min;
                Max = max;
                X = x;
            }

            public double Min { get; }
            public double Max { get; }
            public double X { get; }


            /// <summary>
            /// Midpoint of the range, e.g. Range(25, 50) gives 37.5.
            /// </summary>
            public double GetAverage()
            {
                return 0.5 * (Min + Max);
            }
        }

        private class ParameterSet
        {
            public string Name { get; }
            public Range[] Ranges { get; }

            public ParameterSet(string name, params Range[] ranges)
            {
                Name = name;
                Ranges = ranges;
            }
        }
    }
}

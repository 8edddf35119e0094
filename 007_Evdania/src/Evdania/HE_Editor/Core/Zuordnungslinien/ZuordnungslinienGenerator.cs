using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using Evdania.Gis.Interfaces;
using NetTopologySuite.Geometries;
using NetTopologySuite.LinearReferencing;
using NetTopologySuite.Operation.Distance;

namespace Evdania.HE_Editor.Core.Zuordnungslinien
{
    /// <summary>
    /// Builds the assignment lines of a system: one line from every assigned object (area,
    /// catchment, inlet, external catchment, discharger, treatment) to the element it is assigned
    /// to, and keeps them up to date while the objects change. The lines go to the layer.
    /// </summary>
    public class ZuordnungslinienGenerator : IDisposable
    {
        private readonly ExtranSystem _system;
        private readonly IZuordnungslinieLayer _layer;
        private readonly Dictionary<int, Zuordnungslinie> _lines = new Dictionary<int, Zuordnungslinie>();

        public ZuordnungslinienGenerator(ExtranSystem system, IZuordnungslinieLayer layer)
        {
            _system = system;
            _layer = layer;
        }

        /// <summary>The lines the generator keeps, by the id of the assigned object.</summary>
        public IReadOnlyDictionary<int, Zuordnungslinie> Lines => _lines;

        /// <summary>The element an object is assigned to, or null.</summary>
        public static BusinessEntity GetZiel(BusinessEntity entity)
        {
            switch (entity)
            {
                case FlaecheDO flaeche: return flaeche.HaltungRef;
                case GipsEinzugsflaecheDO einzugsflaeche: return einzugsflaeche.HaltungRef;
                case StrassenablaufDO ablauf: return ablauf.AnschlussschachtRef;
                case AussengebietDO aussengebiet: return aussengebiet.SchachtRef;
                case EinzeleinleiterDO einleiter: return einleiter.RohrRef;
                case RegenwasserbehandlungDO behandlung: return behandlung.HaltungRef;
                default: return null;
            }
        }

        /// <summary>Removes all lines (also from the layer).</summary>
        public void Clear()
        {
            foreach (Zuordnungslinie line in _lines.Values)
            {
                line.Detach();
            }
            _lines.Clear();
            _layer.Clear();
        }

        public void GenerateAll()
        {
            Generate(_system.GetList<BusinessEntity>(e => GetZiel(e) != null));
        }

        /// <summary>
        /// Rebuilds the lines of the objects with these ids, and of the objects assigned to elements
        /// with these ids.
        /// </summary>
        public void GenerateForIds(HashSet<int> ids)
        {
            List<int> obsolete = _lines.Keys.Where(id => ids.Contains(id) || ids.Contains(_lines[id].IdEndpunkt)).ToList();
            foreach (int id in obsolete)
            {
                _lines[id].Detach();
                _lines.Remove(id);
            }
            if (obsolete.Count > 0)
            {
                _layer.Delete(obsolete);
            }
            Generate(_system.GetList<BusinessEntity>(e =>
            {
                BusinessEntity ziel = GetZiel(e);
                return ziel != null && (ids.Contains(e.Id) || ids.Contains(ziel.Id));
            }));
        }

        /// <summary>
        /// Takes over a line that already exists in the layer; null if the object no longer is
        /// assigned to that element.
        /// </summary>
        public IZuordnungslinie ResisterExistingLine(int id, int idEndpunkt)
        {
            BusinessEntity entity = _system.GetById<BusinessEntity>(id);
            BusinessEntity ziel = entity == null ? null : GetZiel(entity);
            if (ziel == null || ziel.Id != idEndpunkt)
            {
                return null;
            }
            if (!_lines.TryGetValue(id, out Zuordnungslinie line))
            {
                line = new Zuordnungslinie(entity);
                _lines[id] = line;
            }
            return line;
        }

        private void Generate(IEnumerable<BusinessEntity> entities)
        {
            foreach (BusinessEntity entity in entities)
            {
                if (_lines.TryGetValue(entity.Id, out Zuordnungslinie existing))
                {
                    existing.Detach();
                }
                Zuordnungslinie line = new Zuordnungslinie(entity);
                _lines[entity.Id] = line;
                _layer.Add(line);
            }
        }

        public void Dispose()
        {
            foreach (Zuordnungslinie line in _lines.Values)
            {
                line.Detach();
            }
            _lines.Clear();
        }
    }

    /// <summary>
    /// The line from an assigned object to its element: from a point inside the object (or the
    /// point itself) to the nearest point of the element. It follows changes of the object.
    /// </summary>
    public class Zuordnungslinie : IZuordnungslinie
    {
        private static readonly GeometryFactory Factory = new GeometryFactory();
        private readonly BusinessEntity _entity;

        public Zuordnungslinie(BusinessEntity entity)
        {
            _entity = entity;
            Update();
            _entity.PropertyChanged += OnEntityChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int Id => _entity.Id;
        public int IdEndpunkt { get; private set; }
        public MultiLineString Geometry { get; private set; }
        public bool IsValid => Geometry != null && IdEndpunkt != 0;
        public string NameStartpunkt => _entity.Name;
        public string TypStartpunkt => _entity.GetType().Name;
        public string NameEndpunkt { get; private set; }
        public string TypEndpunkt { get; private set; }
        public string Abflussparameter => (_entity as FlaecheDO)?.Parametersatz;
        public int FlaechenTyp => _entity is FlaecheDO flaeche ? (int)flaeche.Typ : -1;
        public bool Visible => true;

        internal void Detach()
        {
            _entity.PropertyChanged -= OnEntityChanged;
        }

        private void OnEntityChanged(object sender, PropertyChangedEventArgs e)
        {
            Update();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(e.PropertyName));
        }

        private void Update()
        {
            BusinessEntity ziel = ZuordnungslinienGenerator.GetZiel(_entity);
            IdEndpunkt = ziel?.Id ?? 0;
            NameEndpunkt = ziel?.Name;
            TypEndpunkt = ziel?.GetType().Name;
            Geometry = CreateGeometry(_entity.GetGeometry(), ziel?.GetGeometry());
        }

        private static MultiLineString CreateGeometry(Geometry start, Geometry ziel)
        {
            if (start == null || start.IsEmpty || ziel == null || ziel.IsEmpty)
            {
                return null;
            }
            Coordinate from = start is Point point ? point.Coordinate : start.InteriorPoint.Coordinate;
            Coordinate to;
            if (ziel is LineString line)
            {
                // The middle of a pipe, so that lines of different areas do not all meet at a node.
                to = new LengthIndexedLine(line).ExtractPoint(line.Length / 2);
            }
            else
            {
                to = DistanceOp.NearestPoints(Factory.CreatePoint(from), ziel)[1];
            }
            return Factory.CreateMultiLineString(new[] { Factory.CreateLineString(new[] { from.Copy(), to.Copy() }) });
        }
    }
}

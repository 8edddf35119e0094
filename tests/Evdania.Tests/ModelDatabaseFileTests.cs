using System;
using System.IO;
using System.Linq;
using Evdania.Basestructures;
using Evdania.Extran.Data.DataObjects;
using Evdania.Extran.Database.Connector;
using Xunit;

namespace Evdania.Tests
{
    public class ModelDatabaseFileTests
    {
        [Fact]
        public void WriteAndRead_RoundTripsASmallModel()
        {
            TestModel model = new TestModel();
            model.System.Koordinatenbezugssystem = DotSpatial.Projections.ProjectionInfo.FromEpsgCode(25832);
            model.System.Projektbezeichnung = "Test";
            model.System.SetVariable("HoehenbezugssystemNeu", "3");
            model.Rohr.Geometrie1MM = 300;
            model.Rohr.Kanalart = EKanalart.Regenwasser;
            model.Flaeche.Typ = ETypFlaechenArt2.Unbefestigt;
            Bodenklasse2DDO boden = model.System.CreateEntity<Bodenklasse2DDO>();
            boden.Tabelle.Add(new EvdaniaKeyValuePair<double, double>(0.1, 20));
            boden.Tabelle.Add(new EvdaniaKeyValuePair<double, double>(0.5, 35));
            GipsLaengsschnittDO laengsschnitt = model.System.CreateEntity<GipsLaengsschnittDO>();
            laengsschnitt.Pfad.AddFirstLink("S1", "R1", "S2");
            laengsschnitt.Pfad.AddLink(false, "S3", "R2");
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".idbm");

            try
            {
                ModelDatabaseFile.Write(model.System, path);
                ExtranSystem read = ModelDatabaseFile.Read(path);

                RohrDO rohr = read.GetByName<RohrDO>("R1");
                Assert.Equal(model.Rohr.Id, rohr.Id);
                Assert.Same(read.GetByName<KnotenDO>("S1"), rohr.SchachtObenRef);
                Assert.Same(read.GetByName<KnotenDO>("S2"), rohr.SchachtUntenRef);
                Assert.Equal(0.3, rohr.Geometrie1, 6);
                Assert.Equal(EKanalart.Regenwasser, rohr.Kanalart);
                Assert.True(model.Rohr.Geometry.EqualsExact(rohr.Geometry));
                Assert.Equal(103, read.GetByName<SchachtDO>("S1").Deckelhoehe0);
                Assert.Null(read.GetByName<SchachtDO>("S2").Deckelhoehe0);
                FlaecheDO flaeche = read.GetByName<FlaecheDO>("F1");
                Assert.Same(rohr, flaeche.HaltungRef);
                Assert.Equal(ETypFlaechenArt2.Unbefestigt, flaeche.Typ);
                Assert.Equal(400, flaeche.Geometry.Area, 6);
                Assert.Equal(new[] { 0.1, 0.5 }, read.GetById<Bodenklasse2DDO>(boden.Id).Tabelle.Select(r => r.Key));
                GipsLaengsschnittPfad pfad = read.GetById<GipsLaengsschnittDO>(laengsschnitt.Id).Pfad;
                Assert.Equal(new[] { "S1", "S2", "S3" }, pfad.Knotenliste);
                Assert.Equal(new[] { "R1", "R2" }, pfad.Kantenliste);
                Assert.Equal("3", read.GetVariable("HoehenbezugssystemNeu"));
                Assert.Equal(model.System.Koordinatenbezugssystem, read.Koordinatenbezugssystem);
                Assert.Equal("Test", read.Projektbezeichnung);
                Assert.Equal(model.System.GetList<Business.Framework.BusinessEntity>().Count, read.GetList<Business.Framework.BusinessEntity>().Count);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

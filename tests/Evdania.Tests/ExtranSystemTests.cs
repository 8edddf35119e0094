/*
 * Tests ExtranSystem as the store of network objects. It covers how ids and names are handed out
 * on creation, how id conflicts on Add are handled, and how deletion clears references. It also
 * covers how references given by name are resolved once SetReferences is switched on, how two
 * systems are merged, and which results validation reports. Most tests start from the TestModel
 * network of two manholes, a pipe and an area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using Xunit;

namespace Evdania.Tests
{
    public class ExtranSystemTests
    {
        [Fact]
        public void CreateEntity_GivesUniqueIdsAndNames_AndRefusesATakenId()
        {
            ExtranSystem system = new ExtranSystem();
            List<SchachtDO> schaechte = Enumerable.Range(0, 5).Select(_ => system.CreateEntity<SchachtDO>()).ToList();
            AuslassDO auslass = system.CreateEntity<AuslassDO>();

            // Five manholes and one outlet give six distinct ids.
            Assert.Equal(6, schaechte.Select(s => s.Id).Append(auslass.Id).Distinct().Count());
            // Nodes of all kinds share one name space.
            Assert.Equal(6, schaechte.Select(s => s.Name).Append(auslass.Name).Distinct().Count());
            // Adding an object under an id already in use throws rather than replacing the stored
            // object.
            Assert.Throws<InvalidOperationException>(() => system.Add(new SchachtDO { Id = schaechte[0].Id, Name = "X" }));
        }

        [Fact]
        public void Add_AnObjectReadWithoutId_YieldsItsGivenIdToAnObjectReadLater()
        {
            ExtranSystem system = new ExtranSystem();
            VariablenDO variable = new VariablenDO { Name = "HoehenbezugssystemNeu" };
            // The variable has no id of its own, so Add assigns one. The manhole below then asks
            // for that same id.
            system.Add(variable);
            SchachtDO schacht = new SchachtDO { Id = variable.Id, Name = "S1" };

            system.Add(schacht);

            // The manhole that was added later keeps the id it came with. The variable is moved to
            // another id, and it can still be found by name.
            Assert.Same(schacht, system.GetById<SchachtDO>(schacht.Id));
            Assert.NotEqual(schacht.Id, variable.Id);
            Assert.Same(variable, system.GetByName<VariablenDO>("HoehenbezugssystemNeu"));
        }

        [Fact]
        public void Delete_ClearsEveryReferenceToTheRemovedObject()
        {
            TestModel model = new TestModel();

            model.System.Delete(model.Oben);

            // Deleting the upper manhole clears both the pipe's reference to it and the name
            // stored for it. The lower end and the lower manhole's back-reference list stay as
            // they were.
            Assert.Null(model.Rohr.SchachtObenRef);
            Assert.Null(model.Rohr.SchachtOben);
            Assert.Same(model.Unten, model.Rohr.SchachtUntenRef);
            Assert.Contains(model.Rohr, model.Unten.ListRefs);
            Assert.Null(model.System.GetByName<KnotenDO>("S1"));

            model.System.Delete(model.Rohr);

            // Deleting the pipe clears the area's reference to it and removes it from the lower
            // manhole's ListRefs.
            Assert.Null(model.Flaeche.HaltungRef);
            Assert.Empty(model.Unten.ListRefs);
            Assert.Null(model.System.GetById<RohrDO>(model.Rohr.Id));
        }

        [Fact]
        public void ReferencesByName_AreResolvedWhenTheSystemStartsSettingReferences_AndFollowRenames()
        {
            // While SetReferences is false, the pipe keeps only the name "A", and the manhole
            // added later is not linked to it.
            ExtranSystem system = new ExtranSystem { SetReferences = false };
            RohrDO rohr = new RohrDO { Id = 3, Name = "R", SchachtOben = "A" };
            system.Add(rohr);
            SchachtDO schacht = new SchachtDO { Id = 1, Name = "A" };
            system.Add(schacht);
            Assert.Null(rohr.SchachtObenRef);

            // Switching SetReferences on resolves the stored name to the manhole now in the
            // system.
            system.SetReferences = true;

            Assert.Same(schacht, rohr.SchachtObenRef);
            // The rename flows through the reference, so the pipe reports the new name.
            schacht.Name = "B";
            Assert.Equal("B", rohr.SchachtOben);
        }

        [Fact]
        public void Merge_OnlyNewKeepsExistingObjects_OverwriteReplacesThem()
        {
            TestModel target = new TestModel();
            TestModel source = new TestModel();
            source.Oben.Sohlhoehe = 50;
            SchachtDO neu = source.System.CreateEntity<SchachtDO>();
            neu.Name = "S3";

            // Both models were built the same way, so their objects have the same names and ids.
            // With tmOnlyNew, S1 keeps its invert of 100 rather than the source's 50, S3 is added,
            // and every id in the target stays unique.
            target.System.Merge(source.System, EMergeOption.tmOnlyNew);

            Assert.Equal(100, target.System.GetByName<SchachtDO>("S1").Sohlhoehe);
            Assert.NotNull(target.System.GetByName<SchachtDO>("S3"));
            Assert.Equal(target.System.GetList<BusinessEntity>().Count, target.System.GetList<BusinessEntity>().Select(e => e.Id).Distinct().Count());

            // Overwrite replaces S1 with the source's version, so its invert becomes 50.
            target.System.Merge(source.System, EMergeOption.Overwrite);

            SchachtDO s1 = target.System.GetByName<SchachtDO>("S1");
            Assert.Equal(50, s1.Sohlhoehe);
            // The pipe taken over refers to the node of the target system.
            Assert.Same(s1, target.System.GetByName<RohrDO>("R1").SchachtObenRef);
        }

        [Fact]
        public void ValidateAll_ReportsEdgesWithoutNodesAndDuplicateNames()
        {
            TestModel model = new TestModel();
            // Renaming S2 to S1 and then deleting the original S1 leaves one node called S1. R1
            // loses its upper node, but there is no duplicate name yet.
            model.Unten.Name = "S1";
            model.System.Delete(model.Oben);

            model.System.ValidateAll();

            List<ValidateResult> results = model.System.Validator.ResultList;
            Assert.Contains(results, r => r.Objektname == "R1" && r.Typ == Basestructures.Enums.ValidationType.Error);
            Assert.DoesNotContain(results, r => r.Message.Contains("mehrfach"));
            // A second manhole named S1 makes validation report the name as used more than once.
            model.System.Add(new SchachtDO { Name = "S1" });
            model.System.ValidateAll();
            Assert.Contains(model.System.Validator.ResultList, r => r.Message.Contains("mehrfach") && r.Objektname == "S1");
        }
    }
}

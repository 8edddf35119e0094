/*
 * Tests the full-flow hydraulics of pipes. ExtranSimulationManager.CheckRohr is checked against
 * reference values and for the error it records on a pipe without slope. The system is checked for
 * recomputing full flow through its IRohrFullCalculator, and FlaechenAutomZuordnen for assigning
 * areas to pipes by catchment overlap.
 */
using Evdania.Extran.Data.DataObjects;
using Evdania.Extran.Data.ExtranIO;
using Evdania.HE_Editor.Core;
using Xunit;

namespace Evdania.Tests
{
    public class HydraulikTests
    {
        [Fact]
        public void CheckRohr_GivesTheFullFlowOfPrandtlColebrook()
        {
            // DN 300, slope 5 per mille, kb 1.5 mm: about 71 l/s and 1.0 m/s (tables of ATV-A 110).
            TestModel model = new TestModel();
            model.Rohr.Geometrie1MM = 300;
            model.Rohr.Rauhigkeit = 1.5;
            // The pipe runs between the model's manholes, which are 100 m apart, so a 0.5 m drop
            // gives the 5 per mille slope.
            model.Rohr.SohlhoeheOben = 100.5;
            model.Rohr.SohlhoeheUnten = 100.0;

            new ExtranSimulationManager().CheckRohr(model.Rohr);

            // The ranges bracket the table values of about 71 l/s and 1.0 m/s, allowing for
            // rounding in the tables.
            Assert.InRange(model.Rohr.DurchflussVollfuellung.Value, 69, 73);
            Assert.InRange(model.Rohr.GeschwindigkeitVollfuellung.Value, 0.97, 1.03);
            Assert.Empty(model.Rohr.Errors);
        }

        [Fact]
        public void CheckRohr_WithoutSlope_RecordsAnErrorThatValidationReports()
        {
            TestModel model = new TestModel();
            model.Rohr.Geometrie1MM = 300;
            // Equal inverts at both ends give zero slope.
            model.Rohr.SohlhoeheOben = 100;
            model.Rohr.SohlhoeheUnten = 100;

            new ExtranSimulationManager().CheckRohr(model.Rohr);
            model.System.ValidateAll();

            // With no slope the full flow is 0 rather than left unset.
            Assert.Equal(0, model.Rohr.DurchflussVollfuellung);
            Assert.Contains(model.System.Validator.ResultList, r => r.Objektname == "R1" && r.Message.Contains("Gefälle"));
            // Clearing the rule by its hash code empties Errors, so the slope error was recorded
            // under ruleRohrQuerschnitt.
            model.Rohr.ClearError(RohrDO.ruleRohrQuerschnitt.HashCodeRule);
            Assert.True(model.Rohr.Errors.Count == 0);
        }

        /// <summary>
        /// Counts how often the system asks for a full-flow calculation and does the calculation
        /// itself through CheckRohr.
        /// </summary>
        private sealed class Calculator : IRohrFullCalculator
        {
            public int Calls { get; private set; }

            public void CalcFull(RohrDO rohr)
            {
                Calls++;
                new ExtranSimulationManager().CheckRohr(rohr);
            }
        }

        [Fact]
        public void ExtranSystem_RecomputesFullFlowWhenTheCrossSectionChanges()
        {
            TestModel model = new TestModel();
            Calculator calculator = new Calculator();
            model.System.RohrFullCalculator = calculator;
            model.Rohr.Rauhigkeit = 1.5;
            model.Rohr.SohlhoeheOben = 100.5;
            model.Rohr.SohlhoeheUnten = 100.0;
            // The diameter is set after slope and roughness, and the flow is read without calling
            // CheckRohr directly, so the value comes from the calculator attached to the system.
            model.Rohr.Geometrie1MM = 300;
            double dn300 = model.Rohr.DurchflussVollfuellung.Value;

            model.Rohr.Geometrie1MM = 400;
            int calls = calculator.Calls;
            model.Rohr.Kommentar = "ohne Einfluss";

            // At the same slope, full flow grows roughly with the diameter to the power 8/3. (400
            // / 300)^(8/3) is about 2.15, so the DN 400 flow must exceed twice the DN 300 flow.
            Assert.True(model.Rohr.DurchflussVollfuellung > 2 * dn300);
            Assert.Equal(calls, calculator.Calls);
        }

        [Fact]
        public void FlaechenAutomZuweisen_TakesThePipeOfTheCatchmentCoveringMostOfTheArea()
        {
            TestModel model = new TestModel();
            RohrDO zweites = model.System.CreateEntity<RohrDO>();
            GipsEinzugsflaecheDO links = model.System.CreateEntity<GipsEinzugsflaecheDO>();
            // The left catchment covers x 0..45 and the right one x 45..90, both over y 0..45. F1
            // covers y 20..40, so it overlaps the left catchment by 5 x 20 = 100 m² and the right
            // one by 15 x 20 = 300 m².
            links.Geometry = TestModel.Square(0, 0, 45);
            links.HaltungRef = model.Rohr;
            GipsEinzugsflaecheDO rechts = model.System.CreateEntity<GipsEinzugsflaecheDO>();
            rechts.Geometry = TestModel.Square(45, 0, 45);
            rechts.HaltungRef = zweites;
            // F1 spans x 40..60: 5 m in the left catchment, 15 m in the right one.
            FlaecheDO ohneTreffer = model.System.CreateEntity<FlaecheDO>();
            // This area lies far from both catchments, so it overlaps none and stays unassigned.
            ohneTreffer.Geometry = TestModel.Square(500, 500, 10);

            // Only F1 gets a pipe, so the count is 1.
            int count = new FlaechenAutomZuordnen(model.System).Zuweisen(FlaechenAutomZuordnen.EFlaechenZuweisenTyp.NachFlaecheninhalt, null);

            Assert.Equal(1, count);
            Assert.Same(zweites, model.Flaeche.HaltungRef);
            Assert.Null(ohneTreffer.HaltungRef);
        }
    }
}

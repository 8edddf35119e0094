/*
 * Runs a full check of one pipe through a simulation manager created for each call, and turns any
 * failure into an error on the pipe's cross-section rule.
 */
using System;
using FogProModule.Common;
using FogProModule.Properties;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using Evdania.Extran.Data.ExtranIO;
using Evdania.IO;
using Log = Evdania.IO.Logger.Log;

#nullable enable

namespace FogProModule.Project
{
    class FogProRohrFullCalculator : IRohrFullCalculator
    {
        #region IRohrFullCalculator Member

        public void CalcFull(RohrDO rohr)
        {
            ExtranSimulationManager simulationManager = new ExtranSimulationManager();
            // Clearing this rule's error before the check means a pipe that now passes no longer
            // shows the result of an earlier run.
            rohr.ClearError(RohrDO.ruleRohrQuerschnitt.HashCodeRule);

            try
            {
                // Failures are logged and recorded as the pipe's cross-section error, not rethrown,
                // and the manager is closed either way.
                simulationManager.CheckRohr(rohr);
            }
            catch (Exception ex)
            {
                Log.Message(ex);
                rohr.SetError(RohrDO.ruleRohrQuerschnitt.HashCodeRule, ex.Message);
            }

            simulationManager.Close();
        }
        #endregion
    }
}

/*
 * An objective with nothing to spawn or kill. Start sets the exit text, and the first
 * CheckForCompletion call, made by the base Update on the responsible instance after SetAsReady,
 * marks it complete.
 */
using System;
using Mapgen;
using Mapgen.Common;
using UnityEngine;

namespace Alsatix.Monocles
{
    public class SimpleExitObjective : Objective
    {
        protected override void Start()
        {
            base.Start();
            CallSetObjectiveText("Proceed to the exit & make one's getaway.");
        }

        public override void SpawnRequiredObjects(Map m, System.Random rand, ZoneInfo info, Vizier.Autotiler tiler,
            ObjectiveCreationData data)
        {
        }

        public override bool CheckForCompletion()
        {
            if (_complete)
            {
                return true;
            }

            CallSetObjectiveComplete(true);
            return true;
        }
    }
}

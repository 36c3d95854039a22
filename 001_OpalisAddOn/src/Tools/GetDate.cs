/*
 * Publishes the current date and time as one output, which Design declares as CurrentDate of type
 * DateTime.
 */
using System;
using Microsoft.SystemCenter.Orchestrator.Integration;

namespace OpalisAddOn.Tools
{
    [Activity("Get Date", Description = "Get current Date", ShowInputs = true)]
    public class GetDate: IActivity
    {
        public void Design(IActivityDesigner designer)
        {
            designer.AddOutput("CurrentDate").AsDateTime();
        }

        public void Execute (IActivityRequest request, IActivityResponse response)
        {
            // DateTime.Now is the local time of the machine running the activity.
            response.Publish("CurrentDate", System.DateTime.Now);
        }
    }
}

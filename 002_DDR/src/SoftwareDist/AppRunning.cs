/*
 * Runs as an Orchestrator activity that connects to the client agent on a target computer and
 * reports whether any application's evaluation state falls in a fixed set of values. It publishes
 * the string "true" or "false". A failure anywhere in the connect, query or publish steps is
 * turned into an error event and log entry, followed by an Orchestrator warning.
 */
using System;
using System.Security;
using Microsoft.SystemCenter.Orchestrator.Integration;
using sccmclictr.automation;
using sccmclictr.automation.functions;
using sccmclictr.automation.functions.Client;
using sccmclictr.automation.schedule;
using sccmclictr.automation.exceptions;
using sccmclictr.wmi;

using sccmclictr.automation.functions.softwaredistribution;

namespace OpalisAddOn.SoftwareDist
{
    [ActivityAttribute(
      Name = "Applicationis Running",
      Description = "Check if an Application is running",
      ShowFilters = false,
      ShowInputs = true
  )]
    public class AppRunning : IActivity
    {
        /// <summary>
        /// These fields are filled fresh on each Execute call.
        /// </summary>
        string targetComputer;
        string userName;
        string password;

        #region IActivity Members

        public void Design(Microsoft.SystemCenter.Orchestrator.Integration.IActivityDesigner designer)
        {
            //TargetComputer Input
            designer.AddInput("TargetComputer").WithComputerBrowser();
            designer.AddInput("UserName").NotRequired();
            designer.AddInput("Password").NotRequired().PasswordProtect();

            // The result is published as a string, not a boolean, so downstream links compare
            // against "true" or "false".
            designer.AddOutput("AppIsRunning").AsString();
        }

        public void Execute(IActivityRequest request, IActivityResponse response)
        {
            try
            {
                //get parameters 
                targetComputer = request.Inputs["TargetComputer"].AsString();
                userName = request.Inputs["UserName"].AsString();
                password = request.Inputs["Password"].AsString();


                // create SCCMAgent object, initializing all common needed properties

                SCCMAgent ccmCtr;
                // A null or empty UserName connects without explicit credentials, and Password is
                // then unused.
                if (string.IsNullOrEmpty(userName))
                {
                    ccmCtr = new SCCMAgent(targetComputer);
                }
                else
                {
                    ccmCtr = new SCCMAgent(targetComputer, userName, password);
                }

                // Because && binds tighter than ||, this reads as (3 through 7 inclusive) or
                // exactly 11. States 3, 5, 7 and 11 match; states 2, 8 and 10 do not.
                int appsRunning = ccmCtr.Client.SoftwareDistribution.Applications.FindAll(t => t.EvaluationState >= 3 && t.EvaluationState <= 7 || t.EvaluationState == 11).Count;
                // A single matching application is enough to report "true". An empty application
                // list gives 0 and therefore "false".
                if (appsRunning > 0)
                {
                    response.Publish("AppIsRunning", "true");

                }
                else
                {
                    response.Publish("AppIsRunning", "false");

                }


                // Disconnect is reached only when nothing above threw.
                ccmCtr.disconnect();
            }
            catch(Exception appRunningEx)
            {
                // The same message goes both to the error event and to the log. The warning thrown
                // next carries no text.
                response.ReportErrorEvent("Error", appRunningEx.Message);
                response.LogErrorMessage(appRunningEx.Message);
                throw new ActivityWarning();
            }

        }

        #endregion
    }
}

/*
 * Passes a computer chosen in the designer's computer browser straight through. Design declares
 * the Computer input and TargetComputers output, and Execute republishes the input text unchanged.
 */
using Microsoft.SystemCenter.Orchestrator.Integration;

namespace OpalisAddOn.Tools
{
    [Activity("Get ComputerList", Description = "Import computers from Computerlist", ShowInputs = true)]
    public class GetComputers : IActivity
    {
        public void Design(IActivityDesigner designer)
        {
           
            designer.AddInput("Computer").WithComputerBrowser();
            designer.AddOutput("TargetComputers").AsString();
        }

        public void Execute(IActivityRequest request, IActivityResponse response)
        {


            response.Publish("TargetComputers", request.Inputs["Computer"].AsString());
            
        }
    }
}

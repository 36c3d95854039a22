using Opalis.QuickIntegrationKit;

namespace OpalisAddOn.Tools
{
    [OpalisObject("Get ComputerList", Description = "Import computers from Computerlist", ShowInputs = true)]
    public class GetComputers : IOpalisObject
    {
        public void Design(IOpalisDesigner designer)
        {
           
            designer.AddInput("Computer").WithComputerBrowser();
            designer.AddOutput("TargetComputers").AsString();
        }

        public void Execute(IOpalisRequest request, IOpalisResponse response)
        {


            response.Publish("TargetComputers", request.Inputs["Computer"].AsString());
            
        }
    }
}

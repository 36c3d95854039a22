using System;
using Opalis.QuickIntegrationKit;

namespace OpalisAddOn.Tools
{
    [OpalisObject("Get Date", Description = "Get current Date", ShowInputs = true)]
    public class GetDate: IOpalisObject
    {
        public void Design(IOpalisDesigner designer)
        {
            designer.AddOutput("CurrentDate").AsDateTime();
        }

        public void Execute (IOpalisRequest request, IOpalisResponse response)
        {
            response.Publish("CurrentDate", System.DateTime.Now);
        }
    }
}

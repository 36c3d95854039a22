/*
 * Builds a computer discovery data record from the activity inputs and writes it to a file. Design
 * registers three required inputs (site code, computer name, target file) and the optional ones.
 * Execute creates one DDRFile, adds the required name and site properties first, then each
 * optional property only when its input is present, adds a timestamp, and writes everything with a
 * single call to DDRWrite at the end.
 */
using System;
using Microsoft.SystemCenter.Orchestrator.Integration;

namespace OpalisAddOn.DDR
{
    [ActivityAttribute(
        Name = "New Computer DDR",
        Description = "Create DDRFile content to create a new Computer",
        ShowFilters = false,
        ShowInputs = true
    )]
    public class NewComputerDDR : IActivity
    {
        #region IActivity Members

        public void Design(Microsoft.SystemCenter.Orchestrator.Integration.IActivityDesigner designer)
        {
            designer.AddInput("SiteCode");
            designer.AddInput("Computer Name");
            designer.AddInput("TargetFile").WithFileBrowser();
            // Inputs marked NotRequired may be absent from the request, so Execute checks Contains
            // before reading each of them.
            designer.AddInput("MAC Address").NotRequired();
            designer.AddInput("SMBIOS GUID").NotRequired();
            designer.AddInput("AD Site Name").NotRequired();
            designer.AddInput("Location").NotRequired();
            designer.AddInput("OS").NotRequired();
            designer.AddInput("Role").NotRequired();
            designer.AddInput("SCS-BootGroup").NotRequired();
            designer.AddInput("SCS-OSEdition").NotRequired();
            designer.AddInput("SCS-MachineType").NotRequired();
            designer.AddInput("SCS-AssetNumber").NotRequired();
            designer.AddInput("SCS-DeviceType").NotRequired();
            designer.AddInput("CreateNewGUID").NotRequired().WithBooleanBrowser();
        }

        public void Execute(IActivityRequest request, IActivityResponse response)
        {
            // The site code is upper-cased here and again for the two site arrays below, so "abc"
            // and "ABC" produce the same record.
            sccmclictr.automation.DDRFile DDRData = new sccmclictr.automation.DDRFile("System", "Opalis Discovery", request.Inputs["SiteCode"].AsString().ToUpper());
            // The computer name goes into both "Name" and "Netbios Name" with length 16; only
            // "Name" also carries IsPropertyMsft.
            DDRData.DDRAddString("Name", request.Inputs["Computer Name"].AsString(), 16, sccmclictr.automation.DDRFile.DDRPropertyFlagsEnum.IsRequired|sccmclictr.automation.DDRFile.DDRPropertyFlagsEnum.IsPropertyMsft);
            DDRData.DDRAddString("Netbios Name", request.Inputs["Computer Name"].AsString(), 16, sccmclictr.automation.DDRFile.DDRPropertyFlagsEnum.IsRequired);
            // Each site list holds the single site code and is flagged as Key.
            DDRData.DDRAddStringArray("SMS Assigned Sites", new string[] { request.Inputs["SiteCode"].AsString().ToUpper() }, 16, sccmclictr.automation.DDRFile.DDRPropertyFlagsEnum.Key);
            DDRData.DDRAddStringArray("SMS Installed Sites", new string[] { request.Inputs["SiteCode"].AsString().ToUpper() }, 16, sccmclictr.automation.DDRFile.DDRPropertyFlagsEnum.Key);
            
            //create a GUID or not
            if (request.Inputs.Contains("CreateNewGUID") && bool.Parse(request.Inputs["CreateNewGUID"].AsString()))
            {
                // bool.Parse accepts only "true" or "false" in any case, so any other text in
                // CreateNewGUID throws here. The value is "GUID:" plus a 36-character GUID, 41
                // characters in all, within the declared length of 42.
                DDRData.DDRAddString("SMS Unique Identifier", "GUID:" + Guid.NewGuid().ToString(), 42,sccmclictr.automation.DDRFile.DDRPropertyFlagsEnum.IsPropertyMsft|sccmclictr.automation.DDRFile.DDRPropertyFlagsEnum.Notnull);
            }

            if (request.Inputs.Contains("MAC Address"))
            {
                String MACAdress = request.Inputs["MAC Address"].AsString();
                // A 12-character value is taken as bare hex digits and grouped into pairs. Each
                // insert index counts the dashes already added: "001122aabbcc" becomes
                // "00-11-22-aa-bb-cc".
                if (MACAdress.Length == 12)
                {
                    MACAdress = MACAdress.Insert(2, "-");
                    MACAdress = MACAdress.Insert(5, "-");
                    MACAdress = MACAdress.Insert(8, "-");
                    MACAdress = MACAdress.Insert(11, "-");
                    MACAdress = MACAdress.Insert(14, "-");
                }
                // Dashes from either the grouping above or the input itself become colons, so
                // "001122aabbcc" and "00-11-22-aa-bb-cc" both end as "00:11:22:AA:BB:CC". A value
                // of any other length is only converted and upper-cased.
                MACAdress = MACAdress.Replace('-', ':');
                MACAdress = MACAdress.ToUpper();
                // The MAC is stored as an array property with one element.
                DDRData.DDRAddStringArray("MAC Addresses", new string[] { MACAdress }, 64, sccmclictr.automation.DDRFile.DDRPropertyFlagsEnum.IsPropertyMsft);
            }
            if (request.Inputs.Contains("AD Site Name"))
            {
                DDRData.DDRAddString("AD Site Name", request.Inputs["AD Site Name"].AsString(), 64, sccmclictr.automation.DDRFile.DDRPropertyFlagsEnum.None);
            }

            if (request.Inputs.Contains("Location"))
            {
                DDRData.DDRAddString("Location", request.Inputs["Location"].AsString(), 64, sccmclictr.automation.DDRFile.DDRPropertyFlagsEnum.None);
            }
            if (request.Inputs.Contains("OS"))
            {
                DDRData.DDRAddString("Operating System Name and Version", request.Inputs["OS"].AsString(), 64, sccmclictr.automation.DDRFile.DDRPropertyFlagsEnum.None);
            }
            if (request.Inputs.Contains("Role"))
            {
                DDRData.DDRAddString("Role", request.Inputs["Role"].AsString(), 64, sccmclictr.automation.DDRFile.DDRPropertyFlagsEnum.None);
            }

            if (request.Inputs.Contains("SMBIOS GUID"))
            {
                // Unlike the other free-text properties, the SMBIOS GUID uses length 38 and the
                // IsPropertyMsft flag.
                DDRData.DDRAddString("SMBIOS GUID", request.Inputs["SMBIOS GUID"].AsString(), 38, sccmclictr.automation.DDRFile.DDRPropertyFlagsEnum.IsPropertyMsft);
            }

            if (request.Inputs.Contains("SCS-BootGroup"))
            {
                DDRData.DDRAddString("SCS-BootGroup", request.Inputs["SCS-BootGroup"].AsString(), 64, sccmclictr.automation.DDRFile.DDRPropertyFlagsEnum.None);
            }

            if (request.Inputs.Contains("SCS-OSEdition"))
            {
                DDRData.DDRAddString("SCS-OSEdition", request.Inputs["SCS-OSEdition"].AsString(), 64, sccmclictr.automation.DDRFile.DDRPropertyFlagsEnum.None);
            }
            if (request.Inputs.Contains("SCS-MachineType"))
            {
                DDRData.DDRAddString("SCS-MachineType", request.Inputs["SCS-MachineType"].AsString(), 64, sccmclictr.automation.DDRFile.DDRPropertyFlagsEnum.None);
            }
            if (request.Inputs.Contains("SCS-AssetNumber"))
            {
                DDRData.DDRAddString("SCS-AssetNumber", request.Inputs["SCS-AssetNumber"].AsString(), 64, sccmclictr.automation.DDRFile.DDRPropertyFlagsEnum.None);
            }
            if (request.Inputs.Contains("SCS-DeviceType"))
            {
                DDRData.DDRAddString("SCS-DeviceType", request.Inputs["SCS-DeviceType"].AsString(), 64, sccmclictr.automation.DDRFile.DDRPropertyFlagsEnum.None);
            }
            // The timestamp is always added and uses local time. It must be added before the write
            // call below, which is the last step, so that every property is in the file.
            DDRData.DDRAddDateTime("SCS-RequestTimeStamp", DateTime.Now, sccmclictr.automation.DDRFile.DDRPropertyFlagsEnum.None);
             
            //write to file
            DDRData.DDRWrite(request.Inputs["TargetFile"].AsString());
            
            
        }

        #endregion
    }
}

/*
 * Builds a discovery data record for one computer from the activity inputs and writes it to a
 * file. Design declares the inputs. Execute creates a DDRFile for the "System" architecture,
 * tagged with the upper-cased site code. It adds the name and site properties every time and adds
 * each optional property only when its input is present. DDRWrite is called last, so every
 * property added before it is part of the written record.
 */
using System;
using System.Linq;
using Microsoft.SystemCenter.Orchestrator.Integration;


namespace OpalisAddOn.DDR
{
    [Activity("New Computer DDR", Description = "Create DDRFile content to create a new Computer", ShowFilters = false, ShowInputs = true)]
    public class NewComputerDDR : IActivity
    {
        /// <summary>
        /// Inputs marked NotRequired are exactly the ones Execute checks with Contains before
        /// reading them. SiteCode, Computer Name and TargetFile are read with no check.
        /// </summary>
        public void Design(IActivityDesigner designer)
        {
            designer.AddInput("SiteCode");
            designer.AddInput("Computer Name");
            designer.AddInput("TargetFile").WithFileBrowser();
            designer.AddInput("MAC Address").NotRequired();
            designer.AddInput("SMBIOS GUID").NotRequired();
            designer.AddInput("AD Site Name").NotRequired();
            designer.AddInput("Location").NotRequired();
            designer.AddInput("OS").NotRequired();
            designer.AddInput("Role").NotRequired();
            designer.AddInput("CreateNewGUID").NotRequired().WithBooleanBrowser();
        }
 
        public void Execute(IActivityRequest request, IActivityResponse response)
        {
            smsclictr.automation.DDRFile ddr = new smsclictr.automation.DDRFile("System", "Opalis Discovery", request.Inputs["SiteCode"].AsString().ToUpper());

            
            // The computer name is added twice: once as Name, flagged as both name and key, and
            // once as Netbios Name with only the name flag. Both use 16 as the length argument.
            ddr.DDRAddString("Name",
                            request.Inputs["Computer Name"].AsString(),
                            16,
                            smsclictr.automation.DDRFile.DDRPropertyFlagsEnum.ADDPROP_NAME | smsclictr.automation.DDRFile.DDRPropertyFlagsEnum.ADDPROP_KEY);

            ddr.DDRAddString("Netbios Name",
                            request.Inputs["Computer Name"].AsString(),
                            16,
                            smsclictr.automation.DDRFile.DDRPropertyFlagsEnum.ADDPROP_NAME);

            // The assigned-site list holds one entry, upper-cased the same way as the site code
            // given to the constructor, so the two agree whatever case was typed.
            ddr.DDRAddStringArray("SMS Assigned Sites",new string[]{request.Inputs["SiteCode"].AsString().ToUpper()}, 
                            16,
                            smsclictr.automation.DDRFile.DDRPropertyFlagsEnum.ADDPROP_REPLACE);



            // Contains is tested first, so bool.Parse runs only when the input was supplied.
            // bool.Parse accepts only true or false text and throws for anything else, including
            // an empty value. The identifier is "GUID:" plus the 36-character GUID text, which
            // makes 41 characters and fits within the 42 passed.
            if (request.Inputs.Contains("CreateNewGUID") && bool.Parse( request.Inputs["CreateNewGUID"].AsString() ))
            {
                ddr.DDRAddString("SMS Unique Identifier",
                                "GUID:" + Guid.NewGuid().ToString(),
                                42,
                                smsclictr.automation.DDRFile.DDRPropertyFlagsEnum.ADDPROP_GUID | smsclictr.automation.DDRFile.DDRPropertyFlagsEnum.ADDPROP_KEY);
            }

            if (request.Inputs.Contains("MAC Address"))
            {
                string macaddress = request.Inputs["MAC Address"].AsString();
                // A bare 12-digit MAC gets dashes inserted. Each insert shifts later positions by
                // one, hence the positions 2, 5, 8, 11 and 14. For 001122aabbcc the steps run
                // 00-1122aabbcc, then 00-11-22aabbcc, and so on to 00-11-22-aa-bb-cc. The next two
                // lines then turn that into 00:11:22:AA:BB:CC. Any other length skips the inserts
                // and only has its dashes swapped and its letters upper-cased.
                if (macaddress.Length == 12)
                {
                    macaddress = macaddress.Insert(2, "-");
                    macaddress = macaddress.Insert(5, "-");
                    macaddress = macaddress.Insert(8, "-");
                    macaddress = macaddress.Insert(11, "-");
                    macaddress = macaddress.Insert(14, "-");
                }
                macaddress = macaddress.Replace('-', ':');
                macaddress = macaddress.ToUpper();

                ddr.DDRAddStringArray("MAC Addresses",
                                new string[] { macaddress },
                                64,
                                smsclictr.automation.DDRFile.DDRPropertyFlagsEnum.ADDPROP_KEY);
            }

            if (request.Inputs.Contains("AD Site Name"))
            {
                ddr.DDRAddString("AD Site Name",
                                request.Inputs["AD Site Name"].AsString(),
                                64,
                                smsclictr.automation.DDRFile.DDRPropertyFlagsEnum.ADDPROP_NONE);
            }

            if (request.Inputs.Contains("Location"))
            {
                ddr.DDRAddString("Location",
                                request.Inputs["Location"].AsString(),
                                64,
                                smsclictr.automation.DDRFile.DDRPropertyFlagsEnum.ADDPROP_NONE);
            }

            if (request.Inputs.Contains("OS"))
            {
                ddr.DDRAddString("Operating System Name and Version",
                                request.Inputs["OS"].AsString(),
                                64,
                                smsclictr.automation.DDRFile.DDRPropertyFlagsEnum.ADDPROP_NONE);
            }

            if (request.Inputs.Contains("Role"))
            {
                ddr.DDRAddString("Role",
                                request.Inputs["Role"].AsString(),
                                64,
                                smsclictr.automation.DDRFile.DDRPropertyFlagsEnum.ADDPROP_NONE);
            }


            // The SMBIOS GUID text is passed through unchanged, with length 38 and the key flag;
            // no format check is made here.
            if (request.Inputs.Contains("SMBIOS GUID"))
            {
                ddr.DDRAddString("SMBIOS GUID",
                                request.Inputs["SMBIOS GUID"].AsString(),
                                38,
                                smsclictr.automation.DDRFile.DDRPropertyFlagsEnum.ADDPROP_KEY);
            }


            // This must stay after every DDRAdd call; the path comes straight from TargetFile.
            ddr.DDRWrite(request.Inputs["TargetFile"].AsString());

        }
    }
}

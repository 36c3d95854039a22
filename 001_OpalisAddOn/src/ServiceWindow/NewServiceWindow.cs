/*
 * Creates a one-off SCCM service window on a target computer by writing a local CCM_ServiceWindow
 * policy instance over WMI, then publishes the new window's GUID. Execute parses the optional
 * start date, GMT flag and duration, and connects with or without credentials. It then builds a
 * non-recurring schedule and stores that schedule's ScheduleID in the instance before calling Put.
 * Because PolicySource is Local, DeleteServiceWindow can later remove the window by the published
 * GUID, or together with all other local windows.
 */
using System;
using System.Linq;
using Microsoft.SystemCenter.Orchestrator.Integration;

namespace OpalisAddOn.ServiceWindow
{
    [Activity("NewServiceWindow", Description = "Create a new SCCM Service Window by creating a local policy...")]
    public class NewServiceWindow: IActivity
    {
        string targetComputer;
        string userName;
        string password;
        /// <summary>
        /// When no StartDate is given, startDate keeps its default of year 1, and the year check
        /// below replaces it.
        /// </summary>
        DateTime startDate;
        int hourDuration;
        bool isGMT;
        Guid serviceWindowGUID;

        public void Design(IActivityDesigner designer)
        {
            designer.AddInput("TargetComputer").WithComputerBrowser();
            designer.AddInput("UserName").NotRequired();
            designer.AddInput("Password").NotRequired().PasswordProtect();
            designer.AddInput("StartDate").NotRequired().WithDateTimeBrowser();
            designer.AddInput("HourDuration").WithDefaultValue(1);
            designer.AddInput("IsGMT").NotRequired().WithBooleanBrowser().WithDefaultValue(false);

            designer.AddOutput("ServiceWindowGUID").AsString().WithDescription("GUID of ServiceWindow");
            
        }

        public void Execute(IActivityRequest request, IActivityResponse response)
        {
            try
            {
                targetComputer = request.Inputs["TargetComputer"].AsString();
                userName = request.Inputs["UserName"].AsString();
                password = request.Inputs["Password"].AsString();
                smsclictr.automation.SMSClient sccmClient;
                if (request.Inputs.Contains("StartDate"))
                {
                    System.IFormatProvider culture = System.Globalization.CultureInfo.CurrentCulture;
                    // Text containing AM or PM is parsed with en-US rules, so a 12-hour clock
                    // value parses even under a culture that uses 24-hour times. Any other text
                    // uses the current culture. Text that the chosen culture cannot parse throws
                    // and ends up as the ActivityWarning.
                    if ((request.Inputs["StartDate"].AsString().Contains("AM")) |
                        (request.Inputs["StartDate"].AsString().Contains("PM")))
                    {
                        culture = new System.Globalization.CultureInfo("en-US", true);
                    }
                    startDate = DateTime.Parse(request.Inputs["StartDate"].AsString(), culture);
                }

                // isGMT stays false when the input is absent; bool.Parse throws on text other than
                // true or false.
                if (request.Inputs.Contains("IsGMT"))
                {
                    isGMT = bool.Parse(request.Inputs["IsGMT"].AsString());
                }
                // Design gives HourDuration a default of 1; int.Parse throws on text that is not
                // an integer.
                if (request.Inputs.Contains("HourDuration"))
                {
                    hourDuration = int.Parse(request.Inputs["HourDuration"].AsString());
                }

                if (string.IsNullOrEmpty(userName))
                {
                    sccmClient = new smsclictr.automation.SMSClient(targetComputer);
                }
                else
                {
                    sccmClient = new smsclictr.automation.SMSClient(targetComputer, userName, password);
                }

                smsclictr.automation.WMIProvider sccmClientWMI = new smsclictr.automation.WMIProvider(sccmClient.Connection.mScope.Clone());
                sccmClientWMI.mScope.Path.NamespacePath = @"ROOT\ccm\Policy\Machine\RequestedConfig";

                System.Management.ManagementObject sccmSW = sccmClientWMI.GetClass("CCM_ServiceWindow").CreateInstance();

                smsclictr.automation.SMSSchedules.SMS_ST_NonRecurring swSchedule = new smsclictr.automation.SMSSchedules.SMS_ST_NonRecurring();

                // Any start before the year 2000, including the unset default, is replaced with
                // the local current time.
                if (startDate.Year < 2000 )
                {
                    startDate = DateTime.Now;
                }

                swSchedule.StartTime = startDate;
                swSchedule.IsGMT = isGMT;
                // TimeSpan splits the hours across the schedule fields. For example, 30 hours
                // gives 1 day, 6 hours and 0 minutes. Minutes are always 0 here, because only
                // whole hours are given.
                TimeSpan duration = new TimeSpan(hourDuration, 0, 0);
                swSchedule.MinuteDuration = duration.Minutes;
                swSchedule.HourDuration = duration.Hours;
                swSchedule.DayDuration = duration.Days;
                serviceWindowGUID = Guid.NewGuid();

                // ServiceWindowType and PolicyVersion are stored as the fixed text 1.
                // ServiceWindowID is the new GUID that is also published.
                sccmSW["PolicySource"] = "Local";
                sccmSW["ServiceWindowType"] = "1";
                sccmSW["Schedules"] = swSchedule.ScheduleID;
                sccmSW["PolicyVersion"] = "1";
                sccmSW["ServiceWindowID"] = serviceWindowGUID;

                // Put writes the instance, and the GUID is published only after Put returns.
                sccmSW.Put();

                response.Publish("ServiceWindowGUID", serviceWindowGUID.ToString());

            }
            catch (Exception ex)
            {
                // Unlike in DeleteServiceWindow, the original exception is kept as the inner
                // exception of the warning.
                throw new ActivityWarning("Error", ex);
            }
        }

       


    }
}

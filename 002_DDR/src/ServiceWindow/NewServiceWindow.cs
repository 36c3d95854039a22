/*
 * Creates and deletes configuration manager client service windows on a remote computer.
 * NewServiceWindow reads the target and optional credentials, parses the start date, duration and
 * GMT flag, and builds a non-recurring schedule. It passes that schedule's ID to the client's
 * requested configuration and publishes the GUID it gets back. DeleteServiceWindow receives its
 * values through input properties, then connects and deletes the window whose GUID it was given.
 */
using System;
using System.Globalization;
using System.Security;
using Microsoft.SystemCenter.Orchestrator.Integration;
using sccmclictr.automation;
using sccmclictr.automation.functions;
using sccmclictr.automation.functions.Client;
using sccmclictr.automation.schedule;
using sccmclictr.automation.exceptions;
using sccmclictr.wmi;

namespace OpalisAddOn.ServiceWindow
{
    [ActivityAttribute(
      Name = "NewServiceWindow",
      Description = "Create a new SCCM Service Window by creating a local policy..."
  )]
    public class NewServiceWindow : IActivity
    {
        /// <summary>
        /// These values are held in instance fields rather than locals and are filled in by
        /// Execute.
        /// </summary>
        string targetComputer;
        string userName;
        string password;

        /// <summary>
        /// On a fresh instance these are DateTime.MinValue, 0 and false until Execute assigns them
        /// from inputs.
        /// </summary>
        DateTime startDate;
        int hourDuration;
        bool isGMT;



        #region IActivity Members

        public void Design(Microsoft.SystemCenter.Orchestrator.Integration.IActivityDesigner designer)
        {
            //TargetComputer Input
            designer.AddInput("TargetComputer").WithComputerBrowser();

            designer.AddInput("UserName").NotRequired();
            designer.AddInput("Password").NotRequired().PasswordProtect();
            designer.AddInput("StartDate").NotRequired().WithDateTimeBrowser();
            designer.AddInput("HourDuration").WithDefaultValue(1);
            designer.AddInput("IsGMT").NotRequired().WithBooleanBrowser().WithDefaultValue(false);
            



            designer.AddOutput("ServiceWindowGUID").AsString().WithDescription("GUID of ServiceWindow");


        }

        /// <summary>
        /// Every failure below, including parse errors and connection errors, is rethrown as an
        /// ActivityWarning with the message "Error" and the original exception attached.
        /// </summary>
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
                // With an empty user name, the one-argument constructor is used and no credentials
                // are passed.
                if (string.IsNullOrEmpty(userName))
                {
                    ccmCtr = new SCCMAgent(targetComputer);
                }
                else
                {
                    ccmCtr = new SCCMAgent(targetComputer, userName, password);
                }
                if (request.Inputs.Contains("StartDate"))
                {
                    IFormatProvider culture = CultureInfo.CurrentCulture;
                    // A value containing "AM" or "PM" is parsed as en-US, so 12-hour times are
                    // read in that format. Any other value uses the current culture.
                    if (request.Inputs["StartDate"].AsString().Contains("AM") | request.Inputs["StartDate"].AsString().Contains("PM"))
                    {
                        culture = new CultureInfo("en-US", true);
                    }
                    startDate = DateTime.Parse(request.Inputs["StartDate"].AsString(), culture);
                }
                if (request.Inputs.Contains("IsGMT"))
                {
                    isGMT = bool.Parse(request.Inputs["IsGMT"].AsString());
                }

                if (request.Inputs.Contains("HourDuration"))
                {
                    hourDuration = int.Parse(request.Inputs["HourDuration"].AsString());
                }

                // build up correct service window object
                ScheduleDecoding.SMS_ST_NonRecurring oServiceWindow = new ScheduleDecoding.SMS_ST_NonRecurring();
                // This also covers a missing StartDate: the field is still DateTime.MinValue (year
                // 1), so the window starts now.
                if (startDate.Year < 2000)
                {
                    startDate = DateTime.Now;
                }
                oServiceWindow.StartTime = startDate;
                oServiceWindow.IsGMT = isGMT;
                // Whole hours are split into day and hour parts, so 30 becomes 1 day and 6 hours,
                // and the minutes are always 0.
                TimeSpan timeWindow = new TimeSpan(hourDuration, 0, 0); //define duration based on hours
                oServiceWindow.MinuteDuration = timeWindow.Minutes;
                oServiceWindow.HourDuration = timeWindow.Hours;
                oServiceWindow.DayDuration = timeWindow.Days;

                //create service window from the object
                string serviceWindowGUID = ccmCtr.Client.RequestedConfig.CreateServiceWindow(oServiceWindow.ScheduleID, 6);

                //return the GUID of the created service window
                response.Publish("ServiceWindowGUID", serviceWindowGUID);
               

            }
            catch (Exception ex)
            {
                throw new ActivityWarning("Error", ex); 
            }
        }

        #endregion
    }
    /// <summary>
    /// This activity uses attributes instead of IActivity: input properties are set through their
    /// setters, and the method marked ActivityMethod does the work.
    /// </summary>
    [ActivityAttribute(
      Name = "DeleteServiceWindow",
      Description = "Delete localy created Service Windows...")]
    public class DeleteServiceWindow
    {


        // clients computer account name to execute our action
        string targetComputer;
        string userName;
        string password;
        string serviceWindowGUID;

        /// <summary>
        /// The setters only store values in fields; Invoke reads those fields.
        /// </summary>
        [ActivityInput]
        public string TargetComputer { set { targetComputer = value; } }

        [ActivityInput(Optional = true)]
        public string UserName { set { userName = value; } }

        [ActivityInput(Optional = true, PasswordProtected = true)]
        public string Password { set { password = value; } }

        [ActivityInput]
        public string ServiceWindowGUID { set { serviceWindowGUID = value; } }

        /// <summary>
        /// If the GUID is empty, Invoke only connects and disconnects.
        /// </summary>
        [ActivityMethod]
        public void Invoke()
        {

            try
            {

                SCCMAgent ccmCtr;
                if (string.IsNullOrEmpty(userName))
                {
                    ccmCtr = new SCCMAgent(targetComputer);
                }
                else
                {
                    ccmCtr = new SCCMAgent(targetComputer, userName, password);
                }
                // do something if the GUID is filled in
                if (!string.IsNullOrEmpty(serviceWindowGUID))
                {
                    ccmCtr.Client.RequestedConfig.DeleteServiceWindow(serviceWindowGUID);
                }
                // This is reached only when nothing above throws.
                ccmCtr.disconnect();

            }
            catch
            {
                //GUID not found, or cannot be deleted!
                throw new ActivityWarning();

            }
        }
    }
}

/*
 * Computes monthly patch-day dates and a derived target date, and publishes them as activity
 * outputs. PatchDay finds the second Tuesday of a given month. TargetDate counts forward from a
 * given day to the Nth occurrence of a weekday. Execute first fixes the patch day, either from the
 * Year and Month inputs or from the current month, with an optional time of day. It then derives
 * the target and "next" dates. It compares these dates with today by calendar day only, so the
 * time of day never decides whether a date is past.
 */
using System;
using Microsoft.SystemCenter.Orchestrator.Integration;

namespace OpalisAddOn.Schedules
{
    [ActivityAttribute(
     Name = "Get Patch Dates",
     Description = "Get Dates that reference Patch Tuesday",
     ShowFilters = false
 )]
    public class PatchDates : IActivity
    {

        #region IActivity Members

        public void Design(Microsoft.SystemCenter.Orchestrator.Integration.IActivityDesigner designer)
        {
            designer.AddInput("Year").NotRequired();
            designer.AddInput("Month").NotRequired();
            designer.AddInput("Time").NotRequired();
            // Only first to fourth are offered here, although TargetDate also maps further words.
            designer.AddInput("Occurence").WithListBrowser("first", "second", "third", "fourth").NotRequired().WithDefaultValue("first");
            designer.AddInput("Weekday").WithEnumBrowser(typeof(System.DayOfWeek)).NotRequired();

            designer.AddOutput("Date_Now").AsDateTime();
            designer.AddOutput("Date_Patchday").AsDateTime().WithDescription("Shows the date of the Patch-Day in the current month");
            designer.AddOutput("Date_PatchdayNext").AsDateTime().WithDescription("Shows the date of the next Patch-Day");
            designer.AddOutput("Date_Target").AsDateTime().WithDescription("Shows the date of the target occurence in the current month");
            designer.AddOutput("Date_TargetNext").AsDateTime().WithDescription("Shows the date of the next target occurence");
            designer.AddOutput("Date_isTargetToday").AsString().WithDescription("Shows if the target date is today");
            designer.AddOutput("Date_isPast").AsString().WithDescription("Shows if date is in the past");
        }

        public void Execute(IActivityRequest request, IActivityResponse response)
        {
            // Every comparison below reads DateTime.Now again rather than reusing this value.
            response.Publish("Date_Now", DateTime.Now);
            DateTime targetDate=DateTime.Now;
            int year = DateTime.Now.Year;
            int month = DateTime.Now.Month;
            int hour = 0;
            int minute = 0;
            int second = 0;
            // Both flags are published as false up front, so they have a value even when the
            // branches below never publish them.
            response.Publish("Date_isTargetToday", false);
            response.Publish("Date_isPast", false);

            //if Month + Year, get specific Day from that month
            if (request.Inputs.Contains("Year") & request.Inputs.Contains("Month"))
            {
                // The month-specific branch runs only when both Year and Month are given; a single
                // one of them is ignored.
                year = request.Inputs["Year"].AsInt16();
                month = request.Inputs["Month"].AsInt16();
                if (request.Inputs.Contains("Time"))
                {
                    string rTime = request.Inputs["Time"].AsString();
                    // "14:30" sets hour 14 and minute 30, and "14:30:15" also sets second 15. A
                    // value without a colon leaves the time at 00:00:00, and non-numeric parts
                    // make int.Parse throw.
                    string[] substrings = rTime.Split(':');

                    if (substrings.Length >= 2)
                    {
                        hour = int.Parse(substrings[0]);
                        minute = int.Parse(substrings[1]);
                    }
                    if (substrings.Length == 3)
                    {
                        second = int.Parse(substrings[2]);
                    }

                }

                // The parsed time is carried into the result, because PatchDay keeps the time of
                // its first day.
                targetDate = PatchDay(year, month, hour, minute, second);
            }
            else
            {
                //if time not specified, take current time
                if (request.Inputs.Contains("Time"))
                {
                    string rTime = request.Inputs["Time"].AsString();
                    string[] substrings = rTime.Split(':');

                    if (substrings.Length >= 2)
                    {
                        hour = int.Parse(substrings[0]);
                        minute = int.Parse(substrings[1]);
                    }
                    if (substrings.Length == 3)
                    {
                        second = int.Parse(substrings[2]);
                    }

                }
               
                //get patch day
                DateTime d = PatchDay();
                // PatchDay() carries the current clock time, so the date is rebuilt with the
                // parsed time, which is midnight when no Time is given.
                targetDate = new DateTime(d.Year, d.Month, d.Day, hour, minute, second);
            }

            //if patch occurence + weekday is specified, get the date for the weekday in this month based on the patchday
            if (request.Inputs.Contains("Occurence") & request.Inputs.Contains("Weekday"))
            {
                // The target is searched for after targetDate, the patch day.
                DateTime difTargetDate = TargetDate(targetDate, request.Inputs["Occurence"].AsString(), request.Inputs["Weekday"].AsString());
                
                
                response.Publish("Date_Target", difTargetDate);
                //compare calculated value with todays date
                if (DateTime.Compare(new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day), new DateTime(difTargetDate.Year,difTargetDate.Month,difTargetDate.Day)) == 0)
                {
                    response.Publish("Date_isTargetToday", true);

                }  else {
                    // If the target day is already over, the next target is computed from the
                    // following month's patch day. If it is later this month, that same date is
                    // the next one.
                    if (DateTime.Compare(new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day), new DateTime(difTargetDate.Year,difTargetDate.Month,difTargetDate.Day)) > 0) {
                        response.Publish("Date_isPast", true);
                        // AddMonths rolls the year over, so a December patch day leads to January
                        // of the next year.
                        DateTime tempTargetDate = targetDate.AddMonths(1);
                        response.Publish("Date_TargetNext", TargetDate(PatchDay(tempTargetDate.Year, tempTargetDate.Month, tempTargetDate.Hour, tempTargetDate.Minute, tempTargetDate.Second), request.Inputs["Occurence"].AsString(), request.Inputs["Weekday"].AsString()));
                        
                    } else {
                        response.Publish("Date_TargetNext", difTargetDate);
                    }
                  
                }
   
            }


            // Date_Patchday is published whether or not a target was requested.
            response.Publish("Date_Patchday", targetDate);


            // When today is the patch day itself, the result is not greater than zero, so the
            // current patch day is still reported as the next one.
            if (DateTime.Compare(new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day), new DateTime(targetDate.Year,targetDate.Month,targetDate.Day)) > 0) {
                DateTime nextMonth = targetDate.AddMonths(1);
                response.Publish("Date_PatchdayNext", PatchDay(nextMonth.Year, nextMonth.Month, nextMonth.Hour, nextMonth.Minute, nextMonth.Second));
            } else {
                
                response.Publish("Date_PatchdayNext", targetDate);
            }
            
        }

        #endregion

        // get the Patchday of the current month
        public static DateTime PatchDay()
        {
            // The current clock time is passed through, so the result carries it.
            return PatchDay(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

        }


        //  get Patchday from specific month
        public static DateTime PatchDay(int year, int month, int hour, int minute, int second)
        {

            // Day 1 plus at most six more days covers a full week, so exactly one of the seven
            // candidates is a Tuesday.
            DateTime tempDate = new DateTime(year, month, 1, hour, minute, second);
            for (int i = 0; i <= 6; i++)
            {
                if (tempDate.DayOfWeek == DayOfWeek.Tuesday)
                {
                    //return the Tuesday of the second week in the month
                    return (tempDate.AddDays(7));
                }
                // Example: when the 1st is a Thursday, the loop reaches Tuesday the 6th, and the
                // method returns the 13th.
                tempDate = tempDate.AddDays(1);

            }
         
            return new DateTime();


        }

        // get the day from a specific occurence or weekday
        public static DateTime TargetDate(DateTime PatchDay, string Occurence, string Weekday)
        {
            // Enum.Parse needs a DayOfWeek name such as "Thursday" and throws on anything else.
            DayOfWeek targetWeekDay = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), Weekday);
            bool weekDayFound = false;
            DateTime tempDate = PatchDay;
            int targetDateOccurence = 1;
                        
            // The Occurence text is lower-cased and trimmed, so " Second " matches "second".
            switch (Occurence.ToLower().Trim())
            {
                case "first":
                    targetDateOccurence = 1;
                    break;
                case "second":
                    targetDateOccurence = 2;
                    break;
                case "third":
                    targetDateOccurence = 3;
                    break;
                case "fourth":
                    targetDateOccurence = 4;
                    break;
                case "fith":
                    targetDateOccurence = 5;
                    break;
                case "sixth":
                    targetDateOccurence = 6;
                    break;
                case "seventh":
                    targetDateOccurence = 7;
                    break;
                case "eighth":
                    targetDateOccurence = 8;
                    break;

                // Unknown words keep the default of 1, the first occurrence.
                default:
                    break;


            }

            while (!weekDayFound)
            {
                // The day is advanced before it is checked, so the patch day itself never counts.
                // Asking for Tuesday after a Tuesday patch day gives the following week.
                tempDate = tempDate.AddDays(1);

                if (tempDate.DayOfWeek == targetWeekDay)
                {
                    weekDayFound = true;
                    // Example: with a patch day of Tuesday the 13th, "second" and "Thursday" find
                    // Thursday the 15th and return the 22nd. A high count can run into a later
                    // month.
                    return tempDate.AddDays(7 * (targetDateOccurence - 1));
                }



            }
            return DateTime.Now;


        }

    }

}

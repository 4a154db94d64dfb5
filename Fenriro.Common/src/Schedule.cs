/*
 * Holds a day list, start and end hour and minute values, and two enum selectors. It is saved
 * through XmlSerializer or through a GetObjectData and SerializationInfo constructor pair that
 * share keys. XML elements overwrite the defaults supplied by the parameterless constructor.
 */
using System;
using System.Security.Cryptography;
using System.Security;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Management;

using System.Xml.Serialization;

namespace Fenriro.Common
{
    [XmlRootAttribute("Schedule")]
    [Serializable()]
    public class Schedule
    {
        /// <summary>
        /// XmlElement on a list makes XmlSerializer write one Day element per entry with no
        /// wrapping element, and read repeated Day elements back into this list. The
        /// SerializationInfo key is Days instead.
        /// </summary>
        [XmlElement("Day")]
        public List<DayOfWeek> Days;

        [XmlElement("StartHour")]
        public int StartHour;

        [XmlElement("StartMinute")]
        public int StartMinute;

        [XmlElement("EndHour")]
        public int EndHour;

        [XmlElement("EndMinute")]
        public int EndMinute;

        [XmlElement("ScheduleType")]
        public Definitions.ScheduleType ScheduleType;

        [XmlElement("ScheduleDetail")]
        public Definitions.ScheduleDetail ScheduleDetail;

        /// <summary>
        /// The four time parts start at -1, which lies outside every hour and minute value. Days
        /// starts as an empty list rather than null.
        /// </summary>
        public Schedule()
        {
            Days = new List<DayOfWeek>();
            StartHour = -1;
            StartMinute = -1;
            EndHour = -1;
            EndMinute = -1;
            ScheduleType = Definitions.ScheduleType.BLACKOUT;
            ScheduleDetail = Definitions.ScheduleDetail.NONE;
        }

        public Schedule(SerializationInfo info, StreamingContext ctxt)
        {
            // Days comes back as whatever list was stored, including null, so this path does not
            // guarantee the non-null list that the parameterless constructor provides.
            Days = (List<DayOfWeek>)info.GetValue("Days", typeof(List<DayOfWeek>));
            StartHour = (int)info.GetValue("StartHour", typeof(int));
            StartMinute = (int)info.GetValue("StartMinute", typeof(int));
            EndHour = (int)info.GetValue("EndHour", typeof(int));
            EndMinute = (int)info.GetValue("EndMinute", typeof(int));
            ScheduleType = (Definitions.ScheduleType)info.GetValue("ScheduleType", typeof(Definitions.ScheduleType));
            ScheduleDetail = (Definitions.ScheduleDetail)info.GetValue("ScheduleDetail", typeof(Definitions.ScheduleDetail));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Days", Days);
            info.AddValue("StartHour", StartHour);
            info.AddValue("StartMinute", StartMinute);
            info.AddValue("EndHour", EndHour);
            info.AddValue("EndMinute", EndMinute);
            info.AddValue("ScheduleType", ScheduleType);
            info.AddValue("ScheduleDetail", ScheduleDetail);
        }
    }
}

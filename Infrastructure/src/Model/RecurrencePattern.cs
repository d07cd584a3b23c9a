/*
 * Describes a recurrence rule for data-contract serialization. Each enum property is left out of
 * the contract and travels through a private string property bound to the wire field name. That
 * string property converts by enum member name in both directions. The numeric fields serialize
 * directly.
 */
using System.Runtime.Serialization;

namespace Infrastructure.Model
{
    [DataContract]
    public class RecurrencePattern
    {
        /// <summary>
        /// The getter yields the member name, so RecurrenceType.WEEKLY gives "WEEKLY", and a
        /// numeric value that is not a defined member gives null. The setter is case-sensitive, so
        /// "weekly", an unknown name or null makes Enum.Parse throw.
        /// </summary>
        [DataMember(Name = "recurrenceType")]
        private string RecurrenceTypeString
        {
            get
            {
                return System.Enum.GetName(typeof(RecurrenceType), RecurrenceType);
            }
            set
            {
                RecurrenceType = (RecurrenceType)System.Enum.Parse(typeof(RecurrenceType), value);
            }
        }
        /// <summary>
        /// Not a DataMember itself; left unset it is DAILY, the zero member.
        /// </summary>
        public RecurrenceType RecurrenceType { get; set; }

        /// <summary>
        /// Nullable, so an end date that is absent stays null instead of becoming zero.
        /// </summary>
        [DataMember(Name = "endDate")]
        public long? EndDate { get; set; }

        [DataMember(Name = "recurrenceCount")]
        public string RecurrenceCount { get; set; }

        [DataMember(Name = "frequency")]
        public int Frequency { get; set; }

        [DataMember(Name = "daysOfWeekMask")]
        public int DaysOfWeekMask { get; set; }

        [DataMember(Name = "dayOfMonth")]
        public int DayOfMonth { get; set; }

        /// <summary>
        /// Same name-based round trip as recurrenceType; an unset WeekOfMonth writes "NONE", its
        /// zero member.
        /// </summary>
        [DataMember(Name = "weekOfMonth")]
        private string WeekOfMonthString
        {
            get
            {
                return System.Enum.GetName(typeof(WeekOfMonthType), WeekOfMonth);
            }
            set
            {
                WeekOfMonth = (WeekOfMonthType)System.Enum.Parse(typeof(WeekOfMonthType), value);
            }
        }
        public WeekOfMonthType WeekOfMonth { get; set; }

        /// <summary>
        /// Same round trip for the month; an unset MonthOfYear writes "NONE", its zero member.
        /// </summary>
        [DataMember(Name = "monthOfYear")]
        private string monthOfYear
        {
            get
            {
                return System.Enum.GetName(typeof(MonthOfYearType), MonthOfYear);
            }
            set
            {
                MonthOfYear = (MonthOfYearType)System.Enum.Parse(typeof(MonthOfYearType), value);
            }
        }
        public MonthOfYearType MonthOfYear { get; set; }
    }

    /// <summary>
    /// Each EnumMember value equals its member name, so converting by name above and converting
    /// through the contract give the same strings.
    /// </summary>
    [DataContract]
    public enum RecurrenceType
    {
        [EnumMember(Value = "DAILY")]
        DAILY,
        [EnumMember(Value = "WEEKLY")]
        WEEKLY,
        [EnumMember(Value = "MONTHLY")]
        MONTHLY,
        [EnumMember(Value = "YEARLY")]
        YEARLY,
        [EnumMember(Value = "NONE")]
        NONE
    }

    [DataContract]
    public enum WeekOfMonthType
    {
        [EnumMember(Value = "NONE")]
        NONE,
        [EnumMember(Value = "FIRST")]
        FIRST,
        [EnumMember(Value = "SECOND")]
        SECOND,
        [EnumMember(Value = "THIRD")]
        THIRD,
        [EnumMember(Value = "FOURTH")]
        FOURTH,
        [EnumMember(Value = "LAST")]
        LAST,
    }

    [DataContract]
    public enum MonthOfYearType
    {
        [EnumMember(Value = "NONE")]
        NONE,
        [EnumMember(Value = "JANUARY")]
        JANUARY,
        [EnumMember(Value = "FEBRUARY")]
        FEBRUARY,
        [EnumMember(Value = "MARCH")]
        MARCH,
        [EnumMember(Value = "APRIL")]
        APRIL,
        [EnumMember(Value = "MAY")]
        MAY,
        [EnumMember(Value = "JUNE")]
        JUNE,
        [EnumMember(Value = "JULY")]
        JULY,
        [EnumMember(Value = "AUGUST")]
        AUGUST,
        [EnumMember(Value = "SEPTEMBER")]
        SEPTEMBER,
        [EnumMember(Value = "OCTOBER")]
        OCTOBER,
        [EnumMember(Value = "NOVEMBER")]
        NOVEMBER,
        [EnumMember(Value = "DECEMBER")]
        DECEMBER
    }
}

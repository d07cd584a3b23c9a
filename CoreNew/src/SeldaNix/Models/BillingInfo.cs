/*
 * Plain property models for account billing data. BillingInfo holds account, plan, usage and
 * billing-contact values and a list of AddOnPlan entries, each of which can carry a PlanDetails.
 * No logic runs in these classes; they only store values. Many BillingInfo members are typed
 * object and accept any value assigned, while counts, IDs and flags use int, bool or string and
 * default to 0, false or null when unset.
 */
using System.Collections.Generic;

namespace CoreNew.SeldaNix.Models
{
    public class PlanDetails
    {
        /// <summary>
        /// Stored as a string, unlike BillingInfo.maxParticipants, which is an int, so callers must
        /// convert it before comparing the two.
        /// </summary>
        public string maxParticipants { get; set; }
        public string skipZuoraProcess { get; set; }
    }

    public class AddOnPlan
    {
	    public int planId { get; set; }
	    public string externalPlanId { get; set; }
        public string planName { get; set; }
        public string category { get; set; }
        public string status { get; set; }
        public string subscriptionStatus { get; set; }
        public PlanDetails planDetails { get; set; }
    }

    public class BillingInfo
    {
	    /// <summary>
	    /// Typed object, so consumers must check the runtime type before using it as a number or as
	    /// text.
	    /// </summary>
	    public object balance { get; set; }
        public object nextInvoiceDate { get; set; }
        public object lastPaymentDate { get; set; }
        public int minutesUsedInCurrentCycle { get; set; }
        public int extraParticipantMinutesUsedInCurrentCycle { get; set; }
        public object autoPay { get; set; }
        public object subscriptionUnits { get; set; }
        public object currency { get; set; }
        public int billCycleDay { get; set; }
        public object billStartDate { get; set; }
        public object contractTerms { get; set; }
        public object billtoFirstName { get; set; }
        public object billtoLastName { get; set; }
        public object addressLine1 { get; set; }
        public object addressLine2 { get; set; }
        public object city { get; set; }
        public object state { get; set; }
        public object postalCode { get; set; }
        public object country { get; set; }
        public object workEmail { get; set; }
        public object billPhoneNumber { get; set; }
        public object promoCode { get; set; }
        public object poNumber { get; set; }
        public object mpsInfo { get; set; }
        public object crmId { get; set; }
        public object billingPlanType { get; set; }
        public object bjnProduct { get; set; }
        public object categoryDetails { get; set; }
        public object defaultPaymentMethodId { get; set; }
        public object enterpriseId { get; set; }
        public object freeTrialMinutesAllocated { get; set; }
        public object freeTrialMinutesUsed { get; set; }
        public object isPSTNOnly { get; set; }
        public object plans { get; set; }
        public object subscriptionUnitsList { get; set; }
        /// <summary>
        /// accountId and userId are ints and read 0 when never set.
        /// </summary>
        public int accountId { get; set; }
        public object planId { get; set; }
        public object planName { get; set; }
        public string externalAccountId { get; set; }
        public int planEndDays { get; set; }
        public bool freeTrial { get; set; }
        public object planEndDate { get; set; }
        public string billingStatus { get; set; }
        public string billingCategory { get; set; }
        /// <summary>
        /// Both participant limits are ints that default to 0, so an unset value cannot be told
        /// apart from a real zero.
        /// </summary>
        public int maxParticipants { get; set; }
        public int maxParticipantsHardLimit { get; set; }
        public string defaultCurrency { get; set; }
        public List<string> allowedCurrencies { get; set; }
        public bool freeTrialOptIn { get; set; }
        public object partnerAccountId { get; set; }
        public bool __invalid_name__isPremiumCallingEnabled { get; set; }
        public bool isExtendedCapacityMeetingEnabled { get; set; }
        /// <summary>
        /// Null until assigned; code that iterates it should check for null first.
        /// </summary>
        public List<AddOnPlan> addOnPlans { get; set; }
        public object maxRecordingMinutes { get; set; }
        public int userId { get; set; }
    }

}

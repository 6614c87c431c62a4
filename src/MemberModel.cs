/*
 * Carries one membership and approval record as string properties only, including dates, status
 * codes, keys and a result code with message, without parsing or checking any of them.
 */
namespace ZalsaDex
{
    public class MemberModel
    {
        public string startDate { get; set; }
        public string endDate { get; set; }
        public string approveYn { get; set; }
        public string userTypeCd { get; set; }
        public string userTypeName { get; set; }
        public string approveKey { get; set; }
        public string systemKey { get; set; }
        public string programId { get; set; }
        public string marketUserId { get; set; }
        public string channelCode { get; set; }
        /// <summary>
        /// Day counts and dates stay text, so arithmetic on them needs parsing first.
        /// </summary>
        public string remainDays { get;set; }
        public string approveYnName { get; set; }
        public string resultCode { get; set; }
        public string resultMessage { get; set; }
        public string approveDesc { get; set; }
        public string validYn { get; set; }
    }
}

using System;
using System.Collections.Generic;

namespace GetGot.Models
{
    public class JobPostResult
    {
        public string Errors { get; set; }
        /// <summary>
        /// Guid.Empty means no id came back; SetLocalGetGotJobId then keeps the stored id.
        /// </summary>
        public Guid JobId { get; set; }
    }

    /// <summary>
    /// One GetGot call, as written to a GETGOT_AUDIT row.
    /// </summary>
    public class GetGotAudit
    {
        public DateTime started_on { get; set; }
        public string process { get; set; }
        public string getgot_uri { get; set; }
        public string request { get; set; }
        public string response { get; set; }
        public string status_code { get; set; }
        public bool success { get; set; }
        public DateTime finished_on { get; set; }
        public TimeSpan duration { get; set; }
        public string errors { get; set; }
    }

    public class LoginDetails
    {
        public string Email { get; set; }
    }

    public class JobDetails
    {
        public DateTime AdvertisementDate { get; set; }
        public DateTime ClosingDate { get; set; }
        public string JobReference { get; set; }
        public string JobTitle { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// This is a Guid, not a name. The tests expect Guid.Empty when the contract type has no
        /// mapping.
        /// </summary>
        public Guid JobType { get; set; }
        /// <summary>
        /// In the tests this carries SAL_MAX, or 0 when SAL_MAX is blank; the range goes in
        /// SalaryDescription as "25000 - 30000".
        /// </summary>
        public decimal Salary { get; set; }
        public string SalaryDescription { get; set; }
        public bool IsInternal { get; set; }
    }

    public class JobUpload
    {
        public LoginDetails LoginDetails { get; set; }
        public JobDetails JobDetails { get; set; }
    }

    public class JobsListCriteria
    {
        /// <summary>
        /// This is initialised so that a new criteria object never has a null login, unlike
        /// JobUpload and ApplicationsXML.
        /// </summary>
        public LoginDetails LoginDetails { get; set; } = new LoginDetails();
    }

    public class ApplicationsXML
    {
        public LoginDetails LoginDetails { get; set; }
        public string JobID { get; set; }
    }

    /// <summary>
    /// One job of the jobs list, with its number of applications.
    /// </summary>
    public class JobProxyList
    {
        public Guid JobID { get; set; }
        public int Applicants { get; set; }
    }

    /// <summary>
    /// One job's applications.
    /// </summary>
    public class CollegeJson
    {
        /// <summary>
        /// This can be null after deserialisation, and SetLocalCandidate would then throw.
        /// </summary>
        public List<CollegeApplication> Applications { get; set; }
    }

    public class CollegeApplication
    {
        public Guid ApplicationID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
    }
}

/*
 * Sends back-office vacancy data to the GetGot web API and fetches jobs and applications back.
 * Each method posts JSON, through a client from HttpFactory, to a path under the base address.
 * Each request builds a GetGotAudit with start and finish times, duration, request, response and
 * status, and writes it through DataFunctions.AuditLog on success or failure. Errors do not reach
 * the caller as exceptions: UploadJobAsync returns them in JobPostResult.Errors, and the download
 * methods return null. The login email comes from parameter GETGOT_UL for uploads and GETGOT_DL
 * for downloads.
 */
using GetGot.Models;
using JSLibrary;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

public class Job
{
    private readonly string _apiBaseAddress;

    public Job(string apiBaseAddress)
    {
        _apiBaseAddress = apiBaseAddress;
    }

    #region Job

    /// <summary>
    /// Reads the vacancy fields from strData by argument name, maps the contract type to a GetGot
    /// job type id and posts the job. On success it returns the id parsed from the response body.
    /// </summary>
    public async Task<JobPostResult> UploadJobAsync(string strData)
    {
        //Post to GetGot to Insert a new Getgot Job vacancy and save the Vacancy ID

        GetGotAudit audit = new GetGotAudit();

        audit.started_on = System.DateTime.Now;
        audit.process = "UploadJobAsync";
        audit.getgot_uri = _apiBaseAddress + "api/Pams/UploadCollegeJob";

        // JobId stays Guid.Empty unless the post succeeds, so callers can tell the outcome from
        // JobId or Errors.
        JobPostResult r = new JobPostResult();
        r.Errors = "";
        r.JobId = Guid.Empty;

        DateTime dAdv;
        DateTime dCls;

        string strMessage = "";

        string strDateAdv = JSLibrary.HRGlobalFunctions.gfncGetArgument(in_str: strData, arg_name: "DATE_ADV");

        string strDateCls = JSLibrary.HRGlobalFunctions.gfncGetArgument(in_str: strData, arg_name: "CLOSING_DATE");

        string strPostRef = JSLibrary.HRGlobalFunctions.gfncGetArgument(in_str: strData, arg_name: "POST_REF_ID");

        string strDesc = JSLibrary.HRGlobalFunctions.gfncGetArgument(in_str: strData, arg_name: "DESCRIPTION");

        string strLocation = JSLibrary.HRGlobalFunctions.gfncGetArgument(in_str: strData, arg_name: "LOC_NAME");

        string strConType = JSLibrary.HRGlobalFunctions.gfncGetArgument(in_str: strData, arg_name: "CON_TYPE_ID");

        string strMinSal = JSLibrary.HRGlobalFunctions.gfncGetArgument(in_str: strData, arg_name: "SAL_MIN");

        string strMaxSal = JSLibrary.HRGlobalFunctions.gfncGetArgument(in_str: strData, arg_name: "SAL_MAX");

        string strConTypeId = "";



        // A configured id for a contract type takes precedence over the built-in default below it.
        string strGetConPermTypeUID = JSLibrary.HRDataFunctions.gGetParameter(conn: "", strSystemUID: "ADM", strParmUID: "GETGOT_CON_PRM", strMessage: ref strMessage);
        string strGetConTempTypeUID = JSLibrary.HRDataFunctions.gGetParameter(conn: "", strSystemUID: "ADM", strParmUID: "GETGOT_CON_TMP", strMessage: ref strMessage);
        string strGetConContractTypeUID = JSLibrary.HRDataFunctions.gGetParameter(conn: "", strSystemUID: "ADM", strParmUID: "GETGOT_CON_CON", strMessage: ref strMessage);


        // Only PRM, TMP and CON are mapped. Any other code leaves strConTypeId empty, which is
        // sent as Guid.Empty.
        if (strConType == "PRM")
        {
            if (strGetConPermTypeUID.Length > 0)
            {
                strConTypeId = strGetConPermTypeUID;
            }
            else
            {
                strConTypeId = "CE5586A0-0403-4FD2-911D-2B9A429B39A3";
            }
        }

        if (strConType == "TMP")
        {
            if (strGetConTempTypeUID.Length > 0)
            {
                strConTypeId = strGetConTempTypeUID;
            }
            else
            {
                strConTypeId = "B88A5A4D-73DE-403A-959E-E09E58538980"; //temp
            }

        }

        if (strConType == "CON")
        {
            if (strGetConContractTypeUID.Length > 0)
            {
                strConTypeId = strGetConContractTypeUID;
            }
            else
            {
                strConTypeId = "5EDC1868-347E-4D32-8DEB-A54BA00D0D51";
            }

        }




        // If parsing fails, the error is returned and nothing is posted.
        try
        {
            // Runs before anything is audited, so a missing or unreadable date returns an error
            // with no audit record.
            dAdv = System.Convert.ToDateTime(strDateAdv);
            dCls = System.Convert.ToDateTime(strDateCls);
        }
        catch (Exception)
        {
            r.Errors = "Both Date Advertising and Closing Date are required.";
            return r;
        }

        try
        {
            HttpFactory factory = new HttpFactory();

            // Everything from here on is inside the catch below. Client creation, a malformed
            // configured type id in new Guid, a non-numeric SAL_MAX and network errors all end up
            // in Errors.
            var client = await factory.CreateHttpClientAsync();

            var job = new JobUpload
            {
                LoginDetails = new LoginDetails
                {
                    Email = JSLibrary.HRDataFunctions.gGetParameter(conn: "", strSystemUID: "ADM", strParmUID: "GETGOT_UL", strMessage: ref strMessage)
                },

                JobDetails = new JobDetails
                {
                    AdvertisementDate = new DateTime(dAdv.Year, dAdv.Month, dAdv.Day, 0, 0, 0),
                    ClosingDate = new DateTime(dCls.Year, dCls.Month, dCls.Day, 0, 0, 0),
                    JobReference = strPostRef,
                    JobTitle = strDesc,                   
                    Location = strLocation,
                    JobType = (strConTypeId.Length > 0 ? new Guid(strConTypeId) : Guid.Empty),
                    Salary = (strMaxSal.Length > 0 ? System.Convert.ToDecimal(strMaxSal) : 0),
                    SalaryDescription = strMinSal + " - " + strMaxSal,
                    IsInternal = false
                }
            };

            // Serialized separately for the audit; the post below passes the object itself.
            audit.request = JsonConvert.SerializeObject(job);

            var response = await client.PostAsJsonAsync(_apiBaseAddress + "api/Pams/UploadCollegeJob", job);
            var stringResult = await response.Content.ReadAsStringAsync();
            
            audit.response = stringResult;
            audit.status_code = response.StatusCode.ToString();

            if (response.IsSuccessStatusCode == true)
            {
                audit.success = true;
                audit.finished_on = System.DateTime.Now;
                audit.duration = audit.finished_on - audit.started_on;
                
                DataFunctions.AuditLog(log: audit);

                // Logged as a success first. If the body is not a Guid, Guid.Parse throws and the
                // catch writes a second audit record marked failed.
                r.JobId = Guid.Parse(stringResult);
            }
            else
            {
                audit.success = false;
                audit.finished_on = System.DateTime.Now;
                audit.duration = audit.finished_on - audit.started_on;
                audit.errors = response.StatusCode + " - " + response.ReasonPhrase;

                DataFunctions.AuditLog(log: audit, errors: response.StatusCode + " - " + response.ReasonPhrase);

                // For example "BadRequest - Bad Request". The response body is kept only in the
                // audit.
                r.Errors = response.StatusCode + " - " + response.ReasonPhrase;
            }

            response = null;



        }
        catch (Exception ex)
        {
            audit.success = false;
            audit.finished_on = System.DateTime.Now;
            audit.duration = audit.finished_on - audit.started_on;
            audit.errors = ex.Message; 

            DataFunctions.AuditLog(log: audit, errors: ex.Message);

            r.Errors = ex.Message;
        }


        return r;
    }

    /// <summary>
    /// Posts the GETGOT_DL email as criteria and returns the deserialized job list, or null on any
    /// HTTP failure or exception.
    /// </summary>
    public async Task<List<JobProxyList>> DownloadJobsListAsync()
    {
        GetGotAudit audit = new GetGotAudit();

        audit.started_on = System.DateTime.Now;
        audit.process = "DownloadJobsListAsync";
        audit.getgot_uri = _apiBaseAddress + "api/Pams/GetAllJobsCollegeList";

        string strMessage = "";

        // Read before the try, so an exception here is not audited.
        string strGetGotDL = JSLibrary.HRDataFunctions.gGetParameter(conn: "", strSystemUID: "ADM", strParmUID: "GETGOT_DL", strMessage: ref strMessage);

        try
        {
            HttpFactory factory = new HttpFactory();

            var client = await factory.CreateHttpClientAsync();

            JobsListCriteria criteria = new JobsListCriteria();
            // Sets the email on the LoginDetails that JobsListCriteria already holds. A null there
            // would throw into the catch and give null.
            criteria.LoginDetails.Email = strGetGotDL;

            audit.request = JsonConvert.SerializeObject(criteria);

            HttpResponseMessage response = await client.PostAsJsonAsync(_apiBaseAddress + "api/Pams/GetAllJobsCollegeList", criteria);
            string stringResult = await response.Content.ReadAsStringAsync();

            audit.response = stringResult;
            audit.status_code = response.StatusCode.ToString();

            if (response.IsSuccessStatusCode == true)
            {
                audit.success = true;
                audit.finished_on = System.DateTime.Now;
                audit.duration = audit.finished_on - audit.started_on;
                
                DataFunctions.AuditLog(log: audit);

                // A body that is not a JSON list throws into the catch, which writes a second,
                // failed audit record.
                return JsonConvert.DeserializeObject<List<JobProxyList>>(stringResult);
            }
            else
            {
                audit.success = false;
                audit.finished_on = System.DateTime.Now;
                audit.duration = audit.finished_on - audit.started_on;
                // Unlike UploadJobAsync, the failure text carries the response body rather than
                // the reason phrase.
                audit.errors = "HTTP REPONSE FAILED in DownloadJobsListAsync: " + response.StatusCode + " " + stringResult;

                DataFunctions.AuditLog(log: audit, errors: "HTTP REPONSE FAILED in DownloadJobsListAsync: " + response.StatusCode + " " + stringResult);
            }
        }
        catch (Exception ex)
        {
            audit.success = false;
            audit.finished_on = System.DateTime.Now;
            audit.duration = audit.finished_on - audit.started_on;
            // A null InnerException adds nothing to the concatenated text.
            audit.errors = "ERROR in DownloadJobsListAsync: " + ex.Message + " " + ex.InnerException;

            DataFunctions.AuditLog(log: audit, errors: "ERROR in DownloadJobsListAsync: " + ex.Message + " " + ex.InnerException);

        }

        // Reached after every failure, so callers get null rather than an empty list.
        return null;
    }
    #endregion

    #region Application

    /// <summary>
    /// Returns the applications for one GetGot job id as CollegeJson, or null.
    /// </summary>
    public async Task<CollegeJson> DownloadJobCollegeDataAsync(string strJobId)
    {
        //Get completed Application For A Vacancy
        if (strJobId == "")
        {
            // Returns before any audit record or request is made.
            return null;
        }

        if (DataFunctions.VacancyClosed(strGuid: strJobId) == true) // closed vacancies are not requested from the GetGot API
        {
            return null;
        }

        GetGotAudit audit = new GetGotAudit();

        audit.started_on = System.DateTime.Now;
        audit.process = "DownloadJobCollegeDataAsync";
        audit.getgot_uri = _apiBaseAddress + "api/Pams/GetApplicationsCollegeJson";

        string strMessage = "";

        try
        {
            HttpFactory factory = new HttpFactory();

            var client = await factory.CreateHttpClientAsync();

            ApplicationsXML apps = new ApplicationsXML
            {
                LoginDetails = new LoginDetails
                {
                    Email = JSLibrary.HRDataFunctions.gGetParameter(conn: "", strSystemUID: "ADM", strParmUID: "GETGOT_DL", strMessage: ref strMessage)
                },
                JobID = strJobId
            };

            audit.request = JsonConvert.SerializeObject(apps);
            // Restarts the clock, so duration covers only the post and the response read, not
            // client creation.
            audit.started_on = System.DateTime.Now;

            HttpResponseMessage response = await client.PostAsJsonAsync(_apiBaseAddress + "api/Pams/GetApplicationsCollegeJson", apps);
            string stringResult = await response.Content.ReadAsStringAsync();

            audit.response = stringResult;
            audit.status_code = response.StatusCode.ToString();

            if (response.IsSuccessStatusCode == true)
            {
                audit.success = true;
                audit.finished_on = System.DateTime.Now;
                audit.duration = audit.finished_on - audit.started_on;
                
                DataFunctions.AuditLog(log: audit);

                // Deserialization errors fall into the catch and are audited a second time, as
                // failed.
                return JsonConvert.DeserializeObject<CollegeJson>(stringResult);
            }
            else
            {
                audit.success = false;
                audit.finished_on = System.DateTime.Now;
                audit.duration = audit.finished_on - audit.started_on;
                // Records the status code and response body, for example "HTTP REPONSE FAILED in
                // DownloadJobCollegeDataAsync: NotFound " followed by the body.
                audit.errors = "HTTP REPONSE FAILED in DownloadJobCollegeDataAsync: " + response.StatusCode + " " + stringResult;

                DataFunctions.AuditLog(log: audit, errors: "HTTP REPONSE FAILED in DownloadJobCollegeDataAsync: " + response.StatusCode + " " + stringResult);
            }
        }
        catch (Exception ex)
        {
            audit.success = false;
            audit.finished_on = System.DateTime.Now;
            audit.duration = audit.finished_on - audit.started_on;
            audit.errors = "ERROR in DownloadJobCollegeDataAsync: " + ex.Message + " " + ex.InnerException;

            DataFunctions.AuditLog(log: audit, errors: "ERROR in DownloadJobCollegeDataAsync: " + ex.Message + " " + ex.InnerException);


        }

        // HTTP failures and exceptions return null, the same as an empty id or a closed vacancy,
        // so callers cannot tell these cases apart.
        return null;
    }



    #endregion
}

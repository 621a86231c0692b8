/*
 * Wraps the Job HTTP client for the back office. Each method builds a Job with the shared base
 * address, awaits one or more of its calls and hands the results to DataFunctions to store
 * locally. The constructor must run first, because it sets the static apiBaseAddress and the
 * process-wide TLS protocols. postedJob and jobsList keep the last results for callers to read.
 * UpdateApplicantDataAsync walks a vacancy recordset, downloading applications one vacancy at a
 * time, then refreshes the jobs list.
 */
using ADODB;
using GetGot.Models;
using JSLibrary;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Web;


public class GetGotApi
{
    /// <summary>
    /// Static, so each new GetGotApi overwrites the address used by every instance.
    /// </summary>
    static string apiBaseAddress;
    public JobPostResult postedJob;

    public List<JobProxyList> jobsList;

    public GetGotApi()
    {
        string strMessage = "";

        // Starts blank, so a caller reading postedJob before any upload sees no errors and an
        // empty id.
        postedJob = new JobPostResult { Errors = "", JobId = Guid.Empty };

        apiBaseAddress = JSLibrary.HRDataFunctions.gGetParameter(conn: "", strSystemUID: "ADM", strParmUID: "GETGOT_ADD", strMessage: ref strMessage);

        if (!apiBaseAddress.EndsWith("/"))
        {
            apiBaseAddress += "/";
        }

        // ServicePointManager is process-wide, so this affects every later HTTP connection in the
        // process.
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
    }


    #region GetGotApi

    public async Task PostToGetGotAsync(string strData)
    {
        //Post to GetGot to Insert a new Getgot Job vacancy and save the Vacancy ID

        Job _job = new Job(apiBaseAddress);

        // Failures come back in Errors with JobId still Guid.Empty, and that result is still
        // passed to SetLocalGetGotJobId below.
        postedJob = await _job.UploadJobAsync(strData);

        //save GetGot ID in Back Office for the Vacancy ID
        string id = JSLibrary.HRGlobalFunctions.gfncGetArgument(strData, "CODE_ID");

        DataFunctions.SetLocalGetGotJobId(paramVacancyId: id, paramGetgot: postedJob);
    }

    public async Task DownloadJobsCollegeDataAsync(string vacancy_id, string strJobId)
    {
        //For VacancyId Post back offfice Application data for Vacancy

        Job _job = new Job(apiBaseAddress);

        // Null when the id is empty, the vacancy is closed or the request failed.
        var result = await _job.DownloadJobCollegeDataAsync(strJobId);

        if (result != null)
        {
            DataFunctions.SetLocalCandidate(paramVacancyId: vacancy_id, paramGetGotJobid: strJobId, paramCandidate: result);
        }

    }

    public async Task DownloadJobsListAsync()
    {
        //Post back offfice Application data for Vacancy

        Job _job = new Job(apiBaseAddress);

        jobsList = new List<JobProxyList>();

        jobsList = await _job.DownloadJobsListAsync();

        // jobsList is null when the download failed, and it is passed on as it is.
        DataFunctions.SetLocalApplicantFigures(paramJobList: jobsList);

    }

    public async Task UpdateApplicantDataAsync()
    {
        Job _job = new Job(apiBaseAddress);

        ADODB.Recordset rsVacancies = DataFunctions.GetVacancies();
        rsVacancies.MoveFirst();

        while (!rsVacancies.EOF)
        {
            string strVacancyId = rsVacancies.Fields["CODE_ID"].Value.ToString();

            string strGetGotVacId = rsVacancies.Fields["GETGOT_VAC_ID"].Value.ToString();

            // Awaited inside the loop, so vacancies are requested one after another. A DBNull
            // GETGOT_VAC_ID becomes "" and returns null without a request.
            var result = await _job.DownloadJobCollegeDataAsync(strJobId: strGetGotVacId);

            if (result != null)
            {
                DataFunctions.SetLocalCandidate(paramVacancyId: strVacancyId, paramGetGotJobid: strGetGotVacId, paramCandidate: result);
            }

            rsVacancies.MoveNext();
        }

        rsVacancies.Close();

        jobsList = new List<JobProxyList>();

        // Runs after all per-vacancy downloads, using the same Job instance.
        jobsList = await _job.DownloadJobsListAsync();

        DataFunctions.SetLocalApplicantFigures(paramJobList: jobsList);


    }


    #endregion

}

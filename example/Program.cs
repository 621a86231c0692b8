// Plays the back office's part: points its default connection at the SQLite file DATABASE, creates
// GetGotApi and calls one job.
// dotnet run --project example -- DATABASE post "ARGUMENTS" | download CODE_ID GETGOT_VAC_ID | list | update
using GetGot.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public static class Program
{
    public static async Task Main(string[] args)
    {
        JSLibrary.HRDataFunctions.strConnectionString = "Data Source=" + args[0];

        GetGotApi api = new GetGotApi();

        switch (args[1])
        {
            case "post":
                await api.PostToGetGotAsync(args[2]);
                Console.WriteLine("JobId: " + api.postedJob.JobId + " Errors: " + api.postedJob.Errors);
                break;
            case "download":
                await api.DownloadJobsCollegeDataAsync(args[2], args[3]);
                break;
            case "list":
                await api.DownloadJobsListAsync();
                foreach (JobProxyList job in api.jobsList ?? new List<JobProxyList>())
                {
                    Console.WriteLine(job.JobID + " Applicants: " + job.Applicants);
                }
                break;
            case "update":
                await api.UpdateApplicantDataAsync();
                break;
        }
    }
}

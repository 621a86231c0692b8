// Stand-in for the GetGot recruiting service, which can't be had here. It serves the three endpoints
// that Job.cs calls and keeps the uploaded jobs in memory for its run, per login email. The
// applications come from a JSON file named at start: a list of objects with JobReference,
// FirstName, LastName and Email; those whose JobReference is an uploaded job's are its applications.
using GetGot.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public static class GetGotServer
{
    class FileApplication : CollegeApplication
    {
        public string JobReference { get; set; }
    }

    class UploadedJob
    {
        public Guid JobID;
        public JobUpload Upload;
    }

    public static void Main(string[] args)
    {
        Start(args[0], args[1]).WaitForShutdown();
    }

    /// <summary>
    /// Starts serving at url, which may name port 0 for any free port (then read app.Urls).
    /// </summary>
    public static WebApplication Start(string url, string applicationsFile)
    {
        // Each application gets its id once, so it keeps it for the whole run.
        List<FileApplication> applications = JsonConvert.DeserializeObject<List<FileApplication>>(File.ReadAllText(applicationsFile));
        applications.ForEach(a => a.ApplicationID = Guid.NewGuid());

        List<UploadedJob> jobs = new List<UploadedJob>();

        List<UploadedJob> JobsOf(LoginDetails login)
        {
            lock (jobs)
            {
                return jobs.Where(j => j.Upload.LoginDetails.Email == login?.Email).ToList();
            }
        }

        List<CollegeApplication> ApplicationsOf(UploadedJob job) =>
            applications.Where(a => a.JobReference == job.Upload.JobDetails.JobReference).ToList<CollegeApplication>();

        WebApplication app = WebApplication.Create();
        app.Urls.Add(url);

        app.MapPost("api/Pams/UploadCollegeJob", (JobUpload upload) =>
        {
            if (string.IsNullOrWhiteSpace(upload.LoginDetails?.Email))
            {
                return Results.BadRequest();
            }

            UploadedJob job = new UploadedJob { JobID = Guid.NewGuid(), Upload = upload };
            lock (jobs)
            {
                jobs.Add(job);
            }
            return Results.Text(job.JobID.ToString());
        });

        app.MapPost("api/Pams/GetAllJobsCollegeList", (JobsListCriteria criteria) =>
            string.IsNullOrWhiteSpace(criteria.LoginDetails?.Email)
                ? Results.BadRequest()
                : Results.Json(JobsOf(criteria.LoginDetails).Select(j => new JobProxyList { JobID = j.JobID, Applicants = ApplicationsOf(j).Count })));

        app.MapPost("api/Pams/GetApplicationsCollegeJson", (ApplicationsXML request) =>
        {
            UploadedJob job = JobsOf(request.LoginDetails).FirstOrDefault(j => Guid.TryParse(request.JobID, out Guid id) && j.JobID == id);

            return job == null ? Results.NotFound() : Results.Json(new CollegeJson { Applications = ApplicationsOf(job) });
        });

        app.Start();
        return app;
    }
}

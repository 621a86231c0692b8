using GetGot.Models;
using JSLibrary;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;
using static DataFunctions;

/// <summary>
/// Each test on a fresh SQLite file made from src/schema.sql, through GetGotApi as the back office
/// calls it. One class, so the tests run one at a time over the shared default connection.
/// </summary>
public class GetGotApiTests
{
    public GetGotApiTests()
    {
        // GetTempFileName creates an empty file, which SQLite opens as a new, empty database.
        HRDataFunctions.strConnectionString = "Data Source=" + Path.GetTempFileName();
        // The path is relative, so schema.sql is read from the working directory.
        Execute(File.ReadAllText("schema.sql"));
        Execute("INSERT INTO VACANCY (CODE_ID) VALUES ('V1'), ('V2')");
    }

    static void SetParameter(string strParmUID, string strValue)
    {
        // The value is stored under system 'ADM'. OR REPLACE lets a test overwrite a value, as the
        // GETGOT_UL case does.
        Execute("INSERT OR REPLACE INTO PARAMETER VALUES ('ADM', @p0, @p1)", strParmUID, strValue);
    }

    /// <summary>
    /// The GetGot stand-in on a free port, with GETGOT_ADD pointed at it: two applications for V1's
    /// reference, one for V2's.
    /// </summary>
    static WebApplication StartGetGot()
    {
        string strFile = Path.GetTempFileName();
        File.WriteAllText(strFile, "[{JobReference:'REF-V1',FirstName:'Ann',LastName:'Lee',Email:'ann@example.com'},"
            + "{JobReference:'REF-V1',FirstName:'Bob',LastName:'Ray',Email:'bob@example.com'},"
            + "{JobReference:'REF-V2',FirstName:'Cy',LastName:'Orr',Email:'cy@example.com'}]");
        // Port 0 lets the server pick a free port. Start has already started it, so Urls.First()
        // holds the real address.
        WebApplication server = GetGotServer.Start("http://127.0.0.1:0", strFile);
        SetParameter("GETGOT_ADD", server.Urls.First());
        return server;
    }

    static string Arguments(string strCodeId, string strConType, string strClosingDate = "2027-02-28")
    {
        // For example, Arguments("V1", "PRM") gives CODE_ID=V1, POST_REF_ID=REF-V1,
        // CON_TYPE_ID=PRM, SAL_MIN=25000 and SAL_MAX=30000.
        return "CODE_ID=" + strCodeId + "|DATE_ADV=2027-01-04|CLOSING_DATE=" + strClosingDate + "|POST_REF_ID=REF-" + strCodeId
            + "|DESCRIPTION=Lecturer|LOC_NAME=Main campus|CON_TYPE_ID=" + strConType + "|SAL_MIN=25000|SAL_MAX=30000";
    }

    static object LastAudit(string strColumn)
    {
        // Ordering by rowid descending returns the newest audit row.
        return Execute("SELECT " + strColumn + " FROM GETGOT_AUDIT ORDER BY rowid DESC LIMIT 1");
    }

    static JobDetails LastSentJob()
    {
        return JsonConvert.DeserializeObject<JobUpload>((string)LastAudit("request")).JobDetails;
    }

    [Fact]
    public async Task PostStoresTheGetGotIdOnTheVacancy()
    {
        using WebApplication server = StartGetGot();
        GetGotApi api = new GetGotApi();

        await api.PostToGetGotAsync(Arguments("V1", "PRM"));

        Assert.Equal("", api.postedJob.Errors);
        Assert.Equal(api.postedJob.JobId.ToString(), LastAudit("response"));
        Assert.Equal(LastAudit("response"), Execute("SELECT GETGOT_VAC_ID FROM VACANCY WHERE CODE_ID = 'V1'"));
        // This is the fixed job type the test expects for PRM with no parameter set.
        Assert.Equal(new Guid("CE5586A0-0403-4FD2-911D-2B9A429B39A3"), LastSentJob().JobType);
        Assert.Equal(30000m, LastSentJob().Salary);
        Assert.Equal("25000 - 30000", LastSentJob().SalaryDescription);
    }

    [Fact]
    public async Task PostRulesForContractTypeSalaryDatesAndLogin()
    {
        using WebApplication server = StartGetGot();
        // GETGOT_CON_TMP supplies the type for TMP. XYZ has no parameter, so Guid.Empty is
        // expected.
        SetParameter("GETGOT_CON_TMP", "11111111-2222-3333-4444-555555555555");
        GetGotApi api = new GetGotApi();

        await api.PostToGetGotAsync(Arguments("V1", "TMP"));
        Assert.Equal(new Guid("11111111-2222-3333-4444-555555555555"), LastSentJob().JobType);

        await api.PostToGetGotAsync(Arguments("V1", "XYZ"));
        Assert.Equal(Guid.Empty, LastSentJob().JobType);

        await api.PostToGetGotAsync(Arguments("V1", "PRM").Replace("SAL_MAX=30000", "SAL_MAX="));
        Assert.Equal("", api.postedJob.Errors);
        Assert.Equal(0m, LastSentJob().Salary);

        // A blank closing date is refused before any request is sent. That leaves three audit
        // rows, from the three posts above, not four.
        await api.PostToGetGotAsync(Arguments("V1", "PRM", strClosingDate: ""));
        Assert.Equal("Both Date Advertising and Closing Date are required.", api.postedJob.Errors);
        Assert.Equal(Guid.Empty, api.postedJob.JobId);
        Assert.Equal(3L, Execute("SELECT COUNT(*) FROM GETGOT_AUDIT"));

        SetParameter("GETGOT_UL", "");
        await api.PostToGetGotAsync(Arguments("V2", "PRM"));
        Assert.Equal("BadRequest - Bad Request", api.postedJob.Errors);
        Assert.Equal(DBNull.Value, Execute("SELECT GETGOT_VAC_ID FROM VACANCY WHERE CODE_ID = 'V2'"));
        Assert.Equal(0L, LastAudit("success"));
    }

    [Fact]
    public async Task DownloadStoresTheApplicationsOnceAsCandidates()
    {
        using WebApplication server = StartGetGot();
        GetGotApi api = new GetGotApi();
        await api.PostToGetGotAsync(Arguments("V1", "PRM"));
        string strJobId = api.postedJob.JobId.ToString();

        await api.DownloadJobsCollegeDataAsync("V1", strJobId);
        await api.DownloadJobsCollegeDataAsync("V1", strJobId);

        Assert.Equal(2L, Execute("SELECT COUNT(*) FROM CANDIDATE WHERE VACANCY_ID = 'V1' AND GETGOT_VAC_ID = @p0 AND SURNAME IN ('Lee', 'Ray')", strJobId));
    }

    [Fact]
    public async Task JobsListStoresEachVacancysApplicantCount()
    {
        using WebApplication server = StartGetGot();
        GetGotApi api = new GetGotApi();
        await api.PostToGetGotAsync(Arguments("V1", "PRM"));
        await api.PostToGetGotAsync(Arguments("V2", "PRM"));

        await api.DownloadJobsListAsync();

        Assert.Equal(2, api.jobsList.Count);
        // V1 has two REF-V1 applications and V2 has one REF-V2 application, which gives the string
        // "V1 2,V2 1".
        Assert.Equal("V1 2,V2 1", Execute("SELECT GROUP_CONCAT(CODE_ID || ' ' || APPLICANTS) FROM (SELECT * FROM VACANCY ORDER BY CODE_ID)"));
    }

    [Fact]
    public async Task UpdateAllStoresThePostedVacancysCandidatesAndFigures()
    {
        using WebApplication server = StartGetGot();
        GetGotApi api = new GetGotApi();
        await api.PostToGetGotAsync(Arguments("V1", "PRM"));

        await api.UpdateApplicantDataAsync();

        // Only V1 was posted. V2's count stays NULL, so 'V2 ' || NULL is NULL and GROUP_CONCAT
        // skips it.
        Assert.Equal("V1 2", Execute("SELECT GROUP_CONCAT(DISTINCT VACANCY_ID) || ' ' || COUNT(*) FROM CANDIDATE"));
        Assert.Equal("V1 2", Execute("SELECT GROUP_CONCAT(CODE_ID || ' ' || APPLICANTS) FROM VACANCY"));
    }

    [Fact]
    public async Task ApplicationsAreNotRequestedForABlankIdOrAClosedVacancy()
    {
        // No server is started, so both calls must return without making a request, which the
        // empty audit table confirms.
        string strClosedId = Guid.NewGuid().ToString();
        Execute("UPDATE VACANCY SET CLOSED = 1, GETGOT_VAC_ID = @p0 WHERE CODE_ID = 'V1'", strClosedId);

        GetGotApi api = new GetGotApi();
        await api.DownloadJobsCollegeDataAsync("V1", "");
        await api.DownloadJobsCollegeDataAsync("V1", strClosedId);

        Assert.Equal(0L, Execute("SELECT COUNT(*) FROM GETGOT_AUDIT"));
    }

    [Fact]
    public async Task AFailedJobsListLeavesTheFiguresAndAuditsTheFailure()
    {
        // Binding port 0 and then stopping the listener frees a port that nothing listens on, so
        // the jobs-list request fails to connect.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int intPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        SetParameter("GETGOT_ADD", "http://localhost:" + intPort);
        // The preset count of 3 must survive the failed call.
        Execute("UPDATE VACANCY SET GETGOT_VAC_ID = @p0, APPLICANTS = 3 WHERE CODE_ID = 'V1'", Guid.NewGuid().ToString());

        GetGotApi api = new GetGotApi();
        await api.DownloadJobsListAsync();

        Assert.Null(api.jobsList);
        Assert.Equal(3L, Execute("SELECT APPLICANTS FROM VACANCY WHERE CODE_ID = 'V1'"));
        Assert.Equal(1L, Execute("SELECT COUNT(*) FROM GETGOT_AUDIT"));
        Assert.Equal(0L, LastAudit("success"));
    }
}

using JSLibrary;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// Each test on a fresh SQLite file made from src/schema.sql, through GetGotApi as the back office
/// calls it. One class, so the tests run one at a time over the shared default connection.
/// </summary>
public class GetGotApiTests
{
    public GetGotApiTests()
    {
        HRDataFunctions.strConnectionString = "Data Source=" + Path.GetTempFileName();
        DataFunctions.Execute(File.ReadAllText("schema.sql"));
    }

    static void SetParameter(string strParmUID, string strValue)
    {
        DataFunctions.Execute("INSERT OR REPLACE INTO PARAMETER VALUES ('ADM', @p0, @p1)", strParmUID, strValue);
    }

    [Fact]
    public async Task ApplicationsAreNotRequestedForABlankIdOrAClosedVacancy()
    {
        string strClosedId = Guid.NewGuid().ToString();
        DataFunctions.Execute("INSERT INTO VACANCY (CODE_ID, CLOSED, GETGOT_VAC_ID) VALUES ('V1', 1, @p0)", strClosedId);

        GetGotApi api = new GetGotApi();
        await api.DownloadJobsCollegeDataAsync("V1", "");
        await api.DownloadJobsCollegeDataAsync("V1", strClosedId);

        Assert.Equal(0L, DataFunctions.Execute("SELECT COUNT(*) FROM GETGOT_AUDIT"));
    }

    [Fact]
    public async Task AFailedJobsListLeavesTheFiguresAndAuditsTheFailure()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int intPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        SetParameter("GETGOT_ADD", "http://localhost:" + intPort);
        string strJobId = Guid.NewGuid().ToString();
        DataFunctions.Execute("INSERT INTO VACANCY (CODE_ID, GETGOT_VAC_ID, APPLICANTS) VALUES ('V1', @p0, 3)", strJobId);

        GetGotApi api = new GetGotApi();
        await api.DownloadJobsListAsync();

        Assert.Null(api.jobsList);
        Assert.Equal(3L, DataFunctions.Execute("SELECT APPLICANTS FROM VACANCY"));
        Assert.Equal(1L, DataFunctions.Execute("SELECT COUNT(*) FROM GETGOT_AUDIT"));
        Assert.Equal(0L, DataFunctions.Execute("SELECT success FROM GETGOT_AUDIT"));
    }
}

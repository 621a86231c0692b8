/*
 * Reads and writes the back office's SQLite tables for the GetGot calls. Execute runs one
 * parameterised statement on a new connection and returns the first column of the first row, and
 * every other method except GetVacancies goes through it. GetVacancies instead returns a Recordset
 * over VACANCY for the caller to walk. The other methods store upload results, candidates,
 * applicant counts and audit rows, matching vacancies by CODE_ID or by GETGOT_VAC_ID as text.
 */
using GetGot.Models;
using JSLibrary;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;

/// <summary>
/// The back office's side of the GetGot calls: its vacancies, candidates and audit, over the default
/// connection of HRDataFunctions. Guids are stored as Guid.ToString().
/// </summary>
public static class DataFunctions
{
    internal static object Execute(string strSql, params object[] values)
    {
        using (SqliteConnection connection = new SqliteConnection(HRDataFunctions.strConnectionString))
        {
            connection.Open();

            SqliteCommand cmd = connection.CreateCommand();
            cmd.CommandText = strSql;

            for (int i = 0; i < values.Length; i++)
            {
                // A null value is bound as DBNull.Value, which stores SQL NULL. For example,
                // SetLocalGetGotJobId passes a null id so that COALESCE keeps the stored one.
                cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }

            return cmd.ExecuteScalar();
        }
    }

    /// <summary>
    /// Every vacancy is returned, closed ones included; one with no GetGot id has DBNull in
    /// GETGOT_VAC_ID.
    /// </summary>
    public static ADODB.Recordset GetVacancies()
    {
        ADODB.Recordset rsVacancies = new ADODB.Recordset();

        rsVacancies.Open("SELECT CODE_ID, GETGOT_VAC_ID FROM VACANCY", HRDataFunctions.strConnectionString);

        return rsVacancies;
    }

    public static bool VacancyClosed(string strGuid)
    {
        // SQLite returns COUNT(*) as a long. An unknown or null id matches no row, so the result
        // is false.
        return Convert.ToInt64(Execute("SELECT COUNT(*) FROM VACANCY WHERE GETGOT_VAC_ID = @p0 AND CLOSED = 1", strGuid)) > 0;
    }

    /// <summary>
    /// Keeps the old GETGOT_VAC_ID when the upload gave no id; the errors are always replaced.
    /// </summary>
    public static void SetLocalGetGotJobId(string paramVacancyId, JobPostResult paramGetgot)
    {
        // A failed upload that returns Guid.Empty binds @p1 as NULL, and COALESCE(NULL, old)
        // leaves the old id in place.
        string strJobId = paramGetgot.JobId == Guid.Empty ? null : paramGetgot.JobId.ToString();

        Execute("UPDATE VACANCY SET GETGOT_VAC_ID = COALESCE(@p1, GETGOT_VAC_ID), GETGOT_ERRORS = @p2 WHERE CODE_ID = @p0",
            paramVacancyId, strJobId, paramGetgot.Errors);
    }

    /// <summary>
    /// Inserts or updates one CANDIDATE per application, keyed by its GetGot id.
    /// </summary>
    public static void SetLocalCandidate(string paramVacancyId, string paramGetGotJobid, CollegeJson paramCandidate)
    {
        // The loop throws if Applications is null. INSERT OR REPLACE replaces a row only when it
        // conflicts with a unique key of CANDIDATE; the test that downloads twice expects two
        // rows, not four.
        foreach (CollegeApplication app in paramCandidate.Applications)
        {
            Execute("INSERT OR REPLACE INTO CANDIDATE (GETGOT_APP_ID, VACANCY_ID, GETGOT_VAC_ID, FORENAME, SURNAME, EMAIL) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                app.ApplicationID.ToString(), paramVacancyId, paramGetGotJobid, app.FirstName, app.LastName, app.Email);
        }
    }

    public static void SetLocalApplicantFigures(List<JobProxyList> paramJobList)
    {
        // A null list, as after a failed jobs-list call in the tests, leaves every count as it
        // was.
        if (paramJobList == null)
        {
            return;
        }

        foreach (JobProxyList job in paramJobList)
        {
            // A job with no matching vacancy updates nothing. Vacancies missing from the list keep
            // their old count.
            Execute("UPDATE VACANCY SET APPLICANTS = @p1 WHERE GETGOT_VAC_ID = @p0", job.JobID.ToString(), job.Applicants);
        }
    }

    public static void AuditLog(GetGotAudit log, string errors = null)
    {
        // A non-null errors argument overrides log.errors. The bool success is bound as the
        // integer 0 or 1, which is why the tests read it back as a long.
        Execute("INSERT INTO GETGOT_AUDIT (started_on, process, getgot_uri, request, response, status_code, success, finished_on, duration, errors) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
            log.started_on, log.process, log.getgot_uri, log.request, log.response, log.status_code, log.success, log.finished_on, log.duration, errors ?? log.errors);
    }
}

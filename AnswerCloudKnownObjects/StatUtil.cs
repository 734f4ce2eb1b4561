using System;
using System.Data;

namespace AnswerCloudKnownObjects
{
    /// <summary>
    /// The status datasets that the server returns in place of a result: one table, Status, with a row
    /// holding "OK" or "Error" and a message.
    /// </summary>
    public static class StatUtil
    {
        public static DataSet OKDataset()
        {
            return StatusDataset("OK", "");
        }

        public static DataSet ErrorDataset(Exception ex)
        {
            // A failure inside the dynamic logic arrives wrapped in TargetInvocationException,
            // so the message of the exception that caused it is the one reported.
            return StatusDataset("Error", ex.GetBaseException().Message);
        }

        private static DataSet StatusDataset(string status, string message)
        {
            var table = new DataTable("Status");
            table.Columns.Add("Status");
            table.Columns.Add("Message");
            table.Rows.Add(status, message);
            return ToDataSet(table);
        }

        public static DataSet ToDataSet(DataTable table)
        {
            var data = new DataSet();
            data.Tables.Add(table);
            return data;
        }
    }
}

using System;
using System.Data;
using System.Linq;

namespace AnswerCloudKnownObjects.SearchIndex
{
    /// <summary>
    /// The map of index blades to categories, read from IndexBladeCatogoryMap.xml in the base folder
    /// on first use, and afresh by Reload().
    /// </summary>
    public static class Indexes
    {
        private static DataTable BladeCatogoryMap;

        public static void Reload()
        {
            var map = new DataSet();
            map.ReadXml(AppDomain.CurrentDomain.BaseDirectory + "\\IndexBladeCatogoryMap.xml");
            BladeCatogoryMap = map.Tables["Blade"];
        }

        public static string[] BladesOfCategory(string category)
        {
            if (BladeCatogoryMap == null)
                Reload();
            return BladeCatogoryMap.Rows.Cast<DataRow>()
                .Where(r => r["Category"].ToString() == category)
                .Select(r => r["Name"].ToString()).ToArray();
        }
    }
}

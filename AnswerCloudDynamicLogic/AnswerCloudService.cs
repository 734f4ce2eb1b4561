using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using AnswerCloudKnownObjects;
using AnswerCloudKnownObjects.enums;
using AnswerCloudKnownObjects.SearchIndex;

namespace AnswerCloudDynamicLogic
{
    /// <summary>
    /// The logic that AnswerCloudServer forwards to: it trains the question classifier and stops it.
    /// The classifier is static so that it outlives a request; a newly loaded copy of this library
    /// starts with a fresh one.
    /// </summary>
    public class AnswerCloudService
    {
        private static Dictionary<string, HashSet<string>> WordsOfCategory = new Dictionary<string, HashSet<string>>();
        private static Dictionary<string, int> ExamplesOfCategory = new Dictionary<string, int>();
        private static volatile bool StopRequested;

        public DataSet GetServiceData(RequestType RequestType, object[] parms)
        {
            switch (RequestType)
            {
                case RequestType.TrainClassifier:
                    return TrainClassifier(parms);
                case RequestType.classifier_httpsetup:
                    if ("classifier_hotupdate_stop".Equals(parms[0]))
                    {
                        StopRequested = true;
                        var table = new DataTable("Classifier");
                        table.Columns.Add("Status");
                        table.Columns.Add("Examples", typeof(int));
                        table.Rows.Add("stopped", ExamplesOfCategory.Values.Sum());
                        return StatUtil.ToDataSet(table);
                    }
                    throw new ArgumentException("Unknown classifier_httpsetup command: " + parms[0]);
                default:
                    throw new NotSupportedException("AnswerCloudService does not handle " + RequestType);
            }
        }

        /// <summary>
        /// parms holds pairs of strings, a category and then a question. Each training starts afresh
        /// and stops early when a stop is asked for while it runs.
        /// </summary>
        private DataSet TrainClassifier(object[] parms)
        {
            if (parms.Length % 2 != 0)
                throw new ArgumentException("Category " + parms[parms.Length - 1] + " has no question");
            StopRequested = false;
            WordsOfCategory = new Dictionary<string, HashSet<string>>();
            ExamplesOfCategory = new Dictionary<string, int>();
            for (int i = 0; i < parms.Length && !StopRequested; i += 2)
            {
                string category = parms[i].ToString();
                if (!WordsOfCategory.ContainsKey(category))
                {
                    WordsOfCategory[category] = new HashSet<string>();
                    ExamplesOfCategory[category] = 0;
                }
                WordsOfCategory[category].UnionWith(Regex.Split(parms[i + 1].ToString().ToLower(), @"\W+").Where(w => w != ""));
                ExamplesOfCategory[category]++;
            }

            var table = new DataTable("Categories");
            table.Columns.Add("Category");
            table.Columns.Add("Examples", typeof(int));
            table.Columns.Add("Words", typeof(int));
            table.Columns.Add("Blades");
            foreach (string category in WordsOfCategory.Keys)
                table.Rows.Add(category, ExamplesOfCategory[category], WordsOfCategory[category].Count, string.Join(",", Indexes.BladesOfCategory(category)));
            return StatUtil.ToDataSet(table);
        }
    }
}

/*
 * Drives the server in process and, once, over WCF through the stub host, reading each answer as a
 * dataset whose first table is either the logic's result or a Status row. The tests lean on static
 * state that outlives each call: the classifier's categories, the blade map held by Indexes and
 * the loaded logic. Tests that change the map file or the SearchEngins folder restore them in
 * finally blocks so later tests see the original files.
 */
using System;
using System.Data;
using System.IO;
using System.ServiceModel;
using AnswerCloudKnownObjects.enums;
using AnswerCloudKnownObjects.Interfaces;
using AnswerCloudKnownObjects.SearchIndex;
using AnswerCloudServer.DynamicUpdate;
using Xunit;

// The tests share the service's static state and its base folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AnswerCloudTests
{
    public class AnswerCloudServerTests
    {
        private static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string MapFile = Path.Combine(BaseDirectory, "IndexBladeCatogoryMap.xml");

        /// <summary>
        /// A fresh server object per request; the training lives in static fields, so it carries
        /// from one Send to the next, as the stop test relies on.
        /// </summary>
        private static DataSet Send(RequestType requestType, params object[] parms)
        {
            return new AnswerCloudServer.AnswerCloudServer().GetServiceData(requestType, parms);
        }

        private static object[] FirstRow(DataSet data)
        {
            return data.Tables[0].Rows[0].ItemArray;
        }

        [Fact]
        public void TrainClassifierLearnsTheLowerCasedWordsOfEachCategory()
        {
            // Worked count: billing's questions lower-case and split on non-word runs into how,
            // do, i, pay and how, to, pay, a union of five words from two examples; shipping gives
            // where, is, it.
            var rows = Send(RequestType.TrainClassifier, "billing", "How do I pay?", "billing", "HOW to pay", "shipping", "Where is it").Tables[0].Rows;

            Assert.Equal(2, rows.Count);
            // The blade lists come from the map file in the base folder, joined with commas.
            Assert.Equal(new object[] { "billing", 2, 5, "billing-faq,invoices" }, rows[0].ItemArray);
            Assert.Equal(new object[] { "shipping", 1, 3, "shipping-faq" }, rows[1].ItemArray);
        }

        [Fact]
        public void StopSaysTheClassifierIsStoppedAndHowManyExamplesItHolds()
        {
            Send(RequestType.TrainClassifier, "billing", "How do I pay?", "shipping", "Where is it");

            // The example count sums the training just before over its categories, 1 + 1.
            Assert.Equal(new object[] { "stopped", 2 }, FirstRow(Send(RequestType.classifier_httpsetup, "classifier_hotupdate_stop")));
        }

        [Fact]
        public void UpdateClassifierTrainsTheNewestLogicDllWhichAnswersAfterwards()
        {
            string searchEngins = Path.Combine(BaseDirectory, "SearchEngins");
            Directory.CreateDirectory(searchEngins);
            // A dated number: joined with the base folder's digits (net48) it would overflow an int.
            File.Copy(Path.Combine(BaseDirectory, "AnswerClowdDynamicLogic.dll"), Path.Combine(searchEngins, "AnswerClowdDynamicLogic20261214.dll"), true);
            try
            {
                Assert.Equal("OK", FirstRow(Send(RequestType.UpdateClassifier, "billing", "How do I pay?"))[0]);
                // The entry for the assembly loaded last must come from the copy placed in
                // SearchEngins.
                var trained = (DynamicInvoke.DynaClassInfo)DynamicInvoke.ClassReferences[DynamicInvoke.LastLoadedAssemblyName];
                Assert.EndsWith("AnswerClowdDynamicLogic20261214.dll", trained.type.Assembly.Location);

                // One example, the single pair UpdateClassifier trained, so the stop reached the
                // same loaded copy.
                Assert.Equal(new object[] { "stopped", 1 }, FirstRow(Send(RequestType.classifier_httpsetup, "classifier_hotupdate_stop")));
                // The same object shows the stop request loaded nothing new.
                Assert.Same(trained, DynamicInvoke.ClassReferences[DynamicInvoke.LastLoadedAssemblyName]);
            }
            finally
            {
                // Removing the folder keeps the extra DLL out of later tests.
                Directory.Delete(searchEngins, true);
            }
        }

        [Fact]
        public void FailuresInsideTheLogicComeBackAsErrorDatasetsNamingTheCause()
        {
            // Three parameters leave shipping without a question; the exception's message comes
            // back as an Error row instead of a thrown fault.
            Assert.Equal(new object[] { "Error", "Category shipping has no question" },
                FirstRow(Send(RequestType.TrainClassifier, "billing", "How do I pay?", "shipping")));
            Assert.Equal(new object[] { "Error", "Unknown classifier_httpsetup command: restart" },
                FirstRow(Send(RequestType.classifier_httpsetup, "restart")));
        }

        [Fact]
        public void ReloadIndexBladeCatogoryMapShowsTheChangedMapInTheNextTraining()
        {
            string map = File.ReadAllText(MapFile);
            try
            {
                // Renaming the shipping blade in the file changes nothing until the reload request
                // reads it again.
                File.WriteAllText(MapFile, map.Replace("shipping-faq", "parcels"));

                Assert.Equal("OK", FirstRow(Send(RequestType.ReloadIndexBladeCatogoryMap))[0]);
                Assert.Equal("parcels", FirstRow(Send(RequestType.TrainClassifier, "shipping", "Where is it"))[3]);
            }
            finally
            {
                File.WriteAllText(MapFile, map);
                // Restoring the file alone would leave the renamed map in the static table, so it
                // is read again.
                Indexes.Reload();
            }
        }

        [Fact]
        public void ReloadWithoutTheMapFileIsAnError()
        {
            File.Move(MapFile, MapFile + ".away");
            try
            {
                var status = FirstRow(Send(RequestType.ReloadIndexBladeCatogoryMap));

                Assert.Equal("Error", status[0]);
                // ReadXml throws before the table is replaced, so the map loaded earlier stays in
                // use.
                Assert.Contains("IndexBladeCatogoryMap.xml", (string)status[1]);
            }
            finally
            {
                File.Move(MapFile + ".away", MapFile);
            }
        }

        [Fact]
        public void TheHostServesGetServiceDataAndDoNothingOverWcf()
        {
            // A port other than Program.Address's 8733, so the test does not contend with a host
            // started from Main.
            const string address = "http://localhost:8734/AnswerCloudServer";
            var host = IisHost.Program.Open(address);
            try
            {
                var channel = new ChannelFactory<IAnswerCloudServer>(new BasicHttpBinding(), address).CreateChannel();

                Assert.Equal("billing", FirstRow(channel.GetServiceData(RequestType.TrainClassifier, "billing", "How do I pay?"))[0]);
                // DoNothing returns nothing; completing without a fault is the check.
                channel.DoNothing();
            }
            finally
            {
                host.Close();
            }
        }
    }
}

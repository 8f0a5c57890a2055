/*
 * Builds the FAQ menu section from a JSON list of question and answer pairs. PrepareFAQ starts a
 * download of the JSON into a FAQ folder under the temporary cache and only logs the result, so
 * nothing waits for it. CreateFAQ later calls LoadFAQ, which uses that cached copy when it parses
 * into a JSON object and otherwise falls back to the copy under streaming assets. CreateFAQ then
 * makes one question item and one answer item per entry and returns them together as a single
 * unnamed section.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using Evrerel.Network;
using Evrerel.Interface;
using Evrerel.Interface.Menu;

namespace Evrerel
{
    public class FAQProvider
    {
        private static string _faqDir;
        public static List<AppItem> apps = new List<AppItem>();
        public static bool constructed = false;
        /// <summary>
        /// Holds 8 until CreateFAQ runs. After that it equals the number of entries read, or 0 when
        /// the JSON has no FAQ list.
        /// </summary>
        private static int _faqItems = 8;

        public static int FAQItemsCount { get { return _faqItems; } }
        /// <summary>
        /// Resolved once and then cached. The folder is created on first access, so the download
        /// and the reads have a place to go.
        /// </summary>
        private static string FAQDir
        {
            get
            {
                if (_faqDir == null)
                {
                    _faqDir = Path.Combine(Application.temporaryCachePath, "FAQ");
                    if (!Directory.Exists(_faqDir))
                        Directory.CreateDirectory(_faqDir);
                }

                return _faqDir;
            }
        }

        public static void PrepareFAQ(string url)
        {
            string baseUrl = "http://content.example/FAQ/";
            var res = baseUrl + url;
            var localPath = Path.Combine(FAQDir, "faq.json");

            DownloadFile.LoadWithDate(new Uri(res), localPath, delegate (DownloadFile.DownloadStatus status)
                {
                    Debug.Log("FAQ JSON downloaded with status " + status);
                }, false
            );
        }

        private static Dictionary<string, object> LoadFAQ()
        {
            var localPath = Path.Combine(FAQDir, "faq.json");

            // A missing or empty cached file, or text that does not deserialize to a JSON object,
            // drops through to the bundled copy below.
            string jsonText = Utils.LoadTextFromStreamingAssets(localPath);
            Dictionary<string, object> record = null;

            if (!string.IsNullOrEmpty(jsonText))
            {
                record = Json.Deserialize(jsonText) as Dictionary<string, object>;
                if (record != null)
                    return record;
            }

            jsonText = Utils.LoadTextFromStreamingAssets(Path.Combine(Path.Combine(Application.streamingAssetsPath, "FAQ"), "faq.json"));
            record = Json.Deserialize(jsonText) as Dictionary<string, object>;

            return record;
        }

        public static List<SectionDescription> CreateFAQ(IMenuController controller, IMenuBuilder builder, Transform parent)
        {
            List<string> headers = new List<string>();
            List<string> content = new List<string>();
            List<SectionDescription> listSections = new List<SectionDescription>();
            var record = LoadFAQ();

            var items = new List<IMenuItem>();

            // The section holds the items list by reference, so the items added below, after
            // construction, end up in it.
            SectionDescription section = new SectionDescription(string.Empty, items);


            // When neither location gives a JSON object, the result is an empty list with no
            // section at all.
            if (record == null)
                return listSections;

            // Expects a top-level FAQ array whose elements are objects with question and answer
            // keys. A missing or non-string value becomes null rather than failing.
            var listFAQ = record.GetOrElse("FAQ", null) as List<object>;

            if (listFAQ != null)
                foreach (IDictionary element in listFAQ)
                {
                    string question = element["question"] as string;
                    string answer = element["answer"] as string;

                    headers.Add(question);
                    content.Add(answer);
                }
            _faqItems = headers.Count;
            // All questions are added first, then the answers in the same order, so three entries
            // give q1, q2, q3, a1, a2, a3. Each question passes i plus the count as its last
            // argument (3, 4, 5 here), while every answer passes 0.
            for (int i = 0; i != FAQItemsCount; i++)
            {
                var itemQ = new FAQItem("q" + (i + 1), headers[i], string.Empty, i + FAQItemsCount);
                itemQ.Init(controller, builder, parent);
                items.Add(itemQ);
            }

            for (int i = 0; i != FAQItemsCount; i++)
            {
                var itemA = new FAQItem("a" + (i + 1), headers[i], content[i], 0);
                itemA.Init(controller, builder, parent);
                items.Add(itemA);
            }

            listSections.Add(section);

            return listSections;
        }
    }
}

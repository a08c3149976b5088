/*
 * Keeps a local XML cache of crash reports in reports.xml under the settings base path.
 * GetReportFile loads that file if it exists, or else builds a fresh document whose "items" root
 * records the creation time in ticks and the OS version with its bitness. ReportCrash appends one
 * "crash" element to the root and writes the document back through SaveReportFile, which trims the
 * root's children first. Save loads or creates the document and writes it out unchanged, so the
 * first call creates an empty cache. DeleteReportFile removes the file.
 */
using System;
using System.Xml.Linq;
using System.Linq;

namespace DF
{
    public abstract class CustomerSupport
    {
        private static XDocument GetReportFile()
        {
            string reportsFile = Trigno.WSSettingsManager.GetSettingsBasePath() + "reports.xml";
            XDocument doc = null;

            if (System.IO.File.Exists(reportsFile))
                doc = System.Xml.Linq.XDocument.Load(reportsFile);
            else
            {
                doc = new System.Xml.Linq.XDocument(
                      new System.Xml.Linq.XDeclaration("1.0", "utf-8", "yes"),
                      new System.Xml.Linq.XComment("Evrelix Customer Experience Improvement Program Cache"),
                      new System.Xml.Linq.XElement("items",
                          new System.Xml.Linq.XAttribute("created", DateTime.Now.Ticks),
                                                     new System.Xml.Linq.XAttribute("operatingsystem", Environment.OSVersion.VersionString + (Utilities.Utilities.Is64Bit () ? " 64 bit" : " 32 bit"))
                          )
                     );
            }

            return doc;
        }

        public static void Save()
        {
            SaveReportFile(GetReportFile());
        }

        private static void SaveReportFile(XDocument doc)
        {
            // Each pass removes the first child of the first "items" element. New crashes are
            // appended at the end, so this drops the oldest ones first: with 502 children, two
            // passes leave 500.
            while (doc.Root.Elements().Count() > 500)
                doc.Descendants("items").First().Descendants().First().Remove();

            string reportsFile = Trigno.WSSettingsManager.GetSettingsBasePath() + "reports.xml";
            doc.Save(reportsFile);
        }

        public static void DeleteReportFile()
        {
            string reportsFile = Trigno.WSSettingsManager.GetSettingsBasePath() + "reports.xml";

            if (System.IO.File.Exists(reportsFile))
                System.IO.File.Delete(reportsFile);
        }

        public static void ReportCrash(string details)
        {
            // Nothing is recorded unless settings are loaded and usage collection is switched on.
            if (Trigno.WSSettingsManager.Get() == null || !Trigno.WSSettingsManager.Get().DoUsageCollection)
                return;

            // Every exception from loading, building or saving is discarded, so ReportCrash never
            // throws to its caller.
            try
            {
                XDocument doc = GetReportFile();

                doc.Root.Add(new XElement("crash",
                    new XElement("product", Base.Sysout.MF.Text),
                    new XElement("date", DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString()),
                    new XElement("devices", String.Join(",", DFController.Get().DFHardwareInputBlock.SubsystemList)),
                    new XElement("details", details)
                    ));

                SaveReportFile(doc);
            }
            catch
            {
            }
        }
    } // class
} // ns

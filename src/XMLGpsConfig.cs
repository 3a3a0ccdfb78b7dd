using System;
using System.Collections.Generic;
using System.Xml;

namespace GlgpsRunDll
{
    /// <summary>
    /// One job of the GPS config, named by its id attribute.
    /// </summary>
    public class Job
    {
        public string jobId;
    }

    /// <summary>
    /// Reads the driver's glgps config file: a root glgps element in the namespace
    /// http://www.glpals.com/ holding job elements, each with an id.
    /// </summary>
    public class XMLGpsConfig
    {
        public List<Job> ListJobs = new List<Job>();

        /// <summary>
        /// Returns false, with ListJobs left empty, when the file is missing or is not well-formed XML.
        /// </summary>
        public bool ReadConfigFile(string path)
        {
            XmlDocument doc = new XmlDocument();

            try
            {
                doc.Load(path);
            }
            catch (Exception)
            {
                return false;
            }

            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("gl", "http://www.glpals.com/");

            foreach (XmlElement job in doc.SelectNodes("/gl:glgps/gl:job", ns))
            {
                ListJobs.Add(new Job { jobId = job.GetAttribute("id") });
            }

            return true;
        }
    }
}

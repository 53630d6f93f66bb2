/*
 * Maps an addin manifest XML document onto objects: a root Addin element with name, version and
 * supportpipe attributes, plus lists of applications and event subscriptions.
 * LoadFromAddinManifest reads the file and has CertificateValidator check the raw text. Only then
 * does it parse the text through Serialization and XmlStringSerializer, and ToXml writes the
 * manifest back through the same serializer. Each application states whether it runs as system or
 * user, and IsElevated is derived from that.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Evritra.Voice.Common;

namespace Evritra.Voice.Utilities.Addin
{
    [XmlRoot("Addin")]
    public class AddinManifest
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("version")]
        public string Version { get; set; }

        [XmlAttribute("supportpipe")]
        public string SupportPipe { get; set; }

        [XmlArray("Applications")]
        [XmlArrayItem("ApplicationInfo")]
        public ApplicationInfo[] Applications { get; set; }

        [XmlArray("EventSubscriptions")]
        [XmlArrayItem("EventSubscription")]
        public EventSubscription[] EventSubscriptions { get; set; }

        public static AddinManifest FromXml(string payload)
        {
            return Serialization<AddinManifest>.FromXml(payload);
        }

        public string ToXml()
        {
            return XmlStringSerializer.Serialize(this);
        }

        /// <summary>
        /// Returns null, with a log entry, when the file is missing, when its text fails the trust
        /// check, or when reading or parsing throws, so a caller gets a manifest only after all
        /// three steps succeed.
        /// </summary>
        public static AddinManifest LoadFromAddinManifest(string addinManifestPath)
        {
            try
            {
                if (!File.Exists(addinManifestPath))
                {
                    Logger.Instance.Info(nameof(AddinManifest), nameof(LoadFromAddinManifest),
                        $"No addinManifest for load");
                    return null;
                }

                var fileString = File.ReadAllText(addinManifestPath);
                // The check runs on the unparsed file text, so nothing is deserialized from a
                // document that fails it.
                if (!CertificateValidator.Instance.IsXmlStringTrusted(fileString))
                {
                    Logger.Instance.Info(nameof(AddinManifest), nameof(LoadFromAddinManifest),
                        $"AddinManifest.xml not trusted.");
                    return null;
                }

                return FromXml(fileString);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(nameof(AddinManifest), nameof(LoadFromAddinManifest),
                    $"Unable to load addinManifest for Addin '{addinManifestPath}', {e.Message}");
            }
            return null;
        }
    }

    public class ApplicationInfo
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("runas")]
        public RunAs RunAs { get; set; }

        /// <summary>
        /// Recomputed from RunAs on each read and kept out of the XML. It is false for runas="user"
        /// and true for runas="system". It is also true when the attribute is absent, because RunAs
        /// then keeps its default value, System, which is the first member.
        /// </summary>
        [XmlIgnore]
        public bool IsElevated
        {
            get => RunAs == RunAs.System;
        }
    }

    public enum RunAs
    {
        [XmlEnum("system")]
        System,
        [XmlEnum("user")]
        User
    }

    public class EventSubscription
    {
        [XmlAttribute("key")]
        public string Key { get; set; }
    }
}

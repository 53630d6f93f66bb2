/*
 * Round-trips a small Serialization-derived type through JSON, indented JSON and XML. It also pins
 * the output format of XmlStringSerializer and the JSON names of AddinCommandLineData.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Xunit;

namespace Evritra.Voice.Utilities.Addin.Tests
{
    public class SerializationTests
    {
        public class Sample : Serialization<Sample>
        {
            public string Name { get; set; }
            public List<int> Numbers { get; set; }
        }

        /// <summary>
        /// The name holds characters that must be escaped in XML, and the list checks that
        /// collections survive the round trip.
        /// </summary>
        private static readonly Sample Value = new Sample { Name = "a<b & c", Numbers = new List<int> { 1, 2 } };

        [Fact]
        public void DerivedClass_RoundTripsThroughJsonAndXml()
        {
            foreach (var copy in new[]
            {
                Sample.FromJson(Value.ToJson()),
                Sample.FromJson(Value.ToIntentedJson()),
                Sample.FromXml(Value.ToXml())
            })
            {
                Assert.Equal(Value.Name, copy.Name);
                Assert.Equal(Value.Numbers, copy.Numbers);
            }
            // Indented output spans several lines.
            Assert.Contains("\n", Value.ToIntentedJson());
        }

        [Fact]
        public void XmlStringSerializer_WritesUtf8WithoutNamespacesAndIgnoresDtd()
        {
            var xml = XmlStringSerializer.Serialize(Value);

            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", xml);
            Assert.DoesNotContain("xmlns", xml);
            // A DOCTYPE with an internal subset is inserted; deserializing must still succeed and
            // give the same name.
            var withDtd = xml.Replace("<Sample>", "<!DOCTYPE Sample [<!ELEMENT Sample ANY>]><Sample>");
            Assert.Equal(Value.Name, XmlStringSerializer.Deserialize<Sample>(withDtd).Name);
        }

        [Fact]
        public void AddinCommandLineData_UsesLowercaseJsonNames()
        {
            var json = JsonConvert.SerializeObject(new AddinCommandLineData { Key = "k", Value = "v" });

            // The exact output, with lower-case names, key before value.
            Assert.Equal("{\"key\":\"k\",\"value\":\"v\"}", json);
            Assert.Equal("v", JsonConvert.DeserializeObject<AddinCommandLineData>(json).Value);
        }
    }
}

/*
 * Runs the add-in package path end to end with real signatures. Manifests signed by the shared
 * fixture are loaded through AddinManifest.LoadFromAddinManifest, and cabs packed and signed by
 * the fixture are unpacked through UnZipHelper.ExtractCabPackage. Rejections are tested by editing
 * signed output, signing with the untrusted certificate or covering only part of a document. Each
 * rejected input must give null or false and leave an existing destination in place.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Evritra.Voice.Utilities.Addin.Tests
{
    public class AddinPackageTests : IClassFixture<SigningFixture>
    {
        /// <summary>
        /// Two applications, one run as system and one as user, and one event subscription.
        /// Unsigned as written, so it is also the first case expected to be refused.
        /// </summary>
        private const string Manifest =
            "<Addin name=\"Recorder\" version=\"1.2\" supportpipe=\"true\">" +
            "<Applications><ApplicationInfo name=\"svc.exe\" runas=\"system\" /><ApplicationInfo name=\"ui.exe\" runas=\"user\" /></Applications>" +
            "<EventSubscriptions><EventSubscription key=\"call.started\" /></EventSubscriptions></Addin>";

        private readonly SigningFixture signing;

        /// <summary>
        /// xUnit builds one SigningFixture for the whole class and passes it to every test, so all
        /// tests share its certificates and temporary folder.
        /// </summary>
        public AddinPackageTests(SigningFixture signing)
        {
            this.signing = signing;
        }

        [Fact]
        public void LoadFromAddinManifest_ReadsTrustedSignedManifest()
        {
            var manifest = AddinManifest.LoadFromAddinManifest(WriteManifest(SigningFixture.SignXml(Manifest, signing.Trusted)));

            Assert.Equal("Recorder", manifest.Name);
            Assert.Equal("call.started", manifest.EventSubscriptions[0].Key);
        }

        [Fact]
        public void LoadFromAddinManifest_ReturnsNullWhenMissingOrNotTrusted()
        {
            var signed = SigningFixture.SignXml(Manifest, signing.Trusted);
            // Its single reference "#p" covers only the Part element, while the validator accepts
            // only a reference to the whole document.
            var partlySigned = SigningFixture.SignXml("<Addin name=\"x\"><Part Id=\"p\" /></Addin>", signing.Trusted, "#p");
            // Cases in order: unsigned; edited after signing; signed by an untrusted self-signed
            // certificate; partly signed; and a trusted signature on a document whose root is not
            // Addin.
            foreach (var text in new[]
            {
                Manifest,
                signed.Replace("version=\"1.2\"", "version=\"9.9\""),
                SigningFixture.SignXml(Manifest, signing.Untrusted),
                partlySigned,
                SigningFixture.SignXml("<Other />", signing.Trusted)
            })
            {
                Assert.Null(AddinManifest.LoadFromAddinManifest(WriteManifest(text)));
            }
            Assert.Null(AddinManifest.LoadFromAddinManifest(Path.Combine(signing.NewFolder(), "AddinManifest.xml")));
        }

        [Fact]
        public void FromXml_ReadsApplicationsAndRoundTripsThroughToXml()
        {
            var manifest = AddinManifest.FromXml(AddinManifest.FromXml(Manifest).ToXml());

            Assert.Equal(new[] { "Recorder", "1.2", "true" }, new[] { manifest.Name, manifest.Version, manifest.SupportPipe });
            Assert.Equal(RunAs.System, manifest.Applications[0].RunAs);
            Assert.True(manifest.Applications[0].IsElevated);
            Assert.Equal(RunAs.User, manifest.Applications[1].RunAs);
            Assert.False(manifest.Applications[1].IsElevated);
            Assert.Equal("call.started", manifest.EventSubscriptions[0].Key);
        }

        [Fact]
        public void ExtractCabPackage_ReplacesDestinationWithSignedCabContent()
        {
            // The upper-case .CAB extension is accepted.
            var cab = signing.MakeCab("addin.CAB", Files(), signing.Trusted);
            var destination = signing.NewFolder();
            File.WriteAllText(Path.Combine(destination, "old.txt"), "old");

            Assert.True(UnZipHelper.ExtractCabPackage(cab, destination));

            // Unpacking replaces the destination, so a file placed there beforehand is gone.
            Assert.False(File.Exists(Path.Combine(destination, "old.txt")));
            Assert.Equal("app", File.ReadAllText(Path.Combine(destination, "bin", "app.txt")));
            Assert.NotNull(AddinManifest.LoadFromAddinManifest(Path.Combine(destination, "AddinManifest.xml")));
        }

        [Fact]
        public void ExtractCabPackage_RejectsBadPackagesAndLeavesDestination()
        {
            var signed = signing.MakeCab("addin.cab", Files(), signing.Trusted);
            var changed = Path.ChangeExtension(signed, ".changed.cab");
            var bytes = File.ReadAllBytes(signed);
            // The value at offset 44 is where the signature starts. Flipping the byte just before
            // it changes content that the signed digest covers, so only the digest comparison can
            // catch it.
            bytes[System.BitConverter.ToInt32(bytes, 44) - 1] ^= 1;
            File.WriteAllBytes(changed, bytes);
            // A byte-for-byte copy of the valid cab that differs only in its extension.
            var notCab = Path.ChangeExtension(signed, ".zip");
            File.Copy(signed, notCab);
            var destination = signing.NewFolder();
            File.WriteAllText(Path.Combine(destination, "old.txt"), "old");

            foreach (var cab in new[]
            {
                changed,
                notCab,
                "",
                signing.MakeCab("unsigned.cab", Files(), null),
                signing.MakeCab("untrusted.cab", Files(), signing.Untrusted)
            })
            {
                Assert.False(UnZipHelper.ExtractCabPackage(cab, destination));
                // A refused package must leave the destination untouched.
                Assert.True(File.Exists(Path.Combine(destination, "old.txt")));
            }
        }

        private Dictionary<string, string> Files()
        {
            return new Dictionary<string, string>
            {
                ["AddinManifest.xml"] = SigningFixture.SignXml(Manifest, signing.Trusted),
                ["bin/app.txt"] = "app"
            };
        }

        private string WriteManifest(string text)
        {
            var path = Path.Combine(signing.NewFolder(), "AddinManifest.xml");
            File.WriteAllText(path, text);
            return path;
        }
    }
}

/*
 * Unpacks the cab named by the first argument into the folder named by the second, then loads
 * AddinManifest.xml from that folder. It prints the manifest's name, version, applications and
 * event subscriptions. Either failure prints a message and exits with 1; success exits with 0.
 */
using System;
using System.IO;
using Evritra.Voice.Utilities.Addin;

// Unpacks a signed add-in package and prints its verified manifest:
// dotnet run --project examples/AddinPackageExample -- PACKAGE.cab DESTINATION
if (!UnZipHelper.ExtractCabPackage(args[0], args[1]))
{
    Console.WriteLine($"The package {args[0]} was not unpacked.");
    return 1;
}

var manifest = AddinManifest.LoadFromAddinManifest(Path.Combine(args[1], "AddinManifest.xml"));
if (manifest == null)
{
    Console.WriteLine("AddinManifest.xml is missing or not trusted.");
    return 1;
}

Console.WriteLine($"{manifest.Name} {manifest.Version}");
foreach (var application in manifest.Applications ?? Array.Empty<ApplicationInfo>())
{
    Console.WriteLine($"application {application.Name}: runas {application.RunAs}, elevated {application.IsElevated}");
}
foreach (var subscription in manifest.EventSubscriptions ?? Array.Empty<EventSubscription>())
{
    Console.WriteLine($"event subscription {subscription.Key}");
}
return 0;

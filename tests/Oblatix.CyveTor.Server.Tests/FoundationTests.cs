using System.Net;
using System.Text;
using System.Xml;
using System.Collections.Concurrent;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.WindowsServer.TelemetryChannel;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.CyveTor.Server.AppInsights;
using Oblatix.CyveTor.Server.Ui;

namespace Oblatix.CyveTor.Server.Tests;

public class FoundationTests
{
    [Fact]
    public async Task UnknownRouteIsNotFound()
    {
        using var factory = new ServerFactory();
        var response = await factory.CreateClient().GetAsync("/no-such-route");
        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }

    [Fact]
    public void DataProtectionKeyIsStoredEncryptedAndReadBackOnTheNextStart()
    {
        using var first = new ServerFactory();
        var keysDir = Path.Combine(first.DataDir, "DataProtectionKeys");
        var protectedText = first.Services.GetRequiredService<IDataProtectionProvider>().CreateProtector("test").Protect("secret");
        var keyFile = Assert.Single(Directory.GetFiles(keysDir, "*.xml"));
        // Loading the key file as plain XML must fail, which shows the key is stored encrypted.
        Assert.Throws<XmlException>(() => new XmlDocument().Load(keyFile));

        // The second server reuses the first one's folder without owning it, so only the first
        // deletes it; the using statements dispose the second one first.
        using var second = new ServerFactory(first.DataDir);
        Assert.Equal("secret", second.Services.GetRequiredService<IDataProtectionProvider>().CreateProtector("test").Unprotect(protectedText));
        Assert.DoesNotContain(second.Logs, a => a.Contains("Failed to read data protection key"));
        // The same single file must remain, so reading the key back on the next start makes no new
        // key.
        Assert.Equal(keyFile, Assert.Single(Directory.GetFiles(keysDir, "*.xml")));
    }

    [Fact]
    public void UndecryptableKeyFileIsRemovedAndLogged()
    {
        using var factory = new ServerFactory();
        // The broken file is written before Services starts the server, so it is there when the
        // key ring is first read.
        var keysDir = Directory.CreateDirectory(Path.Combine(factory.DataDir, "DataProtectionKeys")).FullName;
        var broken = Path.Combine(keysDir, "broken.xml");
        File.WriteAllText(broken, "<key>not encrypted</key>");

        factory.Services.GetRequiredService<IDataProtectionProvider>().CreateProtector("test").Protect("secret");

        Assert.False(File.Exists(broken));
        Assert.Contains(factory.Logs, a => a.Contains("Failed to read data protection key") && a.Contains(broken));
        // Only the key made by the Protect call is left once the broken file is gone.
        Assert.Single(Directory.GetFiles(keysDir, "*.xml"));
    }

    [Fact]
    public void SamplingIsConfiguredOnlyForAPercentageInRange()
    {
        using (var sampled = new ServerFactory(null, ("AppInsightsSamplingSettings:Percentage", "50"), ("AppInsightsSamplingSettings:ExcludedCategories:0", "Microsoft")))
        {
            var processors = sampled.Services.GetRequiredService<TelemetryConfiguration>().DefaultTelemetrySink.TelemetryProcessors.Select(a => a.GetType()).ToList();
            // The settings are logged as JSON, with the percentage written as a double (50.0).
            Assert.Contains(sampled.Logs, a => a.StartsWith("Sampling enabled: {") && a.Contains("\"Percentage\":50.0"));
            var exclusions = processors.IndexOf(typeof(ExtendedSamplingTelemetryProcessor));
            // The exclusion processor must be in the chain and ahead of the plain sampling
            // processor, so excluded items pass before any sampling applies.
            Assert.InRange(exclusions, 0, processors.IndexOf(typeof(SamplingTelemetryProcessor)) - 1);
        }

        // Every item of each excluded type passes; other types are still sampled.
        using (var excluded = new ServerFactory(null, ("AppInsightsSamplingSettings:Percentage", "25"),
            ("AppInsightsSamplingSettings:ExcludedTypes:0", "Event"), ("AppInsightsSamplingSettings:ExcludedTypes:1", "Dependency")))
        {
            var configuration = excluded.Services.GetRequiredService<TelemetryConfiguration>();
            var channel = new CountingChannel();
            // The channel is swapped so that whatever survives sampling is counted instead of
            // sent.
            configuration.DefaultTelemetrySink.TelemetryChannel = channel;
            var client = new TelemetryClient(configuration);
            for (var i = 0; i < 400; i++)
            {
                client.TrackEvent("e");
                client.TrackDependency("test", "d", "", DateTimeOffset.Now, TimeSpan.Zero, true);
                client.TrackTrace("t");
            }

            Assert.Equal((400, 400), (channel.Sent.Count(a => a is EventTelemetry { Name: "e" }), channel.Sent.Count(a => a is DependencyTelemetry { Name: "d" })));
            // At 25 percent about 100 of the 400 traces would pass; the range only asks that some,
            // but not all, of them are dropped.
            Assert.InRange(channel.Sent.Count(a => a is TraceTelemetry { Message: "t" }), 1, 399);
        }

        // An unset percentage and one above 100 both leave sampling off.
        foreach (var percentage in new string?[] { null, "150" })
        {
            using var unsampled = new ServerFactory(null, ("AppInsightsSamplingSettings:Percentage", percentage));
            var processors = unsampled.Services.GetRequiredService<TelemetryConfiguration>().DefaultTelemetrySink.TelemetryProcessors;
            Assert.DoesNotContain(processors, a => a is SamplingTelemetryProcessor or ExtendedSamplingTelemetryProcessor);
            Assert.DoesNotContain(unsampled.Logs, a => a.StartsWith("Sampling enabled"));
        }
    }

    [Fact]
    public async Task NdJsonStreamHasOneCompactObjectPerLine()
    {
        using var stream = new MemoryStream();
        await new[] { new { Name = "a", Count = 1 }, new { Name = "b", Count = 2 } }.ToAsyncEnumerable().WriteToNdJsonStreamAsync(stream);
        // Names are camel case, there is no whitespace, and every line ends with a newline, the
        // last one included.
        Assert.Equal("{\"name\":\"a\",\"count\":1}\n{\"name\":\"b\",\"count\":2}\n", Encoding.UTF8.GetString(stream.ToArray()));
    }

    // Keeps what reaches the end of the telemetry chain.
    private sealed class CountingChannel : ITelemetryChannel
    {
        public ConcurrentQueue<ITelemetry> Sent { get; } = new();
        public bool? DeveloperMode { get; set; }
        public string? EndpointAddress { get; set; }
        public void Send(ITelemetry item) => Sent.Enqueue(item);
        public void Flush() { }
        public void Dispose() { }
    }
}

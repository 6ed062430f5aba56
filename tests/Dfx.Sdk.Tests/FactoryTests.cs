/*
 * Checks what a Factory reports, which modes and properties it accepts, and how InitializeStudy
 * and CreateCollector work together. Failures from the native side surface as Exception with the
 * native message, and the object stays usable afterwards.
 */
using System;
using Xunit;

namespace Dfx.Sdk.Tests
{
    public class FactoryTests
    {
        [Fact]
        public void ReportsVersionSdkIdAndMode()
        {
            using var factory = new Factory();

            Assert.False(string.IsNullOrEmpty(About.Version));
            // The factory's Version is the same as the static About.Version.
            Assert.Equal(About.Version, factory.Version);
            Assert.False(string.IsNullOrEmpty(factory.SdkId));
            Assert.Equal("discrete", factory.Mode);
            Assert.Equal("", factory.LastErrorMessage);

            factory.Mode = "streaming";

            Assert.Equal("streaming", factory.Mode);
        }

        [Fact]
        public void RefusedModeThrowsAndKeepsTheReason()
        {
            using var factory = new Factory();

            // "burst" is refused with ArgumentOutOfRangeException, while the mode stays discrete
            // and LastErrorMessage names the bad value.
            Assert.Throws<ArgumentOutOfRangeException>(() => factory.Mode = "burst");

            Assert.Equal("discrete", factory.Mode);
            Assert.Contains("burst", factory.LastErrorMessage);
        }

        [Fact]
        public void KeepsValidPropertiesOnly()
        {
            using var factory = new Factory();
            // Any key from ValidProperties can be set; a key outside it throws.
            var key = factory.ValidProperties[0];

            factory.SetProperty(key, "3");
            Assert.Equal("3", factory.GetProperty(key));

            factory.RemoveProperty(key);
            // After removal, reading the key throws instead of returning empty.
            Assert.Throws<Exception>(() => factory.GetProperty(key));
            Assert.Throws<Exception>(() => factory.SetProperty("no_such_property", "1"));
        }

        [Fact]
        public void InitializedStudyGivesCollectorWithFactoryMode()
        {
            using var factory = new Factory();
            factory.Mode = "streaming";

            Assert.True(factory.InitializeStudy(new byte[] { 7 }));
            using var collector = factory.CreateCollector();

            // The collector takes the mode the factory had when it was created.
            Assert.Equal("streaming", collector.Mode);
        }

        [Fact]
        public void EmptyStudyIsRefusedAndCollectorWithoutStudyFails()
        {
            using var factory = new Factory();

            Assert.False(factory.InitializeStudy(new byte[0]));
            Assert.NotEqual("", factory.LastErrorMessage);

            // Without a study, CreateCollector still succeeds; the failure only shows on first
            // use, as Mode throws.
            using var collector = factory.CreateCollector();
            Assert.Throws<Exception>(() => collector.Mode);
        }

        [Fact]
        public void CreateCollectorIgnoresAnEarlierFactoryError()
        {
            using var factory = new Factory();
            factory.InitializeStudy(new byte[] { 7 });
            // A failed property read on the factory does not make the next CreateCollector fail.
            Assert.Throws<Exception>(() => factory.GetProperty("log_level"));

            using var collector = factory.CreateCollector();

            Assert.Equal("discrete", collector.Mode);
        }

        [Fact]
        public void NativeErrorCarriesItsMessageAndObjectsStayUsable()
        {
            using var collector = Given.Collector();

            var error = Assert.Throws<Exception>(() => collector.GetProperty("missing"));
            // The exception carries the native message word for word.
            Assert.Equal("Unknown key 'missing'.", error.Message);

            // Unlike the factory, the collector accepts any property key, so setting "missing"
            // then lets it be read.
            Assert.True(collector.SetProperty("missing", "found"));
            Assert.Equal("found", collector.GetProperty("missing"));
        }
    }
}

/*
 * xUnit tests for GenerationAdditionalParametersCollection. They check that values come back as
 * the type asked for, that a duplicate key is refused, and that a missing key throws. They also
 * check that the Properties setter changes only existing keys and that an XmlSerializer round trip
 * keeps both values and display names.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using OxmLibrary.CodeGeneration;
using Xunit;

namespace OxmLibrary.Tests
{
    public class AdditionalParametersTests
    {
        static GenerationAdditionalParametersCollection Sample()
        {
            var parameters = new GenerationAdditionalParametersCollection();
            parameters.Add("count", 5, "Count");
            parameters.Add("flag", true, "Flag");
            parameters.Add("ratio", 1.5, "Ratio");
            // An enum value, so Get<PropertiesMode> covers the enum case as well as the primitive
            // ones.
            parameters.Add("mode", PropertiesMode.Automatic, "Mode");
            // This Add overload takes a ready-made parameter holding text rather than a typed
            // value.
            parameters.Add(new GenerationAdditionalParameters("name", "orders", "Name"));
            return parameters;
        }

        static void AssertValues(GenerationAdditionalParametersCollection parameters)
        {
            Assert.Equal(5, parameters.Get<int>("count"));
            Assert.True(parameters.Get<bool>("flag"));
            Assert.Equal(1.5, parameters.Get<double>("ratio"));
            Assert.Equal(PropertiesMode.Automatic, parameters.Get<PropertiesMode>("mode"));
            Assert.Equal("orders", parameters.Get<string>("name"));
        }

        [Fact]
        public void ValuesComeBackAsTheAskedType()
        {
            var parameters = Sample();

            // A second Add with an existing key returns false, and AssertValues then confirms the
            // first value, 5, is kept.
            Assert.False(parameters.Add("count", 6, "Again"));
            AssertValues(parameters);
            Assert.Throws<KeyNotFoundException>(() => parameters.Get<int>("missing"));
        }

        [Fact]
        public void PropertiesSetterUpdatesOnlyKnownKeys()
        {
            var parameters = Sample();

            // The values are given as text. "count" is expected to be parsed to 7, while "unknown"
            // must not become a new key.
            parameters.Properties = new Dictionary<string, string> { { "count", "7" }, { "unknown", "1" } };

            Assert.Equal(7, parameters.Get<int>("count"));
            // The expected keys are in sorted order, not the order they were added (count, flag,
            // ratio, mode, name).
            Assert.Equal(new[] { "count", "flag", "mode", "name", "ratio" }, parameters.Properties.Keys);
        }

        [Fact]
        public void XmlRoundTripKeepsEveryParameter()
        {
            var serializer = new XmlSerializer(typeof(GenerationAdditionalParametersCollection));
            var text = new StringWriter();
            serializer.Serialize(text, Sample());

            var loaded = (GenerationAdditionalParametersCollection)serializer.Deserialize(new StringReader(text.ToString()));

            AssertValues(loaded);
            // Beyond the values, the display name must also survive serialization.
            Assert.Equal("Ratio", loaded.Parameters["ratio"].DisplayName);
        }
    }
}

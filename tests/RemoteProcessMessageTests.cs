/*
 * Checks the JSON shape of the remote-process request and response types, and the copying rules of
 * FingerprintValues. The first test serializes each message with Json.NET, reads the short
 * property keys out of a JObject, then parses hand-written JSON that uses only those keys and
 * compares the fields. Byte arrays travel as Base64 strings and a TimeSpan as its standard text.
 * The second test shows FingerprintValues copying its source dictionary when built and handing out
 * a copy from Values.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Zalritro.RemoteProcess.Data;
using Zalritro.RemoteProcess.Messaging.RequestTypes;
using Zalritro.RemoteProcess.Messaging.ResponseTypes;

namespace ReadinessTool.Tests
{
    public class RemoteProcessMessageTests
    {
        [Fact]
        public void MessagesTravelUnderTheirShortNamesAndComeBackFromThem()
        {
            var request = new RemoteProcessRequest
            {
                Action = "run", MethodName = "m", MethodVersion = "2", MethodArgument = new byte[] { 4 },
                Fingerprint = new BinaryFingerprint { Version = "1.0", Application = "app", Fingerprint = new byte[] { 1, 2 } }
            };
            // Parsing into a JObject lets keys be looked up by name whatever order the properties
            // are written in.
            var json = JObject.Parse(JsonConvert.SerializeObject(request));
            Assert.Equal("run", (string)json["A"]);
            Assert.Equal("m", (string)json["Mn"]);
            Assert.Equal("2", (string)json["Mv"]);
            // Byte arrays are written as Base64, so the one-byte array { 4 } appears as BA==.
            Assert.Equal("BA==", (string)json["Ma"]);
            // The nested fingerprint is written under short keys as well, with its own byte array
            // in Base64.
            Assert.Equal("1.0", (string)json["F"]["V"]);
            Assert.Equal("app", (string)json["F"]["A"]);
            Assert.Equal("AQI=", (string)json["F"]["F"]);

            var activation = JObject.Parse(JsonConvert.SerializeObject(new ActivationRequest { Serial = "s1", Credentials = new Credentials { Username = "u", Password = "p" } }));
            Assert.Equal("s1", (string)activation["S"]);
            Assert.Equal("u", (string)activation["C"]["U"]);
            Assert.Equal("p", (string)activation["C"]["P"]);

            // The token is given through the constructor, and the three-minute Timeout is written
            // in TimeSpan's standard text form.
            var authentication = JObject.Parse(JsonConvert.SerializeObject(new AuthenticationResponse(new byte[] { 5 }) { Timeout = TimeSpan.FromMinutes(3) }));
            Assert.Equal("BQ==", (string)authentication["Tk"]);
            Assert.Equal("00:03:00", (string)authentication["To"]);
            Assert.Equal("Bg==", (string)JObject.Parse(JsonConvert.SerializeObject(new RemoteProcessResponse(new byte[] { 6 })))["R"]);

            // A peer that writes only the short names.
            var read = JsonConvert.DeserializeObject<RemoteProcessRequest>("{\"A\":\"run\",\"Mn\":\"m\",\"Mv\":\"2\",\"Ma\":\"BA==\",\"F\":{\"V\":\"1.0\",\"A\":\"app\",\"F\":\"AQI=\"}}");
            // Every field comes back from the short names alone, so deserialization binds to them
            // and not to the property names.
            Assert.Equal(new object[] { "run", "m", "2", "1.0", "app" }, new object[] { read.Action, read.MethodName, read.MethodVersion, read.Fingerprint.Version, read.Fingerprint.Application });
            Assert.Equal(new byte[] { 4 }, read.MethodArgument);
            Assert.Equal(new byte[] { 1, 2 }, read.Fingerprint.Fingerprint);
            var readActivation = JsonConvert.DeserializeObject<ActivationRequest>("{\"S\":\"s1\",\"C\":{\"U\":\"u\",\"P\":\"p\"}}");
            Assert.Equal(new[] { "s1", "u", "p" }, new[] { readActivation.Serial, readActivation.Credentials.Username, readActivation.Credentials.Password });
            var readAuthentication = JsonConvert.DeserializeObject<AuthenticationResponse>("{\"Tk\":\"BQ==\",\"To\":\"00:03:00\"}");
            // Token is filled from Tk on reading, although it was passed to the constructor when
            // writing.
            Assert.Equal(new byte[] { 5 }, readAuthentication.Token);
            Assert.Equal(TimeSpan.FromMinutes(3), readAuthentication.Timeout);
            Assert.Equal(new byte[] { 6 }, JsonConvert.DeserializeObject<RemoteProcessResponse>("{\"R\":\"Bg==\"}").Result);
        }

        [Fact]
        public void FingerprintValuesGiveADefaultForAMissingKeyUpdateInPlaceAndCopy()
        {
            var source = new Dictionary<string, string> { { "cpu", "4" } };
            var values = new FingerprintValues(source);
            // Changing the source after construction has no effect, since FingerprintValues keeps
            // its own copy.
            source["cpu"] = "8";
            Assert.Equal("4", values.Get("cpu"));
            // A missing key gives an empty string unless a default is passed.
            Assert.Equal("", values.Get("disk"));
            Assert.Equal("none", values.Get("disk", "none"));

            // AddOrUpdate replaces the value of an existing key and adds a new one.
            values.AddOrUpdate("cpu", "16");
            values.AddOrUpdate("disk", "1T");
            // Writing through Values doesn't reach the stored values, so Values hands out a copy.
            values.Values["disk"] = "changed";
            Assert.Equal("16", values.Get("cpu"));
            Assert.Equal("1T", values.Get("disk"));
        }
    }
}

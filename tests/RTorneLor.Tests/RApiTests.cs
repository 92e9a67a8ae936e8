/*
 * Drives every R operation of the web service over HTTP, against one host shared by the whole
 * class through the RHost fixture, so the tests use distinct variable names. Each call posts the
 * given JSON fields to an operation and returns the status, body and response headers. Setters are
 * checked by their status and then read back through a getter. Failures are checked by a 400
 * status with the message in the RException or CException header. Last, the archive test checks
 * that RCore.UnzipFromStream writes an entry inside the target folder and throws on one that
 * climbs out of it.
 */
using System.IO;
using System.Net;
using ICSharpCode.SharpZipLib.Zip;
using RTorneLor.rengine;
using Xunit;

namespace RTorneLor.Tests
{
    /// <summary>
    /// xUnit builds one RHost per test class through IClassFixture, so the host is opened once and
    /// its port is shared by all tests. The stored port is what OpenHost returned, which StartTests
    /// shows can differ from the 20090 asked for when that port is busy.
    /// </summary>
    public class RHost
    {
        public readonly int Port = Web.OpenHost(20090);
    }

    /// <summary>Each R operation of the web service, through Service, RApi and the embedded R.</summary>
    public class RApiTests : IClassFixture<RHost>
    {
        private readonly int port;

        public RApiTests(RHost host)
        {
            port = host.Port;
        }

        /// <summary>
        /// This three-argument form of Web.Call passes no token, unlike the four-argument call in
        /// WrongTokenIsForbidden that passes "wrong". fields is the inside of the JSON object,
        /// without its braces.
        /// </summary>
        private (HttpStatusCode Status, string Body, WebHeaderCollection Headers) Call(string operation, string fields)
        {
            return Web.Call(port, operation, fields);
        }

        [Fact]
        public void DoubleVectorRoundTrip()
        {
            Assert.Equal(HttpStatusCode.OK, Call("setDoubleVector", "\"varName\":\"x\",\"arrayDoubleList\":[1.5,2.5]").Status);
            // 1.5*2 and 2.5*2 are whole numbers, which the serializer writes as 3 and 5 without a
            // decimal point.
            Assert.Equal("[3,5]", Call("getDoubleVector", "\"expresion\":\"x*2\"").Body);
        }

        [Fact]
        public void IntVectorRoundTrip()
        {
            Assert.Equal(HttpStatusCode.OK, Call("setIntVector", "\"varName\":\"i\",\"arrayInt\":[4,5,6]").Status);
            Assert.Equal("[5,6,7]", Call("getIntVector", "\"expresion\":\"i+1L\"").Body);
        }

        [Fact]
        public void StringVectorRoundTrip()
        {
            // The C# literal sends the JSON strings "it's" and "a \"b\"": an apostrophe and
            // escaped quotes that must reach R and come back unchanged.
            Assert.Equal(HttpStatusCode.OK, Call("setStringVector", "\"varName\":\"s\",\"arrayString\":[\"it's\",\"a \\\"b\\\"\"]").Status);
            Assert.Equal("[\"it's\",\"a \\\"b\\\"\"]", Call("getStringVector", "\"expresion\":\"s\"").Body);
        }

        [Fact]
        public void StringVarRoundTripAndMissingVar()
        {
            Assert.Equal(HttpStatusCode.OK, Call("setStringVar", "\"varName\":\"v\",\"value\":\"it's\"").Status);
            Assert.Equal("\"it's\"", Call("getStringVarByName", "\"varName\":\"v\"").Body);

            // For a name bound nowhere, the service answers 400 and puts R's message in the
            // RException header rather than in the body.
            var missing = Call("getStringVarByName", "\"varName\":\"notDefinedAnywhere\"");
            Assert.Equal(HttpStatusCode.BadRequest, missing.Status);
            Assert.Equal("R could not find var: notDefinedAnywhere", missing.Headers["RException"]);
        }

        [Fact]
        public void BooleanVectorRoundTrip()
        {
            Assert.Equal(HttpStatusCode.OK, Call("setBooleanVector", "\"varName\":\"b\",\"arrayBoolean\":[true,false]").Status);
            // Applying !b to the stored [true,false] gives [false,true], which shows the varName
            // field is evaluated as R code.
            Assert.Equal("[false,true]", Call("getBooleanVector", "\"varName\":\"!b\"").Body);
        }

        [Fact]
        public void ExpressionsGiveTheirResultType()
        {
            // Each evalExpresionFor operation answers a bare JSON scalar: the 26 letters, 1/4 as
            // 0.25, a logical as true, and a string in quotes.
            Assert.Equal("26", Call("evalExpresionForIntResult", "\"expresion\":\"length(letters)\"").Body);
            Assert.Equal("0.25", Call("evalExpresionForDoubleResult", "\"expresion\":\"1/4\"").Body);
            Assert.Equal("true", Call("evalExpresionForBoolResult", "\"expresion\":\"1 < 2\"").Body);
            Assert.Equal("\"a b\"", Call("evalExpresionForStringResult", "\"expresion\":\"paste('a', 'b')\"").Body);
        }

        [Fact]
        public void EvaluateNoResultRunsCodeAndReportsRErrors()
        {
            // Two statements go in one code string; z reads 7 afterwards, which shows both ran, in
            // order.
            Assert.Equal(HttpStatusCode.OK, Call("evaluateNoResult", "\"code\":\"z <- 6; z <- z + 1\"").Status);
            Assert.Equal("[7]", Call("getIntVector", "\"expresion\":\"z\"").Body);

            var failed = Call("evaluateNoResult", "\"code\":\"stop('boom')\"");
            Assert.Equal(HttpStatusCode.BadRequest, failed.Status);
            // stop('boom') reaches the client as its bare message, boom, in the RException header.
            Assert.Equal("boom", failed.Headers["RException"]);
        }

        [Fact]
        public void RErrorInAnExpressionGives400WithRException()
        {
            var failed = Call("getDoubleVector", "\"expresion\":\"log('a')\"");
            Assert.Equal(HttpStatusCode.BadRequest, failed.Status);
            // Contains is used here because R's full message carries more text around this phrase.
            Assert.Contains("non-numeric argument", failed.Headers["RException"]);
        }

        [Fact]
        public void ParseErrorGives400WithCException()
        {
            // The unclosed parenthesis fails while the code is parsed, which the service reports
            // in a CException header instead of RException.
            var failed = Call("evaluateNoResult", "\"code\":\"y <- (\"");
            Assert.Equal(HttpStatusCode.BadRequest, failed.Status);
            Assert.Contains("unexpected", failed.Headers["CException"]);
        }

        [Fact]
        public void SetSourceRunsTheFile()
        {
            string file = Path.Combine(Web.NewFolder(), "defs.R");
            File.WriteAllText(file, "sourced <- 'yes'\n");
            Assert.Equal(HttpStatusCode.OK, Call("setSource", "\"fileName\":\"" + file + "\"").Status);
            // The file assigns sourced, so finding it through the getter shows the file ran in the
            // session that the getters read.
            Assert.Equal("\"yes\"", Call("getStringVarByName", "\"varName\":\"sourced\"").Body);
        }

        [Fact]
        public void WorkingDirectoryRoundTrip()
        {
            string folder = Web.NewFolder();
            Assert.Equal(HttpStatusCode.OK, Call("setWorkingDirectory", "\"directory\":\"" + folder + "\"").Status);
            // The expected body is the folder path with each / escaped as \/, wrapped in quotes.
            Assert.Equal("\"" + folder.Replace("/", "\\/") + "\"", Call("getWorkingDirectory", "").Body);
        }

        [Fact]
        public void WrongTokenIsForbidden()
        {
            // The fourth argument supplies the token: both an R operation and close must refuse
            // "wrong" with 403.
            Assert.Equal(HttpStatusCode.Forbidden, Web.Call(port, "getDoubleVector", "\"expresion\":\"1\"", "wrong").Status);
            Assert.Equal(HttpStatusCode.Forbidden, Web.Call(port, "close", "", "wrong").Status);
        }

        [Fact]
        public void UnzipWritesNoEntryOutsideTheTargetFolder()
        {
            string folder = Web.NewFolder();
            MemoryStream zip = new MemoryStream();
            // One archive holds a harmless entry and one named ../outside.txt, which points to the
            // parent of the target folder.
            using (ZipOutputStream output = new ZipOutputStream(zip))
                foreach (string name in new[] { "inside.txt", "../outside.txt" })
                {
                    output.PutNextEntry(new ZipEntry(name));
                    output.Write(new byte[] { 1 }, 0, 1);
                }
            // The harmless entry comes first, so it is expected to be written before the second
            // entry makes the call throw IOException.
            Assert.Throws<IOException>(() => RCore.GetInstance().UnzipFromStream(new MemoryStream(zip.ToArray()), Path.Combine(folder, "out")));
            Assert.True(File.Exists(Path.Combine(folder, "out", "inside.txt")));
            // Nothing may land beside out in the folder, where ../outside.txt would resolve.
            Assert.False(File.Exists(Path.Combine(folder, "outside.txt")));
        }
    }
}

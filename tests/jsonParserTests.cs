/*
 * Checks that jsonParser.simpleParse turns a flat JSON object into string pairs and maps any other
 * input to a single Error entry.
 */
using System.Collections.Generic;
using Xunit;

namespace simpleCustomerInstall
{
    public class jsonParserTests
    {
        [Fact]
        public void SimpleParseReadsAFlatObjectOrGivesAnError()
        {
            Dictionary<string, string> pairs = jsonParser.simpleParse("{\"n\":5,\"say\":\"\\\"hi, there\\\"\",\"url\":\"http:\\/\\/a.b\\/?x=1\\u0026y=2\"}");

            Assert.Equal(new Dictionary<string, string> { { "n", "5" }, { "say", "\\\"hi, there\\\"" }, { "url", "http://a.b/?x=1&y=2" } }, pairs);
            Assert.Equal(new Dictionary<string, string> { { "n", "5" }, { "say", "hi" } }, jsonParser.simpleParse("{ \"n\": 5, \"say\" : \"hi\" }"));
            Assert.Equal(new Dictionary<string, string> { { "Error", "Invalid Input" } }, jsonParser.simpleParse("[1,2]"));
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using JaldeMex.Diagnostics;
using Xunit;

namespace JaldeMex.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void ConsoleLoggerWritesLevelPrefixNameAndFormattedText()
        {
            var output = new StringWriter();
            var previous = Console.Out;
            Console.SetOut(output);
            try
            {
                var logger = LogManager.GetLogger("Test.Logger");
                logger.LogWarning("value {0} of {1}", 3, "x");
                logger.LogError("plain");
            }
            finally
            {
                Console.SetOut(previous);
            }
            var text = output.ToString();
            Assert.Contains("WARN", text);
            Assert.Contains("Test.Logger", text);
            Assert.Contains("value 3 of x", text);
            Assert.Contains("ERROR", text);
        }
    }
}

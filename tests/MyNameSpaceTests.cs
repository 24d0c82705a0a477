/*
 * Loads the MyNameSpace assembly by name and invokes its entry point with empty arguments while
 * the console is captured. It checks that the single printed line is the greeting followed by a
 * time that parses and lies within one minute of now.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace OxmLibrary.Tests
{
    public class MyNameSpaceTests
    {
        [Fact]
        public void EntryPointGreetsWithTheCurrentTime()
        {
            var entryPoint = Assembly.Load("MyNameSpace").EntryPoint;
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // The entry point takes a string array, so the array itself is wrapped as the only
                // invoke argument.
                entryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Console.SetOut(console);
            }

            const string greeting = "Hello, the time is now: ";
            var line = output.ToString().Trim();
            Assert.StartsWith(greeting, line);
            var printed = DateTime.Parse(line.Substring(greeting.Length));
            // The failure message is the printed line, so a wrong time shows up in the test
            // output.
            Assert.True(Math.Abs((DateTime.Now - printed).TotalMinutes) < 1, line);
        }
    }
}

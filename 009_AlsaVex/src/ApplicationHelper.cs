/*
 * Turns command-line arguments of the form name=value into a dictionary keyed by name, and
 * optionally checks that required names are present; the checking overload reuses the plain
 * parser, so both follow the same parsing rules.
 */
namespace AlsaVex
{
    using System;
    using System.Collections.Generic;

    internal class ApplicationHelper
    {
        public static Dictionary<string, string> ParseApplicationArguments(string[] applicationArguments)
        {
            Dictionary<string, string> parsedApplicationArguments = 
                new Dictionary<string, string>();

            foreach (string applicationArgument in applicationArguments)
            {
                // Splitting at most once keeps any later '=' in the value, so Server=a=b yields
                // value a=b; an argument with no '=' has no split[1] and throws.
                var split = applicationArgument.Split(new[] { '=' }, 2);
                // Every hyphen is removed, so --UserID and UserID both become the key UserID.
                var argumentName = split[0].Replace("-", "");

                // Add throws on a repeated name.
                parsedApplicationArguments.Add(argumentName, split[1]);
            }

            return parsedApplicationArguments;
        }

        public static Dictionary<string, string> ParseApplicationArguments(string[] applicationArguments, string[] expectedArguments)
        {
            var parsedApplicationArguments =
                ParseApplicationArguments(applicationArguments);

            foreach (string expectedArgument in expectedArguments)
            {
                // Keys are compared case-sensitively, and the first missing name in
                // expectedArguments order is the one reported.
                if (!parsedApplicationArguments.ContainsKey(expectedArgument))
                {
                    throw new Exception("Must provide " + expectedArgument + " argument.");
                }
            }

            return parsedApplicationArguments;
        }
    }
}

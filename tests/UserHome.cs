using System;

namespace DiagHubv2.Tests
{
    /// <summary>Where the program keeps user data under Mono; .ci/run gives the tests a HOME of their own.</summary>
    internal static class UserHome
    {
        public static string Path => Environment.GetEnvironmentVariable("HOME");

        public static string Data => System.IO.Path.Combine(Path, ".local", "share", "DiagHub");
    }
}

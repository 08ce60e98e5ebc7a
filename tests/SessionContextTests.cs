/*
 * Checks that SessionContext keeps the last registered error with its source and puts it into a
 * JSON snapshot with the user folder name hidden.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class SessionContextTests
    {
        [Fact]
        public void TheSnapshotIsJsonWithTheLastErrorAnonymized()
        {
            // The message holds a path under C:\Users; only the user folder name must be replaced
            // with <user>, and the accents and quotes must stay.
            SessionContext.RegisterError(new InvalidOperationException("Accès refusé à \"C:\\Users\\bob\\rapport.html\""), "export");
            var snapshot = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(SessionContext.BuildSnapshotJson());
            var error = (Dictionary<string, object>)snapshot["last_error"];
            Assert.Equal("export", error["source"]);
            Assert.Equal("Accès refusé à \"C:\\Users\\<user>\\rapport.html\"", error["message"]);
        }
    }
}

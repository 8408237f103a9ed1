/*
 * Checks that D4Log writes one line per call, in call order, and marks only the line from Error
 * with "ERROR".
 */
using System.IO;
using Shared_CS_D4.Utils;
using Xunit;

namespace PostInstaller.Tests
{
    public class D4LogTests
    {
        [Fact]
        public void WritesLinesInOrderAndMarksErrors()
        {
            // A new name for each run keeps runs apart, since Init overwrites any file of the same
            // name.
            string logFile = "d4log_test_" + System.Guid.NewGuid() + ".log";
            D4Log.Init(logFile);
            D4Log.Log("first message");
            D4Log.Error("second message");
            D4Log.Close();

            string path = Path.Combine(Path.GetTempPath(), logFile);
            string[] lines = File.ReadAllLines(path);
            File.Delete(path);

            Assert.Equal(2, lines.Length);
            // EndsWith is used because each line starts with a timestamp.
            Assert.EndsWith(" first message", lines[0]);
            Assert.DoesNotContain("ERROR", lines[0]);
            Assert.EndsWith("ERROR: second message", lines[1]);
        }
    }
}

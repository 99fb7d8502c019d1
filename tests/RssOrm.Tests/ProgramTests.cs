/*
 * Runs the entry point of the Test assembly through reflection, first with the sample data loaded,
 * where it completes, then with only the schema, where it fails with a NullReferenceException.
 */
using System;
using System.Reflection;
using Xunit;

namespace RssOrm.Tests
{
    [Collection(StandIn.Collection)]
    public class ProgramTests
    {
        static readonly MethodInfo Main = Assembly.Load("Test").EntryPoint;

        [Fact]
        public void MainReadsWebsiteOneAndFailsWhereItIsMissing()
        {
            StandIn.Connect("RssDB.sql", "SampleData.sql");
            Main.Invoke(null, new object[] { new string[0] });

            StandIn.Connect("RssDB.sql");
            var error = Assert.Throws<TargetInvocationException>(() => Main.Invoke(null, new object[] { new string[0] }));
            Assert.IsType<NullReferenceException>(error.InnerException);
        }
    }
}

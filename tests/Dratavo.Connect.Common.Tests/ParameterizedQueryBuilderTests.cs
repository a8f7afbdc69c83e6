using System;
using Xunit;

namespace Dratavo.Connect.Common.Tests
{
    public class ParameterizedQueryBuilderTests
    {
        [Fact]
        public void Statements_GetBatchWideParameterNames_AndValues()
        {
            var builder = new ParameterizedQueryBuilder()
                .AddStatement("INSERT INTO [AuditTargets](AuditLogId, TargetId) VALUES (@p0, @p1);").WithParameters(7, "dev-1")
                .AddStatement("INSERT INTO [AuditTargets](AuditLogId, TargetId) VALUES (@p0, @p1);").WithParameters(8, null);

            Assert.Equal(
                "INSERT INTO [AuditTargets](AuditLogId, TargetId) VALUES (@P0, @P1); " +
                "INSERT INTO [AuditTargets](AuditLogId, TargetId) VALUES (@P2, @P3); " +
                "@P0 = 7 @P1 = dev-1 @P2 = 8 @P3 =  ", // null goes as DBNull, which prints empty
                builder.ToString());
            Assert.False(builder.IsDone);
        }

        [Fact]
        public void Statement_WithElevenParameters_KeepsEachName()
        {
            var builder = new ParameterizedQueryBuilder()
                .AddStatement("SELECT @p0").WithParameters(0)
                .AddStatement("VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)")
                .WithParameters(1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11);

            Assert.StartsWith("SELECT @P0 VALUES (@P1, @P2, @P3, @P4, @P5, @P6, @P7, @P8, @P9, @P10, @P11) ", builder.ToString());
        }

        [Fact]
        public void Exec_RefusesMismatchedParameters_BeforeConnecting()
        {
            var builder = new ParameterizedQueryBuilder().AddStatement("DELETE FROM [T] WHERE Id = @p0 OR Id = @p1").WithParameters(1);

            var ex = Assert.Throws<Exception>(() => builder.Exec("Server=127.0.0.1,1;Connect Timeout=1"));
            Assert.Contains("params mismatch", ex.Message);
        }

        [Fact]
        public void Batch_IsDone_AfterParameterLimit()
        {
            var builder = new ParameterizedQueryBuilder();
            for (var i = 0; i < 1000; i++)
                builder.AddStatement("(@p0)").WithParameters(i);

            builder.AddStatement("(@p0)");

            Assert.True(builder.IsDone);
            Assert.DoesNotContain("@P1000", builder.ToString());
        }
    }
}

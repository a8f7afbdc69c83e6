using System;
using System.Data;
using System.Linq;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SqModels;
using Dratavo.Connect.ManagementServer.DataStructures.SqTables;
using SqExpress;
using SqExpress.DataAccess;
using SqExpress.SqlExport;
using Xunit;

namespace Dratavo.Connect.DataStructures.Tests;

public class SqExpressTests
{
    private static readonly DateTimeOffset Created = new DateTimeOffset(2024, 5, 1, 10, 0, 0, TimeSpan.Zero);

    // The columns SqRulesEfDto maps for insert and update (Id is the identity key).
    private static readonly string[] RuleColumns = ["Name", "Description", "RuleType", "CreationDate", "CreatedBy", "LastFired", "LastTransitionEval", "LastEvaluationPassedDeviceIds", "IsActive", "ModifiedBy", "ModifiedDate"];

    private static SqRulesEfDto Rule(int id, string name) =>
        new SqRulesEfDto(id, name, null, (int)RuleType.Action, Created, 7, null, null, null, true, 7, Created);

    private static string Values(int id, string name) =>
        $"{id},N'{name}',NULL,2,'2024-05-01T10:00:00.000+00:00',7,NULL,NULL,NULL,1,7,'2024-05-01T10:00:00.000+00:00'";

    [Fact]
    public void Select_of_rules_filters_on_given_values_and_reads_rows_back()
    {
        var rules = AllTables.GetRules();
        var query = SqQueryBuilder.Select(rules.Id, rules.Name).From(rules).Where(rules.IsActive == true & rules.Name == "O'Brien's rule").Done();

        Assert.Equal("SELECT [A0].[Id],[A0].[Name] FROM [dbo].[Rules] [A0] WHERE [A0].[IsActive]=1 AND [A0].[Name]=N'O''Brien''s rule'", TSqlExporter.Default.ToSql(query));

        var table = new DataTable();
        foreach (var column in SqRulesEfDto.GetColumns(rules))
        {
            table.Columns.Add(column.ColumnName.Name, typeof(object));
        }
        table.Rows.Add(3, "Low toner", DBNull.Value, 2, Created, 7, DBNull.Value, true, "1,2", true, 7, Created);
        using var reader = table.CreateDataReader();
        reader.Read();
        var rule = SqRulesEfDto.Read(new SqDataRecordReader(reader), rules);

        Assert.Equal((3, "Low toner", (int)RuleType.Action, null, true, "1,2"), (rule.Id, rule.Name, rule.RuleType, rule.LastFired, rule.LastTransitionEval, rule.LastEvaluationPassedDeviceIds));
    }

    [Fact]
    public void Insert_of_rules_writes_the_mapped_columns_of_every_row()
    {
        var insert = SqQueryBuilder.InsertDataInto(AllTables.GetRules(), [Rule(0, "Low toner"), Rule(0, "Jam")]).MapData(SqRulesEfDto.GetMapping).Done();

        Assert.Equal(
            $"INSERT INTO [dbo].[Rules]([{string.Join("],[", RuleColumns)}]) VALUES ({Values(0, "Low toner")[2..]}),({Values(0, "Jam")[2..]})",
            TSqlExporter.Default.ToSql(insert));
    }

    [Fact]
    public void Update_of_rules_matches_rows_on_the_key_mapping()
    {
        var update = SqQueryBuilder.UpdateData(AllTables.GetRules(), [Rule(1, "Low toner"), Rule(2, "Jam")])
            .MapDataKeys(SqRulesEfDto.GetUpdateKeyMapping)
            .MapData(SqRulesEfDto.GetUpdateMapping)
            .Done();

        Assert.Equal(
            $"UPDATE [A0] SET {string.Join(",", RuleColumns.Select(c => $"[A0].[{c}]=[A1].[{c}]"))} FROM [dbo].[Rules] [A0] " +
            $"JOIN (VALUES ({Values(1, "Low toner")}),({Values(2, "Jam")}))[A1]([Id],[{string.Join("],[", RuleColumns)}]) ON [A0].[Id]=[A1].[Id]",
            TSqlExporter.Default.ToSql(update));
    }

    [Fact]
    public void Filters_keep_or_inside_and_and_compare_null_with_is_null()
    {
        var rules = AllTables.GetRules(Alias.Empty);
        var filter = (rules.IsActive == false | rules.LastFired == null) & rules.CreatedBy != 3;

        Assert.Equal(
            "SELECT [Id] FROM [dbo].[Rules] WHERE ([IsActive]=0 OR [LastFired] IS NULL) AND [CreatedBy]!=3",
            TSqlExporter.Default.ToSql(SqQueryBuilder.Select(rules.Id).From(rules).Where(filter).Done()));
    }

    [Fact]
    public void Bad_data_statements_and_null_in_a_required_column_are_refused()
    {
        var rules = AllTables.GetRules();

        Assert.Throws<InvalidOperationException>(() => SqQueryBuilder.InsertDataInto(rules, Array.Empty<SqRulesEfDto>()).MapData(SqRulesEfDto.GetMapping).Done());
        Assert.Throws<InvalidOperationException>(() => SqQueryBuilder.UpdateData(rules, [Rule(1, "x")]).MapData(SqRulesEfDto.GetUpdateMapping).Done());

        var table = new DataTable();
        table.Columns.Add("Id", typeof(int));
        table.Rows.Add(DBNull.Value);
        using var reader = table.CreateDataReader();
        reader.Read();
        Assert.Throws<InvalidOperationException>(() => rules.Id.Read(new SqDataRecordReader(reader)));
    }
}

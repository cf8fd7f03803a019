using System.Data;
using System.Reflection;
using CallaRio.Infrastructure.DbHelper;
using CallaRio.Features.Charting;
using CallaRio.Models;

namespace CallaRio.Tests;

[Collection("ModuleDeclare")]
public class ProbeTests
{
    [Fact]
    public void Probe()
    {
        var db = "/tmp/probe/sample.ctd";
        var sw = new StringWriter();
        ModuleDeclare.LangugeID = 1;
        ModuleFunction.OpenDataAndTemplate(db);
        var table = SampleTableBuilder.Build(db, new List<SampleKey> { new(1, "a"), new(2, "b"), new(3, "c") });
        var descriptors = (List<SampleTableBuilder.ParameterDescriptor>)table.ExtendedProperties["ParameterColumns"];
        using var form = new ChartForm(string.Empty, new List<SampleKey>());
        typeof(ChartForm).GetMethod("UpdateSummaryTable", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(form, new object[] { table, descriptors });
        var summary = (DataTable)typeof(ChartForm).GetField("_reportSummaryTable", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form);
        foreach (DataColumn col in summary.Columns) sw.Write(col.ColumnName + " ");
        sw.WriteLine();
        foreach (DataRow r in summary.Rows) sw.WriteLine("  " + string.Join(" | ", r.ItemArray.Select(x => x?.ToString())));
        File.WriteAllText("/tmp/probe/out3.txt", sw.ToString());
    }
}

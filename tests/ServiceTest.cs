using System;
using System.IO;
using ILStandardLIB;
using ILVSLib.Datastores;
using Xunit;

// The services share static state (the app data folder, the upgrade flags): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets a folder of its own, which is also the app data folder.
/// </summary>
public abstract class ServiceTest : IDisposable
{
    protected readonly string Folder = Path.Combine(Path.GetTempPath(), "exnMdbHost.tests", Guid.NewGuid().ToString());

    protected ServiceTest()
    {
        Directory.CreateDirectory(Folder);
        ilStandardLIB.AppDataFolder = Folder;
    }

    public void Dispose()
    {
        Directory.Delete(Folder, true);
    }

    // A file made or read by the test itself
    protected static Datastore OpenFile(string file)
    {
        return Datastores.CreateDatastore(OleDbDatastore.PrepareConnectionString(file, null), ConnectionType.OleDb);
    }

    protected static object Scalar(Datastore datastore, string sql, params object[] values)
    {
        return datastore.CreateAndLoadDatatable("t", sql, null, values).Rows[0][0];
    }
}

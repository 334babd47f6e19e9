using System;
using System.Data;
using System.IO;
using System.Linq;
using exnMdbHost;
using HostServices;
using ILVSLib.Datastores;
using Xunit;

public class ProjectFileTests : ServiceTest
{
    readonly Guid projGID = Guid.NewGuid();
    readonly exnMdbProjectsHostServices service = new exnMdbProjectsHostServices(new DatastoreSpec());

    string NewProject()
    {
        string file = Path.Combine(Folder, "p.mdb");
        Assert.True(service.SetupNewProject(projGID, file, "P-1", "Smith's house", null));
        return file;
    }

    [Fact]
    public void SetupNewProjectWritesProjectStatusAndRootFolder()
    {
        Datastore file = OpenFile(NewProject());

        Assert.Equal("P-1", Scalar(file, "Select ProjCode From alcPMProjects Where ProjGID = ?", projGID));
        Assert.Equal("Smith's house", Scalar(file, "Select ProjTitle From alcPMProjects"));
        Assert.Equal("1.010", Scalar(file, "Select DBVersion From alcDBStatus"));
        Assert.Equal((long)ApplicationMode.csaAppExcel, Scalar(file, "Select DBApp From alcDBStatus"));
        Assert.Equal(1L, Scalar(file, "Select Count(*) From alcDBStatusEx"));
        Assert.Equal("Smith's house", Scalar(file, "Select FLDRName From alcPMFolders Where FLDRProjGID = ?", projGID));
    }

    [Fact]
    public void SetupNewProjectInAMissingFolderFailsAndLeavesNoFile()
    {
        string file = Path.Combine(Folder, "missing", "p.mdb");

        Assert.False(service.SetupNewProject(projGID, file, "P-1", "T", null));
        Assert.False(File.Exists(file));
    }
}

/*
 * Drives the projects service against a project file that the constructor creates with
 * SetupNewProject. Helpers write WPs, tree rows, measurements, links and drawings straight into
 * that file through the service's own Datastore. The tests check what setup wrote and how
 * SelectProject opens, rejects or upgrades a file. They also cover the WBS grid, the drawing
 * lookups and the template settings. xUnit builds a new instance for each test, so every test
 * starts with its own service object and a freshly set-up project.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using exnMdbHost;
using HostServices;
using ILVSLib.Datastores;
using Xunit;

public class ProjectTests : ServiceTest
{
    /// <summary>
    /// The service keeps this value in a protected field, so the test repeats it; each link row of
    /// the grid is expected at this base plus the measurement's MSRMNTId.
    /// </summary>
    const int MsrmntNoBase = 1000000; // ProjectsService.m_MsrmntNoBase

    readonly Guid projGID = Guid.NewGuid();
    readonly exnMdbProjectsHostServices service = new exnMdbProjectsHostServices(new DatastoreSpec());
    readonly string file;

    public ProjectTests()
    {
        file = Path.Combine(Folder, "p.mdb");
        // Setup must return true for any test to run. The helpers below write through
        // service.Datastore, so they rely on this call having left the service connected to the
        // file.
        Assert.True(service.SetupNewProject(projGID, file, "P-1", "Smith's house", null));
    }

    Datastore Data { get { return service.Datastore; } }

    void AddWP(Guid wp)
    {
        Data.ExecScript("Insert Into alcPMWP (WPGID, WPDescr, WPPrice) Values (?, 'Wall', 10)", wp);
        // The WP also needs a tree row, because the service reads WPs through an inner join of
        // alcPMWP with alcTMTrees on ObjGID; a WP without one would not appear. The parent is
        // empty and the position is 1.
        Data.ExecScript("Insert Into alcTMTrees (ObjGID, ObjParentGID, ObjType, ObjPos) Values (?, ?, 'WP', 1)", wp, Guid.Empty);
    }

    void AddMeasurement(Guid msrmnt, int id, Guid wp, double value)
    {
        Data.ExecScript("Insert Into alcPMMeasurements (MSRMNTGID, MSRMNTId, MSRMNTDescr, MSRMNTType) Values (?, ?, 'M', 0)", msrmnt, id);
        // The link's Value is what UpdateWBSMeasurementQnts sums into the WP's Qnt.
        Data.ExecScript("Insert Into alcPMMeasurementWPs (MSRMNTGID, WPGID, Value) Values (?, ?, ?)", msrmnt, wp, value);
    }

    void AddDrawing(Guid drawing, Guid parent, string title, byte[] doc = null)
    {
        // Every drawing gets type 3 and a fixed path; doc defaults to null, which is how the tests
        // build a drawing whose document is not stored in the file.
        Data.ExecScript("Insert Into alcPMDrawings (DRNGGID, DRNGProjGID, DRNGDrawingGID, DRNGTitle, DRNGProperties, DRNGOriginalPath, DRNGType, DRNGDoc) Values (?, ?, ?, ?, 'p', 'c:\\d.dwg', 3, ?)",
                        drawing, projGID, parent, title, doc);
    }

    [Fact]
    public void SetupNewProjectWritesProjectStatusAndRootFolder()
    {
        // A second datastore on the same file, so the checks read what setup actually wrote there.
        Datastore created = OpenFile(file);

        Assert.Equal("P-1", Scalar(created, "Select ProjCode From alcPMProjects Where ProjGID = ?", projGID));
        Assert.Equal("Smith's house", Scalar(created, "Select ProjTitle From alcPMProjects"));
        // A new file is expected to carry the same version that the upgrade test below ends at.
        Assert.Equal("1.010", Scalar(created, "Select DBVersion From alcDBStatus"));
        // DBApp holds the application mode as its integer value, which SQLite returns as a long.
        Assert.Equal((long)ApplicationMode.csaAppExcel, Scalar(created, "Select DBApp From alcDBStatus"));
        Assert.Equal(1L, Scalar(created, "Select Count(*) From alcDBStatusEx"));
        // The root folder takes the project's title as its name, as AddFirstFolder copies
        // ProjTitle for this ProjGID.
        Assert.Equal("Smith's house", Scalar(created, "Select FLDRName From alcPMFolders Where FLDRProjGID = ?", projGID));
    }

    [Fact]
    public void SetupNewProjectInAMissingFolderFailsAndLeavesNoFile()
    {
        string missing = Path.Combine(Folder, "missing", "p.mdb");

        // A folder that does not exist makes setup return false instead of throwing, and the file
        // must not be left behind.
        Assert.False(new exnMdbProjectsHostServices(new DatastoreSpec()).SetupNewProject(projGID, missing, "P-1", "T", null));
        Assert.False(File.Exists(missing));
    }

    [Fact]
    public void SelectProjectOpensTheFileByName()
    {
        exnMdbProjectsHostServices host = new exnMdbProjectsHostServices(new DatastoreSpec());

        // SelectProject is expected to return the GUID stored in the file and to set ProjGID to
        // its string form.
        Assert.Equal(projGID, host.SelectProject(Guid.NewGuid(), file));
        Assert.Equal(projGID.ToString(), host.ProjGID);

        // A second file selected on the same service is the one read.
        Guid second = Guid.NewGuid();
        string secondFile = Path.Combine(Folder, "second.mdb");
        Assert.True(new exnMdbProjectsHostServices(new DatastoreSpec()).SetupNewProject(second, secondFile, "P-2", "T", null));
        // Selecting a second file on the same service must switch the connection to that file, not
        // keep reading the first.
        Assert.Equal(second, host.SelectProject(Guid.NewGuid(), secondFile));
    }

    [Fact]
    public void SelectProjectThrowsWithoutTheProjectRow()
    {
        // The row is deleted through the service that is still open on the file.
        Data.ExecScript("Delete From alcPMProjects");

        // A fresh service opening the file without its project row is expected to throw
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => new exnMdbProjectsHostServices(new DatastoreSpec()).SelectProject(Guid.NewGuid(), file));
    }

    // A project file of version 1.000
    const string Version1_000 = @"
CREATE TABLE alcPMProjects (ProjGID GUID, ProjCode TEXT(50), ProjTitle TEXT(255), ProjType INTEGER)
GO
CREATE TABLE alcPMWP (WPGID GUID, WPDescr TEXT(255), WPUnit TEXT(10), WPPrice DOUBLE, ObjParentGID GUID, ObjType TEXT(10), ObjPos INTEGER, LnNo INTEGER)
GO
CREATE TABLE alcPMDrawings (DRNGGID GUID, DRNGProjGID GUID, DRNGDrawingGID GUID, DRNGTitle TEXT(255), DRNGProperties TEXT(255), DRNGOriginalPath TEXT(255), DRNGDoc OLEOBJECT)
GO
CREATE TABLE alcPMMeasurements (MSRMNTGID GUID, MSRMNTDRNGGID GUID, MSRMNTMCGID GUID, MSRMNTOwnerGID GUID, MSRMNTId INTEGER, MSRMNTDescr TEXT(255), MSRMNTColor INTEGER, MsrmntType SMALLINT, MSRMNTLabel TEXT(50), MSRMNTCoef DOUBLE, MSRMNTUnit TEXT(10))
GO
CREATE TABLE alcPMMeasurementWPs (MSRMNTGID GUID, WPGID GUID, Value DOUBLE)
GO
CREATE TABLE alcPMMeasurementInstances (MIGID GUID, MIMSRMNTGID GUID, MIFormula TEXT(255), MIWPValue DOUBLE)
GO
CREATE TABLE alcRTInfo (RTInfo TEXT(50))
";

    [Fact]
    public void SelectProjectUpgradesAVersion1_000File()
    {
        Guid wp = Guid.NewGuid(), parent = Guid.NewGuid(), drawing = Guid.NewGuid(), child = Guid.NewGuid(), msrmnt = Guid.NewGuid(), other = Guid.NewGuid();
        string old = Path.Combine(Folder, "old.mdb");
        Datastore oldFile = OpenFile(old);
        // The 1.000 schema: tree columns still sit in alcPMWP, with no alcDBStatus, no drawing
        // type and no operation mode.
        oldFile.ExecMultipleScripts(Version1_000);
        oldFile.ExecScript("Insert Into alcPMProjects Values (?, 'OLD', 'Old', 0)", projGID);
        // WP with parent, type 00WP, position 4 and LnNo 1 kept in alcPMWP itself, where the
        // upgrade must move them from.
        oldFile.ExecScript("Insert Into alcPMWP Values (?, 'Wall', 'm2', 10, ?, '00WP', 4, 1)", wp, parent);
        oldFile.ExecScript("Insert Into alcPMDrawings Values (?, ?, ?, 'Plan', '', '', Null)", drawing, projGID, Guid.Empty);
        // Plan has an empty parent and Detail sits under Plan, so the two should get different
        // operation modes.
        oldFile.ExecScript("Insert Into alcPMDrawings Values (?, ?, ?, 'Detail', '', '', Null)", child, projGID, drawing);
        oldFile.ExecScript("Insert Into alcPMMeasurements Values (?, ?, ?, ?, 1, 'Wall area', 0, 0, '', 2.5, 'LF')", msrmnt, drawing, Guid.Empty, Guid.Empty);
        // The first measurement is type 0 with coefficient 2.5 and unit LF; the second is type 1
        // with coefficient 3 and unit SF, so the upgrade must treat the two types differently.
        oldFile.ExecScript("Insert Into alcPMMeasurements Values (?, ?, ?, ?, 2, 'Floor', 0, 1, '', 3, 'SF')", other, drawing, Guid.Empty, Guid.Empty);
        oldFile.ExecScript("Insert Into alcPMMeasurementWPs Values (?, ?, 4)", msrmnt, wp);
        oldFile.ExecScript("Insert Into alcPMMeasurementInstances Values (?, ?, 'x', 1)", Guid.NewGuid(), msrmnt);
        exnMdbProjectsHostServices host = new exnMdbProjectsHostServices(new DatastoreSpec());

        // SelectProject finds no alcDBStatus, so every upgrade step runs before the project GUID
        // comes back.
        Assert.Equal(projGID, host.SelectProject(Guid.NewGuid(), old));

        Datastore upgraded = host.Datastore;
        Assert.Equal("1.010", Scalar(upgraded, "Select DBVersion From alcDBStatus"));
        // For type 0 the old coefficient 2.5 moves to MSRMNTNonDrngValue, the coefficient becomes
        // 1.0 and LF becomes ft; for type 1 the coefficient stays 3.0, no value is set and SF
        // becomes sq ft.
        Assert.Equal(new object[] { 2.5, 1.0, "ft" }, upgraded.CreateAndLoadDatatable("m", "Select MSRMNTNonDrngValue, MSRMNTCoef, MSRMNTUnit From alcPMMeasurements Where MSRMNTGID = ?", null, msrmnt).Rows[0].ItemArray);
        Assert.Equal(new object[] { DBNull.Value, 3.0, "sq ft" }, upgraded.CreateAndLoadDatatable("m", "Select MSRMNTNonDrngValue, MSRMNTCoef, MSRMNTUnit From alcPMMeasurements Where MSRMNTGID = ?", null, other).Rows[0].ItemArray);
        // The instance columns are dropped, and MIDescr takes the description of the measurement
        // it points to.
        Assert.False(upgraded.ColumnExists("alcPMMeasurementInstances", "MIFormula") || upgraded.ColumnExists("alcPMMeasurementInstances", "MIWPValue"));
        Assert.Equal("Wall area", Scalar(upgraded, "Select MIDescr From alcPMMeasurementInstances"));
        // Parent, type and position move into alcTMTrees as BuildWBSTree copies them; ObjPos comes
        // back from SQLite as a long.
        Assert.Equal(new object[] { wp, parent, "00WP", 4L }, upgraded.CreateAndLoadDatatable("t", "Select * From alcTMTrees").Rows[0].ItemArray);
        Assert.False(new[] { "ObjParentGID", "ObjType", "ObjPos", "LnNo" }.Any(c => upgraded.ColumnExists("alcPMWP", c)));
        // A drawing under another drawing gets operation mode 1 and a top-level one gets 0;
        // drawings left without a type are set to 0.
        Assert.Equal(1L, Scalar(upgraded, "Select DRNGOperationMode From alcPMDrawings Where DRNGGID = ?", child));
        Assert.Equal(0L, Scalar(upgraded, "Select DRNGOperationMode From alcPMDrawings Where DRNGGID = ?", drawing));
        Assert.Equal(0L, Scalar(upgraded, "Select Count(*) From alcPMDrawings Where DRNGType Is Null"));
        Assert.True(upgraded.ColumnExists("alcRTInfo", "RTProjGID"));

        // Opened again, the file is left as it is.
        Assert.Equal(projGID, new exnMdbProjectsHostServices(new DatastoreSpec()).SelectProject(Guid.NewGuid(), old));
        // Opening the file again must run no step again; a second BuildWBSTree would have made two
        // tree rows.
        Assert.Equal(1L, Scalar(upgraded, "Select Count(*) From alcTMTrees"));
        // One WP row and one link row, from msrmnt to wp; the other measurement has no link.
        Assert.Equal(2, host.LoadWBSMeasurementsTree(Guid.NewGuid(), null).Rows.Count);
    }

    [Fact]
    public void WBSGridGivesWPsThenMeasurementLinks()
    {
        Guid wp1 = Guid.NewGuid(), wp2 = Guid.NewGuid(), m1 = Guid.NewGuid(), m2 = Guid.NewGuid();
        AddWP(wp1);
        AddWP(wp2);
        AddMeasurement(m1, 7, wp1, 2);
        AddMeasurement(m2, 8, wp1, 3);
        // A link to no WP is not a row of the grid.
        Data.ExecScript("Insert Into alcPMMeasurementWPs (MSRMNTGID, WPGID, Value) Values (?, ?, 5)", m2, Guid.Empty);

        DataTable grid = service.LoadWBSMeasurementsTree(Guid.NewGuid(), null);

        DataRow[] rows = grid.Rows.Cast<DataRow>().ToArray();
        // Two WP rows plus two link rows for wp1; the link to the empty GUID adds none.
        Assert.Equal(4, rows.Length);
        Assert.Equal(new object[] { wp1, wp2 }, rows.Take(2).Select(r => r["WPGID"]));
        // The Qnt of wp1 is the sum 2 + 3 = 5. The link worth 5 belongs to no WP and is not
        // counted. wp2 has no links, so its null Sum becomes 0.
        Assert.Equal(new[] { 5.0, 0.0 }, rows.Take(2).Select(r => Convert.ToDouble(r["Qnt"])));
        DataRow link = rows.Skip(2).Single(r => r["MSRMNTGID"].ToString() == m1.ToString());
        Assert.Equal("00MM", link["ObjType"]);
        Assert.Equal(wp1, link["ObjParentGID"]);
        // For measurement id 7 the position is 1000000 + 7 = 1000007, which places link rows after
        // every WP position.
        Assert.Equal(MsrmntNoBase + 7L, Convert.ToInt64(link["ObjPos"]));
        Assert.Equal(2.0, Convert.ToDouble(link["Qnt"]));
        // The link row gets its own WPGID, distinct from the empty GUID, from both WPs and from
        // the measurement.
        Assert.DoesNotContain(link["WPGID"].ToString(), new[] { Guid.Empty, wp1, wp2, m1 }.Select(g => g.ToString()));
        // These three grid columns must come back writable.
        Assert.All(new[] { "MeasurementVisible", "Qnt", "WPDescr" }, c => Assert.False(grid.Columns[c].ReadOnly));

        // Passing m2 as prms narrows the grid to m2's single link row; its link to the empty GUID
        // is again left out.
        DataTable one = service.LoadWBSMeasurementsTree(Guid.NewGuid(), m2);
        Assert.Equal(m2.ToString(), one.Rows.Cast<DataRow>().Single()["MSRMNTGID"].ToString());
    }

    [Fact]
    public void WBSGridOfAnEmptyProjectHasColumnsAndNoRows()
    {
        DataTable grid = service.LoadWBSMeasurementsTree(Guid.NewGuid(), null);

        Assert.Empty(grid.Rows);
        Assert.Contains("MeasurementVisible", grid.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
    }

    [Fact]
    public void DrawingExistsOnlyForAnotherTopLevelDrawingWithTheTitle()
    {
        Guid top = Guid.NewGuid(), child = Guid.NewGuid(), other = Guid.NewGuid();
        // An apostrophe in the title checks that the title reaches the query intact.
        AddDrawing(top, Guid.Empty, "Plan 'A'");
        AddDrawing(child, top, "Detail");
        AddDrawing(other, Guid.Empty, "Other");

        // True, because another top-level drawing has this title.
        Assert.True(service.DrawingExistsInProject(other.ToString(), "Plan 'A'"));
        // False, because the only drawing with this title is the one being asked about.
        Assert.False(service.DrawingExistsInProject(top.ToString(), "Plan 'A'"));
        // False, because Detail is only the title of a child drawing.
        Assert.False(service.DrawingExistsInProject(other.ToString(), "Detail"));
    }

    [Fact]
    public void LoadDrawingGivesTheToolboxFieldsOrTheFieldsAsked()
    {
        Guid stored = Guid.NewGuid(), linked = Guid.NewGuid();
        AddDrawing(stored, Guid.Empty, "In file", new byte[] { 1 });
        AddDrawing(linked, Guid.Empty, "Linked");
        // "FieldsSpecId=1" asks for the toolbox set of fields in place of a column list.
        string toolbox = "FieldsSpecId=" + (int)DrawingFieldsSpec.ExcelAddinToolbox;

        DataTable drawing = service.LoadDrawing(stored, toolbox);
        Assert.Equal(new[] { "DRNGTitle", "DRNGProperties", "DRNGOriginalPath", "DrngInDB" }, drawing.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        // DrngInDB is 1 when DRNGDoc holds bytes and 0 when it is null.
        Assert.Equal(1L, Convert.ToInt64(drawing.Rows[0]["DrngInDB"]));
        Assert.Equal(0L, Convert.ToInt64(service.LoadDrawing(linked, toolbox).Rows[0]["DrngInDB"]));

        // A plain column list comes back as asked; DRNGType 3 is returned as a long.
        DataTable asked = service.LoadDrawing(linked, "DRNGTitle,DRNGType");
        Assert.Equal(new object[] { "Linked", 3L }, asked.Rows[0].ItemArray);
    }

    [Fact]
    public void TemplateParamsComeBackFromTheAppDataFolder()
    {
        // Nothing has been saved yet, so the load gives null.
        Assert.Null(service.LoadTemplateParams());
        byte[] xml = Encoding.UTF8.GetBytes("<params a=\"1\"/>");

        service.SaveTemplateParams(new MemoryStream(xml));

        Assert.Equal(xml, service.LoadTemplateParams().ToArray());
        // The settings are expected as TemplateParams.xml in the test folder.
        Assert.True(File.Exists(Path.Combine(Folder, "TemplateParams.xml")));
    }
}

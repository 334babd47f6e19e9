/*
 * Checks the library service against a library file in the test folder. Reading the Datastore of a
 * fresh service is expected to create and fill the file once. InitLibrary is expected to upgrade a
 * version 1 file built here by hand. The upgrade tests switch the UI culture around the service
 * calls because the merged descriptions depend on the UI language, and they restore it in finally
 * so later tests keep their own culture.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using exnMdbHost;
using ILVSLib.Datastores;
using Xunit;

public class LibraryTests : ServiceTest
{
    string LibFile { get { return Path.Combine(Folder, "exnLIB.mdb"); } }

    /// <summary>
    /// Each alias becomes a string "UnitGID/metric/imperial", ordered by metric unit, so two reads
    /// can be compared as whole arrays, GUIDs included.
    /// </summary>
    static object[] UnitAliases(Datastore library)
    {
        return library.CreateAndLoadDatatable("u", "Select UnitGID, UnitMetric, UnitImperial From alcLIBUnitAliases Order By UnitMetric").Rows.Cast<DataRow>().Select(r => string.Join("/", r.ItemArray)).ToArray();
    }

    [Fact]
    public void FirstReadCreatesTheLibraryFileOnce()
    {
        // Only the Datastore getter is used here, with no InitLibrary call; the test expects that
        // alone to create exnLIB.mdb with the default aliases.
        object[] aliases = UnitAliases(new exnMdbLibHostServices(new DatastoreSpec()).Datastore);

        Assert.True(File.Exists(LibFile));
        Assert.Contains(aliases, a => a.ToString().EndsWith("/m/ft"));
        // A second service must read the same rows with the same GUIDs, so the defaults are not
        // inserted again into an existing file.
        Assert.Equal(aliases, UnitAliases(new exnMdbLibHostServices(new DatastoreSpec()).Datastore));
    }

    // A library file of version 1, upgraded by InitLibrary under the UI language given
    Datastore UpgradeVersion1(string language)
    {
        Datastore old = OpenFile(LibFile);
        // ExecMultipleScripts splits the script at the lone GO line and runs the two CREATE TABLE
        // statements one at a time.
        old.ExecMultipleScripts("CREATE TABLE alcLIBMeasurementsParams (MPGID GUID, MPDescrEN TEXT(100), MPDescrTR TEXT(100), MPDescrDE TEXT(100))\nGO\n" +
                                "CREATE TABLE alcLIBMeasurements (MSRMNTGID GUID, MSRMNTLocal TEXT(2))");
        // The second row has no English text, so the expected merge differs between the two
        // languages.
        old.ExecScript("Insert Into alcLIBMeasurementsParams Values (?, 'Wall', 'Duvar', 'Wand'), (?, '', 'Yalniz', 'Nur Deutsch')", Guid.NewGuid(), Guid.NewGuid());
        // One measurement is marked German and one English; after the upgrade, only the one that
        // matches the UI language is expected to be visible.
        old.ExecScript("Insert Into alcLIBMeasurements Values (?, 'de'), (?, 'en')", Guid.NewGuid(), Guid.NewGuid());
        CultureInfo culture = CultureInfo.CurrentUICulture;
        try
        {
            // ilLIB.LanguageTwoLetters reads CurrentUICulture, so this choice decides which
            // language the upgrade keeps.
            CultureInfo.CurrentUICulture = new CultureInfo(language);
            exnMdbLibHostServices library = new exnMdbLibHostServices(new DatastoreSpec());
            library.InitLibrary();
            // The second call must find nothing left to upgrade; the alias and index counts
            // checked afterwards would grow if any step ran twice.
            library.InitLibrary();
            return library.Datastore;
        }
        finally
        {
            CultureInfo.CurrentUICulture = culture;
        }
    }

    static string[] Column(Datastore library, string sql)
    {
        return library.CreateAndLoadDatatable("c", sql).Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray();
    }

    [Fact]
    public void InitLibraryUpgradesAVersion1FileInGerman()
    {
        Datastore library = UpgradeVersion1("de-DE");

        // In German the German text stays and the English text follows it in parentheses ("Wand
        // (Wall)"); a row with no English keeps only its German text.
        Assert.Equal(new[] { "Nur Deutsch", "Wand (Wall)" }, Column(library, "Select MPDescr From alcLIBMeasurementsParams Order By MPDescr"));
        Assert.Equal(new[] { "de" }, Column(library, "Select MSRMNTLocal From alcLIBMeasurements Where MSRMNTIsVisible = 1"));
        Assert.True(library.ColumnExists("alcLIBUnitAliases", "UnitAlias"));
        Assert.Equal(4, UnitAliases(library).Length);
        Assert.All(new[] { "alcLIBShapes", "alcLIBShapeParams", "alcLIBShapeFormulae", "alcLIBStrctrlElmnts", "alcLIBRebarTypes", "alcLIBShapesInStrctrlElmnts", "alcLIBRebarSizes", "alcLIBDocSpecs" },
                   t => Assert.True(library.TableExists(t), t));
        // Four unique indexes with names matching alcLIB%_I01 are expected after both InitLibrary
        // calls.
        Assert.Equal(4L, Scalar(library, "Select Count(*) From sqlite_master Where type = 'index' And name Like 'alcLIB%_I01'"));
    }

    [Fact]
    public void InitLibraryUpgradesAVersion1FileInEnglish()
    {
        Datastore library = UpgradeVersion1("en-US");

        // In English only the English text is kept, so the row that had no English text ends up
        // empty.
        Assert.Equal(new[] { "", "Wall" }, Column(library, "Select MPDescr From alcLIBMeasurementsParams Order By MPDescr"));
        Assert.Equal(new[] { "en" }, Column(library, "Select MSRMNTLocal From alcLIBMeasurements Where MSRMNTIsVisible = 1"));
    }
}

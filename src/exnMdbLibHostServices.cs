using System; 
using System.Collections.Generic; 
using System.IO; 
using System.Resources;
using System.Reflection;

using ILVSLib;
using ILVSLib.Datastores; 

using HostServices;
using ILStandardLIB;


namespace exnMdbHost
{
    /// <summary>
    /// Library service backed by one Access file in the application data folder. The file is
    /// created from embedded resources on first use, and its schema is brought up to date step by
    /// step.
    /// </summary>
    public class exnMdbLibHostServices : LibraryService
    {
    #region Constructors   
        public exnMdbLibHostServices(DatastoreSpec dsSpec)
            : base(dsSpec) { }
    #endregion Constructors   

    #region Abstract and virtual method implementations
        // Return databse connected to the default library file
        public override Datastore Datastore
        {
            get
            {
                // On the first read the file name is fixed to exnLIB.mdb in LibFolder, overwriting
                // any name already in dsSpec. PrepareLibFile runs after m_Datastore is assigned,
                // because it calls back into this property to run the create scripts.
                if (m_Datastore == null)
                {
                    dsSpec.Filename = LibFolder + @"\" + "exnLIB.mdb";
                    m_Datastore = Datastores.CreateDatastore(OleDbDatastore.PrepareConnectionString(dsSpec.Filename, dsSpec.ProjectsDBPassword), ConnectionType.OleDb);
                    // This only builds a missing file. Schema upgrades of an existing file are
                    // done by CheckDB.
                    PrepareLibFile();
                }

                return m_Datastore;
            }
        }

        #region Language sensitive methods and methods returning string resource values
        /// <summary>
        /// A new ResourceManager is built on every access. Callers that read several resources pay
        /// that cost each time.
        /// </summary>
        ResourceManager RsrcManager
        {
            get { return new System.Resources.ResourceManager("exnMdbHost.exnMdbResources", Assembly.GetExecutingAssembly()); }
        }

        protected override string DBScript
        {
            // LibraryDB is the resource key that the base class supplies. The returned script is
            // split on "GO" markers by GetScriptPart.
            get { return (string)RsrcManager.GetObject(LibraryDB); }
        }

        // The default library file is located in here
        protected virtual string LibFolder
        {
            get { return ilStandardLIB.AppDataFolder; }
        }
        #endregion Language sensitive methods and methods returning string resource values
        public override string GuidToStr(Guid guid)
        {
            return "{" + guid.ToString() + "}";
        }

        /// <summary>
        /// MPDescr is filled from the column for the current UI language, for example MPDescrDE
        /// when the language is "de". That column must already exist, or the update fails after
        /// MPDescr has been added. A later run then sees MPDescr and skips the whole step.
        /// </summary>
        private void Ver001To002()
        {
           // Do nothing, if version 2 of the db.
            if (Datastore.ColumnExists("alcLIBMeasurementsParams", "MPDescr"))
                return;

            // Make MPDescr field a common field for languages. Fill it with corresponding language description
            // To make possible to show descriptions in local language
            string LangTwoLetters = ilLIB.LanguageTwoLetters.ToUpper();

            // Alter tables
            Datastore.ExecScript("Alter Table alcLIBMeasurementsParams Add MPDescr text(100)");
            // For languages other than TR and EN the English text is appended in brackets, for
            // example "Wand (Wall)". Rows with an empty or null English description keep only the
            // local text.
            Datastore.ExecScript(string.Format("Update alcLIBMeasurementsParams Set MPDescr = MPDescr{0}", LangTwoLetters));
            if (LangTwoLetters != "TR" && LangTwoLetters != "EN")
                Datastore.ExecScript("Update alcLIBMeasurementsParams Set MPDescr = MPDescr + ' (' + MPDescrEN + ')' Where (MPDescrEN is not Null) and (MPDescrEN <> '')");

            // Add MSRMNTIsVisible columns and fill it with 1 for local language, leave 0 for others
            Datastore.ExecScript("Alter Table alcLIBMeasurements Add MSRMNTIsVisible integer");
            // Every row is reset to 0 first, so that only rows whose MSRMNTLocal matches the
            // lowercase language code end up visible.
            Datastore.ExecScript("Update alcLIBMeasurements Set MSRMNTIsVisible = 0");
            Datastore.ExecScript(string.Format("Update alcLIBMeasurements Set MSRMNTIsVisible = 1 Where MSRMNTLocal = '{0}'", LangTwoLetters.ToLower()));

        }

        /// <summary>
        /// Each VerNNNToMMM step checks for its own marker column or table and returns early, so it
        /// can be re-run on a file of any version.
        /// </summary>
        private void Ver002To003()
        {
            // Do nothing, if version 3 of the db.
            if (Datastore.TableExists("alcLIBUnitAliases"))
                return;

            // Create and load alcLIBUnitAliases table. It stores units metric-imperial pairs and captions for UI 
            Datastore.ExecScript(Datastore.GetScriptPart(DBScript, "CREATETABLE[alcLIBUnitAliases]", "GO"));
            // Only the unit alias table is seeded here. Passing null would load every default
            // table.
            LoadDefaultData(new HashSet<DBTbl>() { DBTbl.LIBUnitAliases });
        }

        private void Ver003To004()
        {
            // Do nothing, if version 4 of the db.
            if (Datastore.ColumnExists("alcLIBUnitAliases", "UnitAlias"))
                return;

            Datastore.ExecScript("Alter Table alcLIBUnitAliases Add UnitAlias text(10)");
        }

        private void Ver004To005()
        {
            // Construction panel module
            // Do nothing, if version 5 of the db.
            if (Datastore.TableExists("alcLIBShapes"))
                return;

            // Create library tables
            Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "CREATETABLE[alcLIBShapes]", "GO"));

            // Each index is created right after its table, because the index script needs the
            // table to exist.
            Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "CREATETABLE[alcLIBShapeParams]", "GO"));
            Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "CREATEINDEX[alcLIBShapeParams_I01]ON[alcLIBShapeParams]", "GO"));

            Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "CREATETABLE[alcLIBShapeFormulae]", "GO"));
            Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "CREATEUNIQUEINDEX[alcLIBShapeFormulae_I01]ON[alcLIBShapeFormulae]", "GO"));

            Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "CREATETABLE[alcLIBStrctrlElmnts]", "GO"));

            Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "CREATETABLE[alcLIBRebarTypes]", "GO"));

            Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "CREATETABLE[alcLIBShapesInStrctrlElmnts]", "GO"));
            Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "CREATEUNIQUEINDEX[alcLIBShapesInStrctrlElmnts_I01]ON[alcLIBShapesInStrctrlElmnts]", "GO"));

            Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "CREATETABLE[alcLIBRebarSizes]", "GO"));
        }

        private void Ver005To006()
        {
            // Document specification table: alcLIBDocSpecs
            // Do nothing, if version 6 of the db.
            if (Datastore.TableExists("alcLIBDocSpecs"))
                return;

            // The marker is the table alone. If the run fails between these two statements, the
            // unique index is never created on a later run.
            Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "CREATETABLE[alcLIBDocSpecs]", "GO"));
            Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "CREATEUNIQUEINDEX[alcLIBDocSpecs_I01]ON[alcLIBDocSpecs]", "GO"));
        }

        /// <summary>
        /// The steps must run in this order: Ver003To004 alters the table that Ver002To003 creates.
        /// </summary>
        protected override void CheckDB()
        {
            // Add missing fields
            Ver001To002();

            // Create and load alcLIBUnitAliases table if does not exist
            Ver002To003();

            // Add UnitAlias field in alcLIBUnitAliases
            Ver003To004();

            // Create and load Construction Panel Module library tables if does not exist
            Ver004To005();

            // document specifications
            Ver005To006();

            // Cached schema information is dropped after the upgrades, so the next ColumnExists or
            // TableExists call sees the new columns and tables.
            Datastore.ClearSchemaTables();
        }
        #endregion Abstract and virtual method implementations

        /// <summary>
        /// An existing file at the path is left untouched. If creation fails part way, the partial
        /// file stays, and later runs skip creation.
        /// </summary>
        private void PrepareLibFile()
        {
            // Create and load database if not exist
            if (File.Exists(dsSpec.Filename))
                return;

            // Copy mdf file from resources to the file which is pointed by dsSpec
            ilLIB.StreamToFile(new MemoryStream((Byte[])RsrcManager.GetObject("EmptyDB")), dsSpec.Filename);

            // Create database
            Datastore.ExecMultipleScripts(DBScript);

            // Load default data
            LoadDefaultData(null);
        }

    }
}

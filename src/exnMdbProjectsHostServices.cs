using System; 
using System.Linq; 
using System.Data; 
using System.IO; 
using System.Data.OleDb; 
using System.Resources;
using System.Reflection;

using ILVSLib; 
using ILVSLib.Datastores; 

using HostServices;
using System.Windows.Forms;
using ILStandardLIB;

namespace exnMdbHost
{
    /// <summary>
    /// Project service for one Access project file per project. The file holds a single row in
    /// alcPMProjects.
    /// </summary>
    public class exnMdbProjectsHostServices : ProjectsService
    {
        /// <summary>
        /// Returning false makes the base class skip its extended version check for this host.
        /// CheckDB and CheckDBV2 do the upgrade instead.
        /// </summary>
        protected override bool PerformCheckDBEx { get { return false; } }

        #region Constructors 
        public exnMdbProjectsHostServices(DatastoreSpec dsSpec)
            : base(dsSpec) { }   
        #endregion Constructors 
        
        #region Abstract and virtual method implementations  
        public override Datastore Datastore
        {
            get 
            {
                // The connection is built from dsSpec.Filename at first use only. When the file
                // changes later, PrepareMdbDatabase and SelectProject reset it through SetConnectionString.
                if (m_Datastore == null)
                    m_Datastore = Datastores.CreateDatastore(OleDbDatastore.PrepareConnectionString(dsSpec.Filename, dsSpec.ProjectsDBPassword), ConnectionType.OleDb);
                return m_Datastore;
            }
        }

        protected override ApplicationMode AppMode 
        {
            get { return ApplicationMode.csaAppExcel; }
        }

        public override bool DrawingExistsInProject(string DRNGGID, string DRNGTitle)
        {
            // This matches drawings in the current project with the same title but a different
            // GID. The condition DRNGDrawingGID = empty GUID limits it to top-level drawings.
            // Quotes in the title are doubled.
            string script = string.Format("Select DRNGGID From " + alcPMDrawings + " Where (DRNGGID <> {0}) and (DRNGTitle = '{1}') and (DRNGProjGID = {2}) and (DRNGDrawingGID = {3})",
                                            GuidToStr(new Guid(DRNGGID)), DRNGTitle.Replace("'", "''"), GuidToStr(new Guid(ProjGID)), GuidToStr(Guid.Empty));
            DataTable Drawings = Datastore.CreateAndLoadDatatable("Drawings", script);
            return (Drawings.Rows.Count > 0);

        }
        /// <summary>
        /// Template settings sit in one shared file in the application data folder, not inside the
        /// project file, so every project uses the same settings.
        /// </summary>
        private string ParamsFileName()
        { 
            return ilStandardLIB.AppDataFolder + @"\" + "TemplateParams.xml";
        }

        public override MemoryStream LoadTemplateParams()
        {
            // Returns null when the settings file does not exist yet.
            if (!File.Exists(ParamsFileName()))
                return null;
            return ilLIB.StreamFromFile(ParamsFileName()); 
        }
 
        public override void SaveTemplateParams(MemoryStream ms)
        {
            ilLIB.StreamToFile(ms, ParamsFileName());
        }

        /// <summary>
        /// Returns the WBS grid rows: work packages first, then one row per measurement and
        /// work-package link. The measurement rows get fresh WPGIDs, with the linked WP as
        /// ObjParentGID and type '00MM'. When prms holds a measurement GID, only that measurement's
        /// rows are returned, with no WP rows.
        /// </summary>
        public override DataTable LoadWBSMeasurementsTree(Guid operationId, object prms, object txn = null)
        {
            // Form measurements part of the WBS grid
            string script =
                  string.Format(
                  "Select {0} as WPGID, MSRMNTDescr as WPDescr, '' as WPUnit, '' as WPCode, CDbl(0) as WPPrice, WPGID as ObjParentGID, '00MM' as ObjType, ({1} + MSRMNTId) as ObjPos, Value as Qnt, " +
                    alcPMMeasurements + ".MSRMNTGID, " + alcPMMeasurements + ".MSRMNTDRNGGID as SheetGID, " + alcPMMeasurements + ".MSRMNTMCGID, " + alcPMMeasurements + ".MSRMNTOwnerGID, " +
                    alcPMMeasurements + ".MSRMNTColor, 0 as MeasurementVisible, CInt(" + alcPMMeasurements + ".MSRMNTType) as MSRMNTType, " + alcPMMeasurements + ".MSRMNTLabel " +
                  "From " + alcPMMeasurementWPs + " Inner Join " + alcPMMeasurements + " On " + alcPMMeasurements + ".MSRMNTGID = " + alcPMMeasurementWPs + ".MSRMNTGID " +
                  "Where (WPGID <> {0}) ",
                  GuidToStr(Guid.Empty), m_MsrmntNoBase);
            // prms must convert through ToString to a valid GUID string, or new Guid throws.
            if (prms != null)
                script += string.Format(" and (" + alcPMMeasurements + ".MSRMNTGID = {0}) ", GuidToStr(new Guid(prms.ToString())));

            DataTable Msrmnts = Datastore.CreateAndLoadDatatable(DataItem.ProjWPsAndMsrmnts.ToString(), script, txn);
            // Both column fixes are needed before the loop below: WPGID cannot be written while it
            // is read-only.
            Msrmnts.Columns["WPDescr"].MaxLength = 500; // For some reason after CreateAndLoadDatatable WPDescr max length is equal to 255
            Msrmnts.Columns["WPGID"].ReadOnly = false;// For some reason after CreateAndLoadDatatable WPGID is read only
            // A new WPGID is created on every load, so measurement row ids do not stay the same
            // between loads.
            foreach (DataRow r in Msrmnts.Rows)
                r["WPGID"] = Guid.NewGuid();


            // Form wp part of the WBS grid
            DataTable wpsDT;
            if (prms != null)
                wpsDT = Msrmnts;
            else
            {
                // This SELECT gives the same columns as the measurement query, with the same
                // aliases and types, so the two tables can be concatenated by CopyToDataTable.
                script =
                      string.Format(
                      "Select WPGID,WPDescr,WPUnit,WPCode,WPPrice,ObjParentGID,ObjType,ObjPos, CDbl(0) as Qnt,{0} as MSRMNTGID, {0} as SheetGID, {0} as MSRMNTMCGID, {0} as MSRMNTOwnerGID,0 as MSRMNTColor, 0 as MeasurementVisible, CInt(0) as MSRMNTType, '' as MSRMNTLabel " +
                      "From " + alcPMWP, GuidToStr(Guid.Empty));
                DataTable wps = Datastore.CreateAndLoadDatatable("wps", script,txn);

                // Add Qnt field to get measurements sum of qiantity for each wp
                UpdateWBSMeasurementQnts(wps, null, "WPGID");

                // Merge wps and Msrmnts
                var rows = wps.AsEnumerable().Concat(Msrmnts.AsEnumerable());
                // CopyToDataTable throws on an empty sequence. The empty wps table is used instead
                // to keep the schema.
                if (rows.Count() > 0)
                    wpsDT = rows.CopyToDataTable();
                else
                    wpsDT = wps;
            }

            // Update the table
            wpsDT.TableName = DataItem.ProjWPsAndMsrmnts.ToString();
            ilLIB.SetColumnsToEditable(wpsDT, "MeasurementVisible;Qnt;WPDescr");
            return wpsDT;
        }

        public override object GetGroupParent(DataTable dt)
        { // Root is the group parent
            return Guid.Empty; 
        }

        public override bool AllowMoveLeft(DataTable dt, object CurRowWPGID)
        {
            return true;
        }

        /// <summary>
        /// m_DisableCheckingDB is a static field, so for the length of this call, checks are
        /// enabled for every instance. It is reset to true even when an upgrade throws.
        /// </summary>
        public override Guid InitProject(Guid operationId, Guid projGID)
        {
            // Check if database update is needed. Do the update if needed
            try
            {
                m_DisableCheckingDB = false;
                CheckDB();
                CheckDBV2();   // Version 2 check, add missing fields and so on
            }
            finally
            {
                m_DisableCheckingDB = true;
            }

            // Set projGID
            DataTable dtProject = Datastore.CreateAndLoadDatatable(DataItem.ProjDefaults.ToString(), "Select * From alcPMProjects");   // Diffrent than TWs DB
            // The file must hold exactly one project row. Zero or several rows raise an error.
            if (dtProject.Rows.Count != 1)
                ilLIB.ThrowExceptionSNH("Project row not found");
            SetProjGID(new Guid(dtProject.Rows[0]["ProjGID"].ToString()));
            return new Guid(ProjGID);
        }

        public override Guid SelectProject(Guid operationId, string projSpec = null)
        {
            // projSpec is the filename

            // Get the filename and store it in datastore
            if (projSpec != null && projSpec != "")
            {
                // An empty or null projSpec opens a file dialog. Cancelling returns Guid.Empty
                // without touching the current file.
                dsSpec.Filename = projSpec;
            }
            // User interaction to get the project file name
            else
            {
                using (OpenFileDialog dlgOpen = new OpenFileDialog())
                {
                    dlgOpen.Filter = string.Format("MDB {0} (*.MDB)|*.MDB|{1} (*.*)|*.*", ilStandardLIB.RsrcMngr.rsrcGetMessage("Files"), ilStandardLIB.RsrcMngr.rsrcGetMessage("AllFiles"));
                    if (dlgOpen.ShowDialog() != DialogResult.OK) return Guid.Empty;

                    dsSpec.Filename = dlgOpen.FileName;
                }
            }
            // Point the datastore at the chosen file
            Datastore.SetConnectionString(OleDbDatastore.PrepareConnectionString(dsSpec.Filename, dsSpec.ProjectsDBPassword));

            // Check if database update is needed. Do the update if needed and initialize service
            InitProject(operationId, Guid.Empty);

            return new Guid(ProjGID);
        }

#endregion Abstract and virtual method implementations  
        #region Language sensitive methods and methods returning string resource values
        ResourceManager RsrcManager
        {
            get { return new System.Resources.ResourceManager("exnMdbHost.exnMdbResources", Assembly.GetExecutingAssembly()); }
        }

        protected override string DBScript
        {
            get { return (string)RsrcManager.GetObject(ProjectsDB); }
        }

        public override bool SetupNewProject(Guid projGID, string fname, string code, string title, object txn)
        {
            // Create database and insert record (else TW check for db version on startup ignores db)
            return PrepareMdbDatabase(projGID, fname, code, title, true, txn);
        }
        /// <summary>
        /// The status row records the newest entry in DBVersions and the app mode. alcDBStatusEx
        /// records the service version, so a new file is seen as fully upgraded.
        /// </summary>
        protected override void DBCreated(Datastore dstr)
        {
            if (AppMode == ApplicationMode.Undefined) ilLIB.ThrowExceptionSNH("Application mode is illegal");
            CreatealcDBStatusEx();
            dstr.ExecScript(string.Format("Insert Into alcDBStatus (DBGID,DBVersion,DBCreated,DBLogVersion,DBApp) VALUES ('{0}','{1}',DATE(),{2},{3})",
                                                                        m_DBGID, DBVersions.Last(), GuidToStr(Guid.Empty), (int)AppMode));
            dstr.ExecScript(string.Format("Insert Into alcDBStatusEx (ServiceId, VersionId) Values ({0}, {1})", this.ServiceId, CurVersionId));
            Datastore.ClearSchemaTables();

            // Dont add log table for mdb. Dont check db version here, since PerformCheckDBEx is false for MDB.
            CheckDBV2();   
        }
        /// <summary>
        /// When createNew is true, any existing file at fname is deleted and replaced with the
        /// empty database from resources. On failure the partial file is removed, the error is
        /// handled, and false is returned instead of being thrown.
        /// </summary>
        protected bool PrepareMdbDatabase(Guid projGID, string fname, string code, string title, bool createNew, object txn)
        {
            try
            {
                SetProjGID(projGID);
                 
                // Create and configure dsSpec
                dsSpec.Filename = fname;            
                
                // Delete old file
                if (createNew && File.Exists(dsSpec.Filename))
                    File.Delete(dsSpec.Filename);

                // Create datastore based on configured dsSpec
                Datastore.SetConnectionString(OleDbDatastore.PrepareConnectionString(dsSpec.Filename, dsSpec.ProjectsDBPassword));

                // Copy mdf file from resources to the file which is pointed by dsSpec
                if (createNew)
                    ilLIB.StreamToFile(new MemoryStream((Byte[])RsrcManager.GetObject("EmptyDB")), dsSpec.Filename);

                // Create database
                Datastore.ExecMultipleScripts(DBScript);

                // Set DB status
                DBCreated(Datastore);

                // Insert record in alcPMProjects
                Datastore.ExecScript(string.Format("Insert Into alcPMProjects (ProjGID,ProjCode,ProjTitle,ProjType) Values ('{0}','{1}','{2}',0)", ProjGID, (code ?? "").Replace("'", "''"), (title ?? "").Replace("'", "''")));
                // The project row must exist before the first folder is added.
                AddFirstFolder(txn);

            }
            catch (Exception e)
            {
                try
                {
                    if (createNew && File.Exists(dsSpec.Filename))
                        File.Delete(dsSpec.Filename);  // Delete unused/partial file
                }
                catch { }
                ilLIB.HandleExceptions(e, true, true);
                return false;
            }
            return true;
        }
        #endregion Language sensitive methods and methods returning string resource values

        public override string GuidToStr(Guid guid)
        {
            return "{" + guid.ToString() + "}"; 
        }

        public override DataTable LoadDrawing(Guid drawingGID, string fieldsToGet)
        {
            string fieldsSpecId = ilLIB.ReadToken("FieldsSpecId", fieldsToGet, ";");
            // The token must be an integer, or Convert throws. Unknown ids keep the caller's field
            // list.
            if (fieldsSpecId != "")
                switch (Convert.ToInt32(fieldsSpecId))
                {
                    case (int)DrawingFieldsSpec.ExcelAddinToolbox:
                        fieldsToGet = "DRNGTitle,DRNGProperties,DRNGOriginalPath, IIF(DRNGDoc is null,0,1) as DrngInDB";
                        break;
                }

            return base.LoadDrawing(drawingGID, fieldsToGet);
        }

        #region Database version updates

        // Version 1000: MDB version is insreted extra table: alcDBStatus
        protected void exnDBVer1_000To1_001()
        {
            // Create alcDBStatus table and populate with dummy version inforamtion
            Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "CREATETABLE[alcDBStatus]", "GO"));

            // DBVersion is left empty here. The upgrade chain fills it as versions are applied.
            Datastore.ExecScript(string.Format("Insert Into alcDBStatus (DBGID,DBVersion,DBCreated) Values ('{0}','',Date())", m_DBGID));
        }

        // Version 1001: add missing fields and delete non-used
        protected void exnDBVer1_001To1_002()
        {
            // Drop MIWPValue and MIFormula if exist
            if (Datastore.ColumnExists("alcPMMeasurementInstances", "MIFormula"))
            {
                // Only MIFormula is checked. MIWPValue is assumed to exist with it, and the drop
                // fails if it does not.
                Datastore.ExecScript("Alter Table alcPMMeasurementInstances Drop Column MIFormula");
                Datastore.ExecScript("Alter Table alcPMMeasurementInstances Drop Column MIWPValue");
                Datastore.ClearSchemaTables();
            }
        }

        // Version 1002: add missing fields and delete non-used
        protected void exnDBVer1_002To1_003()
        {
            // Add [MIDescr]
            if (Datastore.ColumnExists("alcPMMeasurementInstances", "MIDescr"))
                return;
            Datastore.ExecScript("Alter Table alcPMMeasurementInstances Add [MIDescr] text(100)");
            Datastore.ClearSchemaTables();
        }

        // Version 1003: Update MIDescr
        protected void exnDBVer1_003To1_004()
        {
            // Update
            UpdateMIDescr();
        }

        // Version 1004: add missing fields and delete non-used
        protected void exnDBVer1_004To1_005()
        {
            // [MSRMNTUpdateDateTime]
            if (!Datastore.ColumnExists("alcPMMeasurements", "MSRMNTUpdateDateTime"))
            {
                // Schema information is cleared after each change, so the next ColumnExists check
                // sees the column just added.
                Datastore.ExecScript("Alter Table alcPMMeasurements Add [MSRMNTUpdateDateTime] Datetime");
                Datastore.ClearSchemaTables();
            }
            // [WPCode]
            if (!Datastore.ColumnExists("alcPMWP", "WPCode"))
            {
                Datastore.ExecScript("Alter Table alcPMWP Add [WPCode] text(50)");
                Datastore.ClearSchemaTables();
            }
        }

        // Version 1005: Add alcPMMeasurementInstancesWPs table
        protected void exnDBVer1_005To1_006()
        {
            // Create and load alcPMMeasurementInstancesWPs table if does not exist
            if (Datastore.TableExists("alcPMMeasurementInstancesWPs"))
                return;
            Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "CREATETABLE[alcPMMeasurementInstancesWPs]", "GO"));
            Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "ALTERTABLE[alcPMMeasurementInstancesWPs]ADDCONSTRAINT[alcPMMeasurementInstancesWPs_I01]", "GO"));
        }

        // Version 1006: add missing fields and delete non-used
        protected void exnDBVer1_006To1_007()
        {
            // [DRNGType], [DRNGAddedDate], [DRNGImportParameters]
            if (!Datastore.ColumnExists("alcPMDrawings", "DRNGType"))
            {
                // Add columns
                Datastore.ExecScript("Alter Table alcPMDrawings Add [DRNGImportParams] oleobject");
                Datastore.ExecScript("Alter Table alcPMDrawings Add [DRNGAddedDate] Datetime");
                // DRNGType is the marker and is added last, so a run that fails part way is
                // retried. On a retry, adding the first two columns again fails, because they
                // already exist.
                Datastore.ExecScript("Alter Table alcPMDrawings Add [DRNGType] integer");

                // Populate DRNGType with the correct data
                ilLIB.ApplicationGlobalObject.SetDrawingsTypes(dsSpec);
                Datastore.ClearSchemaTables();
            }
        }

        // Version 1007: add missing fields and delete non-used
        protected void exnDBVer1_007To1_008()
        {
            // [MSRMNTNonDrngValue], [ConvertToWPUnit]
            if (!Datastore.ColumnExists("alcPMMeasurements", "MSRMNTNonDrngValue"))
            {
                // Add columns
                Datastore.ExecScript("Alter Table alcPMMeasurements Add [MSRMNTNonDrngValue] double");
                // Populate MSRMNTNonDrngValue column with coef and put 1 in coef
                Datastore.ExecScript("Update alcPMMeasurements Set MSRMNTNonDrngValue = MSRMNTCoef Where MsrmntType = 0");
                // The coefficient is copied into MSRMNTNonDrngValue before being set to 1.
                // Swapping these two updates would lose the original values.
                Datastore.ExecScript("Update alcPMMeasurements Set MSRMNTCoef = 1 Where MsrmntType = 0");

                // Add convert to wp parameter and put default value in it
                Datastore.ExecScript("Alter Table alcPMMeasurementWPs Add [ConvertToWPUnit] smallint");
                Datastore.ExecScript("Update alcPMMeasurementWPs Set ConvertToWPUnit = 0");

                Datastore.ClearSchemaTables();
            }
        }

        // Version 1008: Revise alcRTInfo
        protected void exnDBVer1_008To1_009()
        {
            if (!Datastore.ColumnExists("alcRTInfo", "RTProjGID"))
            {   // Add columns
                // The table is dropped and recreated, so any rows in alcRTInfo are lost.
                Datastore.ExecScript("Drop Table alcRTInfo");
                Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "CREATETABLE[alcRTInfo]", "GO"));
                Datastore.ClearSchemaTables();
            }
        }

        // Version 1009: turnover old  Units LF to ft and SFit to sqFt
        protected void exnDBVer1_009To1_010()
        {
            // Update Measurement Units
            Datastore.ExecScript("Update alcPMMeasurements Set MSRMNTUnit = 'ft' Where MSRMNTUnit = 'LF'");
            // This step has no guard, so running it again changes nothing.
            Datastore.ExecScript("Update alcPMMeasurements Set MSRMNTUnit = 'sq ft' Where MSRMNTUnit = 'SF'");
        }

        // Database version to be created
        protected override void SetDBUpdateInfo()
        {
            // These fields must be set in a derived type
            DBVersions = new string[] { "1.001","1.002","1.003","1.004","1.005","1.006","1.007","1.008","1.009","1.010" };
            // Entry i upgrades the file to DBVersions[i]. Both arrays must stay the same length
            // and in the same order, and a new step is added at the end of both.
            exnDBUpdateMethods = new exnDBUpdate[] { exnDBVer1_000To1_001,         // 0
                                                     exnDBVer1_001To1_002,         // 1   v1.2
                                                     exnDBVer1_002To1_003,         // 2   v1.3
                                                     exnDBVer1_003To1_004,         // 3   v1.4
                                                     exnDBVer1_004To1_005,         // 4   v1.5
                                                     exnDBVer1_005To1_006,         // 5   v1.6
                                                     exnDBVer1_006To1_007,         // 6   v1.7
                                                     exnDBVer1_007To1_008,         // 7   v1.8
                                                     exnDBVer1_008To1_009,         // 8   v1.9
                                                     exnDBVer1_009To1_010};          // 9   v1.10
        }

        protected override void CheckDB()
        {
            // This function is overriden for all TW type apps = excel, PP, PD
            if (m_DisableCheckingDB)
                return;
            // CheckingDB is a static flag that blocks re-entry while an upgrade is running,
            // including calls through other instances.
            if (ProjectsService.CheckingDB)  // For CS problem (TWs use another function - this one is not called in TWs, CS uses another chain of functions)
                return;  
           
            try
            {
                ProjectsService.CheckingDB = true;

                if(DBUpdate())
                    Datastore.ClearSchemaTables();
            }
            finally
            {
                ProjectsService.CheckingDB = false;
            }
            
        }

        /// <summary>
        /// Marker: DBLogVersion. The WBS tree must be built before ObjParentGID, ObjType, ObjPos
        /// and LnNo are dropped from alcPMWP, because it reads them.
        /// </summary>
        protected override void dbUpdateV2_00_01()
        {
            if (Datastore.ColumnExists("alcDBStatus", "DBLogVersion"))
                return;

            // alcDBStatus table is extended with DBLogVersion. Old structure is recreated, since the usage of table has changed
            Datastore.ExecScript("Alter Table alcDBStatus Add [DBLogVersion] guid NOT NULL DEFAULT '00000000-0000-0000-0000-000000000000'");
            Datastore.ExecScript("Alter Table alcDBStatus Add [DBApp] integer");

            // New table is used:  tree structure bare variants and their properties are stored here
            Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "CREATETABLE[alcTMTrees]", "GO"));

            // Form WBS tree
            BuildWBSTree();

            // Remove unused fields from alcPMWP
            Datastore.ExecScript("Alter Table alcPMWP Drop Column ObjParentGID");
            Datastore.ExecScript("Alter Table alcPMWP Drop Column ObjType");
            Datastore.ExecScript("Alter Table alcPMWP Drop Column ObjPos");
            Datastore.ExecScript("Alter Table alcPMWP Drop Column LnNo");


            // alcPMDrawings: add OperationMode the drawing was opened with: association, initial, editorinsertion and childsession
            Datastore.ExecScript("Alter Table alcPMDrawings Add [DRNGOperationMode] integer NOT NULL DEFAULT 0");

            // Drawings that have a parent drawing get operation mode 1. Top-level drawings keep
            // the default 0.
            Datastore.ExecScript("Update alcPMDrawings Set DRNGOperationMode = 1 Where DRNGDrawingGID <> '00000000-0000-0000-0000-000000000000'");

            // alcPMMeasurements: add column: Strctrl elmnt id
            Datastore.ExecScript("Alter Table alcPMMeasurements Add [MSRMNTStrcrlElmntLibId] guid NOT NULL DEFAULT '00000000-0000-0000-0000-000000000000'");
            Datastore.ExecScript("Update alcPMMeasurements Set MSRMNTStrcrlElmntLibId = '00000000-0000-0000-0000-000000000000'");

            // New table is used: alcPMFolders: drawing and folder structures are merged in a single tree
            Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "CREATETABLE[alcPMFolders]", "GO"));

            // New table is used: alcPMTreesEx: tree structure bare variant used to create folders and measurements tree
            Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "CREATETABLE[alcTMTreesEx]", "GO"));

            // Form WBS tree
            BuildFoldersDrawingsMsrmntsTree(Guid.Empty);

            // Create tables and indexes for parameters: alcPMMsrmntParams and alcPMMsrmntFormulae
            Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "CREATETABLE[alcPMMsrmntParams]", "GO"));
            Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "CREATETABLE[alcPMMsrmntFormulae]", "GO"));
            Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "CREATETABLE[alcPMMsrmntRebarElements]", "GO"));
            Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "CREATEINDEX[alcPMMsrmntRebarElements_I01]ON[alcPMMsrmntRebarElements]", "GO"));
        }


        protected override void dbUpdateV2_01_02()
        {
            try
            {
                // Errors are ignored here, so a file that already has this index (created in
                // dbUpdateV2_00_01) passes.
                Datastore.ExecScript(Datastore.GetScriptPart(this.DBScript, "CREATEINDEX[alcPMMsrmntRebarElements_I01]ON[alcPMMsrmntRebarElements]", "GO"));
            }
            catch { }
        }

        /// <summary>
        /// This is static and defaults to true. Upgrades run only inside InitProject.
        /// </summary>
        static protected bool m_DisableCheckingDB = true;
        #endregion Database version updates
    }
}

/*
 * Keeps a local SQLite database file for the desktop app: Conectar makes sure the folder and file
 * exist, copying a model database from the application's config folder when needed, then opens the
 * shared connection and brings tables and columns up to the expected schema before closing it
 * again. The other public methods read and write rows of CONFIGURACION_LOCAL filtered by
 * Globales.EmpresaID, and look up staff ids in Personal_local. GuardarEmpresa, ActualizarUsuario
 * and ActualizarConfiguracionLector reuse the shared conexion field, so Conectar must run first;
 * the remaining queries open their own short-lived connection to the same path. ObtenerEmpresaID
 * fills Globales.EmpresaID, which the configuration queries use as their filter. Failures are
 * mostly written to the console and turned into false, null, 0 or default values instead of being
 * thrown.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Runtime.InteropServices;



namespace BiomarkerDesktop.Data
{
    public class SQLiteDB
    {
        /// <summary>
        /// Shared connection assigned only in Conectar's final step, so it stays null if Conectar
        /// never ran or returned early. Conectar closes it after the schema check, and the methods
        /// that use it open it again themselves.
        /// </summary>
        private SQLiteConnection conexion;

        /// <summary>
        /// Returns true only after the database file exists, opens, and passes CrearTablas. Returns
        /// false when neither the database nor the model file is present, when a file-system step
        /// throws, or when opening the connection or the schema check throws.
        /// </summary>
        public bool Conectar()
        {
            try
            {
                // === 1️⃣ Rutas base ===
                string carpetaDestino = @"C:\DORROLOR\BD_Biomarker";
                string rutaDestino = Path.Combine(carpetaDestino, "BiomarkerLocal.db");
                // The model database next to the executable is only copied from, never opened as a
                // connection here.
                string rutaModelo = AppDomain.CurrentDomain.BaseDirectory + @"config\model_biomarkerdesktop.db";

                // === 2️⃣ Crear carpeta si no existe ===
                try
                {
                    if (!Directory.Exists(carpetaDestino))
                    {
                        Directory.CreateDirectory(carpetaDestino);
                        Console.WriteLine("📁 Carpeta creada: " + carpetaDestino);
                    }

                    // === 3️⃣ Copiar modelo si no existe la base ===
                    if (!File.Exists(rutaDestino) && File.Exists(rutaModelo))
                    {
                        // File.Copy is called without overwrite and only when the destination is
                        // missing, so an existing local database is never replaced by the model.
                        File.Copy(rutaModelo, rutaDestino);
                        Console.WriteLine("✅ Base de datos creada desde el modelo.");
                    }
                    else if (!File.Exists(rutaDestino))
                    {
                        // Both the destination and the model are missing, so there is nothing to
                        // open; return before any connection is created.
                        Console.WriteLine("⚠️ No se encontró el archivo modelo: " + rutaModelo);
                        return false;
                    }
                    else
                    {
                        Console.WriteLine("ℹ️ Base de datos ya existente.");
                    }
                }
                catch (Exception exCopia)
                {
                    // Errors in the folder or copy step skip the message box used by the outer
                    // catch; they go to the console and to an appended log file instead.
                    Console.WriteLine("Error al conectar a la base de datos local: " + exCopia.Message);

                    // Writing the log has its own try, so a failure there cannot escape; in both
                    // cases the method returns false.
                    try
                    {
                        // 📄 Escribir log de error
                        string carpetaLog = @"C:\DORROLOR";
                        // The log goes into the parent folder, which gets its own existence check,
                        // independent of whether the database folder was created.
                        string rutaLog = Path.Combine(carpetaLog, "ErrorSQLite.txt");

                        if (!Directory.Exists(carpetaLog))
                        {
                            Directory.CreateDirectory(carpetaLog);
                        }

                        File.AppendAllText(rutaLog, $"[{DateTime.Now}] Error al conectar a SQLite: {exCopia.Message}{Environment.NewLine}");
                    }
                    catch (Exception exLog)
                    {
                        Console.WriteLine("⚠️ No se pudo escribir el archivo de error: " + exLog.Message);
                    }

                    return false;
                }

                // === 4️⃣ Conexión a la base ya verificada ===
                string carpeta = @"C:\DORROLOR\BD_Biomarker";
                // Rebuilds the same path as rutaDestino and RutaDbLocal; if these drift apart, the
                // schema check and the later queries would work on different files.
                string databasePath = Path.Combine(carpeta, "BiomarkerLocal.db");

                // The checks above ensure the file already exists at this path before it is
                // opened.
                conexion = new SQLiteConnection($"Data Source={databasePath};Version=3;");
                conexion.Open();

                // CrearTablas needs conexion open. It rethrows on failure, so the catch below
                // reports the error with a message box and returns false.
                CrearTablas(); // verifica las tablas
                Console.WriteLine("Conexión a la base de datos local exitosa.");
                // The shared connection is left closed; the methods that use it call Open
                // themselves.
                conexion.Close();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al conectar a la base de datos local: " + ex.Message);
                MessageBox.Show("Error al conectar a la base de datos local: " + ex.Message,
                                "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }


        // 1) Ruta segura a la DB
        private static string RutaDbLocal()
        {
            // Same path Conectar builds. GuardarFaceConfig, LeerFaceConfig, both Consulta methods
            // and ValidarUsuario open their own connections through this.
            return @"C:\DORROLOR\BD_Biomarker\BiomarkerLocal.db"; // misma ruta que ya usas
        }

        /// <summary>
        /// Looks the name up in SQLite's sqlite_master catalog. ExecuteScalar returns null when no
        /// row matches, so any non-null result (the constant 1) means the table exists.
        /// </summary>
        private static bool TableExists(SQLiteConnection cn, string table)
        {
            using (var cmd = new SQLiteCommand(
                "SELECT 1 FROM sqlite_master WHERE type='table' AND name=@t LIMIT 1;", cn))
            {
                cmd.Parameters.AddWithValue("@t", table);
                return cmd.ExecuteScalar() != null;
            }
        }

        private static bool ColumnExists(SQLiteConnection cn, string table, string column)
        {
            using (var cmd = new SQLiteCommand($"PRAGMA table_info({table});", cn))
            using (var rd = cmd.ExecuteReader())
            {
                while (rd.Read())
                {
                    var name = rd["name"]?.ToString();
                    if (string.Equals(name, column, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each CREATE statement also has IF NOT EXISTS; checking first lets the console log tell a
        /// new table from an existing one. An existing table's columns are not compared here;
        /// EnsureColumn handles that.
        /// </summary>
        private static void EnsureTable(SQLiteConnection cn, string createSql, string table)
        {
            if (!TableExists(cn, table))
            {
                using (var cmd = new SQLiteCommand(createSql, cn))
                    cmd.ExecuteNonQuery();

                Console.WriteLine($"[SQLite] Tabla creada: {table}");
            }
            else
            {
                Console.WriteLine($"[SQLite] Tabla ya existía: {table}");
            }
        }

        /// <summary>
        /// ALTER TABLE runs only when ColumnExists finds no column of that name, so repeated calls
        /// on every start change nothing once the column is there. For example, a
        /// CONFIGURACION_LOCAL without FR_AutoMode gets it added as INTEGER, with NULL in the rows
        /// already stored.
        /// </summary>
        private static void EnsureColumn(SQLiteConnection cn, string table, string column, string typeAndConstraints)
        {
            // Ej: EnsureColumn(cn, "Marcas_Locales", "Marca_aTiempo", "INTEGER");
            if (!ColumnExists(cn, table, column))
            {
                using (var cmd = new SQLiteCommand($"ALTER TABLE {table} ADD COLUMN {column} {typeAndConstraints};", cn))
                    cmd.ExecuteNonQuery();

                Console.WriteLine($"[SQLite] Columna agregada: {table}.{column} ({typeAndConstraints})");
            }
        }

        /// <summary>
        /// Applies EnsureColumn to each (Name, Type) pair in order. An exception on one pair stops
        /// the remaining pairs and propagates to the caller.
        /// </summary>
        private static void EnsureColumns(SQLiteConnection cn, string table, (string Name, string Type)[] cols)
        {
            foreach (var c in cols)
                EnsureColumn(cn, table, c.Name, c.Type);
        }

        /// <summary>
        /// Runs on the conexion that Conectar has opened: first it makes sure all three tables
        /// exist, then it adds any listed column that is missing. On a brand-new database the
        /// CREATE statements already hold every column of the first three lists, so ALTER adds only
        /// Periodo, Offset and the FR_ columns to CONFIGURACION_LOCAL. Any exception is logged and
        /// rethrown, so Conectar reports it and returns false.
        /// </summary>
        private void CrearTablas()
        {
            try
            {
                // --- Definiciones "base" (por si la tabla no existe y se crea desde cero) ---
                string createPersonaLocal = @"
CREATE TABLE IF NOT EXISTS Personal_local (
    IDPersonal_local        INTEGER PRIMARY KEY AUTOINCREMENT,
    Personal_id             INTEGER,
    Personal_id_bio         INTEGER,
    Personal_Emp            TEXT(8),
    Personal_Nombre         TEXT(200),
    Personal_Estado         INTEGER,
    Personal_EstMarca       INTEGER,
    Personal_localSincr     BOOLEAN DEFAULT 0,
    Personal_huella         TEXT(50000),
    Personal_Documento      TEXT(50),
    Hora_entrada            TIME,
    Hora_salida             TIME,
    Inicio_int1             TIME,
    Fin_int1                TIME,
    Inicio_almuerzo         TIME,
    Fin_almuerzo            TIME,
    Inicio_int2             TIME,
    Fin_int2                TIME,
    Personal_rostro         BLOB,
    Personal_rostro_validador BLOB,
    Personal_rostroSincr    BOOLEAN DEFAULT 0
);";

                string createMarcasLocales = @"
CREATE TABLE IF NOT EXISTS Marcas_Locales (
    IDMarcas_Locales    INTEGER PRIMARY KEY AUTOINCREMENT,
    Personal_id         INTEGER,
    Personal_id_bio     INTEGER,
    Personal_Emp        TEXT(8),
    PersFecha           DATE,
    PersHora            TIME,
    EstadoEnvio         INTEGER DEFAULT 0,
    Codigo_marca        INTEGER,
    Marca_aTiempo       INTEGER
);";

                string createConfLocal = @"
CREATE TABLE IF NOT EXISTS CONFIGURACION_LOCAL (
    IDCONFIGURACION_LOCAL        INTEGER PRIMARY KEY AUTOINCREMENT,
    Empresa_ID                   TEXT(10),
    Config_nombreEmp             TEXT(200),
    Config_Nombre                TEXT(200),
    Config_pass                  TEXT(200),
    Config_utilizaMarcadactilar  BOOLEAN DEFAULT 0,
    Config_sinMarcador           BOOLEAN DEFAULT 0,
    Config_InicioAutomatico      INTEGER DEFAULT 0,
    Config_utilizaCamara         BOOLEAN DEFAULT 0,
    Config_CameraIndex           INTEGER DEFAULT 0
);";

                // --- 1) Asegurar tablas ---
                EnsureTable(conexion, createConfLocal, "CONFIGURACION_LOCAL");
                EnsureTable(conexion, createPersonaLocal, "Personal_local");
                EnsureTable(conexion, createMarcasLocales, "Marcas_Locales");

                // --- 2) Asegurar columnas nuevas (para BDs que ya existían del modelo viejo) ---
                // Personal_local (por si alguna parte usa Personal_id_bio o rostro_validador)
                EnsureColumns(conexion, "Personal_local", new[]
                {
            ("IDPersonal_local", "INTEGER PRIMARY KEY AUTOINCREMENT"),
            ("Personal_id", "INTEGER"),
            ("Personal_id_bio", "INTEGER"),
            ("Personal_Emp", "TEXT(8)"),
            ("Personal_Nombre", "TEXT(200)"),
            ("Personal_Estado", "INTEGER"),
            ("Personal_EstMarca", "INTEGER"),
            ("Personal_localSincr", "BOOLEAN DEFAULT 0"),
            ("Personal_huella", "TEXT(50000)"),
            ("Personal_Documento", "TEXT(50)"),
            ("Hora_entrada", "TIME"),
            ("Hora_salida", "TIME"),
            ("Inicio_int1", "TIME"),
            ("Fin_int1", "TIME"),
            ("Inicio_almuerzo", "TIME"),
            ("Fin_almuerzo", "TIME"),
            ("Inicio_int2", "TIME"),
            ("Fin_int2", "TIME"),
            ("Personal_rostro", "BLOB"),
            ("Personal_rostro_validador", "BLOB"),
            ("Personal_rostroSincr", "BOOLEAN DEFAULT 0"),
        });

                // Marcas_Locales
                EnsureColumns(conexion, "Marcas_Locales", new[]
                {
            ("IDMarcas_Locales", "INTEGER PRIMARY KEY AUTOINCREMENT"),
            ("Personal_id", "INTEGER"),
            ("Personal_id_bio", "INTEGER"),
            ("Personal_Emp", "TEXT(8)"),
            ("PersFecha", "DATE"),
            ("PersHora", "TIME"),
            ("EstadoEnvio", "INTEGER DEFAULT 0"),
            ("Codigo_marca", "INTEGER"),
            ("Marca_aTiempo", "INTEGER"),
        });

                // CONFIGURACION_LOCAL (por si aún no existe alguna columna)
                EnsureColumns(conexion, "CONFIGURACION_LOCAL", new[]
                {
            ("IDCONFIGURACION_LOCAL", "INTEGER PRIMARY KEY AUTOINCREMENT"),
            ("Empresa_ID", "TEXT(10)"),
            ("Config_nombreEmp", "TEXT(200)"),
            ("Config_Nombre", "TEXT(200)"),
            ("Config_pass", "TEXT(200)"),
            ("Config_utilizaMarcadactilar", "BOOLEAN DEFAULT 0"),
            ("Config_sinMarcador", "BOOLEAN DEFAULT 0"),
            ("Config_InicioAutomatico", "INTEGER DEFAULT 0"),
            ("Config_utilizaCamara", "BOOLEAN DEFAULT 0"),
            ("Config_CameraIndex", "INTEGER DEFAULT 0"),
            ("Periodo", "INTEGER"),
            ("Offset", "INTEGER"),
        });
                // These FR_ columns hold the face settings written by GuardarFaceConfig and read
                // by LeerFaceConfig. None of them is in the CREATE statement, so each is added
                // here with NULL in existing rows; LeerFaceConfig keeps its defaults for those
                // NULLs.
                EnsureColumns(conexion, "CONFIGURACION_LOCAL", new[]
                {
            ("FR_MinSkinPct", "REAL"),
            ("FR_MinSharpness", "REAL"),
            ("FR_CenterRoiRatio", "REAL"),
            ("FR_OverlayPadding", "INTEGER"),
            ("FR_OverlayThickness", "INTEGER"),
            ("FR_OverlayAspect", "REAL"),
            ("FR_OverlayYOffsetPct", "REAL"),
            ("FR_ShotsPerAttempt", "INTEGER"),
            ("FR_ShotIntervalMs", "INTEGER"),
            ("FR_FaceStableMs", "INTEGER"),
            ("FR_AutoMode", "INTEGER"),
            ("FR_RequireFaceInFrame", "INTEGER"),
        });


                Console.WriteLine("Tablas/columnas verificadas correctamente.");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al crear/verificar tablas: " + ex.Message);
                // Rethrown so Conectar's outer catch shows the message box and returns false.
                throw;
            }
        }



        /// <summary>
        /// Inserta o actualiza el registro para esta empresa.
        /// </summary>
        public bool GuardarFaceConfig(FaceConfigDto cfg)
        {
            // A null config is rejected before any database access.
            if (cfg == null) return false;

            try
            {
                string dbPath = RutaDbLocal();
                using (var cn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
                {
                    cn.Open();

                    // 1) ¿Existe registro para esta empresa?
                    int existe = 0;
                    // Counts rows with the trimmed company id to choose between UPDATE and INSERT.
                    // When Globales.EmpresaID is null the empty string is used, so the INSERT
                    // branch writes a row with an empty Empresa_ID unless one already exists.
                    using (var cmdExist = new SQLiteCommand(
                        "SELECT COUNT(*) FROM CONFIGURACION_LOCAL WHERE Empresa_ID = @e;", cn))
                    {
                        cmdExist.Parameters.AddWithValue("@e", (Globales.EmpresaID ?? "").Trim());
                        existe = Convert.ToInt32(cmdExist.ExecuteScalar());
                    }

                    // 2) Armar SQL
                    string sql;
                    if (existe > 0)
                    {
                        // If several rows share the id, the UPDATE changes all of them.
                        sql = @"
UPDATE CONFIGURACION_LOCAL
   SET FR_MinSkinPct         = @MinSkinPct,
       FR_MinSharpness       = @MinSharpness,
       FR_CenterRoiRatio     = @CenterRoiRatio,
       FR_OverlayPadding     = @OverlayPadding,
       FR_OverlayThickness   = @OverlayThickness,
       FR_OverlayAspect      = @OverlayAspect,
       FR_OverlayYOffsetPct  = @OverlayYOffsetPct,
       FR_ShotsPerAttempt    = @ShotsPerAttempt,
       FR_ShotIntervalMs     = @ShotIntervalMs,
       FR_FaceStableMs       = @FaceStableMs,
       FR_AutoMode           = @AutoMode,
       FR_RequireFaceInFrame = @RequireFaceInFrame
 WHERE Empresa_ID = @EmpresaID;";
                    }
                    else
                    {
                        // The INSERT fills only Empresa_ID and the FR_ columns; the other columns
                        // take their declared defaults or NULL.
                        sql = @"
INSERT INTO CONFIGURACION_LOCAL
( Empresa_ID,
  FR_MinSkinPct, FR_MinSharpness, FR_CenterRoiRatio,
  FR_OverlayPadding, FR_OverlayThickness, FR_OverlayAspect, FR_OverlayYOffsetPct,
  FR_ShotsPerAttempt, FR_ShotIntervalMs, FR_FaceStableMs,
  FR_AutoMode, FR_RequireFaceInFrame )
VALUES
( @EmpresaID,
  @MinSkinPct, @MinSharpness, @CenterRoiRatio,
  @OverlayPadding, @OverlayThickness, @OverlayAspect, @OverlayYOffsetPct,
  @ShotsPerAttempt, @ShotIntervalMs, @FaceStableMs,
  @AutoMode, @RequireFaceInFrame );";
                    }

                    // 3) Ejecutar
                    using (var cmd = new SQLiteCommand(sql, cn))
                    {
                        // The same trimmed value as in the existence check, so the WHERE clause
                        // finds the rows that were counted; for example " 12 " becomes "12" in
                        // both places.
                        cmd.Parameters.AddWithValue("@EmpresaID", (Globales.EmpresaID ?? "").Trim());
                        cmd.Parameters.AddWithValue("@MinSkinPct", cfg.MinSkinPct);
                        cmd.Parameters.AddWithValue("@MinSharpness", cfg.MinSharpness);
                        cmd.Parameters.AddWithValue("@CenterRoiRatio", cfg.CenterRoiRatio);
                        cmd.Parameters.AddWithValue("@OverlayPadding", cfg.OverlayPadding);
                        cmd.Parameters.AddWithValue("@OverlayThickness", cfg.OverlayThickness);
                        cmd.Parameters.AddWithValue("@OverlayAspect", cfg.OverlayAspect);
                        cmd.Parameters.AddWithValue("@OverlayYOffsetPct", cfg.OverlayYOffsetPct);
                        cmd.Parameters.AddWithValue("@ShotsPerAttempt", cfg.ShotsPerAttempt);
                        cmd.Parameters.AddWithValue("@ShotIntervalMs", cfg.ShotIntervalMs);
                        cmd.Parameters.AddWithValue("@FaceStableMs", cfg.FaceStableMs);
                        // Booleans are stored as 1 or 0, which LeerFaceConfig turns back into bool
                        // by testing for non-zero.
                        cmd.Parameters.AddWithValue("@AutoMode", cfg.AutoMode ? 1 : 0);
                        cmd.Parameters.AddWithValue("@RequireFaceInFrame", cfg.RequireFaceInFrame ? 1 : 0);

                        int rows = cmd.ExecuteNonQuery();
                        // True when the UPDATE or INSERT touched at least one row; an exception is
                        // logged and gives false.
                        return rows > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error GuardarFaceConfig: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Lee la config actual desde la BD (por Empresa_ID).
        /// </summary>
        public FaceConfigDto LeerFaceConfig()
        {
            // Starts from the DTO's own defaults. A missing row, a NULL column or a thrown
            // exception leaves those values in place, so the method returns an object and not
            // null.
            var dto = new FaceConfigDto(); // defaults
            try
            {
                string dbPath = RutaDbLocal();
                using (var cn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
                {
                    cn.Open();

                    // The column order in this SELECT fixes the ordinals 0 to 11 read below;
                    // reordering one side without the other puts values into the wrong fields.
                    using (var cmd = new SQLiteCommand(@"
SELECT
    FR_MinSkinPct, FR_MinSharpness, FR_CenterRoiRatio,
    FR_OverlayPadding, FR_OverlayThickness, FR_OverlayAspect, FR_OverlayYOffsetPct,
    FR_ShotsPerAttempt, FR_ShotIntervalMs, FR_FaceStableMs,
    FR_AutoMode, FR_RequireFaceInFrame
FROM CONFIGURACION_LOCAL
WHERE Empresa_ID = @EmpresaID
LIMIT 1;", cn))
                    {
                        cmd.Parameters.AddWithValue("@EmpresaID", (Globales.EmpresaID ?? "").Trim());

                        using (var rd = cmd.ExecuteReader())
                        {
                            // Only the first matching row is read; with no row every field keeps
                            // its default.
                            if (rd.Read())
                            {
                                dto.MinSkinPct = rd.IsDBNull(0) ? dto.MinSkinPct : Convert.ToDouble(rd.GetValue(0));
                                dto.MinSharpness = rd.IsDBNull(1) ? dto.MinSharpness : Convert.ToDouble(rd.GetValue(1));
                                // Convert.ToSingle narrows the stored double; for example a stored
                                // 0.6 comes back as the nearest float value.
                                dto.CenterRoiRatio = rd.IsDBNull(2) ? dto.CenterRoiRatio : Convert.ToSingle(rd.GetValue(2));

                                dto.OverlayPadding = rd.IsDBNull(3) ? dto.OverlayPadding : Convert.ToInt32(rd.GetValue(3));
                                dto.OverlayThickness = rd.IsDBNull(4) ? dto.OverlayThickness : Convert.ToInt32(rd.GetValue(4));
                                dto.OverlayAspect = rd.IsDBNull(5) ? dto.OverlayAspect : Convert.ToSingle(rd.GetValue(5));
                                dto.OverlayYOffsetPct = rd.IsDBNull(6) ? dto.OverlayYOffsetPct : Convert.ToSingle(rd.GetValue(6));

                                dto.ShotsPerAttempt = rd.IsDBNull(7) ? dto.ShotsPerAttempt : Convert.ToInt32(rd.GetValue(7));
                                dto.ShotIntervalMs = rd.IsDBNull(8) ? dto.ShotIntervalMs : Convert.ToInt32(rd.GetValue(8));
                                dto.FaceStableMs = rd.IsDBNull(9) ? dto.FaceStableMs : Convert.ToInt32(rd.GetValue(9));

                                // Any non-zero integer counts as true, so a stored 2 reads as
                                // true, the same as 1.
                                dto.AutoMode = rd.IsDBNull(10) ? dto.AutoMode : (Convert.ToInt32(rd.GetValue(10)) != 0);
                                dto.RequireFaceInFrame = rd.IsDBNull(11) ? dto.RequireFaceInFrame : (Convert.ToInt32(rd.GetValue(11)) != 0);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error LeerFaceConfig: " + ex.Message);
            }

            return dto;
        }

        /// <summary>
        /// Uses the shared conexion, so Conectar must have run first; otherwise the null reference
        /// is caught and the method returns false. If the id is already present it returns false
        /// without inserting, so each id is registered only once. The INSERT sets Empresa_ID,
        /// Periodo, login name and password; the reader, camera and face settings stay at their
        /// column defaults.
        /// </summary>
        public bool GuardarEmpresa(string empresaID, int periodo, string txtUsuario, string txtPassword)
        {
            try
            {
                conexion.Open();

                // 🔹 Verificar si la empresa ya está registrada
                string consultaExistencia = "SELECT COUNT(*) FROM CONFIGURACION_LOCAL WHERE Empresa_ID = @empresaID;";
                using (SQLiteCommand comando = new SQLiteCommand(consultaExistencia, conexion))
                {
                    comando.Parameters.AddWithValue("@empresaID", empresaID);
                    int cantidad = Convert.ToInt32(comando.ExecuteScalar());

                    if (cantidad > 0)
                    {
                        Console.WriteLine("La empresa ya está registrada en SQLite.");
                        return false; // Si está registrada, detenemos el registro
                    }
                }

                // 🔹 Registrar empresa en SQLite
                string query = @"INSERT INTO CONFIGURACION_LOCAL (Empresa_ID, Periodo, Config_Nombre, Config_pass) 
                         VALUES (@empresaID, @periodo, @nombre, @pass);";

                using (SQLiteCommand comando = new SQLiteCommand(query, conexion))
                {
                    comando.Parameters.AddWithValue("@empresaID", empresaID);
                    comando.Parameters.AddWithValue("@periodo", periodo);
                    comando.Parameters.AddWithValue("@nombre", txtUsuario);
                    comando.Parameters.AddWithValue("@pass", txtPassword);

                    comando.ExecuteNonQuery();
                    Console.WriteLine("Empresa registrada correctamente en SQLite.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error al guardar la empresa en SQLite: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Reads the first row with a non-null Empresa_ID, copies its id and company name into
        /// Globales, and returns the id. It returns null when no such row exists or the query
        /// fails, and in those cases Globales is not changed. Lookups keyed by Globales.EmpresaID
        /// rely on this having set it.
        /// </summary>
        public string ObtenerEmpresaID()
        {
            try
            {
                // Path.Combine with a single argument returns it unchanged, so direccionDB is the
                // same literal path.
                String rutaBaseDatos = @"C:\DORROLOR\BD_Biomarker\BiomarkerLocal.db",
                direccionDB = Path.Combine(rutaBaseDatos);
                string connectionString = $"Data Source={direccionDB};Version=3;";

                // This local conexion hides the shared field, so the shared connection is not used
                // or changed here.
                using (SQLiteConnection conexion = new SQLiteConnection(connectionString))
                {
                    conexion.Open();

                    string query = "SELECT Empresa_ID, Config_nombreEmp FROM CONFIGURACION_LOCAL WHERE Empresa_ID IS NOT NULL;";
                    using (SQLiteCommand comando = new SQLiteCommand(query, conexion))
                    using (SQLiteDataReader reader = comando.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // Obtener el valor de Empresa_ID y Config_nombreEmp como string
                            string empresaID = reader["Empresa_ID"].ToString();
                            // A NULL company name becomes an empty string, because
                            // DBNull.ToString() returns an empty string.
                            string configNombreEmp = reader["Config_nombreEmp"].ToString();

                            // Asignar los valores obtenidos a las variables globales
                            Globales.EmpresaID = empresaID;
                            Globales.EmpresaName = configNombreEmp;

                            // Mostrar los valores en la consola para verificar
                            Console.WriteLine("Empresa_ID encontrado: " + empresaID);
                            Console.WriteLine("Nombre de empresa encontrado: " + configNombreEmp);

                            return empresaID; // Devuelve el ID de la empresa como string
                        }
                        else
                        {
                            Console.WriteLine("No se encontró ningún registro con Empresa_ID.");
                            return null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error al obtener Empresa_ID: {ex.Message}");
                return null;
            }
        }


        /// <summary>
        /// Sets the login name and password for the current company. TRIM(Empresa_ID) is compared
        /// with the trimmed global id, so a stored id with surrounding spaces still matches. Uses
        /// the shared conexion from Conectar and closes it in finally on every path; returns true
        /// only when a row changed.
        /// </summary>
        public bool ActualizarUsuario(string usuario, string password)
        {
            try
            {
                string query = @"UPDATE CONFIGURACION_LOCAL 
                         SET Config_Nombre = @usuario, Config_pass = @password
                         WHERE TRIM(Empresa_ID) = @empresaId";

                conexion.Open();

                using (SQLiteCommand cmd = new SQLiteCommand(query, conexion))
                {
                    cmd.Parameters.AddWithValue("@usuario", usuario);
                    cmd.Parameters.AddWithValue("@password", password);
                    cmd.Parameters.AddWithValue("@empresaId", Globales.EmpresaID?.Trim() ?? "");

                    int filasAfectadas = cmd.ExecuteNonQuery();
                    return filasAfectadas > 0;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error en ActualizarUsuario: " + ex.Message);
                return false;
            }
            finally
            {
                if (conexion.State == System.Data.ConnectionState.Open)
                    conexion.Close();
            }
        }

        /// <summary>
        /// Writes the reader, camera and auto-start settings for the current company. Only when a
        /// row was updated does it copy three of them into Globales and add or remove the startup
        /// shortcut. The auto-start flag is stored but not copied into Globales, and camIndex is
        /// stored as given.
        /// </summary>
        public bool ActualizarConfiguracionLector(bool usaLector, bool soloMarcar, bool IniciarProg, bool usaCamara, int camIndex)
        {
            try
            {
                string query = @"UPDATE CONFIGURACION_LOCAL 
                         SET Config_utilizaMarcadactilar = @usaLector, 
                             Config_sinMarcador = @soloMarcar,
                             Config_InicioAutomatico = @InicioAut, Config_utilizaCamara = @usaCamara, Config_CameraIndex = @camIndex
                         WHERE Empresa_ID = @empresaId;";

                conexion.Open(); // abrir conexión

                using (SQLiteCommand cmd = new SQLiteCommand(query, conexion))
                {
                    cmd.Parameters.AddWithValue("@usaLector", usaLector ? 1 : 0);
                    cmd.Parameters.AddWithValue("@soloMarcar", soloMarcar ? 1 : 0);
                    cmd.Parameters.AddWithValue("@InicioAut", IniciarProg ? 1 : 0);
                    cmd.Parameters.AddWithValue("@usaCamara", usaCamara ? 1 : 0);
                    cmd.Parameters.AddWithValue("@camIndex", camIndex);
                    cmd.Parameters.AddWithValue("@empresaId", Globales.EmpresaID?.Trim() ?? "");

                    int filas = cmd.ExecuteNonQuery();
                    // No matching row, for example when Globales.EmpresaID is unset, leaves
                    // Globales and the shortcut unchanged and returns false.
                    if (filas > 0)
                    {
                        // Actualizar variables globales también
                        Globales.UtilizaLectorHuella = usaLector;
                        Globales.UtilizaCamara = usaCamara;
                        Globales.SoloMarcarConHuella = soloMarcar;

                        // Ejecutar acciones según el estado del check
                        if (IniciarProg)
                        {
                            // This runs after the UPDATE has been committed; if shortcut handling
                            // throws, the catch below returns false even though the row was
                            // changed. The remove branch shows its message on every successful
                            // save with the flag off, while creation shows one only when it
                            // actually creates the shortcut.
                            CrearAccesoDirectoInicio();
                        }
                        else
                        {
                            EliminarAccesoDirectoInicio();
                        }
                    }

                    return filas > 0;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al actualizar configuración de lector: " + ex.Message);
                return false;
            }
            finally
            {
                // Closes the shared connection whether the update succeeded, matched nothing or
                // threw.
                if (conexion.State == System.Data.ConnectionState.Open)
                    conexion.Close();
            }
        }

        /// <summary>
        /// Puts BiomarkerDesktop.lnk in the current user's Startup folder, pointing at the running
        /// executable and its folder. An existing file with that name counts as done, and the
        /// method returns without a message.
        /// </summary>
        private void CrearAccesoDirectoInicio()
        {
            string startupFolder = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            string shortcutPath = Path.Combine(startupFolder, "BiomarkerDesktop.lnk");

            // Verificar si el acceso directo ya existe
            if (File.Exists(shortcutPath))
                return;

            // Crear acceso directo con método COM
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
            // The COM object is created from its class id and used through dynamic binding, so
            // CreateShortcut, the property names and Save are resolved only at run time and fail
            // there if missing.
            dynamic shortcut = shell.CreateShortcut(shortcutPath);
            shortcut.TargetPath = Application.ExecutablePath;
            shortcut.WorkingDirectory = Path.GetDirectoryName(Application.ExecutablePath);
            shortcut.WindowStyle = 1;
            shortcut.Description = "Iniciar BiomarkerDesktop al iniciar sesión";
            shortcut.Save();

            MessageBox.Show("Ahora, el programa se iniciará automáticamente al iniciar sesión.",
                            "Éxito", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Deletes the shortcut if it is there; the confirmation message appears even when there
        /// was nothing to delete.
        /// </summary>
        private void EliminarAccesoDirectoInicio()
        {
            string startupFolder = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            string shortcutPath = Path.Combine(startupFolder, "BiomarkerDesktop.lnk");

            // Si el acceso directo existe, lo eliminamos
            if (File.Exists(shortcutPath))
            {
                File.Delete(shortcutPath);
            }

            MessageBox.Show("Ahora, el programa ya no se iniciará automáticamente al iniciar sesión.",
                            "Éxito", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }


        /// <summary>
        /// Reads the two reader flags for the current company into the out parameters; COALESCE
        /// turns NULL into 0, so an unset flag reads false. Returns true only when a row was found;
        /// with no row or an error both outs stay false and it returns false, so the return value
        /// separates a missing row from flags that are stored as off.
        /// </summary>
        public bool ConsultaUtilizaMarcador(out bool UTILIZA, out bool SOLOHUELLA)
        {
            UTILIZA = false;
            SOLOHUELLA = false;

            try
            {
                string dbPath = RutaDbLocal();
                using (var cn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
                {
                    cn.Open();

                    using (var cmd = new SQLiteCommand(@"
                SELECT COALESCE(Config_utilizaMarcadactilar,0),
                       COALESCE(Config_sinMarcador,0)
                FROM CONFIGURACION_LOCAL
                WHERE Empresa_ID = @empresaId
                LIMIT 1;", cn))
                    {
                        cmd.Parameters.AddWithValue("@empresaId", Globales.EmpresaID?.Trim() ?? "");

                        using (var rd = cmd.ExecuteReader())
                        {
                            if (rd.Read())
                            {
                                UTILIZA = Convert.ToInt32(rd.GetValue(0)) != 0;
                                SOLOHUELLA = Convert.ToInt32(rd.GetValue(1)) != 0;
                                return true;
                            }
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al consultar configuración de lector: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Same pattern for the camera flag and index. COALESCE already replaces NULL with 0, so
        /// the IsDBNull check on the index is never true here, and GetInt32 reads the stored value.
        /// With no row or an error the outs stay false and 0.
        /// </summary>
        public bool ConsultaUtilizaCamara(out bool SOLOROSTRO, out int CAMERAINDEX)
        {
            SOLOROSTRO = false;
            CAMERAINDEX = 0;

            try
            {
                string dbPath = RutaDbLocal();
                using (var cn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
                {
                    cn.Open();

                    using (var cmd = new SQLiteCommand(@"
                SELECT COALESCE(Config_utilizaCamara,0),
                       COALESCE(Config_CameraIndex,0)
                FROM CONFIGURACION_LOCAL
                WHERE Empresa_ID = @empresaId
                LIMIT 1;", cn))
                    {
                        cmd.Parameters.AddWithValue("@empresaId", Globales.EmpresaID?.Trim() ?? "");

                        using (var rd = cmd.ExecuteReader())
                        {
                            if (rd.Read())
                            {
                                SOLOROSTRO = Convert.ToInt32(rd.GetValue(0)) != 0;
                                CAMERAINDEX = rd.IsDBNull(1) ? 0 : rd.GetInt32(1);

                                return true;
                            }
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al consultar configuración de cámara: " + ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Verifica usuario y contraseña del administrador de la empresa actual.
        /// </summary>
        public bool ValidarUsuario(string usuario, string password)
        {
            // True when a row of the current company has exactly this name and this password,
            // using SQLite's default case-sensitive equality; the company id is trimmed on both
            // sides as in ActualizarUsuario. Any error is logged and gives false.
            try
            {
                using (var cn = new SQLiteConnection($"Data Source={RutaDbLocal()};Version=3;"))
                {
                    cn.Open();

                    using (var cmd = new SQLiteCommand(@"
                SELECT COUNT(*)
                FROM CONFIGURACION_LOCAL
                WHERE TRIM(Empresa_ID) = @empresaId AND Config_Nombre = @usuario AND Config_pass = @password;", cn))
                    {
                        cmd.Parameters.AddWithValue("@empresaId", Globales.EmpresaID?.Trim() ?? "");
                        cmd.Parameters.AddWithValue("@usuario", usuario);
                        cmd.Parameters.AddWithValue("@password", password);
                        return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al validar usuario: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Finds Personal_id for a value that matches either the trimmed document or the bio id
        /// cast to text. For example "123" matches Personal_id_bio 123, but "0123" does not, since
        /// CAST(123 AS TEXT) is "123". With several matches, LIMIT 1 without ORDER BY takes
        /// whichever row SQLite returns first.
        /// </summary>
        public int ObtenerPersonalIdPorDocumentoOBio(string valor)
        {
            try
            {
                string ruta = @"C:\DORROLOR\BD_Biomarker\BiomarkerLocal.db";
                using (var con = new SQLiteConnection($"Data Source={ruta};Version=3;"))
                {
                    con.Open();
                    using (var cmd = new SQLiteCommand(@"
                SELECT Personal_id 
                FROM Personal_local
                WHERE TRIM(Personal_Documento) = @valor OR CAST(Personal_id_bio AS TEXT) = @valor
                LIMIT 1;", con))
                    {
                        cmd.Parameters.AddWithValue("@valor", valor.Trim());
                        // A NULL Personal_id comes back as DBNull, whose empty string fails
                        // TryParse, so the method falls through to 0. A null valor makes Trim
                        // throw, and that is caught below as well.
                        object res = cmd.ExecuteScalar();
                        if (res != null && int.TryParse(res.ToString(), out int id))
                            return id;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("❌ Error al obtener Personal_id: " + ex.Message);
            }
            // 0 means no match, an unparsable id, or an error; callers cannot tell these apart.
            return 0;
        }

        /// <summary>
        /// Closes the shared connection only if Conectar created it and it is open at this moment;
        /// otherwise it does nothing.
        /// </summary>
        public void CerrarConexion()
        {
            try
            {
                if (conexion != null && conexion.State == ConnectionState.Open)
                {
                    conexion.Close();
                    Console.WriteLine("Conexión SQLite cerrada correctamente.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al cerrar la conexión SQLite: " + ex.Message);
            }
        }

    }
}

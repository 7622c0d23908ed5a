/*
 * Copies data between the local SQLite file and the central database reached through ODBC. Schema
 * methods create missing central tables and columns. Upload methods read local rows flagged as
 * pending, push them, and clear the flag row by row. Download methods pull personnel and today's
 * check-ins into local tables. Every public method does nothing when no company is configured or
 * no central connection is returned, and it catches and logs its own exceptions. A failure
 * therefore stops only the rest of that method.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BiomarkerDesktop.Data
{
    /// <summary>
    /// Sincroniza la base local SQLite con la base central (SQL Server por ODBC). Cada método abre y
    /// cierra sus conexiones y registra sus errores sin cortar los pasos siguientes. Sin empresa
    /// configurada, o sin conexión central, los métodos no hacen nada.
    /// </summary>
    public class SincronizacionBD
    {
        /// <summary>
        /// Fixed path shared by every local read and write in this class.
        /// </summary>
        private static string RutaDbLocal =>
            Path.Combine(@"C:\DORROLOR\BD_Biomarker", "BiomarkerLocal.db");

        private static string CadenaLocal => $"Data Source={RutaDbLocal};Version=3;";

        /// <summary>
        /// A missing company yields "", which every public method treats as the signal to do
        /// nothing.
        /// </summary>
        private static string EmpresaID => Globales.EmpresaID?.Trim() ?? "";

        /// <summary>
        /// Column list used by AsegurarTabla both to create PERSONAL and to add any column it
        /// lacks.
        /// </summary>
        private static readonly (string Nombre, string Tipo)[] ColumnasPersonal =
        {
            ("PersId", "INT"), ("PersEmp", "VARCHAR(10)"), ("PersNom", "VARCHAR(200)"), ("PersNroBio", "INT"), ("PersCi", "VARCHAR(50)"),
            ("PersHoraIng", "TIME"), ("PersHoraSal", "TIME"), ("PersHoraIngAlm", "TIME"), ("PersHoraSalAlm", "TIME"),
            ("PersHoraIngInt1", "TIME"), ("PersHoraSalInt1", "TIME"), ("PersHoraIngInt2", "TIME"), ("PersHoraSalInt2", "TIME"),
            ("PersRostro", "VARBINARY(MAX)"),
        };

        // Horarios centrales y su columna local, el mismo orden que usa RegistrarMarcaHuella
        private static readonly (string Central, string Local)[] Horarios =
        {
            ("PersHoraIng", "Hora_entrada"), ("PersHoraSal", "Hora_salida"),
            ("PersHoraIngAlm", "Inicio_almuerzo"), ("PersHoraSalAlm", "Fin_almuerzo"),
            ("PersHoraIngInt1", "Inicio_int1"), ("PersHoraSalInt1", "Fin_int1"),
            ("PersHoraIngInt2", "Inicio_int2"), ("PersHoraSalInt2", "Fin_int2"),
        };

        /// <summary>
        /// The four schema methods differ only in the table name and column list they pass to
        /// AsegurarTabla.
        /// </summary>
        public void AsegurarTablaYEsquemaPersonal()
        {
            AsegurarTabla("PERSONAL", ColumnasPersonal);
        }

        public void AsegurarEsquemaTablaFingerPrintTemplates()
        {
            AsegurarTabla("FingerPrintTemplates", new[]
            {
                ("Id", "INT IDENTITY(1,1) PRIMARY KEY"), ("UserId", "INT"), ("Template", "VARCHAR(MAX)"), ("empresaid", "VARCHAR(10)"),
            });
        }

        public void AsegurarTablaYEsquemaHoraBio()
        {
            AsegurarTabla("HORABIO", new[]
            {
                ("PIN", "INT"), ("CHECKTIME", "DATETIME"), ("HoraBioEmp", "VARCHAR(10)"), ("Name", "VARCHAR(200)"),
                ("HoraBioDia", "DATETIME"), ("HorabioHora", "VARCHAR(8)"), ("HoraBioMarca", "INT"), ("HoraBioReg", "INT"),
                ("HoraBioPers", "INT"), ("HoraBioOri", "VARCHAR(5)"), ("HoraBioEst", "INT"), ("HoraBioApp", "INT"),
            });
        }

        public void AsegurarTablaYEsquemaHoraPers()
        {
            AsegurarTabla("HORAPERS", new[]
            {
                ("HoraPersEmp", "VARCHAR(10)"), ("HoraPersPers", "INT"), ("HoraPersDia", "DATETIME"),
            });
        }

        /// <summary>
        /// Nombre de la empresa y período desde EMPRESA hacia CONFIGURACION_LOCAL.
        /// </summary>
        public void SincronizarConfiguracion()
        {
            // For example, a company of "  12 " is trimmed to "12" before any query.
            if (EmpresaID == "") return;
            try
            {
                using var cx = new ConexionBD().ObtenerConexion();
                if (cx == null) return;

                string nombre = null;
                object periodo = DBNull.Value;
                // The central match drops spaces anywhere in both ids, while the local update
                // below only trims the ends.
                using (var cmd = new OdbcCommand("SELECT TOP 1 EmpNom, PerId FROM EMPRESA WHERE REPLACE(EmpId,' ','') = REPLACE(?,' ','');", cx))
                {
                    cmd.Parameters.AddWithValue("@empId", EmpresaID);
                    using var rd = cmd.ExecuteReader();
                    // If no company row matches, the method returns without touching the local
                    // table or the global name.
                    if (!rd.Read()) return;
                    nombre = rd["EmpNom"].ToString().Trim();
                    // A null PerId arrives as DBNull and is bound as NULL, so COALESCE keeps the
                    // local Periodo.
                    periodo = rd["PerId"];
                }

                using var cn = new SQLiteConnection(CadenaLocal);
                cn.Open();
                using (var cmd = new SQLiteCommand(@"UPDATE CONFIGURACION_LOCAL
                    SET Config_nombreEmp = @nombre, Periodo = COALESCE(@periodo, Periodo)
                    WHERE TRIM(Empresa_ID) = @empresaId;", cn))
                {
                    cmd.Parameters.AddWithValue("@nombre", nombre);
                    cmd.Parameters.AddWithValue("@periodo", periodo);
                    cmd.Parameters.AddWithValue("@empresaId", EmpresaID);
                    cmd.ExecuteNonQuery();
                }
                // Set whenever the local update runs, even if it matched no row.
                Globales.EmpresaName = nombre;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al sincronizar la configuración: " + ex.Message);
            }
        }

        /// <summary>
        /// Sube a FingerPrintTemplates las huellas locales pendientes (Personal_localSincr = 1).
        /// </summary>
        public void SincronizarHuellasDesdeSQLite()
        {
            if (EmpresaID == "") return;
            try
            {
                // Rows whose fingerprint is blank after trimming stay flagged and are never sent.
                var pendientes = LeerLocal(@"SELECT Personal_id, Personal_huella FROM Personal_local
                    WHERE Personal_localSincr = 1 AND IFNULL(TRIM(Personal_huella),'') <> '';",
                    rd => (Id: Convert.ToInt32(rd[0]), Huella: rd.GetString(1)));
                if (pendientes.Count == 0) return;

                using var cx = new ConexionBD().ObtenerConexion();
                if (cx == null) return;

                foreach (var p in pendientes)
                {
                    int filas;
                    // Update first; if no row exists for that user and company, the insert below
                    // creates one, so each user gets at most one new row per run.
                    using (var cmd = new OdbcCommand("UPDATE FingerPrintTemplates SET Template = ? WHERE UserId = ? AND RTRIM(LTRIM(empresaid)) = ?;", cx))
                    {
                        cmd.Parameters.AddWithValue("@template", p.Huella);
                        cmd.Parameters.AddWithValue("@userId", p.Id);
                        cmd.Parameters.AddWithValue("@empresa", EmpresaID);
                        filas = cmd.ExecuteNonQuery();
                    }
                    if (filas == 0)
                    {
                        using var cmd = new OdbcCommand("INSERT INTO FingerPrintTemplates (UserId, Template, empresaid) VALUES (?, ?, ?);", cx);
                        cmd.Parameters.AddWithValue("@userId", p.Id);
                        cmd.Parameters.AddWithValue("@template", p.Huella);
                        cmd.Parameters.AddWithValue("@empresa", EmpresaID);
                        cmd.ExecuteNonQuery();
                    }
                    // Each flag is cleared on its own connection right after its upload, so an
                    // exception later keeps the earlier rows marked as sent and leaves the rest
                    // pending.
                    MarcarEnviado("UPDATE Personal_local SET Personal_localSincr = 0 WHERE Personal_id = @id;", p.Id);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al sincronizar huellas: " + ex.Message);
            }
        }

        /// <summary>
        /// Envía a HORABIO las marcas locales pendientes (EstadoEnvio = 1), de la más antigua a la más
        /// nueva, con RegistrarMarcaHuella, que además marca la fila local como enviada.
        /// </summary>
        public void SincronizarMarcasLocales()
        {
            if (EmpresaID == "") return;
            try
            {
                // Oldest first by date, time and id. The time is rebuilt as a single "date time"
                // string that must be in yyyy-MM-dd HH:mm:ss form.
                var pendientes = LeerLocal(@"SELECT IDMarcas_Locales, Personal_id, PersFecha || ' ' || PersHora
                    FROM Marcas_Locales WHERE EstadoEnvio = 1
                    ORDER BY PersFecha, PersHora, IDMarcas_Locales;",
                    rd => (IdMarca: Convert.ToInt32(rd[0]), Personal: Convert.ToInt32(rd[1]), FechaHora: rd.GetString(2)));
                if (pendientes.Count == 0) return;

                using var cx = new ConexionBD().ObtenerConexion();
                if (cx == null) return;

                // The central connection is shared by every pending check-in; no local flag is
                // changed in this method.
                var registrar = new RegistrarMarcaHuella(cx, null);
                foreach (var m in pendientes)
                {
                    // A row in any other format throws here, and the outer catch then skips every
                    // later check-in until the next run.
                    DateTime fechaHora = DateTime.ParseExact(m.FechaHora, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    registrar.RegistrarMarca(m.Personal, m.IdMarca, fechaHora);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al sincronizar marcas locales: " + ex.Message);
            }
        }

        /// <summary>
        /// Sube a PERSONAL.PersRostro los rostros locales pendientes (Personal_rostroSincr = 1).
        /// </summary>
        public void SincronizarRostrosDesdeSQLite()
        {
            if (EmpresaID == "") return;
            try
            {
                // Local rows must have a non-empty stored face to be picked up, as written by
                // FaceRecognitionManager.EnrollAsync.
                var pendientes = LeerLocal(@"SELECT Personal_id, Personal_rostro FROM Personal_local
                    WHERE Personal_rostroSincr = 1 AND Personal_rostro IS NOT NULL AND LENGTH(Personal_rostro) > 0;",
                    rd => (Id: Convert.ToInt32(rd[0]), Rostro: (byte[])rd[1]));
                if (pendientes.Count == 0) return;

                using var cx = new ConexionBD().ObtenerConexion();
                if (cx == null) return;

                foreach (var p in pendientes)
                {
                    using var cmd = new OdbcCommand("UPDATE PERSONAL SET PersRostro = ? WHERE PersId = ? AND RTRIM(LTRIM(PersEmp)) = ?;", cx);
                    cmd.Parameters.AddWithValue("@rostro", p.Rostro);
                    cmd.Parameters.AddWithValue("@persId", p.Id);
                    cmd.Parameters.AddWithValue("@empresa", EmpresaID);
                    // There is no insert: if PersId and company match no central row, the flag
                    // stays set and the face is retried on every run.
                    if (cmd.ExecuteNonQuery() > 0)
                        MarcarEnviado("UPDATE Personal_local SET Personal_rostroSincr = 0 WHERE Personal_id = @id;", p.Id);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al sincronizar rostros: " + ex.Message);
            }
        }

        /// <summary>
        /// Trae el personal de la empresa a Personal_local (alta o actualización por Personal_id), con
        /// su huella central salvo que la local esté esperando subir.
        /// </summary>
        public void SincronizarPersonal()
        {
            if (EmpresaID == "") return;
            try
            {
                using var cx = new ConexionBD().ObtenerConexion();
                if (cx == null) return;

                // Maps user id to template; with ORDER BY Id, a later row for the same user
                // overwrites an earlier one, so the highest Id wins.
                var huellas = new Dictionary<int, string>();
                using (var cmd = new OdbcCommand("SELECT UserId, Template FROM FingerPrintTemplates WHERE RTRIM(LTRIM(empresaid)) = ? ORDER BY Id;", cx))
                {
                    cmd.Parameters.AddWithValue("@empresa", EmpresaID);
                    using var rd = cmd.ExecuteReader();
                    while (rd.Read())
                        if (!rd.IsDBNull(0) && !rd.IsDBNull(1))
                            huellas[Convert.ToInt32(rd[0])] = rd[1].ToString();
                }

                // Style 108 returns the time as hh:mi:ss text; for example, a start time of 8:30
                // becomes "08:30:00" in the local column.
                string horas = string.Join(", ", Horarios.Select(h => $"CONVERT(varchar(8), {h.Central}, 108) AS {h.Central}"));
                string sql = $"SELECT PersId, PersEmp, PersNom, PersNroBio, PersCi, {horas} FROM PERSONAL WHERE RTRIM(LTRIM(PersEmp)) = RTRIM(LTRIM(?));";

                using var cmdPersonal = new OdbcCommand(sql, cx);
                cmdPersonal.Parameters.AddWithValue("@empresa", EmpresaID);
                // The central reader stays open while local rows are written, so the whole list
                // streams into one local transaction.
                using var rdPersonal = cmdPersonal.ExecuteReader();

                using var cn = new SQLiteConnection(CadenaLocal);
                cn.Open();
                // If any row throws, the transaction is disposed without Commit, so none of this
                // run's local changes are kept.
                using var tx = cn.BeginTransaction();

                string sets = string.Join(", ", Horarios.Select(h => $"{h.Local} = @{h.Local}"));
                string columnas = string.Join(", ", Horarios.Select(h => h.Local));
                string valores = string.Join(", ", Horarios.Select(h => "@" + h.Local));

                while (rdPersonal.Read())
                {
                    // Rows without PersId are skipped, because PersId is the local key used for
                    // both update and insert.
                    if (rdPersonal.IsDBNull(rdPersonal.GetOrdinal("PersId"))) continue;
                    int persId = Convert.ToInt32(rdPersonal["PersId"]);

                    using var cmd = new SQLiteCommand(cn) { Transaction = tx };
                    cmd.Parameters.AddWithValue("@id", persId);
                    // A null biometric number is stored as 0.
                    cmd.Parameters.AddWithValue("@bio", rdPersonal["PersNroBio"] is DBNull ? 0 : Convert.ToInt32(rdPersonal["PersNroBio"]));
                    cmd.Parameters.AddWithValue("@emp", rdPersonal["PersEmp"].ToString().Trim());
                    cmd.Parameters.AddWithValue("@nombre", rdPersonal["PersNom"].ToString().Trim());
                    cmd.Parameters.AddWithValue("@documento", rdPersonal["PersCi"].ToString().Trim());
                    // A person with no central template binds NULL, which clears the local
                    // fingerprint unless it is still waiting to upload.
                    cmd.Parameters.AddWithValue("@huella", huellas.TryGetValue(persId, out var huella) ? huella : (object)DBNull.Value);
                    foreach (var h in Horarios)
                        cmd.Parameters.AddWithValue("@" + h.Local, rdPersonal[h.Central] is DBNull ? DBNull.Value : (object)rdPersonal[h.Central].ToString());

                    // The CASE keeps a local fingerprint that is still pending (flag 1), so a
                    // print captured at this kiosk is not overwritten before
                    // SincronizarHuellasDesdeSQLite sends it.
                    cmd.CommandText = $@"UPDATE Personal_local
                        SET Personal_id_bio = @bio, Personal_Emp = @emp, Personal_Nombre = @nombre, Personal_Documento = @documento, {sets},
                            Personal_huella = CASE WHEN Personal_localSincr = 1 THEN Personal_huella ELSE @huella END
                        WHERE Personal_id = @id;";
                    // The same command and parameters are reused for the insert; new rows start
                    // with flag 0, because their fingerprint came from the central side.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        cmd.CommandText = $@"INSERT INTO Personal_local
                            (Personal_id, Personal_id_bio, Personal_Emp, Personal_Nombre, Personal_Documento, {columnas}, Personal_huella, Personal_localSincr)
                            VALUES (@id, @bio, @emp, @nombre, @documento, {valores}, @huella, 0);";
                        cmd.ExecuteNonQuery();
                    }
                }
                // Runs only after every person has been processed.
                tx.Commit();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al sincronizar personal: " + ex.Message);
            }
        }

        /// <summary>
        /// Trae las marcas de hoy de HORABIO que el kiosco no tiene (hechas en otro kiosco), como ya
        /// enviadas, para que cuenten en el cálculo de la próxima marca.
        /// </summary>
        public void SincronizarMarcasDelDia()
        {
            if (EmpresaID == "") return;
            try
            {
                using var cx = new ConexionBD().ObtenerConexion();
                if (cx == null) return;

                // Only rows for the configured company whose day matches the current date are
                // read.
                using var cmdCentral = new OdbcCommand(@"SELECT HoraBioPers, PIN, HoraBioEmp, CHECKTIME, HoraBioApp, HoraBioMarca
                    FROM HORABIO
                    WHERE RTRIM(LTRIM(HoraBioEmp)) = RTRIM(LTRIM(?)) AND CONVERT(date, HoraBioDia) = ?;", cx);
                cmdCentral.Parameters.AddWithValue("@empresa", EmpresaID);
                // The date comes from HoraAppHelper rather than the local clock directly, and only
                // its date part is bound.
                cmdCentral.Parameters.AddWithValue("@dia", HoraAppHelper.ObtenerHoraActual().Date);
                using var rd = cmdCentral.ExecuteReader();

                using var cn = new SQLiteConnection(CadenaLocal);
                cn.Open();
                using var tx = cn.BeginTransaction();

                while (rd.Read())
                {
                    // Rows without a person or without a check-in time are skipped, because both
                    // are needed for the local key.
                    if (rd.IsDBNull(0) || rd.IsDBNull(3)) continue;
                    DateTime checktime = Convert.ToDateTime(rd["CHECKTIME"]);

                    // The insert is skipped if the same person already has a row with the same
                    // date and time to the second, so repeated runs add nothing. New rows get
                    // EstadoEnvio 0, so SincronizarMarcasLocales never sends them back.
                    using var cmd = new SQLiteCommand(@"INSERT INTO Marcas_Locales
                        (Personal_id, Personal_id_bio, Personal_Emp, PersFecha, PersHora, EstadoEnvio, Codigo_marca, Marca_aTiempo)
                        SELECT @id, @bio, @emp, @fecha, @hora, 0, @codigo, @aTiempo
                        WHERE NOT EXISTS (SELECT 1 FROM Marcas_Locales WHERE Personal_id = @id AND PersFecha = @fecha AND PersHora = @hora);", cn, tx);
                    cmd.Parameters.AddWithValue("@id", Convert.ToInt32(rd["HoraBioPers"]));
                    cmd.Parameters.AddWithValue("@bio", rd["PIN"] is DBNull ? 0 : Convert.ToInt32(rd["PIN"]));
                    cmd.Parameters.AddWithValue("@emp", rd["HoraBioEmp"].ToString().Trim());
                    cmd.Parameters.AddWithValue("@fecha", checktime.ToString("yyyy-MM-dd"));
                    cmd.Parameters.AddWithValue("@hora", checktime.ToString("HH:mm:ss"));
                    cmd.Parameters.AddWithValue("@codigo", rd["HoraBioApp"]);
                    cmd.Parameters.AddWithValue("@aTiempo", rd["HoraBioMarca"]);
                    cmd.ExecuteNonQuery();
                }
                // As in SincronizarPersonal, an error before this point drops every row inserted
                // in this run.
                tx.Commit();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al sincronizar las marcas del día: " + ex.Message);
            }
        }

        /// <summary>
        /// Crea la tabla central si falta y agrega las columnas que le falten.
        /// </summary>
        private static void AsegurarTabla(string tabla, (string Nombre, string Tipo)[] columnas)
        {
            // Runs inside each schema method, so it also does nothing without a company or a
            // connection.
            if (EmpresaID == "") return;
            try
            {
                using var cx = new ConexionBD().ObtenerConexion();
                if (cx == null) return;

                // Names are compared in upper case, so an existing table or column found under
                // different casing is not created again.
                if (Contar(cx, "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE UPPER(TABLE_NAME) = UPPER(?);", tabla) == 0)
                {
                    string definicion = string.Join(", ", columnas.Select(c => c.Nombre + " " + c.Tipo));
                    using var cmd = new OdbcCommand($"CREATE TABLE {tabla} ({definicion});", cx);
                    cmd.ExecuteNonQuery();
                    Console.WriteLine($"Tabla central creada: {tabla}");
                    // A newly created table already has every listed column, so the column check
                    // is skipped.
                    return;
                }

                // Columns are added one by one; an error on one of them ends the loop through the
                // outer catch, leaving the later columns for the next call.
                foreach (var c in columnas)
                {
                    if (Contar(cx, "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE UPPER(TABLE_NAME) = UPPER(?) AND UPPER(COLUMN_NAME) = UPPER(?);", tabla, c.Nombre) > 0)
                        continue;
                    // Table and column names are inserted into the SQL text, because parameters
                    // cannot name objects; every caller passes literals from this class.
                    using var cmd = new OdbcCommand($"ALTER TABLE {tabla} ADD {c.Nombre} {c.Tipo};", cx);
                    cmd.ExecuteNonQuery();
                    Console.WriteLine($"Columna central agregada: {tabla}.{c.Nombre}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error al verificar la tabla {tabla}: " + ex.Message);
            }
        }

        /// <summary>
        /// ODBC binds parameters by position, so the values must appear in the same order as the
        /// question marks; the names given here play no part.
        /// </summary>
        private static int Contar(OdbcConnection cx, string sql, params string[] valores)
        {
            using var cmd = new OdbcCommand(sql, cx);
            // Each string becomes one positional parameter.
            foreach (var v in valores)
                cmd.Parameters.AddWithValue("?", v);
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        /// <summary>
        /// Reads the whole result into a list and closes the local connection before the caller
        /// opens the central one.
        /// </summary>
        private static List<T> LeerLocal<T>(string sql, Func<SQLiteDataReader, T> leer)
        {
            var filas = new List<T>();
            using var cn = new SQLiteConnection(CadenaLocal);
            cn.Open();
            using var cmd = new SQLiteCommand(sql, cn);
            using var rd = cmd.ExecuteReader();
            while (rd.Read())
                filas.Add(leer(rd));
            return filas;
        }

        /// <summary>
        /// Opens a separate connection for each row, so each flag change is saved on its own as
        /// soon as it runs.
        /// </summary>
        private static void MarcarEnviado(string sql, int personalId)
        {
            using var cn = new SQLiteConnection(CadenaLocal);
            cn.Open();
            using var cmd = new SQLiteCommand(sql, cn);
            cmd.Parameters.AddWithValue("@id", personalId);
            cmd.ExecuteNonQuery();
        }
    }
}

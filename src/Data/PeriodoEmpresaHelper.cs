/*
 * Decides whether marks may be taken in the current period and returns a ResultadoPeriodo with a
 * state and a message. ValidarPeriodoYResolver takes the SQL Server path over ODBC when internet
 * is reported and ProbarConexion succeeds, and otherwise takes the local SQLite path. The SQL path
 * compares the EMPRESA row flagged EmpBioActual with the server year. When they no longer match,
 * it promotes the row flagged EmpBioSiguiente inside a transaction. Both OK outcomes of the SQL
 * path copy the company id and period into CONFIGURACION_LOCAL and Globales.EmpresaID, which the
 * offline path later reads back to compare with the PC year.
 */
using System;
using System.Data.Odbc;
using System.Data.SQLite;
using System.IO;
using BiomarkerDesktop.Data;
using ClosedXML.Excel;

namespace BiomarkerDesktop.Data
{
    /// <summary>
    /// Estado del período al validar si se puede operar.
    /// </summary>
    public class ResultadoPeriodo
    {
        public EstadoPeriodo Estado { get; set; }
        /// <summary>
        /// Starts empty so the message is never null, even when a caller sets only Estado.
        /// </summary>
        public string Mensaje { get; set; } = "";
    }
    public static class PeriodoEmpresaHelper
    {
        /// <summary>
        /// The same SQLite file that ObtenerPeriodoLocal reads and ActualizarPeriodoLocal writes.
        /// </summary>
        private static string RutaDbLocal =>
            Path.Combine(@"C:\DORROLOR\BD_Biomarker", "BiomarkerLocal.db");

        private static string SqlDsnPath =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"config\BiomarkerDSN.dsn");

        /// <summary>
        /// File DSN under the application's config folder; each SQL check opens its own connection
        /// from it.
        /// </summary>
        private static string SqlOdbcConnString => $"FILEDSN={SqlDsnPath};";

        /// <summary>
        /// Valida el período y, si corresponde, promueve automáticamente EmpBioSiguiente a EmpBioActual.
        /// </summary>
        public static ResultadoPeriodo ValidarPeriodoYResolver()
        {
            try
            {
                // ProbarConexion is called only when internet is reported, and any exception it
                // throws counts as SQL unavailable instead of reaching the outer catch.
                bool hayInternet = Utilidades.HayConexionInternet();
                bool sqlDisponible = false;

                if (hayInternet)
                {
                    try
                    {
                        var conexionBD = new ConexionBD();
                        sqlDisponible = conexionBD.ProbarConexion();
                    }
                    catch
                    {
                        sqlDisponible = false;
                    }
                }

                if (hayInternet && sqlDisponible)
                {
                    // Only this path can change which company is current, and it also refreshes
                    // the local copy of the period.
                    return ValidarConSql();
                }

                // Reached with no internet, or with internet but no SQL connection, so an offline
                // answer can be returned even while online.
                return ValidarConSqlite();
            }
            catch (Exception ex)
            {
                // Only exceptions raised outside the two validators land here, because each
                // validator catches its own errors.
                return new ResultadoPeriodo
                {
                    Estado = EstadoPeriodo.Error,
                    Mensaje = "Error al validar período: " + ex.Message
                };
            }
        }

        private static ResultadoPeriodo ValidarConSql()
        {
            try
            {
                using var cx = new OdbcConnection(SqlOdbcConnString);
                cx.Open();

                // The year comes from the server clock, not the PC clock, so a wrong PC date does
                // not change this path's outcome.
                int anioServidor = ObtenerAnioServidor(cx);
                var empresaActual = ObtenerEmpresaActual(cx);

                // A missing current company is reported with the same BloquearSinSiguiente state
                // as a missing or mismatched next company.
                if (empresaActual == null)
                {
                    return new ResultadoPeriodo
                    {
                        Estado = EstadoPeriodo.BloquearSinSiguiente,
                        Mensaje = "No se encontró una empresa actual configurada en SQL Server."
                    };
                }

                // The current company still matches the year, so the local configuration is
                // resynced and EMPRESA is left untouched.
                if (empresaActual.Value.PerId == anioServidor)
                {
                    ActualizarPeriodoLocal(empresaActual.Value.EmpId, empresaActual.Value.PerId);

                    return new ResultadoPeriodo
                    {
                        Estado = EstadoPeriodo.OK,
                        Mensaje = "Período vigente en SQL Server."
                    };
                }

                // Worked case: the server returns year Y, the current row has PerId Y-1 and the
                // next row has PerId Y, so the checks below pass and the next row is promoted; if
                // the next row also had PerId Y-1, marking would be blocked instead.
                var empresaSiguiente = ObtenerEmpresaSiguiente(cx);

                if (empresaSiguiente == null)
                {
                    return new ResultadoPeriodo
                    {
                        Estado = EstadoPeriodo.BloquearSinSiguiente,
                        Mensaje = "La empresa actual ya no corresponde al período vigente y no existe una empresa siguiente configurada."
                    };
                }

                if (empresaSiguiente.Value.PerId != anioServidor)
                {
                    return new ResultadoPeriodo
                    {
                        Estado = EstadoPeriodo.BloquearSinSiguiente,
                        Mensaje = "La empresa siguiente configurada no corresponde al período vigente."
                    };
                }

                bool promovida = PromoverEmpresaSiguienteAActual(cx, empresaSiguiente.Value.EmpId);

                if (!promovida)
                {
                    return new ResultadoPeriodo
                    {
                        Estado = EstadoPeriodo.Error,
                        Mensaje = "No se pudo actualizar la empresa actual en SQL Server."
                    };
                }

                // Runs only after the commit; its own failures are swallowed, so the result is OK
                // even if the local copy was not written.
                ActualizarPeriodoLocal(empresaSiguiente.Value.EmpId, empresaSiguiente.Value.PerId);

                return new ResultadoPeriodo
                {
                    Estado = EstadoPeriodo.OK,
                    Mensaje = "Empresa actualizada correctamente al nuevo período."
                };
            }
            catch (Exception ex)
            {
                return new ResultadoPeriodo
                {
                    Estado = EstadoPeriodo.Error,
                    Mensaje = "Error validando período con SQL: " + ex.Message
                };
            }
        }

        private static ResultadoPeriodo ValidarConSqlite()
        {
            try
            {
                // Offline, the PC clock decides the year, unlike the SQL path.
                int anioActual = DateTime.Now.Year;
                // Null covers both a missing row for Globales.EmpresaID and any SQLite error.
                int? periodoLocal = ObtenerPeriodoLocal();

                if (periodoLocal == null)
                {
                    return new ResultadoPeriodo
                    {
                        Estado = EstadoPeriodo.BloquearSinInternetYPeriodoVencido,
                        Mensaje = "No hay conexión y no se encontró el período local configurado."
                    };
                }

                // A period equal to the PC year is the only offline case that allows marking; any
                // other value, earlier or later, blocks.
                if (periodoLocal.Value == anioActual)
                {
                    return new ResultadoPeriodo
                    {
                        Estado = EstadoPeriodo.OKOffline,
                        Mensaje = "Operando en modo offline con período vigente."
                    };
                }

                return new ResultadoPeriodo
                {
                    Estado = EstadoPeriodo.BloquearSinInternetYPeriodoVencido,
                    Mensaje = "No se puede marcar porque no hay conexión y el período local ya no corresponde al año actual."
                };
            }
            catch (Exception ex)
            {
                return new ResultadoPeriodo
                {
                    Estado = EstadoPeriodo.Error,
                    Mensaje = "Error validando período offline: " + ex.Message
                };
            }
        }

        private static int ObtenerAnioServidor(OdbcConnection cx)
        {
            using var cmd = new OdbcCommand("SELECT YEAR(GETDATE());", cx);
            return Convert.ToInt32(cmd.ExecuteScalar());
        }
        private static (string EmpId, int PerId)? ObtenerEmpresaActual(OdbcConnection cx)
        {
            // TOP 1 returns a single row even if several carry the flag; null tells the caller
            // that no company is current.
            using var cmd = new OdbcCommand(@"
SELECT TOP 1 EmpId, PerId
FROM EMPRESA
WHERE EmpBioActual = 1;", cx);

            using var dr = cmd.ExecuteReader();

            if (dr.Read())
            {
                // EmpId is trimmed before it is stored or compared; PerId is the year the caller
                // checks against the server year.
                string empId = dr["EmpId"].ToString().Trim();
                int perId = Convert.ToInt32(dr["PerId"]);
                return (empId, perId);
            }

            return null;
        }
        private static (string EmpId, int PerId)? ObtenerEmpresaSiguiente(OdbcConnection cx)
        {
            using var cmd = new OdbcCommand(@"
SELECT TOP 1 EmpId, PerId
FROM EMPRESA
WHERE EmpBioSiguiente = 1;", cx);

            using var dr = cmd.ExecuteReader();

            if (dr.Read())
            {
                string empId = dr["EmpId"].ToString().Trim();
                int perId = Convert.ToInt32(dr["PerId"]);
                return (empId, perId);
            }

            return null;
        }

        private static bool PromoverEmpresaSiguienteAActual(OdbcConnection cx, string empresaNueva)
        {
            // Both updates share this transaction, so if the second update fails the flags cleared
            // by the first are restored on rollback.
            using var tx = cx.BeginTransaction();

            try
            {
                // Clears the current flag on every row first, so after commit the promoted row is
                // the only one this method leaves flagged.
                using var cmdDesactivar = new OdbcCommand(
                    "UPDATE EMPRESA SET EmpBioActual = 0 WHERE EmpBioActual = 1;", cx, tx);
                cmdDesactivar.ExecuteNonQuery();

                // Spaces are stripped on both sides, so E 01 and E01 match; the promoted row also
                // loses its next-company flag.
                using var cmdActivar = new OdbcCommand(@"
UPDATE EMPRESA
SET EmpBioActual = 1,
    EmpBioSiguiente = 0
WHERE REPLACE(EmpId,' ','') = REPLACE(?,' ','');", cx, tx);

                // ODBC binds by position to the single ?, so the parameter name has no effect.
                cmdActivar.Parameters.AddWithValue("@empId", empresaNueva.Trim());

                int filas = cmdActivar.ExecuteNonQuery();

                // Zero rows means no EmpId matched; throwing sends control to the rollback.
                if (filas <= 0)
                    throw new Exception("No se pudo promover la empresa siguiente.");

                tx.Commit();
                return true;
            }
            catch
            {
                // Rollback errors are ignored; the caller sees only false and reports Error.
                try { tx.Rollback(); } catch { }
                return false;
            }
        }

        /// <summary>
        /// Devuelve el período guardado en SQLite local para la empresa actual.
        /// </summary>
        public static int? ObtenerPeriodoLocal()
        {
            try
            {
                using var conn = new SQLiteConnection($"Data Source={RutaDbLocal};Version=3;");
                conn.Open();

                string sql = "SELECT Periodo FROM CONFIGURACION_LOCAL WHERE Empresa_ID = @empresaId LIMIT 1;";

                using var cmd = new SQLiteCommand(sql, conn);
                // A null Globales.EmpresaID is sent as an empty string, which matches only a row
                // whose Empresa_ID is empty.
                cmd.Parameters.AddWithValue("@empresaId", Globales.EmpresaID?.Trim() ?? "");

                var obj = cmd.ExecuteScalar();
                // A NULL or missing Periodo falls through to return null.
                if (obj != null && obj != DBNull.Value)
                    return Convert.ToInt32(obj);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Actualiza en SQLite local la empresa actual y el período.
        /// </summary>
        public static void ActualizarPeriodoLocal(string empresaId, int periodo)
        {
            try
            {
                using var conn = new SQLiteConnection($"Data Source={RutaDbLocal};Version=3;");
                conn.Open();

                // No WHERE clause, so every row of CONFIGURACION_LOCAL gets the new company and
                // period.
                string sql = @"
UPDATE CONFIGURACION_LOCAL
SET Empresa_ID = @empresaId,
    Periodo = @periodo;";

                using var cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@empresaId", empresaId.Trim());
                cmd.Parameters.AddWithValue("@periodo", periodo);
                cmd.ExecuteNonQuery();

                // Set only after the UPDATE runs without throwing, even if it changed no rows, so
                // ObtenerPeriodoLocal then looks up this company.
                Globales.EmpresaID = empresaId.Trim();
            }
            catch
            {
            }
        }
    }
}

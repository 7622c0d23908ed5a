using System;
using System.Data.Odbc;
using System.IO;
using System.Data.SQLite;

namespace BiomarkerDesktop.Data
{
    // Clase que determina el offset de la hora del servidor con la hora de la PC
    public static class HoraAppHelper
    {
        // Ruta de la base de datos SQLite
        private static string RutaDbLocal =>
            Path.Combine(@"C:\DORROLOR\BD_Biomarker", "BiomarkerLocal.db");

        // Obtiene el offset (en segundos) almacenado en la base SQLite
        public static int ObtenerOffsetLocal()
        {
            // Any failure to open or read the local database is swallowed, so callers never see an
            // exception and always get a number back.
            try
            {
                using (var conn = new SQLiteConnection($"Data Source={RutaDbLocal};Version=3;"))
                {
                    conn.Open();
                    string query = "SELECT offset FROM CONFIGURACION_LOCAL LIMIT 1;";
                    using (var cmd = new SQLiteCommand(query, conn))
                    {
                        object result = cmd.ExecuteScalar();
                        // A missing row, a NULL or a non-integer value all fall through to the
                        // zero return below.
                        if (result != null && int.TryParse(result.ToString(), out int offset))
                        {
                            return offset; // offset guardado en segundos
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al obtener offset local: " + ex.Message);
            }

            // Zero means the PC clock is used as is; callers cannot tell a real zero offset from a
            // failed read.
            return 0; // Si falla, se asume 0 (PC = Servidor)
        }

        // Retorna la hora actual corregida con el offset local
        public static DateTime ObtenerHoraActual()
        {
            // The offset is reread from SQLite on every call, so one clock reading costs one
            // database open.
            int offset = ObtenerOffsetLocal();
            // A positive offset means the server is ahead: with an offset of 90, a PC time of
            // 08:00:00 becomes 08:01:30.
            return DateTime.Now.AddSeconds(offset);
        }

        // Guarda un nuevo offset en la base SQLite (en segundos)
        public static void GuardarOffsetLocal(int offset)
        {
            try
            {
                using (var conn = new SQLiteConnection($"Data Source={RutaDbLocal};Version=3;"))
                {
                    conn.Open();
                    // The update has no WHERE clause, so every configuration row gets the offset;
                    // with no rows it changes nothing and raises no error.
                    string query = "UPDATE CONFIGURACION_LOCAL SET offset = @offset;";
                    using (var cmd = new SQLiteCommand(query, conn))
                    {
                        cmd.Parameters.AddWithValue("@offset", offset);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al guardar offset: " + ex.Message);
            }
        }

        // Compara la hora del servidor (SQL Server) con la hora actual del sistema
        public static void ActualizarOffsetDesdeServidor()
        {
            try
            {
                ConexionBD conexionTemp = new ConexionBD();
                // The connection check runs first, so the ODBC query below is never tried when the
                // server is unreachable, and the stored offset stays in use.
                if (!conexionTemp.ProbarConexion())
                {
                    // Si no hay conexión, no actualiza el offset y usa el anterior
                    return;
                }

                string rutaDsn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config", "BiomarkerDSN.dsn");
                string cadenaConexion = $"FILEDSN={rutaDsn};";

                using (var conexion = new OdbcConnection(cadenaConexion))
                {
                    conexion.Open();

                    // The server time is cast to DATETIME, which loses sub-second precision; the
                    // offset is whole seconds anyway.
                    using (var cmd = new OdbcCommand("SELECT CAST(SYSDATETIME() AS DATETIME);", conexion))
                    {
                        object result = cmd.ExecuteScalar();

                        // Parsing the server time as a string uses the current culture, so the
                        // value's text format has to match it.
                        if (result != null && DateTime.TryParse(result.ToString(), out DateTime horaServidor))
                        {
                            // Server minus PC, rounded: a server at 10:00:05.6 against a PC at
                            // 10:00:00 gives 6.
                            int nuevoOffset = (int)Math.Round((horaServidor - DateTime.Now).TotalSeconds);
                            int offsetActual = ObtenerOffsetLocal();

                            // Drift under 2 seconds is ignored to avoid constant rewrites, except
                            // when the stored offset is zero, which also covers a failed read;
                            // then the new value is always saved.
                            if (offsetActual == 0 || Math.Abs(nuevoOffset - offsetActual) >= 2)
                            {
                                GuardarOffsetLocal(nuevoOffset);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al actualizar offset desde servidor: " + ex.Message);
            }
        }
    }
}

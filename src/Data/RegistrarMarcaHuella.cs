/*
 * Records one fingerprint mark in the central HORABIO table over ODBC, then updates the matching
 * local SQLite row. RegistrarMarca loads the employee's schedule times from PERSONAL and reads
 * that day's existing HORABIO rows. It passes both to CalculoMarca.DeterminarCodigoMarca and
 * inserts the resulting code and error value. Only after that insert succeeds does it update
 * Marcas_Locales. The PERSONAL lookup and the day's-history queries stop the call when they fail,
 * and every failure is reported to the console and a MessageBox; a failed local update leaves the
 * central row in place. Every lookup is filtered by Globales.EmpresaID and runs on the caller's
 * connection.
 */
using System;
using System.Data.Odbc;
using System.Data.SQLite;
using System.IO;
using System.Windows.Forms;
using BiomarkerDesktop.Logica; // Importa la ubicación de la clase CalculoMarca

namespace BiomarkerDesktop.Data
{
    public class RegistrarMarcaHuella
    {
        /// <summary>
        /// Supplied by the caller and used for every PERSONAL and HORABIO command; this class never
        /// opens or closes it.
        /// </summary>
        private OdbcConnection conexionCentral;
        private Form formularioPadre;

        public RegistrarMarcaHuella(OdbcConnection conexion, Form formularioPadre)
        {
            conexionCentral = conexion;
            this.formularioPadre = formularioPadre;
        }

        /// Registra una marca determinando automáticamente si es Entrada/Salida real/almuerzo
        public void RegistrarMarca(int id, int idmarca, DateTime fechaHoraMarca)

        {
            // Set by a stage's catch so that the check after it can return before later stages
            // touch the database.
            bool seEncuentraError = false;
            string mensajeError = "";

            try
            {
                // Rebuilding from components drops fractions of a second, so 08:15:42.731 becomes
                // 08:15:42; this value is written to CHECKTIME and supplies the time and day used
                // below.
                DateTime fechaHoraSinSegundos = new DateTime(
                    fechaHoraMarca.Year,
                    fechaHoraMarca.Month,
                    fechaHoraMarca.Day,
                    fechaHoraMarca.Hour,
                    fechaHoraMarca.Minute,
                    fechaHoraMarca.Second
                );

                TimeSpan horaActual = fechaHoraSinSegundos.TimeOfDay;
                DateTime diaActual = fechaHoraSinSegundos.Date;
                // The company id filters every query; nomEmp starts with it but is replaced by
                // PersEmp when the employee row is found.
                string? empID = Globales.EmpresaID;
                // Starts at 0 so that an employee with no PERSONAL row is caught by the persID <=
                // 0 check and nothing is inserted.
                int? persID = 0;
                string? nomEmp = Globales.EmpresaID;
                string? persNom = "";
                int nroBio = 0;

                // Variables para horarios del personal
                bool tieneDescanso = false;
                bool tieneCargaHoraria2 = false;
                bool tieneDescanso2 = false;

                // TimeSpan.Zero stands for no time configured; the flags below and CalculoMarca
                // receive these values as they stand.
                TimeSpan horaEntradaHorario = TimeSpan.Zero;
                TimeSpan horaSalidaHorario = TimeSpan.Zero;
                TimeSpan horaEntradaDescanso = TimeSpan.Zero;
                TimeSpan horaSalidaDescanso = TimeSpan.Zero;
                TimeSpan horaEntrada2Horario = TimeSpan.Zero;
                TimeSpan horaSalida2Horario = TimeSpan.Zero;
                TimeSpan horaEntrada2Descanso = TimeSpan.Zero;
                TimeSpan horaSalida2Descanso = TimeSpan.Zero;

                try
                {
                    // Style 108 turns each time column into hh:mi:ss text that TimeSpan.TryParse
                    // can read; the company is compared with spaces trimmed on both sides.
                    string sqlPersonal = @"SELECT 
                                        PersId, PersEmp, PersNom, PersNroBio, PersCi,
                                        CONVERT(varchar(8), PersHoraIng, 108) AS PersHoraIng,
                                        CONVERT(varchar(8), PersHoraSal, 108) AS PersHoraSal,
                                        CONVERT(varchar(8), PersHoraIngAlm, 108) AS PersHoraIngAlm,
                                        CONVERT(varchar(8), PersHoraSalAlm, 108) AS PersHoraSalAlm,
                                        CONVERT(varchar(8), PersHoraIngInt1, 108) AS PersHoraIngInt1,
                                        CONVERT(varchar(8), PersHoraSalInt1, 108) AS PersHoraSalInt1,
                                        CONVERT(varchar(8), PersHoraIngInt2, 108) AS PersHoraIngInt2,
                                        CONVERT(varchar(8), PersHoraSalInt2, 108) AS PersHoraSalInt2
                                    FROM PERSONAL 
                                    WHERE RTRIM(LTRIM(PersEmp)) = RTRIM(LTRIM(?)) AND PersId = ?;";

                    using (OdbcCommand cmdPersonal = new OdbcCommand(sqlPersonal, conexionCentral))
                    {
                        // ODBC binds ? placeholders by position, so the company must be added
                        // before the id.
                        cmdPersonal.Parameters.AddWithValue("?", empID.Trim());
                        cmdPersonal.Parameters.AddWithValue("?", id);

                        using (OdbcDataReader rdr = cmdPersonal.ExecuteReader())
                        {
                            if (rdr.Read())
                            {
                                persID = rdr.GetInt32(rdr.GetOrdinal("PersId"));
                                nomEmp = rdr["PersEmp"].ToString();
                                persNom = rdr["PersNom"].ToString();
                                // A null PersNroBio becomes 0 and is later written as PIN.
                                nroBio = rdr.IsDBNull(rdr.GetOrdinal("PersNroBio")) ? 0 : rdr.GetInt32(rdr.GetOrdinal("PersNroBio"));

                                // TryParse sets the out value to TimeSpan.Zero when the text does
                                // not parse, so a bad value looks the same as a missing one.
                                if (!rdr.IsDBNull(rdr.GetOrdinal("PersHoraIng"))) TimeSpan.TryParse(rdr["PersHoraIng"].ToString(), out horaEntradaHorario);
                                if (!rdr.IsDBNull(rdr.GetOrdinal("PersHoraSal"))) TimeSpan.TryParse(rdr["PersHoraSal"].ToString(), out horaSalidaHorario);
                               
                                if (!rdr.IsDBNull(rdr.GetOrdinal("PersHoraIngAlm"))) TimeSpan.TryParse(rdr["PersHoraIngAlm"].ToString(), out horaEntradaDescanso);
                                if (!rdr.IsDBNull(rdr.GetOrdinal("PersHoraSalAlm"))) TimeSpan.TryParse(rdr["PersHoraSalAlm"].ToString(), out horaSalidaDescanso);
                              
                                // The Int1 columns fill the second working-hours pair and the Int2
                                // columns fill the second break pair.
                                if (!rdr.IsDBNull(rdr.GetOrdinal("PersHoraIngInt1"))) TimeSpan.TryParse(rdr["PersHoraIngInt1"].ToString(), out horaEntrada2Horario);
                                if (!rdr.IsDBNull(rdr.GetOrdinal("PersHoraSalInt1"))) TimeSpan.TryParse(rdr["PersHoraSalInt1"].ToString(), out horaSalida2Horario);
                                
                                if (!rdr.IsDBNull(rdr.GetOrdinal("PersHoraIngInt2"))) TimeSpan.TryParse(rdr["PersHoraIngInt2"].ToString(), out horaEntrada2Descanso);
                                if (!rdr.IsDBNull(rdr.GetOrdinal("PersHoraSalInt2"))) TimeSpan.TryParse(rdr["PersHoraSalInt2"].ToString(), out horaSalida2Descanso);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    seEncuentraError = true;
                    mensajeError = "Error al obtener el personal del servidor: " + ex.Message;
                    Console.WriteLine(mensajeError);
                    MessageBox.Show(mensajeError, "ERROR");
                }

                // With no employee row, persID stays 0 and the call ends without a message; a
                // failed query has already shown its error.
                if (seEncuentraError || persID <= 0)
                {
                    return;
                }

                // Determinar qué tipos de descanso tiene configurados
                if (horaEntradaDescanso != TimeSpan.Zero)
                    tieneDescanso = true;

                // Each flag is set only from the entry time of its pair, so a pair with a zero
                // entry counts as not configured even if its exit is set.
                if (horaEntrada2Descanso != TimeSpan.Zero)
                    tieneDescanso2 = true;

                if (horaEntrada2Horario != TimeSpan.Zero)
                    tieneCargaHoraria2 = true;

                // Obtener estado de marcas del día
                int entradasYaMarcadas = 0;
                // These three values describe the employee's HORABIO rows for the same company and
                // day, and they are the history that CalculoMarca works from.
                bool tuvoMarcaSinCheck = false;
                TimeSpan? ultimaHora = null;

                try
                {
                    // Verificar si ya existe alguna marca del día
                    string sqlSinCheck = @"
                        SELECT CASE WHEN EXISTS (
                            SELECT 1
                            FROM HORABIO
                            WHERE RTRIM(LTRIM(HoraBioEmp)) = RTRIM(LTRIM(?))
                              AND HoraBioPers = ?
                              AND CONVERT(date, HoraBioDia) = ?
                        ) THEN 1 ELSE 0 END;";

                    using (var cmdSinCheck = new OdbcCommand(sqlSinCheck, conexionCentral))
                    {
                        cmdSinCheck.Parameters.AddWithValue("?", empID.Trim());
                        cmdSinCheck.Parameters.AddWithValue("?", persID);
                        // Only the date is sent and compared with CONVERT(date, HoraBioDia), so
                        // any time part stored in HoraBioDia is ignored.
                        cmdSinCheck.Parameters.AddWithValue("?", diaActual.Date);
                        object result = cmdSinCheck.ExecuteScalar();
                        // True when at least one row exists for that day, whatever its HoraBioApp
                        // value.
                        tuvoMarcaSinCheck = (result != null && result.ToString() == "1");
                    }

                    // Última marca del día
                    string sqlUltimaMarca = @"
                        SELECT TOP 1 CHECKTIME
                        FROM HORABIO
                        WHERE RTRIM(LTRIM(HoraBioEmp)) = RTRIM(LTRIM(?))
                          AND HoraBioPers = ?
                          AND CONVERT(date, HoraBioDia) = ?
                        ORDER BY CHECKTIME DESC;";

                    using (var cmdUltima = new OdbcCommand(sqlUltimaMarca, conexionCentral))
                    {
                        cmdUltima.Parameters.AddWithValue("?", empID.Trim());
                        cmdUltima.Parameters.AddWithValue("?", persID);
                        cmdUltima.Parameters.AddWithValue("?", diaActual.Date);
                        object objHora = cmdUltima.ExecuteScalar();

                        if (objHora != null && DateTime.TryParse(objHora.ToString(), out DateTime ultima))
                        {
                            // Keeps only the time of day of the latest CHECKTIME; it stays null
                            // when the day has no rows or the value does not parse.
                            ultimaHora = new TimeSpan(ultima.Hour, ultima.Minute, ultima.Second);
                        }
                    }

                    // Último código de marca (HoraBioApp) del día
                    string sqlEntradas = @"
                        SELECT TOP 1 HoraBioApp
                        FROM HORABIO
                        WHERE RTRIM(LTRIM(HoraBioEmp)) = RTRIM(LTRIM(?))
                          AND HoraBioPers = ?
                          AND CONVERT(date, HoraBioDia) = ?
                          AND HoraBioApp IS NOT NULL
                          AND HoraBioApp <> 0
                        ORDER BY CHECKTIME DESC;";

                    // entradasYaMarcadas receives the HoraBioApp code of the latest row with a
                    // non-zero code, ordered by CHECKTIME, and not a count; it is 0 when there is
                    // no such row.
                    using (var cmdEntradas = new OdbcCommand(sqlEntradas, conexionCentral))
                    {
                        cmdEntradas.Parameters.AddWithValue("?", empID.Trim());
                        cmdEntradas.Parameters.AddWithValue("?", persID);
                        cmdEntradas.Parameters.AddWithValue("?", diaActual.Date);

                        object objEntrada = cmdEntradas.ExecuteScalar();

                        if (objEntrada != null && int.TryParse(objEntrada.ToString(), out int ultimaEntrada))
                        {
                            entradasYaMarcadas = ultimaEntrada;
                        }
                        else
                        {
                            entradasYaMarcadas = 0;
                        }
                    }
                }
                catch (Exception ex)
                {
                    seEncuentraError = true;
                    mensajeError = "Error al obtener estado de marcas del día: " + ex.Message;
                    Console.WriteLine(mensajeError);
                    MessageBox.Show(mensajeError, "ERROR");
                }

                // A failure in any of the three day queries stops here, so no code is computed
                // from partial history.
                if (seEncuentraError)
                {
                    return;
                }

                // Llamar a CalculoMarca para determinar el código directamente
                CalculoMarca calculoMarca = new CalculoMarca();
                // The first value of the returned pair is stored in HoraBioApp and the second in
                // HoraBioMarca.
                var(codigoNuevo, datoError) = calculoMarca.DeterminarCodigoMarca(
                    entradasYaMarcadas,
                    tuvoMarcaSinCheck,
                    ultimaHora,
                    horaActual,
                    horaEntradaHorario,
                    horaSalidaHorario,
                    tieneCargaHoraria2,
                    horaEntrada2Horario,
                    horaSalida2Horario,
                    tieneDescanso,
                    horaEntradaDescanso,
                    horaSalidaDescanso,
                    tieneDescanso2,
                    horaEntrada2Descanso,
                    horaSalida2Descanso                );

                // The same hh:mm:ss string goes to HorabioHora centrally and to PersHora locally,
                // so both stores hold the identical time.
                string pHora = horaActual.ToString(@"hh\:mm\:ss");

                try
                {
                    // Twelve positional placeholders: the AddWithValue calls below must stay in
                    // the same order as this column list.
                    string insertQuery = @"INSERT INTO HORABIO 
                        (PIN, CHECKTIME, HoraBioEmp, Name, HoraBioDia, HorabioHora, HoraBioMarca, HoraBioReg, HoraBioPers, HoraBioOri, HoraBioEst, HoraBioApp) 
                        VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?);";

                    using (OdbcCommand cmd = new OdbcCommand(insertQuery, conexionCentral))
                    {
                        cmd.Parameters.AddWithValue("?", nroBio);
                        // CHECKTIME keeps date and time together; the day queries above order by
                        // it, so this row becomes the latest one for the next mark.
                        cmd.Parameters.AddWithValue("?", fechaHoraSinSegundos);
                        cmd.Parameters.AddWithValue("?", nomEmp.Trim());
                        cmd.Parameters.AddWithValue("?", persNom.Trim().ToUpper());
                        cmd.Parameters.AddWithValue("?", diaActual);
                        cmd.Parameters.AddWithValue("?", pHora);    
                        cmd.Parameters.AddWithValue("?", datoError);            
                        // HoraBioReg and HoraBioEst are written as 0, and HoraBioOri as the
                        // literal DK.
                        cmd.Parameters.AddWithValue("?", 0);               
                        cmd.Parameters.AddWithValue("?", persID);
                        cmd.Parameters.AddWithValue("?", "DK");            
                        cmd.Parameters.AddWithValue("?", 0);             
                        // This is the value that the next call for this person and day reads back
                        // as the latest HoraBioApp.
                        cmd.Parameters.AddWithValue("?", codigoNuevo);              

                        cmd.ExecuteNonQuery();
                        Console.WriteLine("✅ Marca registrada exitosamente en la tabla HORABIO.");
                    }

                    // Actualiza la marca local SOLO si la inserción remota fue exitosa!
                    try
                    {
                        // The same SQLite file that the other data helpers use.
                        string rutaDbLocal = Path.Combine(@"C:\DORROLOR\BD_Biomarker", "BiomarkerLocal.db");

                        using (var conLocal = new SQLiteConnection($"Data Source={rutaDbLocal};Version=3;"))
                        {
                            conLocal.Open();

                            // EstadoEnvio 0 replaces the 1 that InsertarMarca writes, and PersHora
                            // and Codigo_marca are overwritten with the values sent to HORABIO.
                            string updateQuery = @"UPDATE Marcas_Locales
                                SET PersHora = @horaNueva, Codigo_marca = @codigoNuevo, EstadoEnvio = 0
                                WHERE IdMarcas_Locales = @idMarca;";

                            using (var cmd = new SQLiteCommand(updateQuery, conLocal))
                            {
                                cmd.Parameters.AddWithValue("@horaNueva", pHora);
                                cmd.Parameters.AddWithValue("@codigoNuevo", codigoNuevo);
                                cmd.Parameters.AddWithValue("@idMarca", idmarca);

                                // An idmarca with no matching row updates 0 rows without raising
                                // an error; the count is only logged.
                                int filasActualizadas = cmd.ExecuteNonQuery();
                                Console.WriteLine($"✅ Marca local actualizada. Filas afectadas: {filasActualizadas}");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A local failure does not undo the HORABIO insert, so the central row
                        // stays while the local row keeps its old values.
                        Console.WriteLine($"❌ Error al actualizar la marca local: {ex.Message}");
                        MessageBox.Show("Error al actualizar la marca local: " + ex.Message, "ERROR");
                    }

                }
                catch (OdbcException odbcEx)
                {
                    seEncuentraError = true;
                    mensajeError = "Error al insertar en HORABIO: " + odbcEx.Message;
                    Console.WriteLine(mensajeError);

                    // Each driver error carried by the exception is logged with its SQL state and
                    // native code before the single message box.
                    foreach (OdbcError odbcErr in odbcEx.Errors)
                    {
                        Console.WriteLine($"SQL State: {odbcErr.SQLState}");
                        Console.WriteLine($"Error Code: {odbcErr.NativeError}");
                        Console.WriteLine($"Message: {odbcErr.Message}");
                        Console.WriteLine($"Source: {odbcErr.Source}");
                    }

                    MessageBox.Show(mensajeError, "ERROR");
                }
                catch (Exception ex)
                {
                    // Catches errors from the insert block that are not OdbcException; the local
                    // update never reaches here because it has its own catch.
                    seEncuentraError = true;
                    mensajeError = "Error inesperado durante la inserción en HORABIO: " + ex.Message;
                    Console.WriteLine(mensajeError);
                    MessageBox.Show(mensajeError, "ERROR");
                }
            }
            catch (Exception ex)
            {
                // Catches anything raised outside the stage blocks, including exceptions thrown by
                // CalculoMarca.
                Console.WriteLine("Error general en RegistrarMarca: " + ex.Message);
                MessageBox.Show("Error general en RegistrarMarca: " + ex.Message, "ERROR");
            }
        }
    }
}

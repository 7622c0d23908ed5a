/*
 * Records an attendance mark for a staff code through a fixed sequence of steps. First it checks
 * the company period, and any state other than OK or OKOffline stops the mark. Next it reads the
 * person's schedule and today's marks from the local SQLite file and asks CalculoMarca which mark
 * code applies. It then inserts the mark locally and starts a background send to SQL Server over
 * ODBC. Every outcome, success or refusal, is shown as a modal FormRespuesta on the parent form's
 * UI thread, with a matching sound. The parent form is kept in a field because the background send
 * reads it after the main call has returned.
 */
using System;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Text.Json;
using System.Windows.Forms;
using BiomarkerDesktop.Forms;
using System.Data.Common;
using System.Data.Odbc;

namespace BiomarkerDesktop.Data
{
    /// <summary>
    /// Handles one mark per RegistrarMarca call and holds no state besides the parent form.
    /// </summary>
    public class RegistroPersonal
    {

        /// <summary>
        /// Each RegistrarMarca call overwrites this field. The background sync reads it through
        /// this when its task runs, not when the task is queued.
        /// </summary>
        public Form formularioPadre;

        /// <summary>
        /// Looks for the file in a sounds folder beside the executable. If the file is missing, or
        /// anything throws while loading or playing it, the console beep is used instead, so a
        /// sound problem never interrupts the marking flow.
        /// </summary>
        private void ReproducirWav(string nombreArchivo)
        {
            try
            {
                // Ruta absoluta al archivo dentro de la carpeta sounds
                string soundPath = Path.Combine(
                    AppDomain.CurrentDomain.BaseDirectory,
                    "sounds",
                    nombreArchivo
                );

                if (File.Exists(soundPath))
                {
                    var player = new System.Media.SoundPlayer(soundPath);
                    player.Play();   // no usar PlaySync, queda bloqueando
                }
                else
                {
                    // Si por alguna razón no existe el archivo, usamos un sonido del sistema
                    System.Console.Beep();
                }
            }
            catch
            {
                // Por las dudas, al menos beep del sistema
                System.Console.Beep();
            }
        }

        /// <summary>
        /// Success sound, played when the confirmation dialog appears.
        /// </summary>
        private void SonidoMarcoOk()
        {
            ReproducirWav("success.wav");
        }

        /// <summary>
        /// Error sound, played for every refusal or failure dialog.
        /// </summary>
        private void SonidoMarcoError()
        {
            ReproducirWav("error.wav");
        }

        /// <summary>
        /// The codigo is matched against Personal_id in Personal_local. Control.Invoke runs each
        /// dialog on the form's UI thread and waits for it, so when this is called from a reader
        /// thread, the call does not return until the user closes the dialog.
        /// </summary>
        public void RegistrarMarca(int codigo, Form formularioPadre)
        {
            this.formularioPadre = formularioPadre;
            // ================== VALIDAR PERÍODO ANTES DE MARCAR ==================
            try
            {
                string mensajePeriodo = "";
                // Only OK and OKOffline allow the mark to go ahead. Any other state shows the
                // helper's message, or a default text when that message is blank.
                var resPeriodo = BiomarkerDesktop.Data.PeriodoEmpresaHelper.ValidarPeriodoYResolver();

                if (resPeriodo.Estado != BiomarkerDesktop.Data.EstadoPeriodo.OK &&
                    resPeriodo.Estado != BiomarkerDesktop.Data.EstadoPeriodo.OKOffline)
                {
                    mensajePeriodo = string.IsNullOrWhiteSpace(resPeriodo.Mensaje)
                        ? "No podés marcar. La empresa actual ya no corresponde al período vigente."
                        : resPeriodo.Mensaje;

                    // Mostrar bloqueo y salir
                    formularioPadre?.Invoke(new MethodInvoker(() =>
                    {
                        try
                        {
                            SonidoMarcoError();

                            // Centers the dialog on the screen holding the parent form. For
                            // example, a working area at (0,0) of 1920x1040 with a 400x200 form
                            // gives a location of (760,420).
                            var screen = System.Windows.Forms.Screen.FromControl(formularioPadre);
                            var area = screen.WorkingArea;

                            var formulario = new FormRespuesta(mensajePeriodo, false);

                            formulario.StartPosition = FormStartPosition.Manual;
                            formulario.Location = new System.Drawing.Point(
                                area.X + (area.Width - formulario.Width) / 2,
                                area.Y + (area.Height - formulario.Height) / 2
                            );

                            formulario.ShowDialog(formularioPadre);
                        }
                        catch
                        {
                            // If building or showing FormRespuesta throws, a plain MessageBox
                            // still tells the user why the mark was refused.
                            MessageBox.Show(mensajePeriodo,
                                            "Validación de período",
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Warning);
                        }
                    }));

                    // When formularioPadre is null, the ?. skips the dialog, but the mark is still
                    // refused silently.
                    return; // 🔒 BLOQUEO TOTAL DE LA MARCA
                }
            }
            catch (Exception ex)
            {
                // Any exception from the period check is treated like a failed validation, so the
                // mark is never recorded without a successful check.
                Console.WriteLine("⚠️ Error al validar período antes de registrar marca: " + ex.Message);

                formularioPadre?.Invoke(new MethodInvoker(() =>
                {
                    try
                    {
                        SonidoMarcoError();

                        var screen = System.Windows.Forms.Screen.FromControl(formularioPadre);
                        var area = screen.WorkingArea;

                        var formulario = new FormRespuesta(
                            "No podés marcar. No se pudo validar el período actual del sistema.",
                            false
                        );

                        formulario.StartPosition = FormStartPosition.Manual;
                        formulario.Location = new System.Drawing.Point(
                            area.X + (area.Width - formulario.Width) / 2,
                            area.Y + (area.Height - formulario.Height) / 2
                        );

                        formulario.ShowDialog(formularioPadre);
                    }
                    catch
                    {
                        MessageBox.Show("No podés marcar. No se pudo validar el período actual del sistema.",
                                        "Validación de período",
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning);
                    }
                }));

                return; // 🔒 BLOQUEO TOTAL DE LA MARCA
            }
            // ================== REGISTRO DE LA MARCA ==================

            try
            {
                // The local database sits at a fixed path, not relative to the executable.
                string rutaBD = Path.Combine(@"C:\DORROLOR\BD_Biomarker", "BiomarkerLocal.db");

                // The using block closes the connection on every exit path, including the early
                // returns for an unknown person or a finished day.
                using (SQLiteConnection conexion = new SQLiteConnection($"Data Source={rutaBD};Version=3;"))
                {
                    conexion.Open();


                    // These locals are filled by the out parameters of RecuperarDatosPersonal, and
                    // each one has a default even when the lookup fails.
                    int Id_personal;
                    int bio_Personal;
                    string Personal_name;
                    bool tieneAlmuerzo, tieneIntermedio1, tieneIntermedio2;
                    TimeSpan horaEntrada, horaSalida, inicioAlmuerzo, finAlmuerzo;
                    TimeSpan inicioInt1, finInt1, inicioInt2, finInt2;
                    int ultimoCodigoNoNull;
                    bool hayMarcaPreviaHoy;
                    TimeSpan? ultimaHoraMarcadaHoy;

                    // 1) Recuperar datos del personal (id, bio id, horarios, etc.)

                    RecuperarDatosPersonal(
                        conexion,
                        codigo,
                        out Id_personal,
                        out bio_Personal,
                        out Personal_name,
                        out tieneAlmuerzo,
                        out tieneIntermedio1,
                        out tieneIntermedio2,
                        out horaEntrada,
                        out horaSalida,
                        out inicioAlmuerzo,
                        out finAlmuerzo,
                        out inicioInt1,
                        out finInt1,
                        out inicioInt2,
                        out finInt2,
                        out ultimoCodigoNoNull,
                        out hayMarcaPreviaHoy,
                        out ultimaHoraMarcadaHoy
                    );

                    // Id_personal stays 0 both when no Personal_local row matches and when the
                    // lookup threw, because RecuperarDatosPersonal logs its exceptions and returns
                    // defaults.
                    if (Id_personal <= 0)
                    {
                        formularioPadre.Invoke(new MethodInvoker(() =>
                        {
                            SonidoMarcoError();

                            var screen = System.Windows.Forms.Screen.FromControl(formularioPadre);
                            var area = screen.WorkingArea;

                            var formulario = new FormRespuesta("Personal no encontrado o huella no identificada.", false);

                            formulario.StartPosition = FormStartPosition.Manual;
                            formulario.Location = new System.Drawing.Point(
                                area.X + (area.Width - formulario.Width) / 2,
                                area.Y + (area.Height - formulario.Height) / 2
                                );

                            formulario.ShowDialog(formularioPadre);
                        }));
                        return;
                    }

                    // Mark codes run from 1 to 8, and 8 is SALIDA. A last code above 7 means the
                    // exit is already recorded. For example, a last code of 8 is refused here,
                    // while a last code of 7 goes on to the calculation.
                    if (ultimoCodigoNoNull > 7)
                    {
                        formularioPadre.Invoke(new MethodInvoker(() =>
                        {
                            SonidoMarcoError();

                            var screen = System.Windows.Forms.Screen.FromControl(formularioPadre);
                            var area = screen.WorkingArea;

                            var formulario = new FormRespuesta("MARCAS DEL DIA YA REALIZADAS", false);

                            formulario.StartPosition = FormStartPosition.Manual;
                            formulario.Location = new System.Drawing.Point(
                                area.X + (area.Width - formulario.Width) / 2,
                                area.Y + (area.Height - formulario.Height) / 2
                                );

                            formulario.ShowDialog(formularioPadre);
                        }));
                        return;
                    }


                    // ================== CÁLCULO DE LA MARCA ==================

                    // 2) Se usa la hora ACTUAL REAL para marcar
                    DateTime fechaHoraMarca = HoraAppHelper.ObtenerHoraActual();
                    // The time of day is taken from the same timestamp as the date, so the stored
                    // date and hour always come from one clock reading.
                    var hora = fechaHoraMarca.TimeOfDay;
                    var calculo = new BiomarkerDesktop.Logica.CalculoMarca();

                    // The mark code and estadoIntermedio that come back are passed to the insert
                    // unchanged. The code also picks the label shown to the user below.
                    var (codigoMarca, estadoIntermedio) = calculo.DeterminarCodigoMarca(
                            ultimoCodigoNoNull,
                            hayMarcaPreviaHoy,
                            ultimaHoraMarcadaHoy,
                            hora,
                            horaEntrada,
                            horaSalida,
                            tieneIntermedio1,
                            inicioInt1,
                            finInt1,
                            tieneAlmuerzo,
                            inicioAlmuerzo,
                            finAlmuerzo,
                            tieneIntermedio2,
                            inicioInt2,
                            finInt2
                        );

                    // 3) Insertar marca en SQLite usando la FECHA/HORA REAL



                    InsercionMarcas insertarMarca = new InsercionMarcas(conexion);

                    // The returned local id is the link between the SQLite row and the copy sent
                    // to SQL Server.
                    int id_local = insertarMarca.InsertarMarca(
                        Id_personal,          // id del personal en tu BD
                        bio_Personal,             // id que devuelve el bio / device
                        Globales.EmpresaID,
                        fechaHoraMarca,       // FECHA + HORA REAL
                        hora,                 // HORA real 
                        codigoMarca,
                        estadoIntermedio
                    );

                    // A failed local insert ends the step: nothing is sent to the server and the
                    // catch below shows the error dialog.
                    if (id_local <= 0)
                    {
                        // Throwing here sends control to the outer catch, which logs the message
                        // and shows the generic failure dialog.
                        throw new InvalidOperationException("No se pudo guardar la marca en la base local.");
                    }

                    // 4) Sincronizar con SQL Server

                    Task.Run(() =>
                    {
                        // The task is not awaited, so the success dialog never waits for the
                        // server. Sync failures are written to the console only and the mark stays
                        // local. The task opens its own ODBC connection and never uses the SQLite
                        // connection, which may already be disposed by the time it runs.
                        try
                        {
                            var conexionBD = new ConexionBD();
                            // When the connection test fails, nothing is sent and only a console
                            // message records it.
                            if (conexionBD.ProbarConexion())
                            {
                                // Builds a FILEDSN connection string that points at a .dsn file in
                                // the config folder under the application's base directory.
                                string dsnPath = AppDomain.CurrentDomain.BaseDirectory + @"config\BiomarkerDSN.dsn";
                                string connectionString = $"FILEDSN={dsnPath};";

                                using (var connSQL = new OdbcConnection(connectionString))
                                {
                                    connSQL.Open();

                                    // Receives the parent form read from the field at run time,
                                    // together with the same person id, local id and timestamp
                                    // that were stored in SQLite.
                                    var regInsertarEnviar = new RegistrarMarcaHuella(connSQL, this.formularioPadre);
                                    regInsertarEnviar.RegistrarMarca(
                                        Id_personal,     // id del personal
                                        id_local,        // id de la marca en SQLite
                                        fechaHoraMarca   // la misma fecha/hora con las que se registró la marca
                                    );
                                }
                            }
                            else
                            {
                                Console.WriteLine("⚠️ No se pudo conectar a SQL Server para enviar la marca.");
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("❌ Error en la sincronización de marca a SQL Server: " + ex.Message);
                        }
                    });

                    // 5) Mensaje para el formulario
                    string accion;
                    // Codes outside 1 to 8 are still recorded but are labelled DESCONOCIDO in the
                    // confirmation.
                    switch (codigoMarca)
                    {
                        case 1: accion = "ENTRADA"; break;
                        case 2: accion = "Inicio Intermedio 1"; break;
                        case 3: accion = "Fin Intermedio 1"; break;
                        case 4: accion = "Inicio Almuerzo"; break;
                        case 5: accion = "Fin Almuerzo"; break;
                        case 6: accion = "Inicio Intermedio 2"; break;
                        case 7: accion = "Fin Intermedio 2"; break;
                        case 8: accion = "SALIDA"; break;
                        default: accion = "DESCONOCIDO"; break;
                    }

                    // The format string HH gives a 24-hour clock, so a mark at 7:58:03 pm shows as
                    // 19:58:03. The name is upper-cased and trimmed before display.
                    string mensaje_form =
                        "MARCA REGISTRADA\n" +
                        Personal_name.ToUpper().Trim() + "\n\n" +
                        fechaHoraMarca.ToString("HH:mm:ss") + "\n" + accion;
                   

                    // This confirmation only reflects the local insert. It is shown whether or not
                    // the background sync later succeeds.
                    formularioPadre.Invoke(new MethodInvoker(() =>
                    {
                        SonidoMarcoOk();

                        var screen = System.Windows.Forms.Screen.FromControl(formularioPadre);
                        var area = screen.WorkingArea;

                        var formulario = new FormRespuesta(mensaje_form, true);

                        formulario.StartPosition = FormStartPosition.Manual;
                        formulario.Location = new System.Drawing.Point(
                            area.X + (area.Width - formulario.Width) / 2,
                            area.Y + (area.Height - formulario.Height) / 2
                            );

                        formulario.ShowDialog(formularioPadre);

                    }));
                }
            }
            catch (Exception ex)
            {
                // This catch covers a failed local insert, SQLite errors and any other exception
                // after the period check. Its dialog is centered on the parent form instead of
                // being placed on the screen manually.
                Console.WriteLine("❌ Error al registrar la marca: " + ex.Message);

                formularioPadre?.Invoke(new MethodInvoker(() =>
                {
                    SonidoMarcoError();

                    var formulario = new FormRespuesta("No se pudo registrar la marca. Intente nuevamente.", false);
                    formulario.StartPosition = FormStartPosition.CenterParent;
                    formulario.ShowDialog(formularioPadre);
                }));
            }
        }


        /// <summary>
        /// Runs four queries on the open connection and fills the person's data, schedule and
        /// today's mark history. Each out value gets a default first, so a missing row or an
        /// exception partway through leaves zeros, empty strings or null for whatever was not read
        /// yet. The return value repeats ultimoCodigoNoNull, and RegistrarMarca does not use it.
        /// </summary>
        private int RecuperarDatosPersonal(SQLiteConnection conexion, int personalID, out int Id_Personal, out int bio_Personal, out string Personal_name,
                                  out bool tieneAlmuerzo, out bool tieneIntermedio1, out bool tieneIntermedio2,
                                  out TimeSpan horaEntrada, out TimeSpan horaSalida,
                                  out TimeSpan inicioAlmuerzo, out TimeSpan finAlmuerzo,
                                  out TimeSpan inicioInt1, out TimeSpan finInt1,
                                  out TimeSpan inicioInt2, out TimeSpan finInt2,
                                  out int ultimoCodigoNoNull,
                                  out bool hayMarcaPreviaHoy,
                                  out TimeSpan? ultimaHoraMarcadaHoy)
        {
            Id_Personal = 0;
            bio_Personal = 0;
            Personal_name = "";
            tieneAlmuerzo = tieneIntermedio1 = tieneIntermedio2 = false;
            horaEntrada = horaSalida = TimeSpan.Zero;
            inicioAlmuerzo = finAlmuerzo = TimeSpan.Zero;
            inicioInt1 = finInt1 = TimeSpan.Zero;
            inicioInt2 = finInt2 = TimeSpan.Zero;
            ultimoCodigoNoNull = 0;
            hayMarcaPreviaHoy = false;
            ultimaHoraMarcadaHoy = null;
            // Today is the date of the same clock that stamps PersFecha, not SQLite's UTC date.
            string hoy = HoraAppHelper.ObtenerHoraActual().ToString("yyyy-MM-dd");

            // Exceptions are logged and swallowed, so callers detect a failure only through
            // Id_Personal staying 0.
            try
            {
                // 1) Datos básicos + horarios del personal desde Personal_local
                var sqlPersonal = @"
                    SELECT 
                        Personal_Id,
                        Personal_id_bio,
                        Personal_Nombre,
                        COALESCE(strftime('%H:%M:%S', Hora_entrada), '')     AS Hora_entrada,
                        COALESCE(strftime('%H:%M:%S', Hora_salida), '')      AS Hora_salida,
                        COALESCE(strftime('%H:%M:%S', Inicio_almuerzo), '')  AS Inicio_almuerzo,
                        COALESCE(strftime('%H:%M:%S', Fin_almuerzo), '')     AS Fin_almuerzo,
                        COALESCE(strftime('%H:%M:%S', Inicio_int1), '')      AS Inicio_int1,
                        COALESCE(strftime('%H:%M:%S', Fin_int1), '')         AS Fin_int1,
                        COALESCE(strftime('%H:%M:%S', Inicio_int2), '')      AS Inicio_int2,
                        COALESCE(strftime('%H:%M:%S', Fin_int2), '')         AS Fin_int2
                    FROM Personal_local
                    WHERE Personal_id = @personalID;";

                // strftime normalizes each stored time to HH:MM:SS, and COALESCE turns a NULL or
                // unreadable value into an empty string, so GetString below never meets a NULL in
                // those eight columns.
                using (var cmd = new SQLiteCommand(sqlPersonal, conexion))
                {
                    cmd.Parameters.AddWithValue("@personalID", personalID);

                    using (var dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            // When no row matches, none of these assignments run and the defaults
                            // remain, with Id_Personal at 0.
                            Id_Personal = dr.GetInt32(dr.GetOrdinal("Personal_Id"));
                            bio_Personal = dr.GetInt32(dr.GetOrdinal("Personal_id_bio"));
                            Personal_name = dr.GetString(dr.GetOrdinal("Personal_Nombre"));

                            string horaEntradaStr = dr.GetString(dr.GetOrdinal("Hora_entrada"));
                            string horaSalidaStr = dr.GetString(dr.GetOrdinal("Hora_salida"));
                            string inicioAlmuerzoStr = dr.GetString(dr.GetOrdinal("Inicio_almuerzo"));
                            string finAlmuerzoStr = dr.GetString(dr.GetOrdinal("Fin_almuerzo"));
                            string inicioInt1Str = dr.GetString(dr.GetOrdinal("Inicio_int1"));
                            string finInt1Str = dr.GetString(dr.GetOrdinal("Fin_int1"));
                            string inicioInt2Str = dr.GetString(dr.GetOrdinal("Inicio_int2"));
                            string finInt2Str = dr.GetString(dr.GetOrdinal("Fin_int2"));

                            // A failed TryParse, for example on the empty string produced for a
                            // missing time, sets the value to TimeSpan.Zero. A value of "13:00:00"
                            // parses to 13 hours.
                            TimeSpan.TryParse(horaEntradaStr, out horaEntrada);
                            TimeSpan.TryParse(horaSalidaStr, out horaSalida);
                            TimeSpan.TryParse(inicioAlmuerzoStr, out inicioAlmuerzo);
                            TimeSpan.TryParse(finAlmuerzoStr, out finAlmuerzo);
                            TimeSpan.TryParse(inicioInt1Str, out inicioInt1);
                            TimeSpan.TryParse(finInt1Str, out finInt1);
                            TimeSpan.TryParse(inicioInt2Str, out inicioInt2);
                            TimeSpan.TryParse(finInt2Str, out finInt2);

                            // A break counts only when both its start and end are after midnight.
                            // Lunch from 13:00 to 14:00 gives true, while a start stored as
                            // 00:00:00 or missing gives false.
                            tieneAlmuerzo = inicioAlmuerzo > TimeSpan.Zero && finAlmuerzo > TimeSpan.Zero;
                            tieneIntermedio1 = inicioInt1 > TimeSpan.Zero && finInt1 > TimeSpan.Zero;
                            tieneIntermedio2 = inicioInt2 > TimeSpan.Zero && finInt2 > TimeSpan.Zero;
                        }
                    }
                }

                // 2) ¿Hay alguna marca previa HOY para este personal?
                var sqlHayMarcaHoy = @"
                    SELECT CASE WHEN EXISTS(
                        SELECT 1
                        FROM Marcas_Locales
                        WHERE Personal_id = @personalID
                          AND PersFecha = @hoy
                    ) THEN 1 ELSE 0 END;";
                
                // PersFecha is compared by text equality with hoy, so only rows stored in the same
                // yyyy-MM-dd form count as today. EXISTS yields 0 or 1, and the check compares the
                // ToString form because the scalar comes back as a boxed integer.
                using (var cmd = new SQLiteCommand(sqlHayMarcaHoy, conexion))
                {
                    cmd.Parameters.AddWithValue("@personalID", personalID);
                    cmd.Parameters.AddWithValue("@hoy", hoy);
                    var resultObj = cmd.ExecuteScalar();
                    if (resultObj != null && resultObj.ToString() == "1")
                        hayMarcaPreviaHoy = true;
                    else
                        hayMarcaPreviaHoy = false;
                }

                // 3) Última hora marcada hoy
                var sqlUltimaHoraHoy = @"
                    SELECT PersHora
                    FROM Marcas_Locales
                    WHERE Personal_id = @personalID
                      AND PersFecha = @hoy
                    ORDER BY PersHora DESC
                    LIMIT 1;";

                // Ordering PersHora descending is a text sort, which matches time order for
                // zero-padded HH:mm:ss values. If no row is found or the value does not parse,
                // ultimaHoraMarcadaHoy stays null.
                using (var cmd = new SQLiteCommand(sqlUltimaHoraHoy, conexion))
                {
                    cmd.Parameters.AddWithValue("@personalID", personalID);
                    cmd.Parameters.AddWithValue("@hoy", hoy);
                    var resultObj = cmd.ExecuteScalar();
                    if (resultObj != null && TimeSpan.TryParse(resultObj.ToString(), out var t))
                        ultimaHoraMarcadaHoy = t;
                }

                // 4) Última marca HOY con Codigo_marca no nulo/0
                var sqlUltMarcaNoNull = @"
                    SELECT Codigo_marca
                    FROM Marcas_Locales
                    WHERE Personal_id = @personalID
                      AND PersFecha = @hoy
                      AND Codigo_marca IS NOT NULL
                      AND Codigo_marca <> 0
                    ORDER BY PersHora DESC
                    LIMIT 1;";
                
                // Rows whose code is NULL or 0 still count for hayMarcaPreviaHoy and the last
                // hour, but not for the last code. For example, today's marks of code 1 at 08:00
                // and code 0 at 12:00 give a last code of 1, a last hour of 12:00 and
                // hayMarcaPreviaHoy true.
                using (var cmd = new SQLiteCommand(sqlUltMarcaNoNull, conexion))
                {
                    cmd.Parameters.AddWithValue("@personalID", personalID);
                    cmd.Parameters.AddWithValue("@hoy", hoy);
                    var resultObj = cmd.ExecuteScalar();

                    if (resultObj != null && int.TryParse(resultObj.ToString(), out var code))
                    {
                        ultimoCodigoNoNull = code;
                    }
                    else
                    {
                        ultimoCodigoNoNull = 0; // si nunca marcó hoy
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("⚠️ Error en RecuperarDatosPersonal: " + ex.Message);
            }

            // Returns the same value that is already set in the out parameter.
            return ultimoCodigoNoNull;
        }
    }
}

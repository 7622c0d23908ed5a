/*
 * Enrolls one employee's fingerprint from a scanner. The constructor opens the first device and
 * starts a background loop that polls for presses. Each press is drawn in the picture box and,
 * when that box needs marshalling (as it does from the capture thread), it is checked against an
 * identification cache that is first filled from the central ODBC database. Presses that identify
 * as another user are rejected. Otherwise three matching presses are collected, merged into one
 * template, and inserted or updated centrally depending on the action code, with the local SQLite
 * row as mirror or fallback. On success the cache is rebuilt from SQLite and StopCapture closes
 * the device and raises OnFingerprintRegistered.
 */
using BiomarkerDesktop;
using BiomarkerDesktop.Forms;
using libzkfpcsharp;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ZKTecoFingerPrintScanner_Implementation.Helpers;
using static libzkfpcsharp.zkfp;
using Control = System.Windows.Forms.Control;

namespace BiomarkerDesktop.Data
{
    public class FingerPrintCrear
    {
        /// <summary>
        /// Raised with true by StopCapture through LimpiarCampos, on whichever thread called
        /// StopCapture; after a successful enrollment that is the capture thread, so handlers that
        /// touch controls must marshal themselves.
        /// </summary>
        public event Action<bool> OnFingerprintRegistered;


        /// <summary>
        /// Opened in InitializeFingerprintDevice and closed and finalized in StopCapture; both the
        /// capture loop and StopCapture call into it.
        /// </summary>
        private zkfp fpInstance = new zkfp();
        private IntPtr FormHandle = IntPtr.Zero;
        private Thread captureThread;
        /// <summary>
        /// GenerateRegisteredFingerPrint passes exactly RegTmps[0], [1] and [2], and the
        /// remaining-presses message computes 3 - RegisterCount, so both assume this value is 3.
        /// </summary>
        private const int REGISTER_FINGER_COUNT = 3;
        /// <summary>
        /// Set by StopCapture; the loop checks it only before each poll, so a press already being
        /// processed runs to completion first.
        /// </summary>
        private bool bIsTimeToDie;
        public Form formularioPadre;

        /// <summary>
        /// Raw grayscale image of one press, width times height bytes; stays null until the device
        /// parameters have been read.
        /// </summary>
        private byte[] FPBuffer;
        /// <summary>
        /// Accepted presses so far; it holds 0 to 2 between presses and is reset to 0 as soon as
        /// the third press is stored.
        /// </summary>
        private int RegisterCount;
        /// <summary>
        /// One template per accepted press; each new press is matched against the slot before it,
        /// so all three come from the same finger.
        /// </summary>
        private byte[][] RegTmps = new byte[REGISTER_FINGER_COUNT][];
        /// <summary>
        /// Length of the merged template in RegTmp, written by GenerateRegTemplate and used to
        /// encode only that many bytes to Base64.
        /// </summary>
        int regTempLen;
        private byte[] RegTmp = new byte[2048];

        /// <summary>
        /// Template of the latest press, overwritten on every poll; its real length is left in
        /// cbCapTmp.
        /// </summary>
        byte[] CapTmp = new byte[2048];

        /// <summary>
        /// Capacity passed in and actual template length passed back by AcquireFingerprint, which
        /// is why the loop resets it to 2048 before every call.
        /// </summary>
        int cbCapTmp = 2048;


        private const int MESSAGE_CAPTURED_OK = 1030;
        /// <summary>
        /// Read once when the object is created; ModificarFingerPrintTemplate uses this copy, while
        /// the other queries read Globales.EmpresaID again.
        /// </summary>
        string empresaid = Globales.EmpresaID;

        /// <summary>
        /// Employee being enrolled; a press that identifies as this id is allowed through, so an
        /// employee can re-enroll their own finger.
        /// </summary>
        int _personalId;

        /// <summary>
        /// Image width and height, read from device parameters 1 and 2; they size FPBuffer and the
        /// bitmap.
        /// </summary>
        int mfpWidth;

        int mfpHeight;

        string _nombre;

        /// <summary>
        /// 1 inserts a new central template; any other value updates the employee's existing one.
        /// </summary>
        int _accion;

        /// <summary>
        /// In-memory identification cache; zero until the first press, first filled from the
        /// central database, rebuilt from SQLite after a successful save and freed by StopCapture.
        /// </summary>
        IntPtr dbHandle = IntPtr.Zero;


        Label lblNumero;

        Label lblMessage;

        PictureBox pictureBox;
        /// <summary>
        /// The controls and employee data are stored before the device is opened because the
        /// capture thread started inside InitializeFingerprintDevice reads them. The boolean result
        /// is discarded, so with no device the object simply has no capture thread.
        /// </summary>
        public FingerPrintCrear(PictureBox picBox, Label lab, Label Num, int personalId, string nombre, int accion)
        {
            pictureBox = picBox;
            lblMessage = lab;
            lblNumero = Num;
            _personalId = personalId;
            _nombre = nombre;
            _accion = accion;
            InitializeFingerprintDevice();
        }


        /// <summary>
        /// Only raises the completion event; its sole caller is StopCapture, after the device is
        /// closed.
        /// </summary>
        private void LimpiarCampos()
        {
            // Notificar que se completó el registro de la huella
            OnFingerprintRegistered?.Invoke(true);
        }
        /// <summary>
        /// Allocates a 2048-byte slot for each empty entry and keeps existing ones, so calling it
        /// more than once is harmless.
        /// </summary>
        private void InitializeRegTmps()
        {
            for (int i = 0; i < REGISTER_FINGER_COUNT; i++)
            {
                if (RegTmps[i] == null)
                {
                    RegTmps[i] = new byte[2048]; // Inicializar con un tamaño adecuado
                }
            }
        }

        /// <summary>
        /// Runs Initialize, checks the device count, opens device 0, reads the image size,
        /// allocates buffers and starts the capture thread. It returns true only when the thread
        /// has been started; each failure path logs and returns false.
        /// </summary>
        public bool InitializeFingerprintDevice()
        {
            int ret = fpInstance.Initialize();
            if (ZKFP_ERR_OK == ret)
            {
                if (fpInstance.GetDeviceCount() > 0)
                {
                    // Only the first attached device is used.
                    int ret1 = fpInstance.OpenDevice(0);
                    if (ZKFP_ERR_OK != ret1)
                    {
                        Console.WriteLine("Error al abrir el dispositivo de huella digital.");
                        return false;
                    }



                    // Each parameter comes back as 4 bytes that ByteArray2Int turns into an int.
                    // size is reset before the second read because GetParameters writes it back by
                    // ref.
                    byte[] paramValue = new byte[4];
                    int size = 4;

                    // Obtener el ancho
                    fpInstance.GetParameters(1, paramValue, ref size);
                    zkfp2.ByteArray2Int(paramValue, ref mfpWidth);

                    // Obtener la altura
                    size = 4;
                    fpInstance.GetParameters(2, paramValue, ref size);
                    zkfp2.ByteArray2Int(paramValue, ref mfpHeight);
                    // For example, a 300 by 400 sensor gives a 120000-byte buffer.
                    FPBuffer = new byte[mfpWidth * mfpHeight];

                    // Inicializar RegTmps perezosamente
                    InitializeRegTmps();

                    // A background thread does not keep the process alive if the form closes
                    // without StopCapture.
                    captureThread = new Thread(new ThreadStart(CaptureFingerprint));
                    captureThread.IsBackground = true;
                    captureThread.Start();

                    Console.WriteLine("Dispositivo de huella digital inicializado correctamente.");
                    return true;
                }


                else
                {
                    Console.WriteLine("No se detectaron dispositivos de huella digital.");
                }
            }
            else
            {
                Console.WriteLine("No se pudo inicializar el dispositivo de huella digital.");
            }
            return false;
        }


        /// <summary>
        /// Polls the device every 30 ms until the stop flag is set; a non-OK result such as no
        /// finger present just waits for the next poll. Any exception ends the loop for good after
        /// logging it, so capture does not restart by itself.
        /// </summary>
        private void CaptureFingerprint()
        {
            try
            {
                while (!bIsTimeToDie)
                {
                    cbCapTmp = 2048;
                    int ret = fpInstance.AcquireFingerprint(FPBuffer, CapTmp, ref cbCapTmp);
                    if (ret == ZKFP_ERR_OK)
                    {
                        // Processing runs synchronously on this thread, so the next poll waits for
                        // it, including any MessageBox it shows.
                        DisplayFingerPrintImage();
                    }

                    Thread.Sleep(30);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al capturar la huella: " + ex.Message);
            }
        }


        private void DisplayFingerPrintImage()
        {
            try
            {
                // Convierte el buffer de huella en una imagen Bitmap
                var memoryStream = new MemoryStream();
                // The stream is left open because a Bitmap built from a stream needs that stream
                // for as long as the bitmap lives.
                BitmapFormat.GetBitmap(FPBuffer, mfpWidth, mfpHeight, ref memoryStream);
                var bmp = new Bitmap(memoryStream);

                // Genera el template en Base64
                string base64 = Convert.ToBase64String(FPBuffer);

                // From the capture thread this is true once the box has a handle. Identification
                // and enrollment happen only in this branch; the other branch just sets the image.
                if (pictureBox.InvokeRequired)
                {
                    pictureBox.Invoke(new Action(() =>
                    {
                        // The old image is disposed only after the new one is assigned, so the box
                        // never paints a disposed bitmap.
                        var anterior = pictureBox.Image;
                        pictureBox.Image = bmp;  // ✅ Muestra la huella capturada correctamente
                        anterior?.Dispose();
                    }));

                    // Si el handle está vacío, inicializa y carga plantillas
                    if (dbHandle == IntPtr.Zero)
                    {
                        // Built once, on the first press, and reused on later presses. Entries are
                        // keyed by UserId (Item2), not by the row Id, so DBIdentify returns
                        // employee ids.
                        dbHandle = zkfp2.DBInit();
                        var huellasDB = GetAllFingerprintsFromDatabase();

                        foreach (var kvp in huellasDB)
                        {
                            int userId = kvp.Value.Item2;
                            byte[] template = kvp.Value.Item1;

                            if (template != null)
                            {
                                // The result is ignored; a template the SDK rejects is simply not
                                // identifiable.
                                int addResult = zkfp2.DBAdd(dbHandle, userId, template);
                            }
                        }
                    }

                    // Identificación sin mostrar error  

                    int fid = 0, score = 0;
                    // fid is the UserId of the best match. fid > 0 counts as a hit.
                    int ret = zkfp2.DBIdentify(dbHandle, CapTmp, ref fid, ref score);

                    // Non-OK means no match. A match on _personalId itself falls through, so only
                    // another employee's finger blocks the press.
                    if (ret == ZKFP_ERR_OK && fid > 0 && fid != _personalId)
                    {
                        // La huella ya es de otro usuario: esta presión no cuenta
                        lblMessage.Invoke(new Action(() =>
                        {
                            lblMessage.Text = "La huella ya está registrada para otro usuario";
                        }));
                        // RegisterCount is untouched, so this press does not count toward the
                        // three.
                        return;
                    }

                    // Validar que la huella sea del mismo dedo en los registros 
                    if (RegisterCount > 0 && fpInstance.Match(CapTmp, RegTmps[RegisterCount - 1]) <= 0)
                    {
                        // Reached when the press scores 0 or less against the last accepted press.
                        // RegisterCount stays the same, so pressing continues until a press
                        // matches the previous one.
                        if (lblMessage.InvokeRequired)
                        {
                            lblMessage.Invoke(new Action(() =>
                            {
                                lblMessage.Text = string.Format("Por favor, presione el mismo dedo {0} veces para el registro", REGISTER_FINGER_COUNT);
                            }));
                        }
                        else
                        {
                            lblMessage.Text = string.Format("Por favor, presione el mismo dedo {0} veces para el registro", REGISTER_FINGER_COUNT);
                        }
                        return;
                    }

                    // Guardar la plantilla capturada en RegTmps
                    if (RegTmps[RegisterCount] == null)
                    {
                        RegTmps[RegisterCount] = new byte[2048]; // Inicializar el buffer si es null
                    }

                    // Only the real template length is copied; bytes past it keep whatever the
                    // slot held before.
                    Array.Copy(CapTmp, RegTmps[RegisterCount], cbCapTmp); // Copiar tamaño real de CapTmp

                    RegisterCount++;

                    // Si ya se han registrado las 3 capturas
                    if (RegisterCount >= REGISTER_FINGER_COUNT)
                    {
                        // Reset before merging, so whether the merge succeeds or not, the next
                        // press starts a new set of three.
                        RegisterCount = 0;
                        // Generar el template combinado

                        ret = GenerateRegisteredFingerPrint();
                        // A non-OK merge shows nothing; the user must give three new presses.
                        if (ZKFP_ERR_OK == ret)
                        {
                            string base64String = string.Empty;
                            // Encodes just regTempLen bytes of RegTmp, not the whole 2048-byte
                            // buffer.
                            zkfp.Blob2Base64String(RegTmp, regTempLen, ref base64String);
                            int ID = _personalId;
                            if (_accion == 1)
                            {
                                // Returns true when the central insert succeeds, or when the
                                // SQLite fallback updates a row.
                                bool success = InsertarHuellaConFallback(base64String, ID);

                                if (!success)
                                {

                                    MessageBox.Show("La huella ya está registrada para otro usuario", "Atención", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                                else
                                {

                                    MessageBox.Show("Huella registrada con éxito\n" + _nombre.Trim(), "Éxito", MessageBoxButtons.OK, MessageBoxIcon.Information);

                                    // The cache is rebuilt before StopCapture, which runs on this
                                    // same thread, skips the join on itself and sets the flag so
                                    // the loop ends after this method returns.
                                    ReiniciarDBHandle(); // ✅ Recarga las huellas después de registrar

                                    StopCapture();
                                }
                            }

                            else

                            {

                                // The id is passed by ref but ModificarFingerPrintTemplate does
                                // not assign it.
                                bool success = ModificarFingerPrintTemplate(base64String, ref ID);

                                if (!success)
                                {
                                    MessageBox.Show("La huella ya está registrada para otro usuario", "Atención", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                                else
                                {
                                    MessageBox.Show("Huella modificada con éxito\n" + _nombre.Trim(), "Éxito", MessageBoxButtons.OK, MessageBoxIcon.Information);

                                    ReiniciarDBHandle(); // ✅ 

                                    StopCapture();
                                }

                            }
                        }
                    }
                    else
                    {
                        // Example: after the first accepted press RegisterCount is 1, so 2 is
                        // shown.
                        int remainingCont = 3 - RegisterCount;

                        if (lblNumero.InvokeRequired)
                        {
                            lblNumero.Invoke(new Action(() =>
                            {
                                lblNumero.Text = remainingCont.ToString();
                            }));
                        }
                        else
                        {
                            lblNumero.Text = remainingCont.ToString();
                        }


                        if (lblMessage.InvokeRequired)
                        {
                            lblMessage.Invoke(new Action(() =>
                            {
                                lblMessage.Text = "Por favor, proporcione su huella digital " + remainingCont.ToString() + " veces más ";
                            }));
                        }
                        else
                        {
                            lblMessage.Text = "Por favor, proporcione su huella digital " + remainingCont.ToString() + " veces más ";
                        }

                    }
                }
                else
                {

                    // Reached without marshalling, for instance when called on the UI thread; only
                    // the image is updated and no press is counted.
                    pictureBox.Image = bmp;
                }
            }
            catch (Exception ex)
            {

                Console.WriteLine("Error al mostrar la huella: " + ex.Message);
                // Shown from the capture thread, so polling pauses until the box is closed.
                MessageBox.Show("Error al procesar la huella: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Refuses the update when another employee of the same company already has a matching
        /// template. Otherwise it updates the central row, mirrors it to SQLite as synced and
        /// returns true. Zero updated rows return false without touching SQLite. An exception
        /// instead saves locally as pending and returns that result.
        /// </summary>
        private bool ModificarFingerPrintTemplate(string base64Template, ref int generatedId)
        {
            int userId = _personalId;

            try
            {
                // ✅ Verificar si la huella ya existe en otro registro
                if (ExisteHuellaEnOtroRegistro(base64Template, userId))
                {
                    Console.WriteLine("La huella ya está registrada para otro usuario.");
                    return false; // Evita modificar si ya está en uso
                }

                // ✅ Actualizar la huella en SQL Server
                string dsnPath = AppDomain.CurrentDomain.BaseDirectory + @"config\BiomarkerDSN.dsn";
                // Connection settings come from a file DSN in the config folder next to the
                // executable.
                using (var connection = new OdbcConnection($"FILEDSN={dsnPath};"))
                {
                    connection.Open();
                    string updateHuella = @"UPDATE FingerPrintTemplates 
                             SET Template = ? 
                             WHERE UserId = ? AND empresaid = ?";
                    using (var command = new OdbcCommand(updateHuella, connection))
                    {
                        // ODBC placeholders are positional: the names are ignored and the add
                        // order must match the ? order (template, user, company).
                        command.Parameters.AddWithValue("@template", base64Template);
                        command.Parameters.AddWithValue("@userId", userId);
                        command.Parameters.AddWithValue("@empresa", empresaid);

                        if (command.ExecuteNonQuery() > 0)
                        {
                            Console.WriteLine($"Huella actualizada en SQL Server para el usuario {userId}");

                            // ✅ También actualizar en SQLite y marcar pendiente de sincronización
                            ActualizarHuellaEnSQLite(userId, base64Template, false);

                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error al actualizar huella en SQL Server: {ex.Message}");

                // ✅ Guardar la huella localmente para sincronizar más tarde
                return ActualizarHuellaEnSQLite(userId, base64Template, true);
            }

            return false;
        }

        /// <summary>
        /// Merges the three stored presses into RegTmp and sets regTempLen; the SDK result code is
        /// returned unchanged.
        /// </summary>
        private int GenerateRegisteredFingerPrint()
        {
            return fpInstance.GenerateRegTemplate(RegTmps[0], RegTmps[1], RegTmps[2], RegTmp, ref regTempLen);
        }

        /// <summary>
        /// Inserts centrally; on success it mirrors to SQLite as synced and returns true whatever
        /// the local result. After an exception or zero inserted rows, guardadoEnSQLServer is still
        /// false, so the fallback always stores the template flagged as pending and returns whether
        /// a local row was updated.
        /// </summary>
        private bool InsertarHuellaConFallback(string base64Template, int userId)
        {


            // Reads the company id again instead of using the field captured at construction.
            string empresaid = Globales.EmpresaID;
            bool guardadoEnSQLServer = false;

            try
            {
                // 1. Intentar guardar en SQL Server
                string dsnPath = AppDomain.CurrentDomain.BaseDirectory + @"config\BiomarkerDSN.dsn";
                using (var connection = new OdbcConnection($"FILEDSN={dsnPath};"))
                {
                    connection.Open();
                    string query = "INSERT INTO FingerPrintTemplates (UserId, Template, empresaid) VALUES (?, ?, ?);";
                    using (var command = new OdbcCommand(query, connection))
                    {
                        command.Parameters.AddWithValue("@userId", userId);
                        command.Parameters.AddWithValue("@template", base64Template);
                        command.Parameters.AddWithValue("@empresa", empresaid);

                        guardadoEnSQLServer = command.ExecuteNonQuery() > 0;

                        if (guardadoEnSQLServer)
                        {
                            Console.WriteLine($"Huella insertada correctamente en SQL Server para usuario {userId}.");

                            // ✅ 2. También guardar en SQLite y marcar como sincronizado; sin fila
                            // local la huella igual quedó registrada en la base central
                            GuardarHuellaEnSQLite(userId, base64Template, false);
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error al insertar huella en SQL Server: {ex.Message}");
            }

            // ✅ 3. Si falló SQL Server, guardar en SQLite marcada para sincronizar
            return GuardarHuellaEnSQLite(userId, base64Template, !guardadoEnSQLServer);
        }




        /// <summary>
        /// Loads every template of the same company that belongs to another user and matches the
        /// candidate against each in turn, stopping at the first score above 0. Cost grows with the
        /// number of rows. Any error, including a row that is not valid Base64, ends the check with
        /// false.
        /// </summary>
        private bool ExisteHuellaEnOtroRegistro(string base64Template, int userId)
        {
            string empresaid = Globales.EmpresaID;
            string dsnPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"config\BiomarkerDSN.dsn");
            string connectionString = $"FILEDSN={dsnPath};";

            try
            {
                using (var connection = new OdbcConnection(connectionString))
                {
                    connection.Open();
                    string query = @"SELECT Template 
                             FROM FingerPrintTemplates 
                             WHERE UserId <> ? AND empresaid = ?";

                    using (var command = new OdbcCommand(query, connection))
                    {
                        // Positional parameters: the user id must be added before the company id,
                        // matching the query's placeholder order.
                        command.Parameters.AddWithValue("@UserId", userId);
                        command.Parameters.AddWithValue("@empresa", empresaid);

                        using (var reader = command.ExecuteReader())
                        {
                            // Decoded once, before the loop, and reused for every comparison.
                            byte[] huellaBytes = Convert.FromBase64String(base64Template);

                            while (reader.Read())
                            {
                                byte[] existenteBytes = Convert.FromBase64String(reader.GetString(0)); // ✅ Acceso correcto

                                if (fpInstance.Match(huellaBytes, existenteBytes) > 0)
                                {
                                    return true; // ✅ Se encontró una huella coincidente
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error al verificar la existencia de la huella: {ex.Message}");
                return false;
            }

            return false; // ✅ No se encontró coincidencia
        }

        /// <summary>
        /// Sets the stop flag, waits for the capture loop, closes the device, frees the
        /// identification cache and notifies subscribers. Join is skipped when called from the
        /// capture thread itself, because a thread waiting on itself would never return. While
        /// waiting, messages are processed, so a press that the capture thread is handing to the
        /// UI thread (Invoke) can finish.
        /// </summary>
        public void StopCapture()
        {
            bIsTimeToDie = true;

            if (captureThread != null && captureThread != Thread.CurrentThread)
            {
                while (!captureThread.Join(30)) // ✅ Espera a que la captura termine si está en un hilo
                    Application.DoEvents();
            }

            fpInstance.CloseDevice();
            fpInstance.Finalize();
            if (dbHandle != IntPtr.Zero)
            {
                zkfp2.DBFree(dbHandle);
                dbHandle = IntPtr.Zero;
            }
            LimpiarCampos();
        }

        /// <summary>
        /// Keys are the table's row Id and values are (template bytes, UserId). On an error it logs
        /// and returns the rows read so far, which may be none.
        /// </summary>
        public Dictionary<int, Tuple<byte[], int>> GetAllFingerprintsFromDatabase()
        {
            var fingerprintTemplates = new Dictionary<int, Tuple<byte[], int>>();
            string empresaid = Globales.EmpresaID;

            try
            {
                // ✅ Ruta del archivo DSN
                string dsnPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"config\BiomarkerDSN.dsn");
                string connectionString = $"FILEDSN={dsnPath};";

                using (var connection = new OdbcConnection(connectionString))
                {
                    connection.Open();

                    // ✅ Consulta SQL para SQL Server
                    string query = @"SELECT Id, Template, UserId, empresaid 
                             FROM FingerPrintTemplates 
                             WHERE empresaid = ?";

                    using (var command = new OdbcCommand(query, connection))
                    {
                        command.Parameters.AddWithValue("@empresa", empresaid);

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                int id = reader.GetInt32(0);
                                // Templates are stored as Base64 text and turned into SDK blobs
                                // just below.
                                string huella = reader.GetString(1);
                                int userId = reader.GetInt32(2);
                                byte[] byteArray = zkfp2.Base64ToBlob(huella);
                                fingerprintTemplates[id] = new Tuple<byte[], int>(byteArray, userId);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al obtener huellas desde SQL Server vía ODBC: " + ex.Message);
            }

            return fingerprintTemplates;
        }



        /// <summary>
        /// This UPDATE only touches an existing Personal_local row. If the employee has no local
        /// row it returns false; after a failed central insert the caller then reports the
        /// fingerprint as already registered.
        /// </summary>
        private bool GuardarHuellaEnSQLite(int userId, string base64Huella, bool pendienteSincronizacion)
        {
            try
            {
                string connectionString = $"Data Source={Path.Combine(@"C:\DORROLOR\BD_Biomarker", "BiomarkerLocal.db")};Version=3;";
                using (var connection = new System.Data.SQLite.SQLiteConnection(connectionString))
                {
                    connection.Open();

                    // ✅ Actualizar en la tabla Personal_local
                    string update = @"UPDATE Personal_local 
                              SET Personal_huella = @huella, 
                                  Personal_localSincr = @sincr 
                              WHERE Personal_id = @id;";

                    using (var command = new System.Data.SQLite.SQLiteCommand(update, connection))
                    {
                        command.Parameters.AddWithValue("@huella", base64Huella);
                        // 1 marks the row as pending sync and 0 as in sync with the central
                        // database.
                        command.Parameters.AddWithValue("@sincr", pendienteSincronizacion ? 1 : 0);
                        command.Parameters.AddWithValue("@id", userId);

                        // No row with this Personal_id yields 0, and so false.
                        int result = command.ExecuteNonQuery();
                        Console.WriteLine($"Huella {(pendienteSincronizacion ? "guardada para sincronizar" : "actualizada")} en SQLite para el usuario {userId}.");
                        return result > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error al guardar la huella en SQLite: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Runs the same UPDATE as GuardarHuellaEnSQLite and returns true only if a Personal_local
        /// row was changed; errors give false.
        /// </summary>
        private bool ActualizarHuellaEnSQLite(int userId, string base64Template, bool pendienteSincronizar)
        {
            try
            {
                string connectionString = $"Data Source={Path.Combine(@"C:\DORROLOR\BD_Biomarker", "BiomarkerLocal.db")};Version=3;";
                using (var connection = new System.Data.SQLite.SQLiteConnection(connectionString))
                {
                    connection.Open();

                    string update = @"UPDATE Personal_local 
                              SET Personal_huella = @huella, 
                                  Personal_localSincr = @sincronizar
                              WHERE Personal_id = @id;";

                    using (var command = new System.Data.SQLite.SQLiteCommand(update, connection))
                    {
                        command.Parameters.AddWithValue("@huella", base64Template);
                        command.Parameters.AddWithValue("@sincronizar", pendienteSincronizar ? 1 : 0);
                        command.Parameters.AddWithValue("@id", userId);

                        return command.ExecuteNonQuery() > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error al actualizar huella en SQLite: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the identification cache from SQLite rather than from the central database; its
        /// keys are Personal_id, as the central load keys by UserId. A failure leaves dbHandle
        /// either zero or only partly filled.
        /// </summary>
        private void ReiniciarDBHandle()
        {
            try
            {
                // 1️⃣ Liberar el buffer actual si ya fue inicializado
                if (dbHandle != IntPtr.Zero)
                {
                    // The old cache is freed before a new one is created so that handle is not
                    // lost.
                    zkfp2.DBFree(dbHandle);
                    dbHandle = IntPtr.Zero;
                }

                // 2️⃣ Inicializar nuevo buffer
                dbHandle = zkfp2.DBInit();

                // 3️⃣ Cargar huellas desde SQLite al buffer en memoria
                var huellas = GetAllFingerprintsFromLocalSQLite();

                foreach (var kvp in huellas)
                {
                    // The key is Personal_id, so identification after a rebuild yields local
                    // employee ids.
                    int userId = kvp.Key;
                    byte[] template = kvp.Value.Item1;

                    if (template != null)
                    {
                        int addResult = zkfp2.DBAdd(dbHandle, userId, template);
                        Console.WriteLine($"Huella de {userId} cargada al buffer (resultado: {addResult})");
                    }
                }

                Console.WriteLine("✅ dbHandle reiniciado y huellas recargadas.");
            }
            catch (Exception ex)
            {
                Console.WriteLine("❌ Error al reiniciar dbHandle: " + ex.Message);
            }
        }
        /// <summary>
        /// Reads each Personal_local row with a non-empty template, keyed by Personal_id with the
        /// same id repeated in Item2. Any exception stops reading and returns the rows collected so
        /// far.
        /// </summary>
        public Dictionary<int, Tuple<byte[], int>> GetAllFingerprintsFromLocalSQLite()
        {
            var huellas = new Dictionary<int, Tuple<byte[], int>>();

            try
            {
                string connectionString = $"Data Source={Path.Combine(@"C:\DORROLOR\BD_Biomarker", "BiomarkerLocal.db")};Version=3;";
                using (var connection = new SQLiteConnection(connectionString))
                {
                    connection.Open();
                    // NULL and empty templates are excluded, so each returned row has text to
                    // convert.
                    string query = @"SELECT Personal_id, Personal_huella FROM Personal_local 
                             WHERE Personal_huella IS NOT NULL AND Personal_huella <> '';";

                    using (var command = new SQLiteCommand(query, connection))
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                int userId = reader.GetInt32(0);
                                string huellaBase64 = reader.GetString(1);

                                byte[] huellaBytes = zkfp2.Base64ToBlob(huellaBase64);
                                huellas[userId] = new Tuple<byte[], int>(huellaBytes, userId);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al obtener huellas desde SQLite: " + ex.Message);
            }

            return huellas;
        }
    }
}

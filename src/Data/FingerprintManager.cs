/*
 * Identifies who pressed the scanner and passes the match to RegistroPersonal. The constructor
 * opens the first device and starts a background loop that polls for presses every 30 ms. Each
 * press is drawn in the picture box and, from the capture thread, matched against a cache that is
 * rebuilt from the local SQLite table on every press. A match calls RegistrarMarca with the
 * matched Personal_id and the parent form. No match plays an error sound and shows a modal
 * FormRespuesta centred on the form's screen. StopCapture ends the loop and closes the device.
 */
using System;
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
using BiomarkerDesktop.Forms;
using libzkfpcsharp;
using ZKTecoFingerPrintScanner_Implementation.Helpers;
using static libzkfpcsharp.zkfp;
using Control = System.Windows.Forms.Control;

namespace BiomarkerDesktop.Data
{
    public class FingerprintManager
    {
        /// <summary>
        /// Parent form; used to marshal the no-match dialog onto the UI thread and as its owner,
        /// and passed on to RegistrarMarca.
        /// </summary>
        private Form formul;
        private zkfp fpInstance = new zkfp();
        private IntPtr FormHandle = IntPtr.Zero;
        /// <summary>
        /// Set by StopCapture and checked before each poll, so a press being processed finishes
        /// first.
        /// </summary>
        private bool bIsTimeToDie;
        private Thread captureThread;

        private byte[] FPBuffer;
        /// <summary>
        /// Reset to 2048 before each acquire, because AcquireFingerprint writes the real template
        /// length back into it.
        /// </summary>
        int cbCapTmp = 2048;
        byte[] CapTmp = new byte[2048];

        /// <summary>
        /// Identification cache, freed and rebuilt from SQLite on every press.
        /// </summary>
        private IntPtr dbHandle = IntPtr.Zero;

        private int mfpWidth;
        private int mfpHeight;
        private PictureBox pictureBox;

        /// <summary>
        /// The device is opened and the capture thread started before formul is assigned.
        /// </summary>
        public FingerprintManager(PictureBox picBox, Form formularioPadre)
        {
            pictureBox = picBox;
            InitializeFingerprintDevice();
            formul = formularioPadre;
        }

        /// <summary>
        /// Opens device 0, reads width and height as 4-byte parameters, sizes FPBuffer and starts
        /// the background capture thread; it returns false after logging on each failure.
        /// </summary>
        public bool InitializeFingerprintDevice()
        {
            int ret = fpInstance.Initialize();
            if (ZKFP_ERR_OK == ret)
            {
                if (fpInstance.GetDeviceCount() > 0)
                {
                    int ret1 = fpInstance.OpenDevice(0);
                    if (ZKFP_ERR_OK != ret1)
                    {
                        Console.WriteLine("Error al abrir el dispositivo de huella digital.");
                        return false;
                    }



                    byte[] paramValue = new byte[4];
                    int size = 4;

                    // Obtener el ancho
                    fpInstance.GetParameters(1, paramValue, ref size);
                    zkfp2.ByteArray2Int(paramValue, ref mfpWidth);

                    // Obtener la altura
                    size = 4;
                    fpInstance.GetParameters(2, paramValue, ref size);
                    zkfp2.ByteArray2Int(paramValue, ref mfpHeight);
                    // Raw image buffer of width times height bytes, for example 120000 bytes for
                    // 300 by 400.
                    FPBuffer = new byte[mfpWidth * mfpHeight];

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
        /// Any exception ends the loop permanently after logging; a non-OK acquire just waits 30
        /// ms.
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



        /// <summary>
        /// Looks for the file in a sounds folder next to the executable. SoundPlayer.Play returns
        /// at once while the sound plays. A missing file or any error falls back to Console.Beep.
        /// </summary>
        private void ReproducirWav(string nombreArchivo)
        {
            try
            {
                string ruta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sounds", nombreArchivo);
                if (File.Exists(ruta))
                {
                    var player = new System.Media.SoundPlayer(ruta);
                    player.Play();     // Asíncrono (reproduce en hilo aparte)
                }
                else
                {
                    Console.Beep(); // Fallback beep si el wav no existe
                }
            }
            catch
            {
                Console.Beep(); // Fallback beep si falla la reproducción
            }
        }



        private void SonidoNoMarco()
        {
            ReproducirWav("error.wav");
        }



        private void DisplayFingerPrintImage()
        {
            try
            {
                // Convierte el buffer de huella en una imagen Bitmap
                var memoryStream = new MemoryStream();
                // The stream stays open because the Bitmap needs it for its lifetime.
                BitmapFormat.GetBitmap(FPBuffer, mfpWidth, mfpHeight, ref memoryStream);
                var bmp = new Bitmap(memoryStream);

                // Genera el template en Base64
                string base64 = Convert.ToBase64String(FPBuffer);

                // Only the marshalled branch, normally the capture thread, identifies the press;
                // otherwise only the image is set.
                if (pictureBox.InvokeRequired)
                {
                    pictureBox.Invoke(new Action(() =>
                    {
                        var anterior = pictureBox.Image;
                        pictureBox.Image = bmp;  // ✅ Muestra la huella capturada correctamente
                        anterior?.Dispose();
                    }));

                    // Rebuilding on every press means the cache matches SQLite at that moment, at
                    // the cost of reloading every row each time.
                    if (dbHandle != IntPtr.Zero)
                    {
                        zkfp2.DBFree(dbHandle);
                        dbHandle = IntPtr.Zero;
                    }

                    dbHandle = zkfp2.DBInit();

                    var huellasDB = GetAllFingerprintsFromLocalSQLite();

                    foreach (var kvp in huellasDB)
                    {
                        // Keys are Personal_id, so DBIdentify reports local ids.
                        int ID_local = kvp.Key;
                        byte[] template = kvp.Value.Item1;

                        if (template != null)
                        {
                            int addResult = zkfp2.DBAdd(dbHandle, ID_local, template);
                            Console.WriteLine($"DBAdd resultado para ID {ID_local}: {addResult}");
                            // A rejected template is logged and cannot be identified during this
                            // press.
                            if (addResult != ZKFP_ERR_OK)
                            {
                                Console.WriteLine($"❌ Error al agregar la plantilla para el usuario {ID_local}");
                            }
                        }
                    }

                    // Identificación: compara la huella escaneada con las plantillas en memoria
                    int fid = 0, score = 0;
                    int ret = zkfp2.DBIdentify(dbHandle, CapTmp, ref fid, ref score);

                    // ContainsKey ties fid to a row loaded for this press; Item2 equals the key in
                    // this map, so personalSQL is the same Personal_id.
                    if (ret == ZKFP_ERR_OK && fid > 0 && huellasDB.ContainsKey(fid))
                    {
                        int personalSQL = huellasDB[fid].Item2;
                        RegistroPersonal registro = new RegistroPersonal();
                        // Runs on the capture thread, which waits for it before polling again.
                        registro.RegistrarMarca(personalSQL, formul);
                    }
                    else
                    {
                        Console.WriteLine("❌ No se encontró coincidencia para la huella escaneada.");
                        // Invoke blocks the capture thread until the dialog closes, so no presses
                        // are processed while it is open.
                        formul.Invoke((MethodInvoker)(() =>
                        {
                            Console.WriteLine(">>> SONIDO ERROR (antes)");
                            SonidoNoMarco();
                            Console.WriteLine(">>> SONIDO ERROR (despues)");

                            // Example: a 1920 by 1040 working area at (0,0) and a 400 by 200
                            // dialog give the location (760, 420).
                            Rectangle screen = Screen.FromControl(formul).WorkingArea;
                            var fr = new FormRespuesta("Personal no encontrado o huella no identificada.", false);
                            fr.StartPosition = FormStartPosition.Manual;
                            fr.Location = new Point(
                                screen.X + (screen.Width - fr.Width) / 2,
                                screen.Y + (screen.Height - fr.Height) / 2
                            );
                            fr.ShowDialog(formul);
                        }));
                    }

                }
                else
                {
                    pictureBox.Image = bmp;
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged here, so a failed press is silent for the user.
                Console.WriteLine("Error al mostrar la huella: " + ex.Message);
            }
        }
        /// <summary>
        /// Joins before closing the device so the loop is not mid-call on a closed device. Calling
        /// it from the capture thread would wait on itself forever. While waiting, messages are
        /// processed, so a press that the capture thread is handing to the UI thread (Invoke) can
        /// finish.
        /// </summary>
        public void StopCapture()
        {
            // The loop exits at its next check, after any press in progress finishes.
            bIsTimeToDie = true;
            while (captureThread != null && !captureThread.Join(30))
                Application.DoEvents();

            fpInstance.CloseDevice();
            fpInstance.Finalize();
        }

        /// <summary>
        /// Each row is converted inside its own try, so one bad template is logged and skipped
        /// while the rest still load. An error outside that returns the rows collected so far.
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

                                try
                                {
                                    byte[] huellaBytes = zkfp2.Base64ToBlob(huellaBase64);
                                    huellas[userId] = new Tuple<byte[], int>(huellaBytes, userId);
                                }
                                catch (Exception exInner)
                                {
                                    Console.WriteLine($"Error al convertir huella ID {userId}: {exInner.Message}");
                                }
                            }
                        }
                    }

                    // The total only counts rows that converted successfully.
                    Console.WriteLine($"Total huellas cargadas desde SQLite: {huellas.Count}");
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

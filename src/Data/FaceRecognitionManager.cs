/*
 * Runs a webcam preview that checks face quality, draws a guide oval and sends face shots to a
 * local HTTP service to identify or enroll people. AForge delivers each frame to Camara_NewFrame
 * on its own thread. That handler crops the frame, measures skin share and sharpness in a central
 * region, and keeps that region as the latest image. It then decides whether to start an automatic
 * identification and posts the drawn frame to the PictureBox. Identification and enrollment read
 * the latest region from TomarFotosAsync under the shared `_lock`. A capture counter, bumped by
 * StartCapture and StopCapture, makes late frames from an earlier session discard themselves.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using AForge.Video;
using AForge.Video.DirectShow;

namespace BiomarkerDesktop.Data
{
    /// <summary>
    /// Camino completo del rostro: cámara, controles de calidad, óvalo guía e identificación con el
    /// servicio local. Los eventos se disparan en el hilo de interfaz del PictureBox de vista previa.
    /// </summary>
    public class FaceRecognitionManager : IDisposable
    {
        /// <summary>
        /// Shared source of the initial values for the tuning properties below; each property can
        /// still be changed independently after construction.
        /// </summary>
        private static readonly FaceConfigDto Defaults = new FaceConfigDto();

        /// <summary>
        /// Raised through EnUI, and only when the text differs from the last state sent, because
        /// CambiarEstado filters repeats.
        /// </summary>
        public event Action<string> OnStateChanged;
        /// <summary>
        /// Arguments are personal_id, name and score from a matching identify response; name falls
        /// back to "" and score to 0 when absent.
        /// </summary>
        public event Action<int, string, double> OnRecognized;
        public event Action<string> OnNotRecognized;
        public event Action<string> OnError;

        // Calidad
        public bool RequireFaceInFrame { get; set; } = Defaults.RequireFaceInFrame;
        /// <summary>
        /// Compared with the skin fraction from Medir, which runs from 0 to 1; 0.3 means 30% of the
        /// central pixels must pass the skin rule.
        /// </summary>
        public double MinSkinPct { get; set; } = Defaults.MinSkinPct;
        /// <summary>
        /// Compared with Medir's mean absolute Laplacian, which is capped at 255, so values above
        /// 255 can never be met.
        /// </summary>
        public double MinSharpness { get; set; } = Defaults.MinSharpness;
        /// <summary>
        /// RegionCentral clamps this to the range 0.1 to 1 before use.
        /// </summary>
        public float CenterRoiRatio { get; set; } = Defaults.CenterRoiRatio;

        // Óvalo
        public int OverlayPadding { get; set; } = Defaults.OverlayPadding;
        public int OverlayOvalThickness { get; set; } = Defaults.OverlayThickness;
        /// <summary>Ancho / alto del óvalo.</summary>
        public float OverlayAspect { get; set; } = Defaults.OverlayAspect;
        /// <summary>
        /// Fraction of the frame height by which DibujarOvalo shifts the oval; positive moves it
        /// down.
        /// </summary>
        public float OverlayYOffsetPct { get; set; } = Defaults.OverlayYOffsetPct;

        // Disparo
        public int FaceStableMs { get; set; } = Defaults.FaceStableMs;
        /// <summary>
        /// Has no class default and takes the constructor argument; TomarFotosAsync treats any
        /// value below 1 as 1.
        /// </summary>
        public int ShotsPerAttempt { get; set; }
        public int ShotIntervalMs { get; set; } = Defaults.ShotIntervalMs;
        /// <summary>
        /// Automatic identification needs both this flag and the mode set through the constructor
        /// or SetAutoMode.
        /// </summary>
        public bool AutoFaceTrigger { get; set; } = Defaults.AutoMode;

        // Vista previa
        public bool SyncOverlayWithPreview { get; set; }
        /// <summary>
        /// When set, Recortar cuts every frame to PreviewCropAspect before it is measured, drawn
        /// and shown, so the quality region and the shots come from the cropped image.
        /// </summary>
        public bool PreviewCropPortrait { get; set; }
        /// <summary>Ancho / alto del recorte mostrado cuando PreviewCropPortrait está activo.</summary>
        public float PreviewCropAspect { get; set; } = Defaults.OverlayAspect;

        /// <summary>
        /// Control that shows the frames; EnUI also uses it to marshal events and state onto its UI
        /// thread.
        /// </summary>
        private readonly PictureBox _preview;
        /// <summary>
        /// A single client serves the health check, identify and enroll calls; the 15 second
        /// timeout surfaces as an exception that the callers report through OnError.
        /// </summary>
        private readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        /// <summary>
        /// Guards the capture counter, the latest region, the face and attempt flags, and the last
        /// state text, all shared by the camera thread, the UI thread and async continuations.
        /// </summary>
        private readonly object _lock = new object();

        private bool _autoMode;
        private VideoCaptureDevice _device;
        /// <summary>
        /// A frame handler copies the value before its slow work and compares it again afterwards;
        /// a mismatch means capture was restarted or stopped in between.
        /// </summary>
        private int _captura; // cambia en cada Start/Stop para descartar cuadros viejos
        /// <summary>
        /// Owned here: replaced and disposed by each new frame, disposed on stop, and only read
        /// under `_lock`.
        /// </summary>
        private Bitmap _ultimaRoi;
        private bool _rostroEnCuadro;
        /// <summary>
        /// Set on the frame where the face goes from absent to present; FaceStableMs is measured
        /// from here.
        /// </summary>
        private DateTime _rostroDesde;
        /// <summary>
        /// Ensures a single identification runs at a time, whether triggered automatically or by
        /// TriggerIdentifyNowAsync.
        /// </summary>
        private bool _intentando;
        /// <summary>
        /// Set after every identification and cleared by the first frame without a face, so the
        /// same face is not identified over and over.
        /// </summary>
        private bool _esperarSalida;
        /// <summary>
        /// Last state text raised; null forces the next state to be raised even if it repeats.
        /// </summary>
        private string _estado;

        public FaceRecognitionManager(PictureBox preview, bool autoMode, int shotsPerAttempt)
        {
            _preview = preview;
            _autoMode = autoMode;
            ShotsPerAttempt = shotsPerAttempt;
        }

        public void SetAutoMode(bool autoMode)
        {
            _autoMode = autoMode;
        }

        /// <summary>
        /// Checks the index before stopping anything, so an invalid index throws and leaves any
        /// running capture untouched.
        /// </summary>
        public void StartCapture(int cameraIndex)
        {
            var camaras = new FilterInfoCollection(FilterCategory.VideoInputDevice);
            if (cameraIndex < 0 || cameraIndex >= camaras.Count)
                throw new InvalidOperationException($"No se encontró la cámara {cameraIndex}.");

            StopCapture();
            lock (_lock)
            {
                // Bumps the session counter so frames still in flight from the device stopped just
                // above are thrown away.
                _captura++;
                _rostroEnCuadro = false;
                _esperarSalida = false;
                _device = new VideoCaptureDevice(camaras[cameraIndex].MonikerString);
                _device.NewFrame += Camara_NewFrame;
                _device.Start();
            }
            CambiarEstado("Buscando rostro…");
            // Started without awaiting; if the service is unreachable, OnError fires while the
            // preview keeps running.
            _ = VerificarServicioAsync();
        }

        /// <summary>
        /// Can be called when nothing is running: the counter is still bumped and the cached region
        /// cleared, but no state event fires.
        /// </summary>
        public void StopCapture()
        {
            VideoCaptureDevice device;
            lock (_lock)
            {
                // The device is detached under the lock, but stopped only after the lock is
                // released. A frame handler blocked on `_lock` can then finish, so WaitForStop
                // does not hang on it.
                device = _device;
                _device = null;
                _captura++;
                _ultimaRoi?.Dispose();
                _ultimaRoi = null;
                _rostroEnCuadro = false;
            }
            if (device == null)
                return;

            device.NewFrame -= Camara_NewFrame;
            device.SignalToStop();
            device.WaitForStop();
            // Clears the preview and disposes the last frame shown, through Mostrar on the UI
            // thread.
            EnUI(() => Mostrar(null));
            CambiarEstado("Cámara detenida");
        }

        /// <summary>
        /// Un intento de identificación ahora, sin esperar la estabilidad del rostro.
        /// </summary>
        public Task TriggerIdentifyNowAsync()
        {
            // Returns a completed task without doing anything when an attempt is already running.
            lock (_lock)
            {
                if (_intentando) return Task.CompletedTask;
                _intentando = true;
                _estado = null; // "Identificando…" se muestra también en un segundo intento seguido
            }
            return IdentificarAsync();
        }

        /// <summary>
        /// Enrola el rostro en el servicio local y lo guarda en Personal_local, pendiente de subir.
        /// </summary>
        public async Task<bool> EnrollAsync(int personalId, string nombre)
        {
            // Needs a face in the last frame and a cached region; otherwise it reports not
            // recognized and never calls the service.
            if (!RostroEnCuadro())
            {
                EnUI(() => OnNotRecognized?.Invoke("No se detecta un rostro"));
                return false;
            }

            try
            {
                var tomas = await TomarFotosAsync();
                // Snake-case property names come from the anonymous type, because JsonSerializer
                // keeps member names as they are.
                var cuerpo = new { personal_id = personalId, name = nombre, images = tomas.Select(Convert.ToBase64String).ToArray() };
                using var resp = await PostAsync(Globales.EnrollPath, cuerpo);
                if (!resp.IsSuccessStatusCode)
                {
                    EnUI(() => OnError?.Invoke($"El servicio rechazó el enrolamiento ({(int)resp.StatusCode})"));
                    return false;
                }

                // The local write happens only after the service accepts the enrollment; any
                // exception in it is reported as the service being unavailable.
                using var cn = new SQLiteConnection($"Data Source={Path.Combine(@"C:\DORROLOR\BD_Biomarker", "BiomarkerLocal.db")};Version=3;");
                cn.Open();
                using var cmd = new SQLiteCommand("UPDATE Personal_local SET Personal_rostro = @rostro, Personal_rostroSincr = 1 WHERE Personal_id = @id;", cn);
                // Stores only the first JPEG shot; flag 1 queues it for
                // SincronizarRostrosDesdeSQLite, which uploads it and clears the flag.
                cmd.Parameters.AddWithValue("@rostro", tomas[0]);
                cmd.Parameters.AddWithValue("@id", personalId);
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                EnUI(() => OnError?.Invoke("Servicio local no disponible: " + ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Runs on the camera thread. All work happens on clones of e.Frame: the displayed frame is
        /// handed to the preview and the region to `_ultimaRoi`.
        /// </summary>
        private void Camara_NewFrame(object sender, NewFrameEventArgs e)
        {
            try
            {
                int captura;
                // The counter is read once up front, so a restart during the pixel work can be
                // detected before anything is stored.
                lock (_lock) captura = _captura;

                var cuadro = Recortar(e.Frame);
                // The region is cloned before DibujarOvalo draws on the frame, so the oval lines
                // never reach the measurements or the shots.
                var roi = RegionCentral(cuadro);
                var (piel, nitidez) = Medir(roi);
                // Sharpness is always required, while skin share counts only when
                // RequireFaceInFrame is on.
                bool enCuadro = nitidez >= MinSharpness && (!RequireFaceInFrame || piel >= MinSkinPct);
                DibujarOvalo(cuadro, enCuadro);

                bool disparar = false;
                string estado;
                lock (_lock)
                {
                    // This session has ended, so both clones are disposed here, because nobody
                    // else will own them.
                    if (captura != _captura)
                    {
                        roi.Dispose();
                        cuadro.Dispose();
                        return;
                    }
                    _ultimaRoi?.Dispose();
                    _ultimaRoi = roi;

                    // Rising edge only: a face that stays in frame keeps its original start time,
                    // and any frame without a face resets the timer.
                    if (enCuadro && !_rostroEnCuadro)
                        _rostroDesde = DateTime.Now;
                    _rostroEnCuadro = enCuadro;
                    if (!enCuadro)
                        _esperarSalida = false;

                    // For example, with FaceStableMs 800, a face first seen at t=0 triggers on the
                    // first qualifying frame at or after t=800 ms, provided no attempt is running
                    // and the face has left since the last one.
                    if (enCuadro && AutoFaceTrigger && _autoMode && !_intentando && !_esperarSalida
                        && (DateTime.Now - _rostroDesde).TotalMilliseconds >= FaceStableMs)
                    {
                        _intentando = true;
                        disparar = true;
                    }
                    // Tras un intento, el resultado queda a la vista mientras el mismo rostro siga en el cuadro
                    estado = _intentando ? "Identificando…" : !enCuadro ? "Buscando rostro…"
                        : _esperarSalida ? null : "Rostro detectado, no se mueva…";
                }

                // Posted to the UI thread, so the counter is checked again there; a stop in the
                // meantime disposes the frame instead of showing it.
                EnUI(() =>
                {
                    lock (_lock)
                    {
                        if (captura != _captura)
                        {
                            cuadro.Dispose();
                            return;
                        }
                    }
                    Mostrar(cuadro);
                });
                // A null state leaves the last result on screen while the same face stays in front
                // of the camera after an attempt.
                if (estado != null)
                    CambiarEstado(estado);

                // Not awaited; the flag `_intentando` was already set under the lock, so later
                // frames will not start a second attempt.
                if (disparar)
                    _ = IdentificarAsync();
            }
            catch (Exception ex)
            {
                // Errors for a single frame are only logged; capture continues with the next
                // frame.
                Console.WriteLine("Error al procesar el cuadro de la cámara: " + ex.Message);
            }
        }

        /// <summary>
        /// Always reached with `_intentando` already set by the caller, and the finally block
        /// clears it on every path, including errors.
        /// </summary>
        private async Task IdentificarAsync()
        {
            try
            {
                CambiarEstado("Identificando…");
                bool hayImagen;
                lock (_lock) hayImagen = _ultimaRoi != null;
                if (!hayImagen)
                {
                    EnUI(() => OnNotRecognized?.Invoke("No se detecta un rostro"));
                    return;
                }

                var tomas = await TomarFotosAsync();
                using var resp = await PostAsync(Globales.IdentifyPath, new { images = tomas.Select(Convert.ToBase64String).ToArray() });
                // The body is read before the status check, though only a success response is
                // parsed.
                string texto = await resp.Content.ReadAsStringAsync();
                if (!resp.IsSuccessStatusCode)
                {
                    EnUI(() => OnError?.Invoke($"El servicio respondió {(int)resp.StatusCode}"));
                    return;
                }

                using var json = JsonDocument.Parse(texto);
                var raiz = json.RootElement;
                // A missing or false "match" counts as not recognized. With a match, "personal_id"
                // is required: if it is absent, GetProperty throws and the attempt is reported as
                // an error.
                if (raiz.TryGetProperty("match", out var match) && match.GetBoolean())
                {
                    int id = raiz.GetProperty("personal_id").GetInt32();
                    string nombre = raiz.TryGetProperty("name", out var n) ? n.GetString() : "";
                    double score = raiz.TryGetProperty("score", out var s) ? s.GetDouble() : 0;
                    EnUI(() => OnRecognized?.Invoke(id, nombre, score));
                }
                else
                {
                    string motivo = raiz.TryGetProperty("reason", out var r) ? r.GetString() : "Rostro no reconocido";
                    EnUI(() => OnNotRecognized?.Invoke(motivo));
                }
            }
            catch (Exception ex)
            {
                EnUI(() => OnError?.Invoke("Servicio local no disponible: " + ex.Message));
            }
            finally
            {
                // Also runs after manual attempts, so automatic triggering waits for the face to
                // leave even after an identify-now request.
                lock (_lock)
                {
                    _intentando = false;
                    // El próximo intento automático espera a que el rostro salga del cuadro
                    _esperarSalida = true;
                }
            }
        }

        /// <summary>
        /// Takes the first shot at once and each later one after ShotIntervalMs; for example, 3
        /// shots at 200 ms come at about 0, 200 and 400 ms. Shots may repeat the same frame when no
        /// new one has arrived.
        /// </summary>
        private async Task<byte[][]> TomarFotosAsync()
        {
            int cantidad = Math.Max(1, ShotsPerAttempt);
            var tomas = new byte[cantidad][];
            for (int i = 0; i < cantidad; i++)
            {
                if (i > 0)
                    await Task.Delay(ShotIntervalMs);
                // The JPEG is encoded while holding the lock, so the camera thread cannot dispose
                // or replace the region during the save.
                lock (_lock)
                {
                    // Happens when capture stops during a multi-shot attempt; the caller's catch
                    // turns it into an OnError message.
                    if (_ultimaRoi == null)
                        throw new InvalidOperationException("No hay imagen de la cámara.");
                    using var ms = new MemoryStream();
                    _ultimaRoi.Save(ms, ImageFormat.Jpeg);
                    tomas[i] = ms.ToArray();
                }
            }
            return tomas;
        }

        /// <summary>
        /// Serializes the body to UTF-8 JSON and adds the configured key header to every service
        /// call; the caller disposes the response.
        /// </summary>
        private Task<HttpResponseMessage> PostAsync(string ruta, object cuerpo)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, Globales.ApiBase + ruta)
            {
                Content = new StringContent(JsonSerializer.Serialize(cuerpo), Encoding.UTF8, "application/json")
            };
            request.Headers.Add(Globales.ApiKeyHeaderName, Globales.ApiKey);
            return _http.SendAsync(request);
        }

        /// <summary>
        /// Reports once when the health call fails, whether by a non-success status, a timeout or
        /// any other exception; success raises nothing.
        /// </summary>
        private async Task VerificarServicioAsync()
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, Globales.ApiBase + Globales.HealthPath);
                request.Headers.Add(Globales.ApiKeyHeaderName, Globales.ApiKey);
                using var resp = await _http.SendAsync(request);
                if (resp.IsSuccessStatusCode)
                    return;
            }
            catch
            {
            }
            EnUI(() => OnError?.Invoke("Servicio local no disponible"));
        }

        /// <summary>
        /// Both parts are needed: a face must have been seen in the last frame, and a region must
        /// be available to send.
        /// </summary>
        private bool RostroEnCuadro()
        {
            lock (_lock) return _rostroEnCuadro && _ultimaRoi != null;
        }

        /// <summary>
        /// Con PreviewCropPortrait, el recorte centrado de aspecto PreviewCropAspect; si no, una copia.
        /// </summary>
        private Bitmap Recortar(Bitmap frame)
        {
            // Without cropping, this still returns a full-size 24-bit copy, so the source frame is
            // never modified or kept.
            var rect = new Rectangle(0, 0, frame.Width, frame.Height);
            if (PreviewCropPortrait && PreviewCropAspect > 0)
                rect = Ajustar(rect, PreviewCropAspect);
            return frame.Clone(rect, PixelFormat.Format24bppRgb);
        }

        private Bitmap RegionCentral(Bitmap cuadro)
        {
            // For example, a 640x480 frame with a ratio of 0.5 gives a 320x240 region at (160,
            // 120); sides are at least one pixel.
            float ratio = Math.Max(0.1f, Math.Min(1f, CenterRoiRatio));
            int w = Math.Max(1, (int)(cuadro.Width * ratio));
            int h = Math.Max(1, (int)(cuadro.Height * ratio));
            return cuadro.Clone(new Rectangle((cuadro.Width - w) / 2, (cuadro.Height - h) / 2, w, h), PixelFormat.Format24bppRgb);
        }

        /// <summary>
        /// Proporción de píxeles color piel (regla RGB) y nitidez (media del Laplaciano absoluto, 0-255).
        /// </summary>
        private static (double piel, double nitidez) Medir(Bitmap roi)
        {
            // The pixels are copied out and unlocked right away, so the loops below work on a
            // managed array.
            int w = roi.Width, h = roi.Height;
            var datos = roi.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            // Stride can be longer than width times 3 because of row padding, so the buffer and
            // the indexes use stride rather than width.
            var bytes = new byte[datos.Stride * h];
            System.Runtime.InteropServices.Marshal.Copy(datos.Scan0, bytes, 0, bytes.Length);
            int stride = datos.Stride;
            roi.UnlockBits(datos);

            var gris = new int[w * h];
            int pielCount = 0;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // Format24bppRgb stores bytes in B, G, R order, hence the order of reads.
                    int i = y * stride + x * 3;
                    int b = bytes[i], g = bytes[i + 1], r = bytes[i + 2];
                    // Integer luma with weights 0.299/0.587/0.114; for example, R=200, G=100, B=50
                    // gives 124200/1000 = 124.
                    gris[y * w + x] = (r * 299 + g * 587 + b * 114) / 1000;
                    int max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b));
                    // The same pixel (200, 100, 50) passes every test: the spread is 150 and R-G
                    // is 100, so it counts as skin.
                    if (r > 95 && g > 40 && b > 20 && max - min > 15 && Math.Abs(r - g) > 15 && r > g && r > b)
                        pielCount++;
                }
            }

            double laplaciano = 0;
            // Four-neighbour Laplacian on interior pixels only: a flat area gives 0, while one
            // pixel at 200 among neighbours at 100 adds |800-400| = 400.
            for (int y = 1; y < h - 1; y++)
                for (int x = 1; x < w - 1; x++)
                {
                    int c = y * w + x;
                    laplaciano += Math.Abs(4 * gris[c] - gris[c - 1] - gris[c + 1] - gris[c - w] - gris[c + w]);
                }
            // A region narrower or shorter than 3 pixels has no interior pixels; the divisor 1
            // then keeps sharpness at 0.
            int interiores = Math.Max(1, (w - 2) * (h - 2));
            return ((double)pielCount / (w * h), Math.Min(255, laplaciano / interiores));
        }

        /// <summary>
        /// Draws on the frame that will be displayed. Green means the quality checks passed, red
        /// that they failed.
        /// </summary>
        private void DibujarOvalo(Bitmap cuadro, bool enCuadro)
        {
            var caja = new Rectangle(0, 0, cuadro.Width, cuadro.Height);
            // When synced, the oval is framed within the part of the frame that matches the
            // control's shape.
            if (SyncOverlayWithPreview && _preview.ClientSize.Width > 0 && _preview.ClientSize.Height > 0)
                caja = Ajustar(caja, (float)_preview.ClientSize.Width / _preview.ClientSize.Height);
            // Shrinks each side by OverlayPadding; if that leaves no area, no oval is drawn at
            // all.
            caja.Inflate(-OverlayPadding, -OverlayPadding);
            if (caja.Width <= 0 || caja.Height <= 0)
                return;
            if (OverlayAspect > 0)
                caja = Ajustar(caja, OverlayAspect);
            // For example, with a height of 480 and an offset of 0.05, the oval moves down 24
            // pixels; it can run past the frame edge.
            caja.Offset(0, (int)(OverlayYOffsetPct * cuadro.Height));

            using var g = Graphics.FromImage(cuadro);
            using var lapiz = new Pen(enCuadro ? Color.LimeGreen : Color.Red, Math.Max(1, OverlayOvalThickness));
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.DrawEllipse(lapiz, caja);
        }

        /// <summary>
        /// El rectángulo centrado más grande dentro de <paramref name="r"/> con ese ancho / alto.
        /// </summary>
        private static Rectangle Ajustar(Rectangle r, float aspecto)
        {
            // For example, 640x480 with aspect 0.75: 640/480 is about 1.33, which is above 0.75,
            // so the width becomes 360 and x becomes 140, giving (140, 0, 360, 480).
            int w = r.Width, h = r.Height;
            if ((float)w / h > aspecto)
                w = Math.Max(1, (int)(h * aspecto));
            else
                h = Math.Max(1, (int)(w / aspecto));
            return new Rectangle(r.X + (r.Width - w) / 2, r.Y + (r.Height - h) / 2, w, h);
        }

        /// <summary>
        /// Cambia la imagen de la vista previa y libera la anterior.
        /// </summary>
        private void Mostrar(Bitmap imagen)
        {
            // The new image is assigned before the old one is disposed, so the control never holds
            // a disposed bitmap.
            var anterior = _preview.Image;
            _preview.Image = imagen;
            anterior?.Dispose();
        }

        /// <summary>
        /// Safe to call from any thread; the comparison and update of `_estado` happen under the
        /// lock, and the event is raised on the UI thread.
        /// </summary>
        private void CambiarEstado(string estado)
        {
            lock (_lock)
            {
                if (estado == _estado) return;
                _estado = estado;
            }
            EnUI(() => OnStateChanged?.Invoke(estado));
        }

        /// <summary>
        /// Once the control has a handle, actions are queued with BeginInvoke and run later on the
        /// UI thread. Before that, they run at once on the calling thread; a disposed control drops
        /// them.
        /// </summary>
        private void EnUI(Action accion)
        {
            try
            {
                if (_preview.IsDisposed)
                    return;
                if (_preview.IsHandleCreated)
                    _preview.BeginInvoke(accion);
                else
                    accion();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error en la interfaz de la cámara: " + ex.Message);
            }
        }

        /// <summary>
        /// Stops the camera first, so no frame handler runs after the HTTP client is released.
        /// </summary>
        public void Dispose()
        {
            StopCapture();
            _http.Dispose();
        }
    }
}

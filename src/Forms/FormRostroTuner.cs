/*
 * Lets a user tune face-capture and overlay parameters with sliders and checkboxes, watch the
 * camera preview, and run a test identification. Each parameter lives in a local field. When a
 * control changes, its handler updates the field and its value label, then Apply pushes the whole
 * set onto the FaceRecognitionManager. The manager is created on Load, after the controls exist
 * and the handlers are wired, and it is stopped and disposed on FormClosing. That is why Apply and
 * the start/stop toggle check for a null manager. Manager events reach the status label only
 * through SafeUI.
 */
using System;
using System.Drawing;
using System.Text.Json;
using System.Windows.Forms;
using BiomarkerDesktop.Data;

namespace BiomarkerDesktop.Forms
{
    public class FormRostroTuner : Form
    {
        private FaceRecognitionManager fm;
        /// <summary>
        /// True only after StartCapture has returned without throwing. ToggleStart reads it to
        /// decide whether to start or stop.
        /// </summary>
        private bool running;

        private System.ComponentModel.IContainer components;
        private Panel panelLeft;
        private Panel panelRight;

        // Controles dinámicos dentro de panelControls
        private Panel panelControls;   // contenedor central
        private PictureBox pbPreview;
        private Label lblEstado;

        private TrackBar sMinSkin;
        private Label vMinSkin;

        private TrackBar sSharp;
        private Label vSharp;

        private TrackBar sRoi;
        private Label vRoi;

        private TrackBar sPad;
        private Label vPad;

        private TrackBar sThick;
        private Label vThick;

        private TrackBar sAspect;
        private Label vAspect;

        private TrackBar sYOffset;
        private Label vYOffset;

        private TrackBar sShots;
        private Label vShots;

        private TrackBar sShotInterval;
        private Label vShotInterval;

        private TrackBar sFaceStable;
        private Label vFaceStable;

        private CheckBox chkAutoMode;
        private CheckBox chkRequireFace;

        private Button btnStartStop;
        private Button btnProbar;
        private Button btnReset;

        // Params locales
        private double MinSkinPct = 0.12;
        /// <summary>
        /// These defaults are restored by ResetDefaults. Some sliders hold them as integers scaled
        /// by 100, for example 0.12 is stored as 12.
        /// </summary>
        private double MinSharpness = 12.0;
        private float CenterRoiRatio = 0.6f;
        private int OverlayPadding = 24;
        private int OverlayOvalThickness = 8;
        private float OverlayAspect = 0.75f;
        private float OverlayYOffsetPct = -0.06f;
        private int ShotsPerAttempt = 10;
        private int ShotIntervalMs = 200;
        private bool AutoMode = true;
        private bool RequireFaceInFrame = true;
        private int FaceStableMs = 700;

        public FormRostroTuner()
        {
            // Handlers are attached only after InitializeComponent has set each slider's starting
            // Value, so building the controls does not fire ValueChanged.
            InitializeComponent();
            WireStaticEvents(); // eventos de UI
        }

        /// <summary>
        /// The order matters. The manager must exist before Apply can do anything. SyncUIFromState
        /// replaces the raw slider integers that AddNumeric put in the value labels (for example
        /// 60) with the scaled text (0.60).
        /// </summary>
        private void FormRostroTuner_Load(object sender, EventArgs e)
        {
            InitManager();
            SyncUIFromState();
            Apply();
        }

        private void FormRostroTuner_FormClosing(object sender, FormClosingEventArgs e)
        {
            Cleanup();
        }

        /// <summary>
        /// The manager draws into pbPreview and gets AutoMode and ShotsPerAttempt when it is
        /// created. Each event handler goes through SafeUI, which moves the label update onto the
        /// UI thread when the event is raised on another thread.
        /// </summary>
        private void InitManager()
        {
            fm = new FaceRecognitionManager(pbPreview, AutoMode, ShotsPerAttempt);
            fm.OnStateChanged += msg => SafeUI(() => lblEstado.Text = "Estado: " + msg);
            fm.OnError += msg => SafeUI(() => lblEstado.Text = "Error: " + msg);
            fm.OnNotRecognized += msg => SafeUI(() => lblEstado.Text = "No reconocido: " + msg);
            fm.OnRecognized += (id, name, score) => SafeUI(() => lblEstado.Text = $"✅ Reconocido ID={id} | Score={score:0.00}");
        }

        /// <summary>
        /// Each call has its own empty catch, so a failing stop still lets Dispose run. The field
        /// is then nulled so Apply and ToggleStart see no manager.
        /// </summary>
        private void Cleanup()
        {
            try { fm?.StopCapture(); } catch { }
            try { fm?.Dispose(); } catch { }
            fm = null;
        }

        /// <summary>
        /// Sends the full set of values on every change, not only the one that moved. The last four
        /// settings are written by reflection, to public or non-public instance properties. Each
        /// one is skipped silently when the manager type has no property with that name.
        /// </summary>
        private void Apply()
        {
            if (fm == null) return;

            fm.SetAutoMode(AutoMode);
            fm.RequireFaceInFrame = RequireFaceInFrame;

            fm.MinSkinPct = MinSkinPct;
            fm.MinSharpness = MinSharpness;
            fm.CenterRoiRatio = CenterRoiRatio;

            fm.OverlayPadding = OverlayPadding;
            fm.OverlayOvalThickness = OverlayOvalThickness;
            fm.OverlayAspect = OverlayAspect;

            var prop1 = fm.GetType().GetProperty("OverlayYOffsetPct",
                        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            prop1?.SetValue(fm, OverlayYOffsetPct);

            var prop2 = fm.GetType().GetProperty("FaceStableMs",
                        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            prop2?.SetValue(fm, FaceStableMs);

            // Opcionales si el manager expone estos parámetros:
            var prShots = fm.GetType().GetProperty("ShotsPerAttempt",
                          System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            prShots?.SetValue(fm, ShotsPerAttempt);

            var prInterval = fm.GetType().GetProperty("ShotIntervalMs",
                              System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            prInterval?.SetValue(fm, ShotIntervalMs);
        }

        private void ToggleStart()
        {
            if (fm == null) return;

            try
            {
                // Apply runs before StartCapture so capture starts with the values on screen.
                // running and the button text change only after StartCapture returns. If it
                // throws, the catch leaves running as it was and shows the message.
                if (!running)
                {
                    Apply();
                    fm.StartCapture(Globales.CamaraIndex);
                    running = true;
                    btnStartStop.Text = "Detener cámara";
                    lblEstado.Text = "Estado: Iniciando…";
                }
                else
                {
                    fm.StopCapture();
                    running = false;
                    btnStartStop.Text = "Iniciar cámara";
                    lblEstado.Text = "Estado: Detenida";
                }
            }
            catch (Exception ex)
            {
                lblEstado.Text = "Error al iniciar cámara: " + ex.Message;
            }
        }

        /// <summary>
        /// Setting each slider raises ValueChanged only when its Value actually changes. The
        /// handler then recomputes the field from the slider (12 becomes 0.12) and calls Apply, so
        /// the manager can receive several updates before the final SyncUIFromState and Apply. The
        /// casts to int truncate.
        /// </summary>
        private void ResetDefaults()
        {
            MinSkinPct = 0.12;
            sMinSkin.Value = (int)(MinSkinPct * 100);

            MinSharpness = 12.0;
            sSharp.Value = (int)MinSharpness;

            CenterRoiRatio = 0.6f;
            sRoi.Value = (int)(CenterRoiRatio * 100);

            OverlayPadding = 24;
            sPad.Value = OverlayPadding;

            OverlayOvalThickness = 8;
            sThick.Value = OverlayOvalThickness;

            OverlayAspect = 0.75f;
            sAspect.Value = (int)(OverlayAspect * 100);

            OverlayYOffsetPct = -0.06f;
            sYOffset.Value = (int)(OverlayYOffsetPct * 100);

            ShotsPerAttempt = 10;
            sShots.Value = ShotsPerAttempt;

            ShotIntervalMs = 200;
            sShotInterval.Value = ShotIntervalMs;

            FaceStableMs = 700;
            sFaceStable.Value = FaceStableMs;

            AutoMode = true;
            chkAutoMode.Checked = true;

            RequireFaceInFrame = true;
            chkRequireFace.Checked = true;

            SyncUIFromState();
            Apply();
        }

        /// <summary>
        /// Serializes the current field values into indented JSON. Each property is named after its
        /// field, for example MinSkinPct and MinSharpness.
        /// </summary>
        private string BuildJson()
        {
            var data = new
            {
                MinSkinPct,
                MinSharpness,
                CenterRoiRatio,
                OverlayPadding,
                OverlayOvalThickness,
                OverlayAspect,
                OverlayYOffsetPct,
                ShotsPerAttempt,
                ShotIntervalMs,
                FaceStableMs,
                AutoMode,
                RequireFaceInFrame
            };
            return JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true });
        }

        /// <summary>
        /// Does nothing once the form is disposed. When called from another thread, the action is
        /// queued with BeginInvoke and runs later on the UI thread; otherwise it runs at once.
        /// Exceptions from the invoke are swallowed, for example when the handle is gone during
        /// closing.
        /// </summary>
        private void SafeUI(Action a)
        {
            if (this.IsDisposed) return;
            try
            {
                if (this.InvokeRequired) this.BeginInvoke((Delegate)a);
                else a();
            }
            catch { /* ignorar si ya cerró */ }
        }

        /// <summary>
        /// Writes the formatted field values into the value labels, using the scaled form (0.60)
        /// rather than the raw slider integer.
        /// </summary>
        private void SyncUIFromState()
        {
            vMinSkin.Text = MinSkinPct.ToString("0.00");
            vSharp.Text = MinSharpness.ToString("0");
            vRoi.Text = CenterRoiRatio.ToString("0.00");
            vPad.Text = OverlayPadding.ToString();
            vThick.Text = OverlayOvalThickness.ToString();
            vAspect.Text = OverlayAspect.ToString("0.00");
            vYOffset.Text = OverlayYOffsetPct.ToString("0.00");
            vShots.Text = ShotsPerAttempt.ToString();
            vShotInterval.Text = ShotIntervalMs.ToString();
            vFaceStable.Text = FaceStableMs.ToString();
        }

        // ==== eventos de UI "estáticos" de botones / checkbox ====
        private void WireStaticEvents()
        {
            btnStartStop.Click += (_, __) => ToggleStart();
            // With no manager, awaiting the null result throws and the empty catch absorbs it, so
            // the button has no effect.
            btnProbar.Click += async (_, __) => { try { await fm?.TriggerIdentifyNowAsync(); } catch { } };
            btnReset.Click += (_, __) => ResetDefaults();
            chkAutoMode.CheckedChanged += (_, __) => { AutoMode = chkAutoMode.Checked; Apply(); };
            chkRequireFace.CheckedChanged += (_, __) => { RequireFaceInFrame = chkRequireFace.Checked; Apply(); };
            // Scaled sliders divide by 100: MinSkinPct 12 becomes 0.12, CenterRoiRatio 60 becomes
            // 0.60, OverlayAspect 75 becomes 0.75, and OverlayYOffsetPct -6 becomes -0.06. The
            // other sliders map one to one.
            sMinSkin.ValueChanged += (_, __) => { MinSkinPct = sMinSkin.Value / 100.0; vMinSkin.Text = MinSkinPct.ToString("0.00"); Apply(); };
            sSharp.ValueChanged += (_, __) => { MinSharpness = sSharp.Value; vSharp.Text = MinSharpness.ToString("0"); Apply(); };
            sRoi.ValueChanged += (_, __) => { CenterRoiRatio = sRoi.Value / 100f; vRoi.Text = CenterRoiRatio.ToString("0.00"); Apply(); };
            sPad.ValueChanged += (_, __) => { OverlayPadding = sPad.Value; vPad.Text = OverlayPadding.ToString(); Apply(); };
            sThick.ValueChanged += (_, __) => { OverlayOvalThickness = sThick.Value; vThick.Text = OverlayOvalThickness.ToString(); Apply(); };
            sAspect.ValueChanged += (_, __) => { OverlayAspect = sAspect.Value / 100f; vAspect.Text = OverlayAspect.ToString("0.00"); Apply(); };
            sYOffset.ValueChanged += (_, __) => { OverlayYOffsetPct = sYOffset.Value / 100f; vYOffset.Text = OverlayYOffsetPct.ToString("0.00"); Apply(); };
            sShots.ValueChanged += (_, __) => { ShotsPerAttempt = sShots.Value; vShots.Text = ShotsPerAttempt.ToString(); Apply(); };
            sShotInterval.ValueChanged += (_, __) => { ShotIntervalMs = sShotInterval.Value; vShotInterval.Text = ShotIntervalMs.ToString(); Apply(); };
            sFaceStable.ValueChanged += (_, __) => { FaceStableMs = sFaceStable.Value; vFaceStable.Text = FaceStableMs.ToString(); Apply(); };
        }

        // ======================== DISPOSE ========================
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Rows are placed with a running Y. Ten slider rows of 36 px reach Y = 360, the two
        /// checkboxes add 28 and 32 (420), and each of the three buttons adds 38 (534), so
        /// panelControls gets a height of 544. The buttons start at X = (290 - 250) / 2 = 20. The
        /// fill-docked controls are added before their edge-docked siblings, so lblEstado and
        /// panelRight take their strips first and the preview fills the rest. AddNumeric clamps
        /// each start value into its slider's range. The two Load handlers run in the order they
        /// are added: centering first, then manager setup.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            panelLeft = new Panel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(10),
                BackColor = SystemColors.Control
            };

            pbPreview = new PictureBox
            {
                Dock = DockStyle.Fill,
                BackColor = Color.Black,
                BorderStyle = BorderStyle.FixedSingle,
                SizeMode = PictureBoxSizeMode.Zoom,
                Name = "pbPreview"
            };

            lblEstado = new Label
            {
                Dock = DockStyle.Bottom,
                Height = 24,
                Text = "Estado: (sin iniciar)",
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Name = "lblEstado"
            };

            panelLeft.Controls.Add(pbPreview);
            panelLeft.Controls.Add(lblEstado);

            panelRight = new Panel
            {
                Dock = DockStyle.Right,
                Width = 360,
                MinimumSize = new Size(340, 0),
                Padding = new Padding(10),
                AutoScroll = true,
                BackColor = SystemColors.Control
            };

            panelControls = new Panel
            {
                Width = 290,
                Height = 1200,
                Anchor = AnchorStyles.Top
            };
            panelRight.Controls.Add(panelControls);
            panelRight.Resize += (_, __) => CenterControlsPanel();

            int Xlabel = 0, Y = 0, Xslider = 150, sliderWidth = 115, Xvalue = 264, RowH = 36;

            void AddNumeric(string text, out TrackBar bar, out Label val, int min, int max, int init)
            {
                var lbl = new Label
                {
                    Text = text,
                    Location = new Point(Xlabel, Y + 8),
                    Size = new Size(145, 20),
                    TextAlign = ContentAlignment.MiddleLeft
                };
                panelControls.Controls.Add(lbl);

                bar = new TrackBar
                {
                    Minimum = min,
                    Maximum = max,
                    Value = Math.Min(Math.Max(init, min), max),
                    TickStyle = TickStyle.None,
                    Location = new Point(Xslider, Y + 2),
                    Size = new Size(sliderWidth, 30)
                };
                panelControls.Controls.Add(bar);

                val = new Label
                {
                    Location = new Point(Xvalue, Y + 8),
                    Size = new Size(26, 20),
                    TextAlign = ContentAlignment.MiddleRight,
                    Text = bar.Value.ToString()
                };
                panelControls.Controls.Add(val);

                Y += RowH;
            }

            AddNumeric("MinSharpness", out sSharp, out vSharp, 0, 40, (int)MinSharpness);
            AddNumeric("CenterRoiRatio (x100)", out sRoi, out vRoi, 30, 95, (int)(CenterRoiRatio * 100));
            AddNumeric("OverlayPadding (px)", out sPad, out vPad, 0, 150, OverlayPadding);
            AddNumeric("OverlayThickness (px)", out sThick, out vThick, 1, 20, OverlayOvalThickness);
            AddNumeric("OverlayAspect (w/h *100)", out sAspect, out vAspect, 50, 140, (int)(OverlayAspect * 100));
            AddNumeric("OverlayYOffset (%)", out sYOffset, out vYOffset, -30, 30, (int)(OverlayYOffsetPct * 100));
            AddNumeric("ShotsPerAttempt", out sShots, out vShots, 1, 20, ShotsPerAttempt);
            AddNumeric("ShotInterval (ms)", out sShotInterval, out vShotInterval, 80, 600, ShotIntervalMs);
            AddNumeric("FaceStable (ms)", out sFaceStable, out vFaceStable, 400, 1500, FaceStableMs);
            AddNumeric("MinSkinPct (%)", out sMinSkin, out vMinSkin, 0, 50, (int)(MinSkinPct * 100));

            chkAutoMode = new CheckBox
            {
                Text = "AutoMode",
                Location = new Point(0, Y + 6),
                AutoSize = true,
                Checked = true
            };
            panelControls.Controls.Add(chkAutoMode);
            Y += 28;

            chkRequireFace = new CheckBox
            {
                Text = "RequireFaceInF",
                Location = new Point(0, Y + 6),
                AutoSize = true,
                Checked = true
            };
            panelControls.Controls.Add(chkRequireFace);
            Y += 32;

            int btnW = 250, btnH = 30;
            int xBtn = (panelControls.Width - btnW) / 2;

            btnStartStop = new Button
            {
                Text = "Iniciar cámara",
                Location = new Point(xBtn, Y),
                Size = new Size(btnW, btnH)
            };
            panelControls.Controls.Add(btnStartStop);
            Y += (btnH + 8);

            btnProbar = new Button
            {
                Text = "Probar identificación",
                Location = new Point(xBtn, Y),
                Size = new Size(btnW, btnH)
            };
            panelControls.Controls.Add(btnProbar);
            Y += (btnH + 8);

            btnReset = new Button
            {
                Text = "Restablecer",
                Location = new Point(xBtn, Y),
                Size = new Size(btnW, btnH)
            };
            panelControls.Controls.Add(btnReset);
            Y += (btnH + 8);

            panelControls.Height = Y + 10;

            this.Text = "Tuner de Rostro (parámetros y pruebas)";
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimumSize = new Size(1020, 680);

            this.Controls.Add(panelLeft);
            this.Controls.Add(panelRight);

            // Reubicar controles al aparecer
            this.Load += (_, __) => CenterControlsPanel();

            // Estos son los únicos eventos de "form" que pongo aquí
            this.Load += FormRostroTuner_Load;
            this.FormClosing += FormRostroTuner_FormClosing;
        }

        // Centrar el panel de controles horizontalmente
        private void CenterControlsPanel()
        {
            // Centers panelControls within panelRight's padded width. At a 360 px client width
            // with 10 px padding on each side, the available width is 340, so Left = (340 - 290) /
            // 2 + 10 = 35. When the panel is narrower than that, the Max keeps it at the left
            // padding.
            if (panelControls == null || panelRight == null) return;
            int availableW = panelRight.ClientSize.Width - (panelRight.Padding.Horizontal);
            int left = Math.Max(0, (availableW - panelControls.Width) / 2) + panelRight.Padding.Left;
            panelControls.Left = left;
            panelControls.Top = panelRight.Padding.Top;
        }
        #endregion
    }
}

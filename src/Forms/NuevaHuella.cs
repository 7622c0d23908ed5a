/*
 * Lists staff from the local SQLite table Personal_local who still lack a fingerprint, a face
 * image or both, and lets the operator open the capture dialog for whatever is missing. On Load
 * the form reads the two capture flags from CONFIGURACION_LOCAL, adds a row of mutually exclusive
 * filter checkboxes only when both methods are enabled, places the list under them and fills it.
 * Every refresh goes through CargarPersonalesConHuellas, which reads the flags again, builds the
 * WHERE clause from them and the current filter, and rebuilds one card per row. A card's button
 * calls AsignarPendiente, which chains the capture dialogs and then reloads the list.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace BiomarkerDesktop.Forms
{
    public partial class NuevaHuella : Form
    {
        // Flags leídos de CONFIGURACION_LOCAL
        private bool _usaDactilar;
        /// <summary>
        /// Both flags stay false when the config row is missing or can't be read; then no filter
        /// checkboxes are built.
        /// </summary>
        private bool _usaCamara;

        // Filtro actual cuando usa ambos métodos
        private enum FiltroFaltantes { Todos, SinHuella, SinRostro }
        /// <summary>
        /// The query only consults this value when both methods are enabled; with a single method,
        /// that method alone decides what counts as missing.
        /// </summary>
        private FiltroFaltantes _filtroActual = FiltroFaltantes.Todos;

        // Checkboxes (solo se usan si _usaDactilar && _usaCamara)
        private Panel panelChecks;
        /// <summary>
        /// Recreated on each call to ConstruirPanelChecksSiCorresponde and left null when the panel
        /// isn't built; only the two checkbox handlers read them.
        /// </summary>
        private System.Windows.Forms.CheckBox cbTodos;
        private System.Windows.Forms.CheckBox cbSinHuella;
        private System.Windows.Forms.CheckBox cbSinRostro;

        // Para no disparar loops al desmarcar radio-like
        private bool _inCheckChange;

        // Timer para el debounce del buscador
        // (se declara ANTES del constructor)
        private readonly Timer _searchDebounce = new Timer { Interval = 250 };

        /// <summary>
        /// Only control wiring happens here; reading configuration and the first list load wait for
        /// the Load event, after the designer controls exist.
        /// </summary>
        public NuevaHuella()
        {
            InitializeComponent();

            // Conectar el evento del buscador
            textBuscar.TextChanged += txtBuscar_TextChanged;

            // Enganchar el tick del timer de debounce
            _searchDebounce.Tick += (s, e) =>
            {
                _searchDebounce.Stop();
                CargarPersonalesConHuellas(textBuscar.Text.Trim());
            };

            // Defaults de layout del flow
            flowLayoutPanel1.FlowDirection = FlowDirection.TopDown;
            // Cards form a single top-to-bottom column with a vertical scrollbar instead of
            // wrapping into side-by-side columns.
            flowLayoutPanel1.WrapContents = false;
            flowLayoutPanel1.AutoScroll = true;
            flowLayoutPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        }

        /// <summary>
        /// Order matters: the flags must be read before the panel is built, and the panel must
        /// exist before ReacomodarFlowLayout reads its Bottom to place the list.
        /// </summary>
        private void NuevaHuella_Load(object sender, EventArgs e)
        {
            LeerConfig();

            // Construir la barra de checks si corresponde
            ConstruirPanelChecksSiCorresponde();

            // Ajustar el flowLayoutPanel para que no tape el buscador ni los checks
            ReacomodarFlowLayout();

            // Carga inicial
            CargarPersonalesConHuellas(textBuscar?.Text?.Trim() ?? "");
        }

        /// <summary>
        /// Busca cambios en el TextBox y dispara una recarga al toque, sin botón.
        /// </summary>
        private void txtBuscar_TextChanged(object sender, EventArgs e)
        {
            // Cada vez que el usuario tipea, recargamos la lista inmediatamente
            CargarPersonalesConHuellas(textBuscar.Text.Trim());
        }

        // Leer flags desde SQLite local
        private void LeerConfig()
        {
            // Any failure, such as a missing table, is reported in a warning and both flags keep
            // their default of false.
            try
            {
                // BD local y ruta (idéntica a tus otros forms)
                string rutaCarpeta = @"C:\DORROLOR\BD_Biomarker";
                string rutaBD = Path.Combine(rutaCarpeta, "BiomarkerLocal.db");
                // Creates the folder if needed so SQLite can open or create the file there; if the
                // file is new, the SELECT below fails because the table doesn't exist yet.
                Directory.CreateDirectory(Path.GetDirectoryName(rutaBD));

                using (var conn = new SQLiteConnection($"Data Source={rutaBD};Version=3;"))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand(@"
                        SELECT 
                            IFNULL(Config_utilizaMarcadactilar,0) AS usaDactilar,
                            IFNULL(Config_utilizaCamara,0)        AS usaCamara
                        FROM CONFIGURACION_LOCAL
                        LIMIT 1;", conn))
                    using (var rd = cmd.ExecuteReader())
                    {
                        // With LIMIT 1 only the first row counts; an empty table leaves both flags
                        // false.
                        if (rd.Read())
                        {
                            // Only the exact value 1 enables a method: 0, NULL (turned into 0 by
                            // IFNULL) or any other number such as 2 leaves it off.
                            _usaDactilar = Convert.ToInt32(rd["usaDactilar"]) == 1;
                            _usaCamara = Convert.ToInt32(rd["usaCamara"]) == 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("No se pudo leer la configuración local: " + ex.Message,
                    "Configuración", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Can be called more than once: an existing panel is removed and disposed first, which
        /// also disposes its three checkboxes.
        /// </summary>
        private void ConstruirPanelChecksSiCorresponde()
        {
            // Si el panel ya existía, lo limpiamos y reconstruimos
            if (panelChecks != null)
            {
                this.Controls.Remove(panelChecks);
                panelChecks.Dispose();
                panelChecks = null;
            }

            // Solo mostramos checks cuando hay AMBOS métodos
            if (!(_usaDactilar && _usaCamara))
            {
                // With one method or none there is nothing to choose, so no panel exists and
                // panelChecks stays null.
                return;
            }

            // Crear panel/checks
            panelChecks = new Panel
            {
                Height = 28,
                Left = 12,
                Top = textBuscar.Bottom + 6,
                Width = this.ClientSize.Width - 24,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };

            cbTodos = new System.Windows.Forms.CheckBox
            {
                Text = "Todos (faltantes)",
                AutoSize = true,
                Left = 0,
                Top = 5,
                Checked = true
            };

            // Each box is positioned from the Right edge of the previous one plus a 16-pixel gap.
            cbSinHuella = new System.Windows.Forms.CheckBox
            {
                Text = "Sin huella",
                AutoSize = true,
                Left = cbTodos.Right + 16,
                Top = 5
            };

            cbSinRostro = new System.Windows.Forms.CheckBox
            {
                Text = "Sin rostro",
                AutoSize = true,
                Left = cbSinHuella.Right + 16,
                Top = 5
            };

            // Eventos (lógica “radio-like”)
            cbTodos.CheckedChanged += CbTodos_CheckedChanged;
            // Both partial boxes share one handler, which tells them apart by sender.
            cbSinHuella.CheckedChanged += CbParciales_CheckedChanged;
            cbSinRostro.CheckedChanged += CbParciales_CheckedChanged;

            panelChecks.Controls.Add(cbTodos);
            panelChecks.Controls.Add(cbSinHuella);
            panelChecks.Controls.Add(cbSinRostro);

            this.Controls.Add(panelChecks);
            // Moved to the top of the z-order so the list panel can't cover it where their bounds
            // overlap.
            panelChecks.BringToFront(); // por si el flow lo tapa
        }

        /// <summary>
        /// Together with CbParciales_CheckedChanged this makes the three boxes behave like radio
        /// buttons with exactly one checked.
        /// </summary>
        private void CbTodos_CheckedChanged(object sender, EventArgs e)
        {
            // Setting Checked inside the handler raises CheckedChanged again at once; the flag
            // makes those nested calls return, so only the outer call sets the filter and reloads.
            if (_inCheckChange) return;
            _inCheckChange = true;

            if (cbTodos.Checked)
            {
                cbSinHuella.Checked = false;
                cbSinRostro.Checked = false;
                _filtroActual = FiltroFaltantes.Todos;
            }
            else
            {
                // El usuario desmarcó "Todos": si no hay parcial marcado, forzamos "Todos" de nuevo
                if (!cbSinHuella.Checked && !cbSinRostro.Checked)
                {
                    cbTodos.Checked = true;
                    _filtroActual = FiltroFaltantes.Todos;
                }
            }

            _inCheckChange = false;
            // Reloads after the flag is cleared, keeping the current search text.
            CargarPersonalesConHuellas(textBuscar.Text.Trim());
        }

        private void CbParciales_CheckedChanged(object sender, EventArgs e)
        {
            if (_inCheckChange) return;
            _inCheckChange = true;

            // Si marcó uno, desmarcar el otro (radio-like)
            if (sender == cbSinHuella && cbSinHuella.Checked)
            {
                cbSinRostro.Checked = false;
            }
            if (sender == cbSinRostro && cbSinRostro.Checked)
            {
                cbSinHuella.Checked = false;
            }

            // "Todos" queda activo sólo si ninguno está marcado
            cbTodos.Checked = !(cbSinHuella.Checked || cbSinRostro.Checked);

            // The filter comes from the final state of the boxes rather than from sender, so it
            // holds whichever box raised the event.
            if (cbSinHuella.Checked) _filtroActual = FiltroFaltantes.SinHuella;
            else if (cbSinRostro.Checked) _filtroActual = FiltroFaltantes.SinRostro;
            else _filtroActual = FiltroFaltantes.Todos;

            _inCheckChange = false;
            CargarPersonalesConHuellas(textBuscar.Text.Trim());
        }

        /// <summary>
        /// Called once from Load; puts the list under the search box, or under the check bar when
        /// it exists, and keeps it filling the rest of the client area.
        /// </summary>
        private void ReacomodarFlowLayout()
        {
            // Caso 1: si no están ambos métodos → checks no existen.
            // El flow arranca justo debajo del textbox (55 aprox)
            int topFlow = 55;

            // Caso 2: si están ambos → checks bajo el buscador
            if (_usaDactilar && _usaCamara && panelChecks != null)
            {
                // Example: the search box ends at 38 (top 18, height 20), so the panel spans 44 to
                // 72 and the list starts at 78.
                topFlow = panelChecks.Bottom + 6; // después de la barra de checks
            }

            flowLayoutPanel1.Location = new Point(12, topFlow);
            // Leaves 12 pixels on the left, right and bottom. Example without the check bar and a
            // 546x450 client area: 522 wide and 450 - 55 - 12 = 383 tall, the designer's own size.
            flowLayoutPanel1.Size = new Size(this.ClientSize.Width - 24, this.ClientSize.Height - topFlow - 12);

            // Mantener ancho al redimensionar
            this.Resize += (s, e) =>
            {
                if (_usaDactilar && _usaCamara && panelChecks != null)
                {
                    panelChecks.Width = this.ClientSize.Width - 24;
                }
                // Height uses the list's current Top, so a resize keeps the position chosen above
                // and only stretches the list down and sideways.
                flowLayoutPanel1.Size = new Size(this.ClientSize.Width - 24, this.ClientSize.Height - flowLayoutPanel1.Top - 12);
            };
        }

        /// <summary>
        /// Rebuilds the whole list from the database, filtered by what is missing and by
        /// textoBusqueda. The flags are read again here instead of using the fields, so the query
        /// follows the current CONFIGURACION_LOCAL row while the check bar reflects the flags read
        /// at Load.
        /// </summary>
        private void CargarPersonalesConHuellas(string textoBusqueda)
        {
            try
            {
                string rutaCarpeta = @"C:\DORROLOR\BD_Biomarker";
                string rutaBD = Path.Combine(rutaCarpeta, "BiomarkerLocal.db");
                Directory.CreateDirectory(Path.GetDirectoryName(rutaBD));

                using (var conn = new SQLiteConnection($"Data Source={rutaBD};Version=3;"))
                {
                    conn.Open();

                    // These local copies default to false, so a missing config row leads to the
                    // no-methods notice below.
                    bool usaDactilar = false, usaCamara = false;
                    using (var cmd = new SQLiteCommand(@"
                        SELECT IFNULL(Config_utilizaMarcadactilar,0) AS d, IFNULL(Config_utilizaCamara,0) AS c
                        FROM CONFIGURACION_LOCAL
                        LIMIT 1;", conn))
                    using (var rd = cmd.ExecuteReader())
                    {
                        if (rd.Read())
                        {
                            usaDactilar = Convert.ToInt32(rd["d"]) == 1;
                            usaCamara = Convert.ToInt32(rd["c"]) == 1;
                        }
                    }

                    // Si no hay ningun metodo activo, mostrar aviso
                    if (!usaDactilar && !usaCamara)
                    {
                        flowLayoutPanel1.Controls.Clear();
                        flowLayoutPanel1.Controls.Add(new Label
                        {
                            AutoSize = true,
                            ForeColor = System.Drawing.Color.Firebrick,
                            Text = "No hay métodos de captura habilitados (huella/cámara)."
                        });
                        // Returns before any query on Personal_local, so that table isn't touched
                        // in this case.
                        return;
                    }

                    // A fingerprint counts as missing when it is NULL, empty or only spaces:
                    // IFNULL turns NULL into '' and TRIM turns '   ' into ''.
                    string condHuella = "IFNULL(TRIM(Personal_huella),'') = ''";
                    // A face counts as missing when the column is NULL or its length is zero.
                    string condRostro = "(Personal_rostro IS NULL OR LENGTH(Personal_rostro) = 0)";

                    string faltantes;
                    // Example: d = 1 and c = 0 gives WHERE (IFNULL(TRIM(Personal_huella),'') =
                    // ''), so only people without a fingerprint are listed and _filtroActual is
                    // ignored.
                    if (usaDactilar && !usaCamara)
                    {
                        faltantes = condHuella; // solo faltan huellas
                    }
                    else if (!usaDactilar && usaCamara)
                    {
                        faltantes = condRostro; // solo faltan rostros
                    }
                    else
                    {
                        switch (_filtroActual)
                        {
                            case FiltroFaltantes.SinHuella:
                                faltantes = condHuella;
                                break;
                            case FiltroFaltantes.SinRostro:
                                faltantes = condRostro;
                                break;
                            // Joins both conditions with OR; the parentheses added in the WHERE
                            // clause keep this OR from mixing with the AND of the search
                            // condition.
                            default:
                                // Todos (faltan al menos uno)
                                faltantes = $"{condHuella} OR {condRostro}";
                                break;
                        }
                    }

                    // Filtro de texto (documento, nombre)
                    bool hayBusqueda = !string.IsNullOrWhiteSpace(textoBusqueda);
                    // The search text goes in as parameter @q; only the fixed condition strings
                    // above are spliced into the SQL. Example: typing "ana" binds "%ana%",
                    // matching names containing ana in any letter case, or documents whose text
                    // contains it. A typed % or _ acts as a LIKE wildcard.
                    string condBusqueda = hayBusqueda
                        ? " AND (Personal_Nombre LIKE @q COLLATE NOCASE OR CAST(Personal_Documento AS TEXT) LIKE @q COLLATE NOCASE)"
                        : "";

                    // TieneHuella and TieneRostro reuse the same conditions as the filter, so each
                    // card's status agrees with the reason it was listed.
                    using (var cmd2 = new SQLiteCommand($@"
                        SELECT 
                            Personal_id,
                            Personal_id_bio,
                            CAST(Personal_Documento AS TEXT) AS Personal_Documento,
                            Personal_Nombre,
                            CASE WHEN {condHuella} THEN 0 ELSE 1 END AS TieneHuella,
                            CASE WHEN {condRostro} THEN 0 ELSE 1 END AS TieneRostro
                        FROM Personal_local
                        WHERE ({faltantes}) {condBusqueda}
                        ORDER BY Personal_Nombre;", conn))
                    {
                        if (hayBusqueda)
                            cmd2.Parameters.AddWithValue("@q", $"%{textoBusqueda}%");

                        using (var rd = cmd2.ExecuteReader())
                        {
                            // The panel is cleared only after the query succeeds, so a failing
                            // query leaves the previous list on screen and shows the error box.
                            // The old cards are disposed, which also frees their icons and tips.
                            for (int i = flowLayoutPanel1.Controls.Count - 1; i >= 0; i--)
                                flowLayoutPanel1.Controls[i].Dispose();
                            flowLayoutPanel1.Controls.Clear();
                            // Counts rows so an empty result can show a notice instead of a blank
                            // panel.
                            int cont = 0;

                            while (rd.Read())
                            {
                                cont++;

                                // NULL ids become 0, a NULL document becomes an empty string and a
                                // NULL name shows as Sin nombre.
                                int personalId = rd.IsDBNull(rd.GetOrdinal("Personal_id")) ? 0
                                    : rd.GetInt32(rd.GetOrdinal("Personal_id"));
                                int personalIdBio = rd.IsDBNull(rd.GetOrdinal("Personal_id_bio")) ? 0
                                    : rd.GetInt32(rd.GetOrdinal("Personal_id_bio"));
                                string documento = rd.IsDBNull(rd.GetOrdinal("Personal_Documento")) ? ""
                                    : rd.GetString(rd.GetOrdinal("Personal_Documento"));
                                string nombre = rd.IsDBNull(rd.GetOrdinal("Personal_Nombre")) ? "Sin nombre"
                                    : rd.GetString(rd.GetOrdinal("Personal_Nombre"));
                                bool tieneHuella = Convert.ToInt32(rd["TieneHuella"]) == 1;
                                bool tieneRostro = Convert.ToInt32(rd["TieneRostro"]) == 1;
                                // A missing item only counts when its method is enabled. Example:
                                // with the camera off and a person lacking both, faltaRostro is
                                // false, so the button offers only the fingerprint.
                                bool faltaHuella = usaDactilar && !tieneHuella;
                                bool faltaRostro = usaCamara && !tieneRostro;

                                // ✅ Contenedor (card) alineado izquierda
                                var cardPanel = new Panel
                                {
                                    Size = new Size(480, 90),
                                    BorderStyle = BorderStyle.FixedSingle,
                                    Margin = new Padding(5)
                                };

                                // Líneas de texto (ambas a Left = 22)
                                var lblInfo = new Label
                                {
                                    Text = $"Id: {personalId}           Nº Documento: {documento.Trim()}           Cod. Biométrico: {personalIdBio}",
                                    Location = new System.Drawing.Point(22, 12),
                                    AutoSize = true
                                };

                                var lblNombre = new Label
                                {
                                    Text = $"Personal: {nombre.Trim()}",
                                    Location = new Point(22, 35),
                                    AutoSize = true
                                };

                                // Si usa ambos, agregar contexto de lo que falta
                                if (usaDactilar && usaCamara)
                                {
                                    // Example: TieneHuella 0 and TieneRostro 1 gives Falta huella;
                                    // both 0 gives Faltan huella y rostro; both 1 adds no third
                                    // line.
                                    string estado = null;

                                    // Si falta huella y tiene rostro → "Falta huella"
                                    if (!tieneHuella && tieneRostro)
                                        estado = "Falta huella";
                                    // Si falta rostro y tiene huella → "Falta rostro"
                                    else if (tieneHuella && !tieneRostro)
                                        estado = "Falta rostro";
                                    // Si ambas faltan → "Faltan huella y rostro"
                                    else if (!tieneHuella && !tieneRostro)
                                        estado = "Faltan huella y rostro";
                                    // Si no falta ninguna, no mostramos nada
                                    if (!string.IsNullOrEmpty(estado))
                                    {
                                        var lblEstado = new Label
                                        {
                                            Text = estado,
                                            Location = new Point(22, 58),            // debajo de las otras 2 líneas
                                            ForeColor = System.Drawing.Color.DimGray,
                                            AutoSize = true
                                        };
                                        cardPanel.Controls.Add(lblEstado);
                                    }
                                }

                                // The button appears only when something is missing for an enabled
                                // method.
                                if (faltaHuella || faltaRostro)
                                {

                                    // Sits at x 435 inside the 480-pixel card, near its right
                                    // edge, level with the first text line.
                                    var btnPendiente = new Button
                                    {
                                        Size = new System.Drawing.Size(32, 32),
                                        Location = new System.Drawing.Point(435, 12),
                                        FlatStyle = FlatStyle.Flat,
                                        Tag = personalId
                                    };
                                    btnPendiente.FlatAppearance.BorderSize = 0;

                                    // Mostrar icono según lo que falta
                                    string iconsFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icons");
                                    string iconPath = null;

                                    // Icon choice: fingerprint only uses huella.png, face only
                                    // camera.png, both both.png; if that file is absent
                                    // modificar.png is tried, and if that is absent too the button
                                    // shows a text glyph.
                                    if (faltaHuella && !faltaRostro)
                                        iconPath = Path.Combine(iconsFolder, "huella.png");
                                    else if (faltaRostro && !faltaHuella)
                                        iconPath = Path.Combine(iconsFolder, "camera.png");
                                    else
                                        iconPath = Path.Combine(iconsFolder, "both.png");

                                    // Fallback si no existe el icono específico
                                    if (!File.Exists(iconPath))
                                        iconPath = Path.Combine(iconsFolder, "modificar.png");

                                    if (File.Exists(iconPath))
                                    {
                                        // Image.FromFile keeps the file open while the image
                                        // lives; the image is disposed together with the button.
                                        btnPendiente.BackgroundImage = Image.FromFile(iconPath);
                                        btnPendiente.BackgroundImageLayout = ImageLayout.Zoom;
                                    }
                                    else
                                    {
                                        btnPendiente.Text = "⋯";
                                    }

                                    // One ToolTip per card, released through the button's Disposed
                                    // handler on the next line when the cards are disposed on
                                    // reload.
                                    var tip = new ToolTip { ShowAlways = true };
                                    btnPendiente.Disposed += (s, e) => { tip.Dispose(); btnPendiente.BackgroundImage?.Dispose(); };
                                    if (faltaHuella && !faltaRostro)
                                        tip.SetToolTip(btnPendiente, "Asignar huella");
                                    else if (faltaRostro && !faltaHuella)
                                        tip.SetToolTip(btnPendiente, "Asignar rostro");
                                    else
                                        tip.SetToolTip(btnPendiente, "Asignar huella y rostro");

                                    // personalId, nombre, faltaHuella and faltaRostro are declared
                                    // inside the loop body, so each button's lambda keeps the
                                    // values of its own row.
                                    btnPendiente.Click += (s, e) => AsignarPendiente(personalId, nombre, faltaHuella, faltaRostro);

                                    cardPanel.Controls.Add(btnPendiente);
                                }

                                cardPanel.Controls.Add(lblInfo);
                                cardPanel.Controls.Add(lblNombre);

                                flowLayoutPanel1.Controls.Add(cardPanel);
                            }

                            // Also reached when the search text matches nobody among the people
                            // still missing something.
                            if (cont == 0)
                            {
                                flowLayoutPanel1.Controls.Add(new Label
                                {
                                    AutoSize = true,
                                    ForeColor = System.Drawing.Color.DimGray,
                                    Text = "No hay personales faltantes que coincidan con el filtro."
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al cargar la lista: " + ex.Message,
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void AsignarHuella(int personalId, string personalNombre)
        {
            var frm = new FormRegistroHuella(personalId, personalNombre, 1);
            frm.ShowDialog();
            CargarPersonalesConHuellas(textBuscar.Text.Trim());
        }

        /// <summary>
        /// Asigna lo que falte (huella y/o rostro) para un personal.
        /// </summary>
        private void AsignarPendiente(int personalId, string personalNombre, bool faltaHuella, bool faltaRostro)
        {
            // With both flags false no dialog opens, but the list is still reloaded below.
            if (faltaHuella && !faltaRostro)
            {
                // Solo falta huella
                AbrirHuella(personalId, personalNombre);
            }
            else if (!faltaHuella && faltaRostro)
            {
                // Solo falta rostro
                AbrirRostro(personalId, personalNombre);
            }
            else if (faltaHuella && faltaRostro)
            {
                // Faltan ambos -> flujo: huella y, si fue OK, rostro
                bool huellaOk = AbrirHuella(personalId, personalNombre);
                // The face dialog opens only if the fingerprint dialog returned OK; cancelling or
                // failing it skips the face step.
                if (huellaOk)
                {
                    AbrirRostro(personalId, personalNombre);
                }
            }

            // Reloads after the dialogs close even when AbrirHuella or AbrirRostro already
            // reloaded on success, so the list shows whatever the dialogs saved.
            CargarPersonalesConHuellas(textBuscar.Text.Trim());
        }

        /// <summary>
        /// Abre el formulario de huella. Devuelve true si la operación fue OK.
        /// </summary>
        private bool AbrirHuella(int personalId, string personalNombre)
        {
            // The dialog form is disposed as soon as it closes and its result has been read.
            using (var frm = new FormRegistroHuella(personalId, personalNombre, 1))
            {
                // Passing this as owner keeps the dialog modal over this form.
                var dr = frm.ShowDialog(this);
                // Only DialogResult.OK counts as success; any other result returns false and skips
                // the refresh.
                bool ok = dr == System.Windows.Forms.DialogResult.OK;
                if (ok)
                {
                    // refrescar la lista de pendientes si el usuario realmente asignó
                    CargarPersonalesConHuellas(textBuscar.Text.Trim());
                }
                return ok;
            }
        }

        /// <summary>
        /// Abre el formulario de rostro. Devuelve true si la operación fue OK.
        /// </summary>
        private bool AbrirRostro(int personalId, string personalNombre)
        {
            using (var frm = new FormRegistroRostro(personalId, personalNombre))
            {
                var dr = frm.ShowDialog(this);
                // Success needs both an OK result and the dialog's RegistroExitoso flag, so an OK
                // close without that flag counts as failure and stops nothing but the refresh
                // here.
                bool ok = dr == System.Windows.Forms.DialogResult.OK && frm.RegistroExitoso;
                if (ok)
                {
                    CargarPersonalesConHuellas(textBuscar.Text.Trim());
                }
                return ok;
            }
        }
    }
}

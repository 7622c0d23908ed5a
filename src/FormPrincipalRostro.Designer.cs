namespace BiomarkerDesktop
{
 partial class FormPrincipalRostro
 {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPrincipalRostro));
            panelBack = new System.Windows.Forms.Panel();
            panelContenedor = new System.Windows.Forms.Panel();
            btnConfig = new System.Windows.Forms.Button();
            lblRostroEstado = new System.Windows.Forms.Label();
            pictureBoxRostro = new System.Windows.Forms.PictureBox();
            label1 = new System.Windows.Forms.Label();
            btnNum0 = new System.Windows.Forms.Button();
            btnNum9 = new System.Windows.Forms.Button();
            btnClear = new System.Windows.Forms.Button();
            txtCodigo = new System.Windows.Forms.TextBox();
            btnNum1 = new System.Windows.Forms.Button();
            lblFecha = new System.Windows.Forms.Label();
            lblHora = new System.Windows.Forms.Label();
            btnNum8 = new System.Windows.Forms.Button();
            btnNum2 = new System.Windows.Forms.Button();
            btnNum7 = new System.Windows.Forms.Button();
            btnNum3 = new System.Windows.Forms.Button();
            btnMarcar = new System.Windows.Forms.Button();
            btnNum6 = new System.Windows.Forms.Button();
            btnNum4 = new System.Windows.Forms.Button();
            btnNum5 = new System.Windows.Forms.Button();
            panelBack.SuspendLayout();
            panelContenedor.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBoxRostro).BeginInit();
            SuspendLayout();
            // 
            // panelBack
            // 
            panelBack.AutoSize = true;
            panelBack.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            panelBack.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            panelBack.Controls.Add(panelContenedor);
            panelBack.Dock = System.Windows.Forms.DockStyle.Fill;
            panelBack.ForeColor = System.Drawing.SystemColors.ControlText;
            panelBack.Location = new System.Drawing.Point(0, 0);
            panelBack.Name = "panelBack";
            panelBack.Size = new System.Drawing.Size(1088, 549);
            panelBack.TabIndex = 28;
            panelBack.Resize += FormPrincipalCompleto_Resize;
            // 
            // panelContenedor
            // 
            panelContenedor.AccessibleDescription = "pnlTeclado";
            panelContenedor.AccessibleName = "pnlTeclado";
            panelContenedor.BackColor = System.Drawing.Color.Transparent;
            panelContenedor.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            panelContenedor.Controls.Add(btnConfig);
            panelContenedor.Controls.Add(lblRostroEstado);
            panelContenedor.Controls.Add(pictureBoxRostro);
            panelContenedor.Controls.Add(label1);
            panelContenedor.Controls.Add(btnNum0);
            panelContenedor.Controls.Add(btnNum9);
            panelContenedor.Controls.Add(btnClear);
            panelContenedor.Controls.Add(txtCodigo);
            panelContenedor.Controls.Add(btnNum1);
            panelContenedor.Controls.Add(lblFecha);
            panelContenedor.Controls.Add(lblHora);
            panelContenedor.Controls.Add(btnNum8);
            panelContenedor.Controls.Add(btnNum2);
            panelContenedor.Controls.Add(btnNum7);
            panelContenedor.Controls.Add(btnNum3);
            panelContenedor.Controls.Add(btnMarcar);
            panelContenedor.Controls.Add(btnNum6);
            panelContenedor.Controls.Add(btnNum4);
            panelContenedor.Controls.Add(btnNum5);
            panelContenedor.Location = new System.Drawing.Point(12, 8);
            panelContenedor.Name = "panelContenedor";
            panelContenedor.Size = new System.Drawing.Size(1064, 529);
            panelContenedor.TabIndex = 24;
            // 
            // btnConfig
            // 
            btnConfig.FlatAppearance.BorderColor = System.Drawing.Color.White;
            btnConfig.FlatAppearance.BorderSize = 0;
            btnConfig.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            btnConfig.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            btnConfig.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            btnConfig.Location = new System.Drawing.Point(982, 329);
            btnConfig.Name = "btnConfig";
            btnConfig.Size = new System.Drawing.Size(66, 66);
            btnConfig.TabIndex = 25;
            btnConfig.UseVisualStyleBackColor = true;
            btnConfig.Click += btnConfig_Click;
            // 
            // lblRostroEstado
            // 
            lblRostroEstado.AutoSize = true;
            lblRostroEstado.Location = new System.Drawing.Point(27, 501);
            lblRostroEstado.Name = "lblRostroEstado";
            lblRostroEstado.Size = new System.Drawing.Size(0, 13);
            lblRostroEstado.TabIndex = 791;
            // 
            // pictureBoxRostro
            // 
            pictureBoxRostro.BackColor = System.Drawing.Color.Black;
            pictureBoxRostro.Location = new System.Drawing.Point(24, 64);
            pictureBoxRostro.Name = "pictureBoxRostro";
            pictureBoxRostro.Size = new System.Drawing.Size(597, 424);
            pictureBoxRostro.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            pictureBoxRostro.TabIndex = 790;
            pictureBoxRostro.TabStop = false;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            label1.Location = new System.Drawing.Point(745, 501);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(203, 14);
            label1.TabIndex = 789;
            label1.Text = "Marcar SOLO CON ROSTRO - ACTIVADO";
            // 
            // btnNum0
            // 
            btnNum0.BackColor = System.Drawing.SystemColors.ScrollBar;
            btnNum0.FlatAppearance.BorderColor = System.Drawing.Color.White;
            btnNum0.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            btnNum0.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnNum0.ForeColor = System.Drawing.SystemColors.WindowFrame;
            btnNum0.Location = new System.Drawing.Point(850, 303);
            btnNum0.Name = "btnNum0";
            btnNum0.Size = new System.Drawing.Size(96, 92);
            btnNum0.TabIndex = 26;
            btnNum0.Text = " 0";
            btnNum0.UseVisualStyleBackColor = false;
            btnNum0.Click += BotonNumero_Click;
            // 
            // btnNum9
            // 
            btnNum9.BackColor = System.Drawing.SystemColors.ScrollBar;
            btnNum9.FlatAppearance.BorderColor = System.Drawing.Color.White;
            btnNum9.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            btnNum9.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnNum9.ForeColor = System.Drawing.SystemColors.WindowFrame;
            btnNum9.Location = new System.Drawing.Point(748, 303);
            btnNum9.Name = "btnNum9";
            btnNum9.Size = new System.Drawing.Size(96, 92);
            btnNum9.TabIndex = 24;
            btnNum9.Text = "9";
            btnNum9.UseVisualStyleBackColor = false;
            btnNum9.Click += BotonNumero_Click;
            // 
            // btnClear
            // 
            btnClear.AccessibleDescription = "btnClear";
            btnClear.AccessibleName = "btnClear";
            btnClear.CausesValidation = false;
            btnClear.Font = new System.Drawing.Font("Calibri", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnClear.Location = new System.Drawing.Point(952, 63);
            btnClear.Name = "btnClear";
            btnClear.Size = new System.Drawing.Size(96, 37);
            btnClear.TabIndex = 16;
            btnClear.Text = " x";
            btnClear.UseVisualStyleBackColor = true;
            btnClear.Click += btnClear_Click;
            // 
            // txtCodigo
            // 
            txtCodigo.AccessibleDescription = "txtCodigo";
            txtCodigo.AccessibleName = "txtCodigo";
            txtCodigo.BackColor = System.Drawing.SystemColors.Control;
            txtCodigo.Font = new System.Drawing.Font("Calibri", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            txtCodigo.Location = new System.Drawing.Point(646, 64);
            txtCodigo.Name = "txtCodigo";
            txtCodigo.ReadOnly = true;
            txtCodigo.Size = new System.Drawing.Size(300, 37);
            txtCodigo.TabIndex = 13;
            txtCodigo.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // btnNum1
            // 
            btnNum1.AccessibleDescription = "btn1";
            btnNum1.AccessibleName = "btn1";
            btnNum1.BackColor = System.Drawing.SystemColors.ScrollBar;
            btnNum1.FlatAppearance.BorderColor = System.Drawing.Color.White;
            btnNum1.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Black;
            btnNum1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            btnNum1.Font = new System.Drawing.Font("Calibri", 27.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnNum1.ForeColor = System.Drawing.SystemColors.WindowFrame;
            btnNum1.Location = new System.Drawing.Point(646, 107);
            btnNum1.Name = "btnNum1";
            btnNum1.Size = new System.Drawing.Size(96, 92);
            btnNum1.TabIndex = 1;
            btnNum1.Text = "1";
            btnNum1.UseVisualStyleBackColor = false;
            btnNum1.Click += BotonNumero_Click;
            // 
            // lblFecha
            // 
            lblFecha.AccessibleDescription = "lblFecha";
            lblFecha.AccessibleName = "lblFecha";
            lblFecha.AutoSize = true;
            lblFecha.Font = new System.Drawing.Font("Calibri", 22F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblFecha.Location = new System.Drawing.Point(81, 11);
            lblFecha.Name = "lblFecha";
            lblFecha.Size = new System.Drawing.Size(403, 37);
            lblFecha.TabIndex = 14;
            lblFecha.Text = " JUEVES, 03 DE ABRIL DEL 2025";
            lblFecha.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblHora
            // 
            lblHora.AccessibleDescription = "lblHora";
            lblHora.AccessibleName = "lblHora";
            lblHora.Font = new System.Drawing.Font("Calibri", 21.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblHora.Location = new System.Drawing.Point(751, 12);
            lblHora.Name = "lblHora";
            lblHora.Size = new System.Drawing.Size(212, 36);
            lblHora.TabIndex = 15;
            lblHora.Text = "HORA: 12:00:00";
            lblHora.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnNum8
            // 
            btnNum8.BackColor = System.Drawing.SystemColors.ScrollBar;
            btnNum8.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            btnNum8.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnNum8.ForeColor = System.Drawing.SystemColors.WindowFrame;
            btnNum8.Location = new System.Drawing.Point(952, 205);
            btnNum8.Name = "btnNum8";
            btnNum8.Size = new System.Drawing.Size(96, 92);
            btnNum8.TabIndex = 23;
            btnNum8.Text = "8";
            btnNum8.UseVisualStyleBackColor = false;
            btnNum8.Click += BotonNumero_Click;
            // 
            // btnNum2
            // 
            btnNum2.BackColor = System.Drawing.SystemColors.ScrollBar;
            btnNum2.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            btnNum2.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnNum2.ForeColor = System.Drawing.SystemColors.WindowFrame;
            btnNum2.Location = new System.Drawing.Point(748, 107);
            btnNum2.Name = "btnNum2";
            btnNum2.Size = new System.Drawing.Size(96, 92);
            btnNum2.TabIndex = 17;
            btnNum2.Text = "2";
            btnNum2.UseVisualStyleBackColor = false;
            btnNum2.Click += BotonNumero_Click;
            // 
            // btnNum7
            // 
            btnNum7.BackColor = System.Drawing.SystemColors.ScrollBar;
            btnNum7.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            btnNum7.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnNum7.ForeColor = System.Drawing.SystemColors.WindowFrame;
            btnNum7.Location = new System.Drawing.Point(850, 205);
            btnNum7.Name = "btnNum7";
            btnNum7.Size = new System.Drawing.Size(96, 92);
            btnNum7.TabIndex = 22;
            btnNum7.Text = "7";
            btnNum7.UseVisualStyleBackColor = false;
            btnNum7.Click += BotonNumero_Click;
            // 
            // btnNum3
            // 
            btnNum3.BackColor = System.Drawing.SystemColors.ScrollBar;
            btnNum3.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            btnNum3.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnNum3.ForeColor = System.Drawing.SystemColors.WindowFrame;
            btnNum3.Location = new System.Drawing.Point(850, 107);
            btnNum3.Name = "btnNum3";
            btnNum3.Size = new System.Drawing.Size(96, 92);
            btnNum3.TabIndex = 18;
            btnNum3.Text = "3";
            btnNum3.UseVisualStyleBackColor = false;
            btnNum3.Click += BotonNumero_Click;
            // 
            // btnMarcar
            // 
            btnMarcar.BackColor = System.Drawing.Color.DarkBlue;
            btnMarcar.Cursor = System.Windows.Forms.Cursors.Hand;
            btnMarcar.FlatAppearance.BorderColor = System.Drawing.Color.White;
            btnMarcar.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            btnMarcar.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            btnMarcar.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            btnMarcar.Font = new System.Drawing.Font("Calibri", 27.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnMarcar.ForeColor = System.Drawing.SystemColors.Control;
            btnMarcar.Location = new System.Drawing.Point(646, 422);
            btnMarcar.Name = "btnMarcar";
            btnMarcar.Size = new System.Drawing.Size(402, 66);
            btnMarcar.TabIndex = 0;
            btnMarcar.Text = " MARCAR";
            btnMarcar.UseVisualStyleBackColor = false;
            btnMarcar.Click += btnMarcar_Click;
            // 
            // btnNum6
            // 
            btnNum6.BackColor = System.Drawing.SystemColors.ScrollBar;
            btnNum6.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            btnNum6.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnNum6.ForeColor = System.Drawing.SystemColors.WindowFrame;
            btnNum6.Location = new System.Drawing.Point(748, 205);
            btnNum6.Name = "btnNum6";
            btnNum6.Size = new System.Drawing.Size(96, 92);
            btnNum6.TabIndex = 21;
            btnNum6.Text = "6";
            btnNum6.UseVisualStyleBackColor = false;
            btnNum6.Click += BotonNumero_Click;
            // 
            // btnNum4
            // 
            btnNum4.BackColor = System.Drawing.SystemColors.ScrollBar;
            btnNum4.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            btnNum4.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnNum4.ForeColor = System.Drawing.SystemColors.WindowFrame;
            btnNum4.Location = new System.Drawing.Point(952, 107);
            btnNum4.Name = "btnNum4";
            btnNum4.Size = new System.Drawing.Size(96, 92);
            btnNum4.TabIndex = 19;
            btnNum4.Text = "4";
            btnNum4.UseVisualStyleBackColor = false;
            btnNum4.Click += BotonNumero_Click;
            // 
            // btnNum5
            // 
            btnNum5.BackColor = System.Drawing.SystemColors.ScrollBar;
            btnNum5.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            btnNum5.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btnNum5.ForeColor = System.Drawing.SystemColors.WindowFrame;
            btnNum5.Location = new System.Drawing.Point(646, 205);
            btnNum5.Name = "btnNum5";
            btnNum5.Size = new System.Drawing.Size(96, 92);
            btnNum5.TabIndex = 20;
            btnNum5.Text = "5";
            btnNum5.UseVisualStyleBackColor = false;
            btnNum5.Click += BotonNumero_Click;
            // 
            // FormPrincipalRostro
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1088, 549);
            Controls.Add(panelBack);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Name = "FormPrincipalRostro";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Bio Marker Desktop";
            WindowState = System.Windows.Forms.FormWindowState.Maximized;
            Load += FormPrincipal_Load;
            FormClosing += FormPrincipalRostro_FormClosing;
            FormClosed += FormPrincipalRostro_FormClosed;
            panelBack.ResumeLayout(false);
            panelContenedor.ResumeLayout(false);
            panelContenedor.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBoxRostro).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
        private System.Windows.Forms.Panel panelBack;
        private System.Windows.Forms.Button btnConfig;
        private System.Windows.Forms.Panel panelContenedor;
        private System.Windows.Forms.Label lblRostroEstado;
        private System.Windows.Forms.PictureBox pictureBoxRostro;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnNum0;
        private System.Windows.Forms.Button btnNum9;
        private System.Windows.Forms.Button btnClear;
        private System.Windows.Forms.TextBox txtCodigo;
        private System.Windows.Forms.Button btnNum1;
        private System.Windows.Forms.Label lblFecha;
        private System.Windows.Forms.Label lblHora;
        private System.Windows.Forms.Button btnNum8;
        private System.Windows.Forms.Button btnNum2;
        private System.Windows.Forms.Button btnNum7;
        private System.Windows.Forms.Button btnNum3;
        private System.Windows.Forms.Button btnMarcar;
        private System.Windows.Forms.Button btnNum6;
        private System.Windows.Forms.Button btnNum4;
        private System.Windows.Forms.Button btnNum5;
 }
}

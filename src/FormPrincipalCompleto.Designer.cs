namespace BiomarkerDesktop
{
    partial class FormPrincipalCompleto
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPrincipalCompleto));
            this.panelBack = new System.Windows.Forms.Panel();
            this.panelContenedor = new System.Windows.Forms.Panel();
            this.lblHora = new System.Windows.Forms.Label();
            this.lblFecha = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBoxRostro = new System.Windows.Forms.PictureBox();
            this.btnConfig = new System.Windows.Forms.Button();
            this.lblRostroEstado = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.btnNum0 = new System.Windows.Forms.Button();
            this.btnNum9 = new System.Windows.Forms.Button();
            this.btnClear = new System.Windows.Forms.Button();
            this.txtCodigo = new System.Windows.Forms.TextBox();
            this.btnNum1 = new System.Windows.Forms.Button();
            this.btnNum8 = new System.Windows.Forms.Button();
            this.btnNum2 = new System.Windows.Forms.Button();
            this.btnNum7 = new System.Windows.Forms.Button();
            this.btnNum3 = new System.Windows.Forms.Button();
            this.btnMarcar = new System.Windows.Forms.Button();
            this.btnNum6 = new System.Windows.Forms.Button();
            this.btnNum4 = new System.Windows.Forms.Button();
            this.btnNum5 = new System.Windows.Forms.Button();
            this.panelBack.SuspendLayout();
            this.panelContenedor.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxRostro)).BeginInit();
            this.SuspendLayout();
            // 
            // panelBack
            // 
            this.panelBack.AutoSize = true;
            this.panelBack.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.panelBack.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.panelBack.Controls.Add(this.panelContenedor);
            this.panelBack.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelBack.ForeColor = System.Drawing.SystemColors.ControlText;
            this.panelBack.Location = new System.Drawing.Point(0, 0);
            this.panelBack.Name = "panelBack";
            this.panelBack.Size = new System.Drawing.Size(997, 656);
            this.panelBack.TabIndex = 29;
            this.panelBack.Resize += new System.EventHandler(this.FormPrincipalCompleto_Resize);
            // 
            // panelContenedor
            // 
            this.panelContenedor.AccessibleDescription = "pnlTeclado";
            this.panelContenedor.AccessibleName = "pnlTeclado";
            this.panelContenedor.BackColor = System.Drawing.Color.Transparent;
            this.panelContenedor.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.panelContenedor.Controls.Add(this.lblHora);
            this.panelContenedor.Controls.Add(this.lblFecha);
            this.panelContenedor.Controls.Add(this.pictureBox1);
            this.panelContenedor.Controls.Add(this.panel1);
            this.panelContenedor.Controls.Add(this.btnConfig);
            this.panelContenedor.Controls.Add(this.lblRostroEstado);
            this.panelContenedor.Controls.Add(this.label1);
            this.panelContenedor.Controls.Add(this.btnNum0);
            this.panelContenedor.Controls.Add(this.btnNum9);
            this.panelContenedor.Controls.Add(this.btnClear);
            this.panelContenedor.Controls.Add(this.txtCodigo);
            this.panelContenedor.Controls.Add(this.btnNum1);
            this.panelContenedor.Controls.Add(this.btnNum8);
            this.panelContenedor.Controls.Add(this.btnNum2);
            this.panelContenedor.Controls.Add(this.btnNum7);
            this.panelContenedor.Controls.Add(this.btnNum3);
            this.panelContenedor.Controls.Add(this.btnMarcar);
            this.panelContenedor.Controls.Add(this.btnNum6);
            this.panelContenedor.Controls.Add(this.btnNum4);
            this.panelContenedor.Controls.Add(this.btnNum5);
            this.panelContenedor.Location = new System.Drawing.Point(10, 10);
            this.panelContenedor.Name = "panelContenedor";
            this.panelContenedor.Size = new System.Drawing.Size(975, 636);
            this.panelContenedor.TabIndex = 24;
            // 
            // lblHora
            // 
            this.lblHora.AccessibleDescription = "lblHora";
            this.lblHora.AccessibleName = "lblHora";
            this.lblHora.Font = new System.Drawing.Font("Calibri", 21.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHora.Location = new System.Drawing.Point(698, 10);
            this.lblHora.Name = "lblHora";
            this.lblHora.Size = new System.Drawing.Size(214, 36);
            this.lblHora.TabIndex = 15;
            this.lblHora.Text = "HORA: 12:00:00";
            this.lblHora.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblFecha
            // 
            this.lblFecha.AccessibleDescription = "lblFecha";
            this.lblFecha.AccessibleName = "lblFecha";
            this.lblFecha.AutoSize = true;
            this.lblFecha.Font = new System.Drawing.Font("Calibri", 22F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFecha.Location = new System.Drawing.Point(24, 10);
            this.lblFecha.Name = "lblFecha";
            this.lblFecha.Size = new System.Drawing.Size(403, 37);
            this.lblFecha.TabIndex = 14;
            this.lblFecha.Text = " JUEVES, 03 DE ABRIL DEL 2025";
            this.lblFecha.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Location = new System.Drawing.Point(825, 409);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(125, 138);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 789;
            this.pictureBox1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.pictureBoxRostro);
            this.panel1.Location = new System.Drawing.Point(3, 50);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(638, 481);
            this.panel1.TabIndex = 792;
            // 
            // pictureBoxRostro
            // 
            this.pictureBoxRostro.Location = new System.Drawing.Point(3, 3);
            this.pictureBoxRostro.Name = "pictureBoxRostro";
            this.pictureBoxRostro.Size = new System.Drawing.Size(632, 475);
            this.pictureBoxRostro.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBoxRostro.TabIndex = 790;
            this.pictureBoxRostro.TabStop = false;
            // 
            // btnConfig
            // 
            this.btnConfig.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnConfig.FlatAppearance.BorderSize = 0;
            this.btnConfig.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.btnConfig.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.btnConfig.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnConfig.Location = new System.Drawing.Point(6, 560);
            this.btnConfig.Name = "btnConfig";
            this.btnConfig.Size = new System.Drawing.Size(66, 66);
            this.btnConfig.TabIndex = 25;
            this.btnConfig.UseVisualStyleBackColor = true;
            this.btnConfig.Click += new System.EventHandler(this.btnConfiguracion_Click);
            // 
            // lblRostroEstado
            // 
            this.lblRostroEstado.AutoSize = true;
            this.lblRostroEstado.Location = new System.Drawing.Point(161, 534);
            this.lblRostroEstado.Name = "lblRostroEstado";
            this.lblRostroEstado.Size = new System.Drawing.Size(0, 13);
            this.lblRostroEstado.TabIndex = 791;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(370, 543);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(251, 14);
            this.label1.TabIndex = 789;
            this.label1.Text = "Marcar SOLO CON ROSTRO Y HUELLA- ACTIVADO";
            // 
            // btnNum0
            // 
            this.btnNum0.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.btnNum0.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnNum0.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnNum0.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNum0.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.btnNum0.Location = new System.Drawing.Point(650, 389);
            this.btnNum0.Name = "btnNum0";
            this.btnNum0.Size = new System.Drawing.Size(96, 92);
            this.btnNum0.TabIndex = 26;
            this.btnNum0.Text = " 0";
            this.btnNum0.UseVisualStyleBackColor = false;
            this.btnNum0.Click += new System.EventHandler(this.BotonNumero_Click);
            // 
            // btnNum9
            // 
            this.btnNum9.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.btnNum9.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnNum9.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnNum9.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNum9.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.btnNum9.Location = new System.Drawing.Point(854, 291);
            this.btnNum9.Name = "btnNum9";
            this.btnNum9.Size = new System.Drawing.Size(96, 92);
            this.btnNum9.TabIndex = 24;
            this.btnNum9.Text = "9";
            this.btnNum9.UseVisualStyleBackColor = false;
            this.btnNum9.Click += new System.EventHandler(this.BotonNumero_Click);
            // 
            // btnClear
            // 
            this.btnClear.AccessibleDescription = "btnClear";
            this.btnClear.AccessibleName = "btnClear";
            this.btnClear.CausesValidation = false;
            this.btnClear.Font = new System.Drawing.Font("Calibri", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnClear.Location = new System.Drawing.Point(897, 52);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(53, 37);
            this.btnClear.TabIndex = 16;
            this.btnClear.Text = " x";
            this.btnClear.UseVisualStyleBackColor = true;
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // txtCodigo
            // 
            this.txtCodigo.AccessibleDescription = "txtCodigo";
            this.txtCodigo.AccessibleName = "txtCodigo";
            this.txtCodigo.BackColor = System.Drawing.SystemColors.Control;
            this.txtCodigo.Font = new System.Drawing.Font("Calibri", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtCodigo.Location = new System.Drawing.Point(650, 52);
            this.txtCodigo.Name = "txtCodigo";
            this.txtCodigo.ReadOnly = true;
            this.txtCodigo.Size = new System.Drawing.Size(241, 37);
            this.txtCodigo.TabIndex = 13;
            this.txtCodigo.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // btnNum1
            // 
            this.btnNum1.AccessibleDescription = "btn1";
            this.btnNum1.AccessibleName = "btn1";
            this.btnNum1.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.btnNum1.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnNum1.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Black;
            this.btnNum1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnNum1.Font = new System.Drawing.Font("Calibri", 27.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNum1.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.btnNum1.Location = new System.Drawing.Point(650, 95);
            this.btnNum1.Name = "btnNum1";
            this.btnNum1.Size = new System.Drawing.Size(96, 92);
            this.btnNum1.TabIndex = 1;
            this.btnNum1.Text = "1";
            this.btnNum1.UseVisualStyleBackColor = false;
            this.btnNum1.Click += new System.EventHandler(this.BotonNumero_Click);
            // 
            // btnNum8
            // 
            this.btnNum8.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.btnNum8.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnNum8.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNum8.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.btnNum8.Location = new System.Drawing.Point(752, 291);
            this.btnNum8.Name = "btnNum8";
            this.btnNum8.Size = new System.Drawing.Size(96, 92);
            this.btnNum8.TabIndex = 23;
            this.btnNum8.Text = "8";
            this.btnNum8.UseVisualStyleBackColor = false;
            this.btnNum8.Click += new System.EventHandler(this.BotonNumero_Click);
            // 
            // btnNum2
            // 
            this.btnNum2.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.btnNum2.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnNum2.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNum2.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.btnNum2.Location = new System.Drawing.Point(752, 95);
            this.btnNum2.Name = "btnNum2";
            this.btnNum2.Size = new System.Drawing.Size(96, 92);
            this.btnNum2.TabIndex = 17;
            this.btnNum2.Text = "2";
            this.btnNum2.UseVisualStyleBackColor = false;
            this.btnNum2.Click += new System.EventHandler(this.BotonNumero_Click);
            // 
            // btnNum7
            // 
            this.btnNum7.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.btnNum7.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnNum7.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNum7.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.btnNum7.Location = new System.Drawing.Point(650, 291);
            this.btnNum7.Name = "btnNum7";
            this.btnNum7.Size = new System.Drawing.Size(96, 92);
            this.btnNum7.TabIndex = 22;
            this.btnNum7.Text = "7";
            this.btnNum7.UseVisualStyleBackColor = false;
            this.btnNum7.Click += new System.EventHandler(this.BotonNumero_Click);
            // 
            // btnNum3
            // 
            this.btnNum3.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.btnNum3.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnNum3.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNum3.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.btnNum3.Location = new System.Drawing.Point(854, 95);
            this.btnNum3.Name = "btnNum3";
            this.btnNum3.Size = new System.Drawing.Size(96, 92);
            this.btnNum3.TabIndex = 18;
            this.btnNum3.Text = "3";
            this.btnNum3.UseVisualStyleBackColor = false;
            this.btnNum3.Click += new System.EventHandler(this.BotonNumero_Click);
            // 
            // btnMarcar
            // 
            this.btnMarcar.BackColor = System.Drawing.Color.DarkBlue;
            this.btnMarcar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnMarcar.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnMarcar.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.btnMarcar.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.btnMarcar.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnMarcar.Font = new System.Drawing.Font("Calibri", 27.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnMarcar.ForeColor = System.Drawing.SystemColors.Control;
            this.btnMarcar.Location = new System.Drawing.Point(179, 560);
            this.btnMarcar.Name = "btnMarcar";
            this.btnMarcar.Size = new System.Drawing.Size(631, 66);
            this.btnMarcar.TabIndex = 0;
            this.btnMarcar.Text = " MARCAR";
            this.btnMarcar.UseVisualStyleBackColor = false;
            this.btnMarcar.Click += new System.EventHandler(this.btnMarcar_Click);
            // 
            // btnNum6
            // 
            this.btnNum6.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.btnNum6.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnNum6.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNum6.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.btnNum6.Location = new System.Drawing.Point(854, 193);
            this.btnNum6.Name = "btnNum6";
            this.btnNum6.Size = new System.Drawing.Size(96, 92);
            this.btnNum6.TabIndex = 21;
            this.btnNum6.Text = "6";
            this.btnNum6.UseVisualStyleBackColor = false;
            this.btnNum6.Click += new System.EventHandler(this.BotonNumero_Click);
            // 
            // btnNum4
            // 
            this.btnNum4.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.btnNum4.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnNum4.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNum4.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.btnNum4.Location = new System.Drawing.Point(650, 193);
            this.btnNum4.Name = "btnNum4";
            this.btnNum4.Size = new System.Drawing.Size(96, 92);
            this.btnNum4.TabIndex = 19;
            this.btnNum4.Text = "4";
            this.btnNum4.UseVisualStyleBackColor = false;
            this.btnNum4.Click += new System.EventHandler(this.BotonNumero_Click);
            // 
            // btnNum5
            // 
            this.btnNum5.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.btnNum5.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnNum5.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNum5.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.btnNum5.Location = new System.Drawing.Point(752, 193);
            this.btnNum5.Name = "btnNum5";
            this.btnNum5.Size = new System.Drawing.Size(96, 92);
            this.btnNum5.TabIndex = 20;
            this.btnNum5.Text = "5";
            this.btnNum5.UseVisualStyleBackColor = false;
            this.btnNum5.Click += new System.EventHandler(this.BotonNumero_Click);
            // 
            // FormPrincipalCompleto
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(997, 656);
            this.Controls.Add(this.panelBack);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormPrincipalCompleto";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Bio Marker Desktop";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormPrincipal_FormClosing);
            this.Load += new System.EventHandler(this.FormPrincipal_Load);
            this.panelBack.ResumeLayout(false);
            this.panelContenedor.ResumeLayout(false);
            this.panelContenedor.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxRostro)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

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
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel panel1;
    }
}

namespace BiomarkerDesktop
{
    partial class FormPrincipalHuella
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPrincipalHuella));
            this.btnMarcar = new System.Windows.Forms.Button();
            this.btnNum1 = new System.Windows.Forms.Button();
            this.txtCodigo = new System.Windows.Forms.TextBox();
            this.lblFecha = new System.Windows.Forms.Label();
            this.lblHora = new System.Windows.Forms.Label();
            this.btnClear = new System.Windows.Forms.Button();
            this.btnNum2 = new System.Windows.Forms.Button();
            this.btnNum3 = new System.Windows.Forms.Button();
            this.btnNum4 = new System.Windows.Forms.Button();
            this.btnNum5 = new System.Windows.Forms.Button();
            this.btnNum6 = new System.Windows.Forms.Button();
            this.btnNum7 = new System.Windows.Forms.Button();
            this.btnNum8 = new System.Windows.Forms.Button();
            this.panelContenedor = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.btnConfig = new System.Windows.Forms.Button();
            this.btnNumNumeral = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.btnNum0 = new System.Windows.Forms.Button();
            this.btnNumAsterisco = new System.Windows.Forms.Button();
            this.btnNum9 = new System.Windows.Forms.Button();
            this.panelBack = new System.Windows.Forms.Panel();
            this.panelContenedor.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panelBack.SuspendLayout();
            this.SuspendLayout();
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
            this.btnMarcar.Location = new System.Drawing.Point(152, 556);
            this.btnMarcar.Name = "btnMarcar";
            this.btnMarcar.Size = new System.Drawing.Size(300, 66);
            this.btnMarcar.TabIndex = 0;
            this.btnMarcar.Text = " MARCAR";
            this.btnMarcar.UseVisualStyleBackColor = false;
            this.btnMarcar.Click += new System.EventHandler(this.btnMarcar_Click);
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
            this.btnNum1.Location = new System.Drawing.Point(152, 160);
            this.btnNum1.Name = "btnNum1";
            this.btnNum1.Size = new System.Drawing.Size(96, 92);
            this.btnNum1.TabIndex = 1;
            this.btnNum1.Text = "1";
            this.btnNum1.UseVisualStyleBackColor = false;
            this.btnNum1.Click += new System.EventHandler(this.BotonNumero_Click);
            // 
            // txtCodigo
            // 
            this.txtCodigo.AccessibleDescription = "txtCodigo";
            this.txtCodigo.AccessibleName = "txtCodigo";
            this.txtCodigo.BackColor = System.Drawing.SystemColors.Control;
            this.txtCodigo.Font = new System.Drawing.Font("Calibri", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtCodigo.Location = new System.Drawing.Point(152, 117);
            this.txtCodigo.Name = "txtCodigo";
            this.txtCodigo.ReadOnly = true;
            this.txtCodigo.Size = new System.Drawing.Size(198, 37);
            this.txtCodigo.TabIndex = 13;
            this.txtCodigo.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblFecha
            // 
            this.lblFecha.AccessibleDescription = "lblFecha";
            this.lblFecha.AccessibleName = "lblFecha";
            this.lblFecha.AutoSize = true;
            this.lblFecha.Font = new System.Drawing.Font("Calibri", 22F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFecha.Location = new System.Drawing.Point(88, 17);
            this.lblFecha.Name = "lblFecha";
            this.lblFecha.Size = new System.Drawing.Size(403, 37);
            this.lblFecha.TabIndex = 14;
            this.lblFecha.Text = " JUEVES, 03 DE ABRIL DEL 2025";
            this.lblFecha.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblHora
            // 
            this.lblHora.AccessibleDescription = "lblHora";
            this.lblHora.AccessibleName = "lblHora";
            this.lblHora.Font = new System.Drawing.Font("Calibri", 21.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHora.Location = new System.Drawing.Point(152, 65);
            this.lblHora.Name = "lblHora";
            this.lblHora.Size = new System.Drawing.Size(300, 36);
            this.lblHora.TabIndex = 15;
            this.lblHora.Text = "HORA: 12:00:00";
            this.lblHora.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnClear
            // 
            this.btnClear.AccessibleDescription = "btnClear";
            this.btnClear.AccessibleName = "btnClear";
            this.btnClear.CausesValidation = false;
            this.btnClear.Font = new System.Drawing.Font("Calibri", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnClear.Location = new System.Drawing.Point(356, 117);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(96, 37);
            this.btnClear.TabIndex = 16;
            this.btnClear.Text = " x";
            this.btnClear.UseVisualStyleBackColor = true;
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // btnNum2
            // 
            this.btnNum2.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.btnNum2.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnNum2.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNum2.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.btnNum2.Location = new System.Drawing.Point(254, 160);
            this.btnNum2.Name = "btnNum2";
            this.btnNum2.Size = new System.Drawing.Size(96, 92);
            this.btnNum2.TabIndex = 17;
            this.btnNum2.Text = "2";
            this.btnNum2.UseVisualStyleBackColor = false;
            this.btnNum2.Click += new System.EventHandler(this.BotonNumero_Click);
            // 
            // btnNum3
            // 
            this.btnNum3.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.btnNum3.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnNum3.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNum3.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.btnNum3.Location = new System.Drawing.Point(356, 160);
            this.btnNum3.Name = "btnNum3";
            this.btnNum3.Size = new System.Drawing.Size(96, 92);
            this.btnNum3.TabIndex = 18;
            this.btnNum3.Text = "3";
            this.btnNum3.UseVisualStyleBackColor = false;
            this.btnNum3.Click += new System.EventHandler(this.BotonNumero_Click);
            // 
            // btnNum4
            // 
            this.btnNum4.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.btnNum4.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnNum4.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNum4.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.btnNum4.Location = new System.Drawing.Point(152, 258);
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
            this.btnNum5.Location = new System.Drawing.Point(254, 258);
            this.btnNum5.Name = "btnNum5";
            this.btnNum5.Size = new System.Drawing.Size(96, 92);
            this.btnNum5.TabIndex = 20;
            this.btnNum5.Text = "5";
            this.btnNum5.UseVisualStyleBackColor = false;
            this.btnNum5.Click += new System.EventHandler(this.BotonNumero_Click);
            // 
            // btnNum6
            // 
            this.btnNum6.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.btnNum6.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnNum6.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNum6.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.btnNum6.Location = new System.Drawing.Point(356, 258);
            this.btnNum6.Name = "btnNum6";
            this.btnNum6.Size = new System.Drawing.Size(96, 92);
            this.btnNum6.TabIndex = 21;
            this.btnNum6.Text = "6";
            this.btnNum6.UseVisualStyleBackColor = false;
            this.btnNum6.Click += new System.EventHandler(this.BotonNumero_Click);
            // 
            // btnNum7
            // 
            this.btnNum7.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.btnNum7.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnNum7.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNum7.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.btnNum7.Location = new System.Drawing.Point(152, 356);
            this.btnNum7.Name = "btnNum7";
            this.btnNum7.Size = new System.Drawing.Size(96, 92);
            this.btnNum7.TabIndex = 22;
            this.btnNum7.Text = "7";
            this.btnNum7.UseVisualStyleBackColor = false;
            this.btnNum7.Click += new System.EventHandler(this.BotonNumero_Click);
            // 
            // btnNum8
            // 
            this.btnNum8.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.btnNum8.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnNum8.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNum8.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.btnNum8.Location = new System.Drawing.Point(254, 356);
            this.btnNum8.Name = "btnNum8";
            this.btnNum8.Size = new System.Drawing.Size(96, 92);
            this.btnNum8.TabIndex = 23;
            this.btnNum8.Text = "8";
            this.btnNum8.UseVisualStyleBackColor = false;
            this.btnNum8.Click += new System.EventHandler(this.BotonNumero_Click);
            // 
            // panelContenedor
            // 
            this.panelContenedor.AccessibleDescription = "pnlTeclado";
            this.panelContenedor.AccessibleName = "pnlTeclado";
            this.panelContenedor.BackColor = System.Drawing.Color.Transparent;
            this.panelContenedor.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.panelContenedor.Controls.Add(this.label1);
            this.panelContenedor.Controls.Add(this.btnConfig);
            this.panelContenedor.Controls.Add(this.btnNumNumeral);
            this.panelContenedor.Controls.Add(this.pictureBox1);
            this.panelContenedor.Controls.Add(this.btnNum0);
            this.panelContenedor.Controls.Add(this.btnNumAsterisco);
            this.panelContenedor.Controls.Add(this.btnNum9);
            this.panelContenedor.Controls.Add(this.btnNum1);
            this.panelContenedor.Controls.Add(this.lblFecha);
            this.panelContenedor.Controls.Add(this.lblHora);
            this.panelContenedor.Controls.Add(this.btnClear);
            this.panelContenedor.Controls.Add(this.btnNum8);
            this.panelContenedor.Controls.Add(this.btnNum2);
            this.panelContenedor.Controls.Add(this.txtCodigo);
            this.panelContenedor.Controls.Add(this.btnNum7);
            this.panelContenedor.Controls.Add(this.btnNum3);
            this.panelContenedor.Controls.Add(this.btnMarcar);
            this.panelContenedor.Controls.Add(this.btnNum6);
            this.panelContenedor.Controls.Add(this.btnNum4);
            this.panelContenedor.Controls.Add(this.btnNum5);
            this.panelContenedor.Location = new System.Drawing.Point(210, 12);
            this.panelContenedor.Name = "panelContenedor";
            this.panelContenedor.Size = new System.Drawing.Size(612, 656);
            this.panelContenedor.TabIndex = 24;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(202, 642);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(200, 14);
            this.label1.TabIndex = 789;
            this.label1.Text = "Marcar SOLO CON HUELLA - ACTIVADO";
            // 
            // btnConfig
            // 
            this.btnConfig.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnConfig.FlatAppearance.BorderSize = 0;
            this.btnConfig.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.btnConfig.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.btnConfig.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnConfig.Location = new System.Drawing.Point(19, 556);
            this.btnConfig.Name = "btnConfig";
            this.btnConfig.Size = new System.Drawing.Size(66, 66);
            this.btnConfig.TabIndex = 25;
            this.btnConfig.UseVisualStyleBackColor = true;
            this.btnConfig.Click += new System.EventHandler(this.btnConfiguracion_Click);
            // 
            // btnNumNumeral
            // 
            this.btnNumNumeral.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.btnNumNumeral.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnNumNumeral.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnNumNumeral.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNumNumeral.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.btnNumNumeral.Location = new System.Drawing.Point(356, 454);
            this.btnNumNumeral.Name = "btnNumNumeral";
            this.btnNumNumeral.Size = new System.Drawing.Size(96, 92);
            this.btnNumNumeral.TabIndex = 27;
            this.btnNumNumeral.Text = " #";
            this.btnNumNumeral.UseVisualStyleBackColor = false;
            this.btnNumNumeral.Click += new System.EventHandler(this.BotonNumero_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Location = new System.Drawing.Point(458, 465);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(142, 157);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 788;
            this.pictureBox1.TabStop = false;
            // 
            // btnNum0
            // 
            this.btnNum0.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.btnNum0.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnNum0.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnNum0.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNum0.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.btnNum0.Location = new System.Drawing.Point(254, 454);
            this.btnNum0.Name = "btnNum0";
            this.btnNum0.Size = new System.Drawing.Size(96, 92);
            this.btnNum0.TabIndex = 26;
            this.btnNum0.Text = " 0";
            this.btnNum0.UseVisualStyleBackColor = false;
            this.btnNum0.Click += new System.EventHandler(this.BotonNumero_Click);
            // 
            // btnNumAsterisco
            // 
            this.btnNumAsterisco.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.btnNumAsterisco.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnNumAsterisco.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnNumAsterisco.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNumAsterisco.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.btnNumAsterisco.Location = new System.Drawing.Point(152, 454);
            this.btnNumAsterisco.Name = "btnNumAsterisco";
            this.btnNumAsterisco.Size = new System.Drawing.Size(96, 92);
            this.btnNumAsterisco.TabIndex = 25;
            this.btnNumAsterisco.Text = "*";
            this.btnNumAsterisco.UseVisualStyleBackColor = false;
            this.btnNumAsterisco.Click += new System.EventHandler(this.BotonNumero_Click);
            // 
            // btnNum9
            // 
            this.btnNum9.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.btnNum9.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnNum9.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnNum9.Font = new System.Drawing.Font("Calibri", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNum9.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.btnNum9.Location = new System.Drawing.Point(356, 356);
            this.btnNum9.Name = "btnNum9";
            this.btnNum9.Size = new System.Drawing.Size(96, 92);
            this.btnNum9.TabIndex = 24;
            this.btnNum9.Text = "9";
            this.btnNum9.UseVisualStyleBackColor = false;
            this.btnNum9.Click += new System.EventHandler(this.BotonNumero_Click);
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
            this.panelBack.Size = new System.Drawing.Size(1041, 680);
            this.panelBack.TabIndex = 25;
            // 
            // FormPrincipalHuella
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1041, 680);
            this.Controls.Add(this.panelBack);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormPrincipalHuella";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Bio Marker Desktop";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormPrincipal_FormClosing);
            this.Load += new System.EventHandler(this.FormPrincipal_Load);
            this.panelContenedor.ResumeLayout(false);
            this.panelContenedor.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panelBack.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Button btnMarcar;
        private System.Windows.Forms.Button btnNum1;
        private System.Windows.Forms.TextBox txtCodigo;
        private System.Windows.Forms.Label lblFecha;
        private System.Windows.Forms.Label lblHora;
        private System.Windows.Forms.Button btnClear;
        private System.Windows.Forms.Button btnNum2;
        private System.Windows.Forms.Button btnNum3;
        private System.Windows.Forms.Button btnNum4;
        private System.Windows.Forms.Button btnNum5;
        private System.Windows.Forms.Button btnNum6;
        private System.Windows.Forms.Button btnNum7;
        private System.Windows.Forms.Button btnNum8;
        private System.Windows.Forms.Panel panelContenedor;
        private System.Windows.Forms.Button btnNumNumeral;
        private System.Windows.Forms.Button btnNum0;
        private System.Windows.Forms.Button btnNumAsterisco;
        private System.Windows.Forms.Button btnNum9;
        private System.Windows.Forms.Button btnConfig;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panelBack;
    }
}

namespace SkeletonCalibrationWizard
{
partial class SkeletonCalibrationWizardControl
{
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Releases the resources used by the form.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed.</param>
    protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]bool disposing)
    {
        if (disposing)
        {
            try
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }

    #region Windows-Form-Designer code

    /// <summary>
    /// Creates all variables used in the wizard: buttons, colors, sizes, layout, etc.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SkeletonCalibrationWizardControl));
        this.m_previousButton = new System.Windows.Forms.Button();
        this.m_nextButton = new System.Windows.Forms.Button();
        this.m_cancelButton = new System.Windows.Forms.Button();
        this.m_errorText = new System.Windows.Forms.Label();
        this.m_picture = new System.Windows.Forms.PictureBox();
        this.mainLayout = new System.Windows.Forms.TableLayoutPanel();
        this.panel3 = new System.Windows.Forms.Panel();
        this.m_PointInfoStr = new System.Windows.Forms.Label();
        this.m_mainText = new System.Windows.Forms.Label();
        this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
        this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
        this.m_previousImageButton = new System.Windows.Forms.Button();
        this.m_imageCountLabel = new System.Windows.Forms.Label();
        this.m_nextImageButton = new System.Windows.Forms.Button();
        this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
        this.panel1 = new System.Windows.Forms.Panel();
        this.m_timerControl = new System.Windows.Forms.Button();
        this.m_countDown = new System.Windows.Forms.Timer(this.components);
        this.m_imageSlideTimer = new System.Windows.Forms.Timer(this.components);
        ((System.ComponentModel.ISupportInitialize)(this.m_picture)).BeginInit();
        this.mainLayout.SuspendLayout();
        this.panel3.SuspendLayout();
        this.tableLayoutPanel1.SuspendLayout();
        this.flowLayoutPanel1.SuspendLayout();
        this.tableLayoutPanel2.SuspendLayout();
        this.panel1.SuspendLayout();
        this.SuspendLayout();
        // 
        // m_previousButton
        // 
        this.m_previousButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.m_previousButton.Location = new System.Drawing.Point(72, 12);
        this.m_previousButton.Name = "m_previousButton";
        this.m_previousButton.Size = new System.Drawing.Size(81, 27);
        this.m_previousButton.TabIndex = 1;
        this.m_previousButton.Text = "button1";
        this.m_previousButton.UseVisualStyleBackColor = true;
        this.m_previousButton.Click += new System.EventHandler(this.m_previousButton_Click);
        // 
        // m_nextButton
        // 
        this.m_nextButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.m_nextButton.Location = new System.Drawing.Point(159, 12);
        this.m_nextButton.Name = "m_nextButton";
        this.m_nextButton.Size = new System.Drawing.Size(81, 27);
        this.m_nextButton.TabIndex = 0;
        this.m_nextButton.Text = "button2";
        this.m_nextButton.UseVisualStyleBackColor = true;
        this.m_nextButton.Click += new System.EventHandler(this.m_nextButton_Click);
        // 
        // m_cancelButton
        // 
        this.m_cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.m_cancelButton.Location = new System.Drawing.Point(246, 12);
        this.m_cancelButton.Name = "m_cancelButton";
        this.m_cancelButton.Size = new System.Drawing.Size(81, 27);
        this.m_cancelButton.TabIndex = 2;
        this.m_cancelButton.Text = "button3";
        this.m_cancelButton.UseVisualStyleBackColor = true;
        this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
        // 
        // m_errorText
        // 
        this.m_errorText.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
        this.m_errorText.CausesValidation = false;
        this.m_errorText.Dock = System.Windows.Forms.DockStyle.Fill;
        this.m_errorText.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.m_errorText.ForeColor = System.Drawing.Color.Red;
        this.m_errorText.Location = new System.Drawing.Point(836, 6);
        this.m_errorText.Margin = new System.Windows.Forms.Padding(6);
        this.m_errorText.Name = "m_errorText";
        this.m_errorText.Size = new System.Drawing.Size(428, 193);
        this.m_errorText.TabIndex = 4;
        this.m_errorText.Text = "Error Message";
        this.m_errorText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        // 
        // m_picture
        // 
        this.m_picture.BackColor = System.Drawing.Color.Black;
        this.m_picture.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
        this.m_picture.Cursor = System.Windows.Forms.Cursors.Hand;
        this.m_picture.Dock = System.Windows.Forms.DockStyle.Fill;
        this.m_picture.Location = new System.Drawing.Point(0, 0);
        this.m_picture.Name = "m_picture";
        this.m_picture.Size = new System.Drawing.Size(824, 914);
        this.m_picture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
        this.m_picture.TabIndex = 7;
        this.m_picture.TabStop = false;
        // 
        // mainLayout
        // 
        this.mainLayout.ColumnCount = 2;
        this.mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 65.38462F));
        this.mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 34.61538F));
        this.mainLayout.Controls.Add(this.panel3, 0, 0);
        this.mainLayout.Controls.Add(this.m_errorText, 1, 0);
        this.mainLayout.Controls.Add(this.m_mainText, 1, 1);
        this.mainLayout.Controls.Add(this.tableLayoutPanel1, 0, 2);
        this.mainLayout.Controls.Add(this.tableLayoutPanel2, 1, 2);
        this.mainLayout.Dock = System.Windows.Forms.DockStyle.Fill;
        this.mainLayout.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.FixedSize;
        this.mainLayout.Location = new System.Drawing.Point(0, 0);
        this.mainLayout.Name = "mainLayout";
        this.mainLayout.RowCount = 3;
        this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 22.28261F));
        this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 77.71739F));
        this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 51F));
        this.mainLayout.Size = new System.Drawing.Size(1270, 971);
        this.mainLayout.TabIndex = 9;
        this.mainLayout.Paint += new System.Windows.Forms.PaintEventHandler(this.mainLayout_Paint);
        // 
        // panel3
        // 
        this.panel3.Controls.Add(this.m_PointInfoStr);
        this.panel3.Controls.Add(this.m_picture);
        this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
        this.panel3.Location = new System.Drawing.Point(3, 3);
        this.panel3.Name = "panel3";
        this.mainLayout.SetRowSpan(this.panel3, 2);
        this.panel3.Size = new System.Drawing.Size(824, 914);
        this.panel3.TabIndex = 9;
        // 
        // m_PointInfoStr
        // 
        this.m_PointInfoStr.AutoSize = true;
        this.m_PointInfoStr.BackColor = System.Drawing.Color.Transparent;
        this.m_PointInfoStr.Font = new System.Drawing.Font("Arial", 26.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.m_PointInfoStr.ForeColor = System.Drawing.Color.Red;
        this.m_PointInfoStr.Location = new System.Drawing.Point(9, 6);
        this.m_PointInfoStr.Name = "m_PointInfoStr";
        this.m_PointInfoStr.Size = new System.Drawing.Size(105, 40);
        this.m_PointInfoStr.TabIndex = 8;
        this.m_PointInfoStr.Text = "label1";
        // 
        // m_mainText
        // 
        this.m_mainText.BackColor = System.Drawing.Color.White;
        this.m_mainText.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
        this.m_mainText.CausesValidation = false;
        this.m_mainText.Dock = System.Windows.Forms.DockStyle.Fill;
        this.m_mainText.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.m_mainText.Location = new System.Drawing.Point(836, 211);
        this.m_mainText.Margin = new System.Windows.Forms.Padding(6, 6, 6, 5);
        this.m_mainText.Name = "m_mainText";
        this.m_mainText.Size = new System.Drawing.Size(428, 704);
        this.m_mainText.TabIndex = 3;
        this.m_mainText.Text = "Instructions";
        this.m_mainText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        this.m_mainText.Click += new System.EventHandler(this.m_mainText_Click);
        // 
        // tableLayoutPanel1
        // 
        this.tableLayoutPanel1.ColumnCount = 3;
        this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 35.37313F));
        this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 32.68657F));
        this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 31.79104F));
        this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 1, 0);
        this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 920);
        this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
        this.tableLayoutPanel1.Name = "tableLayoutPanel1";
        this.tableLayoutPanel1.RowCount = 1;
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutPanel1.Size = new System.Drawing.Size(830, 51);
        this.tableLayoutPanel1.TabIndex = 10;
        // 
        // flowLayoutPanel1
        // 
        this.flowLayoutPanel1.AutoSize = true;
        this.flowLayoutPanel1.Controls.Add(this.m_previousImageButton);
        this.flowLayoutPanel1.Controls.Add(this.m_imageCountLabel);
        this.flowLayoutPanel1.Controls.Add(this.m_nextImageButton);
        this.flowLayoutPanel1.Location = new System.Drawing.Point(297, 3);
        this.flowLayoutPanel1.Name = "flowLayoutPanel1";
        this.flowLayoutPanel1.Size = new System.Drawing.Size(185, 45);
        this.flowLayoutPanel1.TabIndex = 8;
        this.flowLayoutPanel1.TabStop = true;
        // 
        // m_previousImageButton
        // 
        this.m_previousImageButton.BackColor = System.Drawing.Color.Transparent;
        this.m_previousImageButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("m_previousImageButton.BackgroundImage")));
        this.m_previousImageButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
        this.m_previousImageButton.Cursor = System.Windows.Forms.Cursors.Hand;
        this.m_previousImageButton.FlatAppearance.BorderSize = 0;
        this.m_previousImageButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
        this.m_previousImageButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
        this.m_previousImageButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.m_previousImageButton.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
        this.m_previousImageButton.Location = new System.Drawing.Point(3, 3);
        this.m_previousImageButton.Name = "m_previousImageButton";
        this.m_previousImageButton.RightToLeft = System.Windows.Forms.RightToLeft.No;
        this.m_previousImageButton.Size = new System.Drawing.Size(61, 39);
        this.m_previousImageButton.TabIndex = 4;
        this.m_previousImageButton.UseVisualStyleBackColor = false;
        this.m_previousImageButton.Click += new System.EventHandler(this.m_previousImageButton_Click);
        // 
        // m_imageCountLabel
        // 
        this.m_imageCountLabel.BackColor = System.Drawing.Color.Transparent;
        this.m_imageCountLabel.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.m_imageCountLabel.ForeColor = System.Drawing.Color.White;
        this.m_imageCountLabel.Image = ((System.Drawing.Image)(resources.GetObject("m_imageCountLabel.Image")));
        this.m_imageCountLabel.Location = new System.Drawing.Point(70, 0);
        this.m_imageCountLabel.Name = "m_imageCountLabel";
        this.m_imageCountLabel.Size = new System.Drawing.Size(45, 45);
        this.m_imageCountLabel.TabIndex = 5;
        this.m_imageCountLabel.Text = "1/X";
        this.m_imageCountLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        this.m_imageCountLabel.Click += new System.EventHandler(this.m_imageCountLabel_Click);
        // 
        // m_nextImageButton
        // 
        this.m_nextImageButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
        this.m_nextImageButton.BackColor = System.Drawing.Color.Transparent;
        this.m_nextImageButton.Cursor = System.Windows.Forms.Cursors.Hand;
        this.m_nextImageButton.FlatAppearance.BorderSize = 0;
        this.m_nextImageButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.m_nextImageButton.Image = ((System.Drawing.Image)(resources.GetObject("m_nextImageButton.Image")));
        this.m_nextImageButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.m_nextImageButton.Location = new System.Drawing.Point(121, 3);
        this.m_nextImageButton.Name = "m_nextImageButton";
        this.m_nextImageButton.Size = new System.Drawing.Size(61, 39);
        this.m_nextImageButton.TabIndex = 6;
        this.m_nextImageButton.UseVisualStyleBackColor = false;
        this.m_nextImageButton.Click += new System.EventHandler(this.m_nextImageButton_Click);
        // 
        // tableLayoutPanel2
        // 
        this.tableLayoutPanel2.ColumnCount = 2;
        this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 3.651685F));
        this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 96.34831F));
        this.tableLayoutPanel2.Controls.Add(this.panel1, 1, 0);
        this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayoutPanel2.Location = new System.Drawing.Point(830, 920);
        this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
        this.tableLayoutPanel2.Name = "tableLayoutPanel2";
        this.tableLayoutPanel2.RowCount = 1;
        this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
        this.tableLayoutPanel2.Size = new System.Drawing.Size(440, 51);
        this.tableLayoutPanel2.TabIndex = 0;
        // 
        // panel1
        // 
        this.panel1.Controls.Add(this.m_timerControl);
        this.panel1.Controls.Add(this.m_previousButton);
        this.panel1.Controls.Add(this.m_cancelButton);
        this.panel1.Controls.Add(this.m_nextButton);
        this.panel1.Location = new System.Drawing.Point(16, 0);
        this.panel1.Margin = new System.Windows.Forms.Padding(0);
        this.panel1.Name = "panel1";
        this.panel1.Size = new System.Drawing.Size(336, 51);
        this.panel1.TabIndex = 5;
        // 
        // m_timerControl
        // 
        this.m_timerControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.m_timerControl.BackColor = System.Drawing.Color.Transparent;
        this.m_timerControl.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("m_timerControl.BackgroundImage")));
        this.m_timerControl.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
        this.m_timerControl.Cursor = System.Windows.Forms.Cursors.Hand;
        this.m_timerControl.FlatAppearance.BorderSize = 0;
        this.m_timerControl.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
        this.m_timerControl.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
        this.m_timerControl.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.m_timerControl.Image = ((System.Drawing.Image)(resources.GetObject("m_timerControl.Image")));
        this.m_timerControl.Location = new System.Drawing.Point(16, 12);
        this.m_timerControl.Name = "m_timerControl";
        this.m_timerControl.Size = new System.Drawing.Size(27, 27);
        this.m_timerControl.TabIndex = 3;
        this.m_timerControl.UseVisualStyleBackColor = false;
        this.m_timerControl.Click += new System.EventHandler(this.m_timerControl_Click);
        // 
        // m_countDown
        // 
        this.m_countDown.Interval = 1000;
        this.m_countDown.Tick += new System.EventHandler(this.m_countDown_Tick);
        // 
        // m_imageSlideTimer
        // 
        this.m_imageSlideTimer.Interval = 1500;
        this.m_imageSlideTimer.Tick += new System.EventHandler(this.m_nextImageButton_Click);
        // 
        // SkeletonCalibrationWizardControl
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(1270, 971);
        this.Controls.Add(this.mainLayout);
        this.DoubleBuffered = true;
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
        this.MinimizeBox = false;
        this.Name = "SkeletonCalibrationWizardControl";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        ((System.ComponentModel.ISupportInitialize)(this.m_picture)).EndInit();
        this.mainLayout.ResumeLayout(false);
        this.panel3.ResumeLayout(false);
        this.panel3.PerformLayout();
        this.tableLayoutPanel1.ResumeLayout(false);
        this.tableLayoutPanel1.PerformLayout();
        this.flowLayoutPanel1.ResumeLayout(false);
        this.tableLayoutPanel2.ResumeLayout(false);
        this.panel1.ResumeLayout(false);
        this.ResumeLayout(false);

    }

    #endregion
}
}

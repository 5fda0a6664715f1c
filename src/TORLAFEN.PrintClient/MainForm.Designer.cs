namespace TORLAFEN.PrintClient;

partial class MainForm {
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
        if (disposing && (this.components != null)) {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
            this.labelStatusCaption = new System.Windows.Forms.Label();
            this.labelStatus = new System.Windows.Forms.Label();
            this.listViewTerminals = new System.Windows.Forms.ListView();
            this.columnTerminal = new System.Windows.Forms.ColumnHeader();
            this.columnPrinter = new System.Windows.Forms.ColumnHeader();
            this.columnPrintType = new System.Windows.Forms.ColumnHeader();
            this.labelName = new System.Windows.Forms.Label();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.comboBoxPrinter = new System.Windows.Forms.ComboBox();
            this.comboBoxPrintType = new System.Windows.Forms.ComboBox();
            this.buttonRegister = new System.Windows.Forms.Button();
            this.buttonUnregister = new System.Windows.Forms.Button();
            this.buttonSettings = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelStatusCaption
            // 
            this.labelStatusCaption.AutoSize = true;
            this.labelStatusCaption.Location = new System.Drawing.Point(16, 15);
            this.labelStatusCaption.Name = "labelStatusCaption";
            this.labelStatusCaption.Size = new System.Drawing.Size(79, 15);
            this.labelStatusCaption.TabIndex = 0;
            this.labelStatusCaption.Text = "Server status:";
            // 
            // labelStatus
            // 
            this.labelStatus.AutoSize = true;
            this.labelStatus.Location = new System.Drawing.Point(107, 15);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(0, 15);
            this.labelStatus.TabIndex = 1;
            // 
            // listViewTerminals
            // 
            this.listViewTerminals.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnTerminal,
            this.columnPrinter,
            this.columnPrintType});
            this.listViewTerminals.FullRowSelect = true;
            this.listViewTerminals.HideSelection = false;
            this.listViewTerminals.Location = new System.Drawing.Point(16, 40);
            this.listViewTerminals.MultiSelect = false;
            this.listViewTerminals.Name = "listViewTerminals";
            this.listViewTerminals.Size = new System.Drawing.Size(457, 160);
            this.listViewTerminals.TabIndex = 10;
            this.listViewTerminals.UseCompatibleStateImageBehavior = false;
            this.listViewTerminals.View = System.Windows.Forms.View.Details;
            // 
            // columnTerminal
            // 
            this.columnTerminal.Text = "Terminal";
            this.columnTerminal.Width = 150;
            // 
            // columnPrinter
            // 
            this.columnPrinter.Text = "Printer";
            this.columnPrinter.Width = 180;
            // 
            // columnPrintType
            // 
            this.columnPrintType.Text = "Print type";
            this.columnPrintType.Width = 100;
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Location = new System.Drawing.Point(16, 213);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(55, 15);
            this.labelName.TabIndex = 19;
            this.labelName.Text = "Terminal:";
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(77, 210);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(100, 23);
            this.textBoxName.TabIndex = 20;
            // 
            // comboBoxPrinter
            // 
            this.comboBoxPrinter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPrinter.Location = new System.Drawing.Point(183, 210);
            this.comboBoxPrinter.Name = "comboBoxPrinter";
            this.comboBoxPrinter.Size = new System.Drawing.Size(120, 23);
            this.comboBoxPrinter.TabIndex = 30;
            // 
            // comboBoxPrintType
            // 
            this.comboBoxPrintType.DisplayMember = "Name";
            this.comboBoxPrintType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPrintType.Location = new System.Drawing.Point(309, 210);
            this.comboBoxPrintType.Name = "comboBoxPrintType";
            this.comboBoxPrintType.Size = new System.Drawing.Size(80, 23);
            this.comboBoxPrintType.TabIndex = 40;
            // 
            // buttonRegister
            // 
            this.buttonRegister.Location = new System.Drawing.Point(395, 208);
            this.buttonRegister.Name = "buttonRegister";
            this.buttonRegister.Size = new System.Drawing.Size(78, 27);
            this.buttonRegister.TabIndex = 50;
            this.buttonRegister.Text = "Register";
            this.buttonRegister.UseVisualStyleBackColor = true;
            this.buttonRegister.Click += new System.EventHandler(this.buttonRegister_Click);
            // 
            // buttonUnregister
            // 
            this.buttonUnregister.Location = new System.Drawing.Point(16, 248);
            this.buttonUnregister.Name = "buttonUnregister";
            this.buttonUnregister.Size = new System.Drawing.Size(150, 27);
            this.buttonUnregister.TabIndex = 60;
            this.buttonUnregister.Text = "Unregister selected";
            this.buttonUnregister.UseVisualStyleBackColor = true;
            this.buttonUnregister.Click += new System.EventHandler(this.buttonUnregister_Click);
            // 
            // buttonSettings
            // 
            this.buttonSettings.Location = new System.Drawing.Point(323, 248);
            this.buttonSettings.Name = "buttonSettings";
            this.buttonSettings.Size = new System.Drawing.Size(150, 27);
            this.buttonSettings.TabIndex = 70;
            this.buttonSettings.Text = "Connection settings...";
            this.buttonSettings.UseVisualStyleBackColor = true;
            this.buttonSettings.Click += new System.EventHandler(this.buttonSettings_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(488, 290);
            this.Controls.Add(this.buttonSettings);
            this.Controls.Add(this.buttonUnregister);
            this.Controls.Add(this.buttonRegister);
            this.Controls.Add(this.comboBoxPrintType);
            this.Controls.Add(this.comboBoxPrinter);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.listViewTerminals);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.labelStatusCaption);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TORLAFEN Print Client";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

    #endregion

    private Label labelStatusCaption;
    private Label labelStatus;
    private ListView listViewTerminals;
    private ColumnHeader columnTerminal;
    private ColumnHeader columnPrinter;
    private ColumnHeader columnPrintType;
    private Label labelName;
    private TextBox textBoxName;
    private ComboBox comboBoxPrinter;
    private ComboBox comboBoxPrintType;
    private Button buttonRegister;
    private Button buttonUnregister;
    private Button buttonSettings;
}

namespace TORLAFEN.PrintClient;

partial class ServiceUrlForm {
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
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxServiceUrl = new System.Windows.Forms.TextBox();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.textBoxAccessToken = new System.Windows.Forms.TextBox();
            this.AccessTokenLabel = new System.Windows.Forms.Label();
            this.AccessTokenToggle = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.ClientId = new System.Windows.Forms.Label();
            this.TextBoxClientId = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 46);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 15);
            this.label1.TabIndex = 19;
            this.label1.Text = "Service url:";
            this.toolTip1.SetToolTip(this.label1, "Enter URL in one of the formats:");
            // 
            // textBoxServiceUrl
            // 
            this.textBoxServiceUrl.Location = new System.Drawing.Point(107, 43);
            this.textBoxServiceUrl.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.textBoxServiceUrl.Name = "textBoxServiceUrl";
            this.textBoxServiceUrl.Size = new System.Drawing.Size(366, 23);
            this.textBoxServiceUrl.TabIndex = 20;
            this.textBoxServiceUrl.TextChanged += new System.EventHandler(this.textBoxServiceUrl_TextChanged);
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(291, 110);
            this.buttonSave.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(88, 27);
            this.buttonSave.TabIndex = 81;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(385, 110);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(2);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(88, 27);
            this.buttonCancel.TabIndex = 83;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // textBoxAccessToken
            // 
            this.textBoxAccessToken.Location = new System.Drawing.Point(107, 73);
            this.textBoxAccessToken.Name = "textBoxAccessToken";
            this.textBoxAccessToken.Size = new System.Drawing.Size(302, 23);
            this.textBoxAccessToken.TabIndex = 30;
            this.textBoxAccessToken.TextChanged += new System.EventHandler(this.textBoxAccessToken_TextChanged);
            // 
            // AccessTokenLabel
            // 
            this.AccessTokenLabel.AutoSize = true;
            this.AccessTokenLabel.Location = new System.Drawing.Point(16, 76);
            this.AccessTokenLabel.Name = "AccessTokenLabel";
            this.AccessTokenLabel.Size = new System.Drawing.Size(81, 15);
            this.AccessTokenLabel.TabIndex = 29;
            this.AccessTokenLabel.Text = "Access Token:";
            // 
            // AccessTokenToggle
            // 
            this.AccessTokenToggle.Location = new System.Drawing.Point(413, 73);
            this.AccessTokenToggle.Name = "AccessTokenToggle";
            this.AccessTokenToggle.Size = new System.Drawing.Size(60, 23);
            this.AccessTokenToggle.TabIndex = 40;
            this.AccessTokenToggle.Text = "Show";
            this.AccessTokenToggle.UseVisualStyleBackColor = true;
            this.AccessTokenToggle.Click += new System.EventHandler(this.AccessTokenToggle_Click);
            // 
            // ClientId
            // 
            this.ClientId.AutoSize = true;
            this.ClientId.Location = new System.Drawing.Point(16, 15);
            this.ClientId.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.ClientId.Name = "ClientId";
            this.ClientId.Size = new System.Drawing.Size(51, 15);
            this.ClientId.TabIndex = 1;
            this.ClientId.Text = "ClientId:";
            this.toolTip1.SetToolTip(this.ClientId, "Enter URL in one of the formats:");
            // 
            // TextBoxClientId
            // 
            this.TextBoxClientId.Location = new System.Drawing.Point(107, 13);
            this.TextBoxClientId.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.TextBoxClientId.Name = "TextBoxClientId";
            this.TextBoxClientId.Size = new System.Drawing.Size(366, 23);
            this.TextBoxClientId.TabIndex = 10;
            this.TextBoxClientId.TextChanged += new System.EventHandler(this.TextBoxClientId_TextChanged);
            // 
            // ServiceUrlForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(488, 158);
            this.Controls.Add(this.TextBoxClientId);
            this.Controls.Add(this.ClientId);
            this.Controls.Add(this.AccessTokenToggle);
            this.Controls.Add(this.AccessTokenLabel);
            this.Controls.Add(this.textBoxAccessToken);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.textBoxServiceUrl);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ServiceUrlForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Connect to print service";
            this.Load += new System.EventHandler(this.ServiceUrlForm_Load);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ServiceUrlForm_KeyPress);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

    #endregion

    private Label label1;
    private TextBox textBoxServiceUrl;
    private Button buttonSave;
    private Button buttonCancel;
    private TextBox textBoxAccessToken;
    private Label AccessTokenLabel;
    private Button AccessTokenToggle;
    private ToolTip toolTip1;
    private Label ClientId;
    private TextBox TextBoxClientId;
}

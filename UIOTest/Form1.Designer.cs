namespace UIOTest
{
    partial class Form1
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
            this.USB_Deviced_List_comboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.HTTPS_checkBox = new System.Windows.Forms.CheckBox();
            this.Password_label = new System.Windows.Forms.Label();
            this.Password_textBox = new System.Windows.Forms.TextBox();
            this.LEDM_TREELIST_label = new System.Windows.Forms.Label();
            this.LEDM_Tree_comboBox = new System.Windows.Forms.ComboBox();
            this.Get_button = new System.Windows.Forms.Button();
            this.Set_button = new System.Windows.Forms.Button();
            this.PutPauload_TextBox = new System.Windows.Forms.RichTextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.usbid_label = new System.Windows.Forms.Label();
            this.usbid_textBox = new System.Windows.Forms.TextBox();
            this.Get_On_A_Selected_Tree_button = new System.Windows.Forms.Button();
            this.JayBirdButton = new System.Windows.Forms.RadioButton();
            this.LonepineButton = new System.Windows.Forms.RadioButton();
            this.CougarButton = new System.Windows.Forms.RadioButton();
            this.LorentzButton = new System.Windows.Forms.RadioButton();
            this.ThomsonButton = new System.Windows.Forms.RadioButton();
            this.CoulumbButton = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.CheetahButton = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // USB_Deviced_List_comboBox
            // 
            this.USB_Deviced_List_comboBox.FormattingEnabled = true;
            this.USB_Deviced_List_comboBox.Location = new System.Drawing.Point(197, 36);
            this.USB_Deviced_List_comboBox.Name = "USB_Deviced_List_comboBox";
            this.USB_Deviced_List_comboBox.Size = new System.Drawing.Size(230, 21);
            this.USB_Deviced_List_comboBox.TabIndex = 3;
            this.USB_Deviced_List_comboBox.SelectedIndexChanged += new System.EventHandler(this.USB_Deviced_List_comboBox_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 36);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(99, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "SELECT PRINTER";
            // 
            // HTTPS_checkBox
            // 
            this.HTTPS_checkBox.AutoSize = true;
            this.HTTPS_checkBox.Location = new System.Drawing.Point(12, 145);
            this.HTTPS_checkBox.Name = "HTTPS_checkBox";
            this.HTTPS_checkBox.Size = new System.Drawing.Size(62, 17);
            this.HTTPS_checkBox.TabIndex = 5;
            this.HTTPS_checkBox.Text = "HTTPS";
            this.HTTPS_checkBox.UseVisualStyleBackColor = true;
            this.HTTPS_checkBox.CheckedChanged += new System.EventHandler(this.HTTPS_checkBox_CheckedChanged);
            // 
            // Password_label
            // 
            this.Password_label.AutoSize = true;
            this.Password_label.Location = new System.Drawing.Point(9, 181);
            this.Password_label.Name = "Password_label";
            this.Password_label.Size = new System.Drawing.Size(110, 13);
            this.Password_label.TabIndex = 6;
            this.Password_label.Text = "ENTER PASSWORD";
            this.Password_label.Visible = false;
            // 
            // Password_textBox
            // 
            this.Password_textBox.Location = new System.Drawing.Point(197, 155);
            this.Password_textBox.Name = "Password_textBox";
            this.Password_textBox.Size = new System.Drawing.Size(230, 20);
            this.Password_textBox.TabIndex = 7;
            this.Password_textBox.Visible = false;
            // 
            // LEDM_TREELIST_label
            // 
            this.LEDM_TREELIST_label.AutoSize = true;
            this.LEDM_TREELIST_label.Location = new System.Drawing.Point(9, 95);
            this.LEDM_TREELIST_label.Name = "LEDM_TREELIST_label";
            this.LEDM_TREELIST_label.Size = new System.Drawing.Size(113, 13);
            this.LEDM_TREELIST_label.TabIndex = 8;
            this.LEDM_TREELIST_label.Text = "SELECT LEDM TREE";
            // 
            // LEDM_Tree_comboBox
            // 
            this.LEDM_Tree_comboBox.FormattingEnabled = true;
            this.LEDM_Tree_comboBox.Location = new System.Drawing.Point(197, 95);
            this.LEDM_Tree_comboBox.Name = "LEDM_Tree_comboBox";
            this.LEDM_Tree_comboBox.Size = new System.Drawing.Size(230, 21);
            this.LEDM_Tree_comboBox.TabIndex = 9;
            this.LEDM_Tree_comboBox.SelectedIndexChanged += new System.EventHandler(this.LEDM_Tree_comboBox_SelectedIndexChanged);
            // 
            // Get_button
            // 
            this.Get_button.Enabled = false;
            this.Get_button.Location = new System.Drawing.Point(87, 473);
            this.Get_button.Name = "Get_button";
            this.Get_button.Size = new System.Drawing.Size(133, 23);
            this.Get_button.TabIndex = 10;
            this.Get_button.Text = "Get On All the Trees";
            this.Get_button.UseVisualStyleBackColor = true;
            this.Get_button.Click += new System.EventHandler(this.Get_button_Click);
            // 
            // Set_button
            // 
            this.Set_button.Enabled = false;
            this.Set_button.Location = new System.Drawing.Point(424, 473);
            this.Set_button.Name = "Set_button";
            this.Set_button.Size = new System.Drawing.Size(75, 23);
            this.Set_button.TabIndex = 11;
            this.Set_button.Text = "SET";
            this.Set_button.UseVisualStyleBackColor = true;
            this.Set_button.Click += new System.EventHandler(this.Set_button_Click);
            // 
            // PutPauload_TextBox
            // 
            this.PutPauload_TextBox.Location = new System.Drawing.Point(12, 314);
            this.PutPauload_TextBox.Name = "PutPauload_TextBox";
            this.PutPauload_TextBox.Size = new System.Drawing.Size(576, 143);
            this.PutPauload_TextBox.TabIndex = 12;
            this.PutPauload_TextBox.Text = "";
            this.PutPauload_TextBox.TextChanged += new System.EventHandler(this.PutPauload_TextBox_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 243);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(89, 13);
            this.label2.TabIndex = 13;
            this.label2.Text = "Enter PutPayload";
            // 
            // usbid_label
            // 
            this.usbid_label.AutoSize = true;
            this.usbid_label.Location = new System.Drawing.Point(444, 39);
            this.usbid_label.Name = "usbid_label";
            this.usbid_label.Size = new System.Drawing.Size(40, 13);
            this.usbid_label.TabIndex = 14;
            this.usbid_label.Text = "USBID";
            this.usbid_label.Visible = false;
            // 
            // usbid_textBox
            // 
            this.usbid_textBox.Location = new System.Drawing.Point(490, 33);
            this.usbid_textBox.Name = "usbid_textBox";
            this.usbid_textBox.ReadOnly = true;
            this.usbid_textBox.Size = new System.Drawing.Size(100, 20);
            this.usbid_textBox.TabIndex = 15;
            this.usbid_textBox.Visible = false;
            // 
            // Get_On_A_Selected_Tree_button
            // 
            this.Get_On_A_Selected_Tree_button.Enabled = false;
            this.Get_On_A_Selected_Tree_button.Location = new System.Drawing.Point(249, 473);
            this.Get_On_A_Selected_Tree_button.Name = "Get_On_A_Selected_Tree_button";
            this.Get_On_A_Selected_Tree_button.Size = new System.Drawing.Size(142, 23);
            this.Get_On_A_Selected_Tree_button.TabIndex = 18;
            this.Get_On_A_Selected_Tree_button.Text = "Get On A Selected Tree";
            this.Get_On_A_Selected_Tree_button.UseVisualStyleBackColor = true;
            this.Get_On_A_Selected_Tree_button.Click += new System.EventHandler(this.Get_On_A_Selected_Tree_button_Click);
            // 
            // JayBirdButton
            // 
            this.JayBirdButton.AutoSize = true;
            this.JayBirdButton.Location = new System.Drawing.Point(12, 30);
            this.JayBirdButton.Name = "JayBirdButton";
            this.JayBirdButton.Size = new System.Drawing.Size(59, 17);
            this.JayBirdButton.TabIndex = 0;
            this.JayBirdButton.TabStop = true;
            this.JayBirdButton.Text = "JayBird";
            this.JayBirdButton.UseVisualStyleBackColor = true;
            this.JayBirdButton.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // LonepineButton
            // 
            this.LonepineButton.AutoSize = true;
            this.LonepineButton.Location = new System.Drawing.Point(12, 57);
            this.LonepineButton.Name = "LonepineButton";
            this.LonepineButton.Size = new System.Drawing.Size(70, 17);
            this.LonepineButton.TabIndex = 1;
            this.LonepineButton.TabStop = true;
            this.LonepineButton.Text = "LonePine";
            this.LonepineButton.UseVisualStyleBackColor = true;
            this.LonepineButton.CheckedChanged += new System.EventHandler(this.LonepineButton_CheckedChanged);
            // 
            // CougarButton
            // 
            this.CougarButton.AutoSize = true;
            this.CougarButton.Location = new System.Drawing.Point(12, 80);
            this.CougarButton.Name = "CougarButton";
            this.CougarButton.Size = new System.Drawing.Size(59, 17);
            this.CougarButton.TabIndex = 2;
            this.CougarButton.TabStop = true;
            this.CougarButton.Text = "Cougar";
            this.CougarButton.UseVisualStyleBackColor = true;
            this.CougarButton.CheckedChanged += new System.EventHandler(this.CougarButton_CheckedChanged);
            // 
            // LorentzButton
            // 
            this.LorentzButton.AutoSize = true;
            this.LorentzButton.Location = new System.Drawing.Point(13, 103);
            this.LorentzButton.Name = "LorentzButton";
            this.LorentzButton.Size = new System.Drawing.Size(60, 17);
            this.LorentzButton.TabIndex = 18;
            this.LorentzButton.TabStop = true;
            this.LorentzButton.Text = "Lorentz";
            this.LorentzButton.UseVisualStyleBackColor = true;
            this.LorentzButton.CheckedChanged += new System.EventHandler(this.LorentzButton_CheckedChanged);
            // 
            // ThomsonButton
            // 
            this.ThomsonButton.AutoSize = true;
            this.ThomsonButton.Location = new System.Drawing.Point(13, 149);
            this.ThomsonButton.Name = "ThomsonButton";
            this.ThomsonButton.Size = new System.Drawing.Size(69, 17);
            this.ThomsonButton.TabIndex = 19;
            this.ThomsonButton.TabStop = true;
            this.ThomsonButton.Text = "Thomson";
            this.ThomsonButton.UseVisualStyleBackColor = true;
            this.ThomsonButton.CheckedChanged += new System.EventHandler(this.ThomsonButton_CheckedChanged);
            // 
            // CoulumbButton
            // 
            this.CoulumbButton.AutoSize = true;
            this.CoulumbButton.Location = new System.Drawing.Point(13, 126);
            this.CoulumbButton.Name = "CoulumbButton";
            this.CoulumbButton.Size = new System.Drawing.Size(66, 17);
            this.CoulumbButton.TabIndex = 20;
            this.CoulumbButton.TabStop = true;
            this.CoulumbButton.Text = "Coulumb";
            this.CoulumbButton.UseVisualStyleBackColor = true;
            this.CoulumbButton.CheckedChanged += new System.EventHandler(this.CoulumbButton_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.CheetahButton);
            this.groupBox1.Controls.Add(this.CoulumbButton);
            this.groupBox1.Controls.Add(this.ThomsonButton);
            this.groupBox1.Controls.Add(this.LorentzButton);
            this.groupBox1.Controls.Add(this.CougarButton);
            this.groupBox1.Controls.Add(this.LonepineButton);
            this.groupBox1.Controls.Add(this.JayBirdButton);
            this.groupBox1.Location = new System.Drawing.Point(461, 78);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(164, 214);
            this.groupBox1.TabIndex = 17;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Select the Printer";
            // 
            // CheetahButton
            // 
            this.CheetahButton.Location = new System.Drawing.Point(12, 172);
            this.CheetahButton.Name = "CheetahButton";
            this.CheetahButton.Size = new System.Drawing.Size(69, 17);
            this.CheetahButton.TabIndex = 21;
            this.CheetahButton.TabStop = true;
            this.CheetahButton.Text = "Cheetah";
            this.CheetahButton.UseVisualStyleBackColor = true;
            this.CheetahButton.CheckedChanged += new System.EventHandler(this.CheetahButton_CheckedChanged);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(670, 522);
            this.Controls.Add(this.Get_On_A_Selected_Tree_button);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.usbid_textBox);
            this.Controls.Add(this.usbid_label);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.PutPauload_TextBox);
            this.Controls.Add(this.Set_button);
            this.Controls.Add(this.Get_button);
            this.Controls.Add(this.LEDM_Tree_comboBox);
            this.Controls.Add(this.LEDM_TREELIST_label);
            this.Controls.Add(this.Password_textBox);
            this.Controls.Add(this.Password_label);
            this.Controls.Add(this.HTTPS_checkBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.USB_Deviced_List_comboBox);
            this.Name = "Form1";
            this.Text = "UIO Test Tool";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ComboBox USB_Deviced_List_comboBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox HTTPS_checkBox;
        private System.Windows.Forms.Label Password_label;
        private System.Windows.Forms.TextBox Password_textBox;
        private System.Windows.Forms.Label LEDM_TREELIST_label;
        private System.Windows.Forms.ComboBox LEDM_Tree_comboBox;
        private System.Windows.Forms.Button Get_button;
        private System.Windows.Forms.Button Set_button;
        private System.Windows.Forms.RichTextBox PutPauload_TextBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label usbid_label;
        private System.Windows.Forms.TextBox usbid_textBox;
        private System.Windows.Forms.Button Get_On_A_Selected_Tree_button;
        private System.Windows.Forms.RadioButton JayBirdButton;
        private System.Windows.Forms.RadioButton LonepineButton;
        private System.Windows.Forms.RadioButton CougarButton;
        private System.Windows.Forms.RadioButton LorentzButton;
        private System.Windows.Forms.RadioButton ThomsonButton;
        private System.Windows.Forms.RadioButton CoulumbButton;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton CheetahButton;
    }
}

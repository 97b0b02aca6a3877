namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI {
  partial class ResolveExcelImportChanges {
    /// <summary>
    /// Required designer variables.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResolveExcelImportChanges));
            this.m_Label = new System.Windows.Forms.Label();
            this.m_Panel_Head = new System.Windows.Forms.Panel();
            this.m_Panel_Middle = new System.Windows.Forms.Panel();
            this.m_Panel_Treeview = new System.Windows.Forms.Panel();
            this.m_TreeView = new System.Windows.Forms.TreeView();
            this.m_Label_TypeName = new System.Windows.Forms.Label();
            this.m_PnP3dDataGridViewControl = new Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.PnP3dDataGridViewControl();
            this.m_Panel_Bottom = new System.Windows.Forms.Panel();
            this.m_btn_Help = new System.Windows.Forms.Button();
            this.m_Apply = new System.Windows.Forms.Button();
            this.m_btn_Cancel = new System.Windows.Forms.Button();
            this.m_btn_OK = new System.Windows.Forms.Button();
            this.m_CheckBox = new System.Windows.Forms.CheckBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.m_Panel_Head.SuspendLayout();
            this.m_Panel_Middle.SuspendLayout();
            this.m_Panel_Treeview.SuspendLayout();
            this.m_Panel_Bottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_Label
            // 
            resources.ApplyResources(this.m_Label, "m_Label");
            this.m_Label.Name = "m_Label";
            // 
            // m_Panel_Head
            // 
            this.m_Panel_Head.Controls.Add(this.m_Label);
            resources.ApplyResources(this.m_Panel_Head, "m_Panel_Head");
            this.m_Panel_Head.Name = "m_Panel_Head";
            // 
            // m_Panel_Middle
            // 
            resources.ApplyResources(this.m_Panel_Middle, "m_Panel_Middle");
            this.m_Panel_Middle.Controls.Add(this.m_Panel_Treeview);
            this.m_Panel_Middle.Controls.Add(this.m_PnP3dDataGridViewControl);
            this.m_Panel_Middle.Name = "m_Panel_Middle";
            // 
            // m_Panel_Treeview
            // 
            this.m_Panel_Treeview.Controls.Add(this.m_TreeView);
            this.m_Panel_Treeview.Controls.Add(this.m_Label_TypeName);
            resources.ApplyResources(this.m_Panel_Treeview, "m_Panel_Treeview");
            this.m_Panel_Treeview.Name = "m_Panel_Treeview";
            // 
            // m_TreeView
            // 
            resources.ApplyResources(this.m_TreeView, "m_TreeView");
            this.m_TreeView.Name = "m_TreeView";
            this.m_TreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.m_TreeView_AfterSelect);
            this.m_TreeView.ShowNodeToolTips = true;
            // 
            // m_Label_TypeName
            // 
            resources.ApplyResources(this.m_Label_TypeName, "m_Label_TypeName");
            this.m_Label_TypeName.BackColor = System.Drawing.SystemColors.ControlDark;
            this.m_Label_TypeName.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_Label_TypeName.Name = "m_Label_TypeName";
            this.m_Label_TypeName.MouseHover += new System.EventHandler(this.m_Label_TypeName_MouseHover);
            // 
            // m_PnP3dDataGridViewControl
            // 
            resources.ApplyResources(this.m_PnP3dDataGridViewControl, "m_PnP3dDataGridViewControl");
            this.m_PnP3dDataGridViewControl.BackColor = System.Drawing.SystemColors.Window;
            this.m_PnP3dDataGridViewControl.ExcelFileName = "";
            this.m_PnP3dDataGridViewControl.Name = "m_PnP3dDataGridViewControl";
            // 
            // m_Panel_Bottom
            // 
            this.m_Panel_Bottom.Controls.Add(this.m_btn_Help);
            this.m_Panel_Bottom.Controls.Add(this.m_Apply);
            this.m_Panel_Bottom.Controls.Add(this.m_btn_Cancel);
            this.m_Panel_Bottom.Controls.Add(this.m_btn_OK);
            this.m_Panel_Bottom.Controls.Add(this.m_CheckBox);
            resources.ApplyResources(this.m_Panel_Bottom, "m_Panel_Bottom");
            this.m_Panel_Bottom.Name = "m_Panel_Bottom";
            this.m_Panel_Bottom.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.m_Panel_Bottom_HelpRequested);
            // 
            // m_btn_Help
            // 
            resources.ApplyResources(this.m_btn_Help, "m_btn_Help");
            this.m_btn_Help.Name = "m_btn_Help";
            this.m_btn_Help.UseVisualStyleBackColor = true;
            this.m_btn_Help.Click += new System.EventHandler(this.m_btn_Help_Click);
            // 
            // m_Apply
            // 
            resources.ApplyResources(this.m_Apply, "m_Apply");
            this.m_Apply.Name = "m_Apply";
            this.m_Apply.UseVisualStyleBackColor = true;
            this.m_Apply.Click += new System.EventHandler(this.m_Apply_Click);
            // 
            // m_btn_Cancel
            // 
            resources.ApplyResources(this.m_btn_Cancel, "m_btn_Cancel");
            this.m_btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btn_Cancel.Name = "m_btn_Cancel";
            this.m_btn_Cancel.UseVisualStyleBackColor = true;
            this.m_btn_Cancel.Click += new System.EventHandler(this.m_btn_Cancel_Click);
            // 
            // m_btn_OK
            // 
            resources.ApplyResources(this.m_btn_OK, "m_btn_OK");
            this.m_btn_OK.Name = "m_btn_OK";
            this.m_btn_OK.UseVisualStyleBackColor = true;
            this.m_btn_OK.Click += new System.EventHandler(this.m_btn_OK_Click);
            // 
            // m_CheckBox
            // 
            resources.ApplyResources(this.m_CheckBox, "m_CheckBox");
            this.m_CheckBox.Name = "m_CheckBox";
            this.m_CheckBox.UseVisualStyleBackColor = true;
            this.m_CheckBox.CheckedChanged += new System.EventHandler(this.m_CheckBox_CheckedChanged);
            // 
            // ResolveExcelImportChanges
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btn_Cancel;
            this.Controls.Add(this.m_Panel_Bottom);
            this.Controls.Add(this.m_Panel_Middle);
            this.Controls.Add(this.m_Panel_Head);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ResolveExcelImportChanges";
            this.Load += new System.EventHandler(this.ResolveExcelImportChanges_Load);
            this.m_Panel_Head.ResumeLayout(false);
            this.m_Panel_Head.PerformLayout();
            this.m_Panel_Middle.ResumeLayout(false);
            this.m_Panel_Treeview.ResumeLayout(false);
            this.m_Panel_Treeview.PerformLayout();
            this.m_Panel_Bottom.ResumeLayout(false);
            this.m_Panel_Bottom.PerformLayout();
            this.ResumeLayout(false);

    }

    #endregion

        private System.Windows.Forms.Label m_Label;
        private System.Windows.Forms.Panel m_Panel_Head;
        private System.Windows.Forms.Panel m_Panel_Middle;
        private System.Windows.Forms.Panel m_Panel_Bottom;
        private PnP3dDataGridViewControl m_PnP3dDataGridViewControl;
        private System.Windows.Forms.CheckBox m_CheckBox;
        private System.Windows.Forms.Button m_btn_OK;
        private System.Windows.Forms.Button m_btn_Cancel;
        private System.Windows.Forms.Button m_Apply;
        private System.Windows.Forms.Button m_btn_Help;
        private System.Windows.Forms.Panel m_Panel_Treeview;
        private System.Windows.Forms.Label m_Label_TypeName;
        private System.Windows.Forms.TreeView m_TreeView;
        private System.Windows.Forms.ToolTip toolTip1;
  }
}

/*
 * Provides a WinForms navigator control for records: first, previous, next and last buttons, a
 * text box for a 1-based index, and an "of N" label. The host sets RecordCount, then RecordIndex.
 * The RecordIndex setter clamps the value to the range 1..count, or 0 when there are no records,
 * then writes it to the text box and refreshes which buttons are enabled. Each button click, and
 * each index typed and committed with Enter or by leaving the box, goes through that setter and
 * then raises RecordIndexChangedEvent with the clamped index. Setting RecordIndex from code raises
 * no event.
 */
using System;
using System.Windows.Forms;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public class DataGridViewRowSpinner : UserControl
    {
        /// <summary>
        /// Event payload carrying the control and the index after clamping.
        /// </summary>
        public class RecordIndexChangedArgs : EventArgs{
            public readonly Object sender;
            public readonly int newIndex;
            public RecordIndexChangedArgs(Object sender, int newIndex)
            {
                this.sender = sender;
                this.newIndex = newIndex;
            }
        }

        public delegate void RecordIndexChangedHandler(Object sender, RecordIndexChangedArgs args);
        public event RecordIndexChangedHandler RecordIndexChangedEvent;

        public DataGridViewRowSpinner()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The setter only updates the "of N" label; it does not re-clamp the current index or
        /// refresh the buttons, so set RecordIndex afterwards.
        /// </summary>
        public int RecordCount
        {
            get { return m_recordCount; }
            set
            { 
                m_recordCount = value;
                String text = "of " + m_recordCount.ToString();
                m_rowCountLabel.Text = text;
            }
        }

        /// <summary>
        /// Clamps before storing: with count 5, a value of 9 becomes 5 and -2 becomes 1; with count
        /// 0, any value becomes 0. Both the current and the old index end up equal to the stored
        /// value.
        /// </summary>
        public int RecordIndex
        {
            get { return m_recordIndex; }
            set
            {
                m_oldRecordIndex = m_recordIndex;
                
                if (value >= m_recordCount)
                {
                    value = m_recordCount;
                }

                if (value <= 0 && m_recordCount <= 0)
                {
                    value = 0;
                }

                if (value <= 0 && m_recordCount > 0)
                {
                    value = 1;
                }

                m_recordIndex = value;
                m_oldRecordIndex = value;

                m_recordIndexTextBox.Text = value.ToString();
                SetButtonState();
            }
        }

        /// <summary>
        /// With one record or none, all four buttons are disabled and the index is forced to 1 or
        /// 0. At or past the last record, only first and previous are enabled. At index 0 or 1,
        /// only next and last are enabled. Otherwise all four are enabled; for example, count 5 and
        /// index 3 enables everything.
        /// </summary>
        private void SetButtonState()
        {
            if (m_recordCount <= 1)
            {
                m_nextRowBtn.Enabled = false;
                m_lastRowBtn.Enabled = false;
                m_previousRowBtn.Enabled = false;
                m_firstRowBtn.Enabled = false;

                m_recordIndex = m_recordCount == 1 ? 1 : 0;
                return;
            }

            if (m_recordIndex >= m_recordCount)
            {
                m_nextRowBtn.Enabled = false;
                m_lastRowBtn.Enabled = false;
                m_previousRowBtn.Enabled = true;
                m_firstRowBtn.Enabled = true;

                return;
            }

            if (m_recordIndex == 0 || m_recordIndex == 1)
            {
                m_nextRowBtn.Enabled = true;
                m_lastRowBtn.Enabled = true;
                m_previousRowBtn.Enabled = false;
                m_firstRowBtn.Enabled = false;

                return;
            }

            m_nextRowBtn.Enabled = true;
            m_lastRowBtn.Enabled = true;
            m_previousRowBtn.Enabled = true;
            m_firstRowBtn.Enabled = true;
        }

        private void m_firstRowBtn_Click(object sender, EventArgs e)
        {
            // Goes to record 1, or to 0 when the list is empty, and notifies listeners.
            RecordIndex = m_recordCount >= 1 ? 1 : 0;

            if (RecordIndexChangedEvent != null)
            {
                RecordIndexChangedEvent(this, new RecordIndexChangedArgs(this, RecordIndex));
            }
        }

        private void m_previousRowBtn_Click(object sender, EventArgs e)
        {
            // The setter keeps the index from dropping below 1. The event still fires when the
            // index did not change, for example when moving back from record 1.
            RecordIndex = m_recordIndex - 1;

            if (RecordIndexChangedEvent != null)
            {
                RecordIndexChangedEvent(this, new RecordIndexChangedArgs(this, RecordIndex));
            }
        }

        private void m_nextRowBtn_Click(object sender, EventArgs e)
        {
            // The setter caps the index at RecordCount, so next on the last record stays there but
            // still raises the event.
            RecordIndex = m_recordIndex + 1;

            if (RecordIndexChangedEvent != null)
            {
                RecordIndexChangedEvent(this, new RecordIndexChangedArgs(this, RecordIndex));
            }
        }

        private void m_lastRowBtn_Click(object sender, EventArgs e)
        {
            RecordIndex = m_recordCount;

            if (RecordIndexChangedEvent != null)
            {
                RecordIndexChangedEvent(this, new RecordIndexChangedArgs(this, RecordIndex));
            }
        }


        private void m_recordIndexTextBox_Leave(object sender, EventArgs e)
        {
            // Resetting the flag makes the next click into the box select all of its text; the
            // typed value is then committed as with Enter.
            m_firstClick = true;
            OnIndexEntered();
        }


        private void m_recordIndexTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter commits the typed index without leaving the box.
            if (e.KeyCode == Keys.Enter)
            {
                OnIndexEntered();
                return;
            }
        }

        /// <summary>
        /// Parses the text box into m_recordIndex and compares it with m_oldRecordIndex, which
        /// holds the last value set through RecordIndex. Text that cannot be converted to an int
        /// restores the old index through the setter, which rewrites the box. An unchanged value
        /// raises no event. Otherwise the value is clamped, set and announced. For example, with
        /// count 5, typing 7 gives 5, and typing 0 gives 1 after the setter adjusts it.
        /// </summary>
        private void OnIndexEntered()
        {
            try
            {
                m_recordIndex = Convert.ToInt32(m_recordIndexTextBox.Text);
            }
            catch (System.Exception)
            {
                RecordIndex = m_oldRecordIndex;
                return;
            }

            if(m_recordIndex == m_oldRecordIndex)
            {
                return;
            }

            if (m_recordIndex <= 0)
            {
                m_recordIndex = 0;
                RecordIndex = m_recordIndex;

                if (RecordIndexChangedEvent != null)
                {
                    RecordIndexChangedEvent(this, new RecordIndexChangedArgs(this, RecordIndex));
                }
            }
            else if (m_recordIndex >= m_recordCount)
            {
                m_recordIndex = m_recordCount;
                RecordIndex = m_recordIndex;

                if (RecordIndexChangedEvent != null)
                {
                    RecordIndexChangedEvent(this, new RecordIndexChangedArgs(this, RecordIndex));
                }
            }
            else
            {
                RecordIndex = m_recordIndex;

                if (RecordIndexChangedEvent != null)
                {
                    RecordIndexChangedEvent(this, new RecordIndexChangedArgs(this, RecordIndex));
                }
            }
            //select the string once enter
            m_recordIndexTextBox.SelectAll();
        }

        /// <summary>
        /// Current 1-based position, 0 when there are no records.
        /// </summary>
        int m_recordIndex;
        /// <summary>
        /// Last index stored by the RecordIndex setter; used to detect an unchanged entry and to
        /// restore the box after bad input.
        /// </summary>
        int m_oldRecordIndex;
        int m_recordCount;
        /// <summary>
        /// True until the first mouse-down after the box gains focus or is left.
        /// </summary>
        bool m_firstClick = true;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button m_firstRowBtn;
        private System.Windows.Forms.Button m_previousRowBtn;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox m_recordIndexTextBox;
        private System.Windows.Forms.Label m_rowCountLabel;
        private System.Windows.Forms.Button m_lastRowBtn;
        private System.Windows.Forms.Button m_nextRowBtn;

        /// <summary>
        /// The first click selects the whole number so that typing replaces it; later clicks place
        /// the caret normally.
        /// </summary>
        private void m_recordIndexTextBox_MouseDown(object sender, MouseEventArgs e)
        {
            if (m_firstClick)
            {
                m_recordIndexTextBox.SelectAll();
                m_firstClick = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup: button images come from project resources, layout and text come from the
        /// resource file through ApplyResources, and the click, key, leave and mouse handlers are
        /// wired here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataGridViewRowSpinner));
            this.m_firstRowBtn = new System.Windows.Forms.Button();
            this.m_previousRowBtn = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.m_recordIndexTextBox = new System.Windows.Forms.TextBox();
            this.m_rowCountLabel = new System.Windows.Forms.Label();
            this.m_lastRowBtn = new System.Windows.Forms.Button();
            this.m_nextRowBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_firstRowBtn
            // 
            this.m_firstRowBtn.Image = Properties.Resources.First;
            resources.ApplyResources(this.m_firstRowBtn, "m_firstRowBtn");
            this.m_firstRowBtn.Name = "m_firstRowBtn";
            this.m_firstRowBtn.UseVisualStyleBackColor = true;
            this.m_firstRowBtn.Click += new System.EventHandler(this.m_firstRowBtn_Click);
            // 
            // m_previousRowBtn
            // 
            this.m_previousRowBtn.Image = Properties.Resources.Previous;
            resources.ApplyResources(this.m_previousRowBtn, "m_previousRowBtn");
            this.m_previousRowBtn.Name = "m_previousRowBtn";
            this.m_previousRowBtn.UseVisualStyleBackColor = true;
            this.m_previousRowBtn.Click += new System.EventHandler(this.m_previousRowBtn_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_recordIndexTextBox
            // 
            this.m_recordIndexTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.m_recordIndexTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.m_recordIndexTextBox, "m_recordIndexTextBox");
            this.m_recordIndexTextBox.Name = "m_recordIndexTextBox";
            this.m_recordIndexTextBox.Leave += new System.EventHandler(this.m_recordIndexTextBox_Leave);
            this.m_recordIndexTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.m_recordIndexTextBox_KeyUp);
            this.m_recordIndexTextBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_recordIndexTextBox_MouseDown);
            // 
            // m_rowCountLabel
            // 
            resources.ApplyResources(this.m_rowCountLabel, "m_rowCountLabel");
            this.m_rowCountLabel.Name = "m_rowCountLabel";
            // 
            // m_lastRowBtn
            // 
            this.m_lastRowBtn.Image = Properties.Resources.Last;
            resources.ApplyResources(this.m_lastRowBtn, "m_lastRowBtn");
            this.m_lastRowBtn.Name = "m_lastRowBtn";
            this.m_lastRowBtn.UseVisualStyleBackColor = true;
            this.m_lastRowBtn.Click += new System.EventHandler(this.m_lastRowBtn_Click);
            // 
            // m_nextRowBtn
            // 
            this.m_nextRowBtn.Image = Properties.Resources.Next;
            resources.ApplyResources(this.m_nextRowBtn, "m_nextRowBtn");
            this.m_nextRowBtn.Name = "m_nextRowBtn";
            this.m_nextRowBtn.UseVisualStyleBackColor = true;
            this.m_nextRowBtn.Click += new System.EventHandler(this.m_nextRowBtn_Click);
            // 
            // DataGridViewRowSpinner
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.m_lastRowBtn);
            this.Controls.Add(this.m_nextRowBtn);
            this.Controls.Add(this.m_rowCountLabel);
            this.Controls.Add(this.m_recordIndexTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_previousRowBtn);
            this.Controls.Add(this.m_firstRowBtn);
            this.Name = "DataGridViewRowSpinner";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

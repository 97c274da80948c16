namespace GrabDataTest
{
    partial class ShenZenA
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lbJD = new System.Windows.Forms.Label();
            this.lbTime = new System.Windows.Forms.Label();
            this.btnGetData = new System.Windows.Forms.Button();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lbJD
            // 
            this.lbJD.AutoSize = true;
            this.lbJD.Location = new System.Drawing.Point(30, 77);
            this.lbJD.Name = "lbJD";
            this.lbJD.Size = new System.Drawing.Size(29, 12);
            this.lbJD.TabIndex = 5;
            this.lbJD.Text = "进度";
            // 
            // lbTime
            // 
            this.lbTime.AutoSize = true;
            this.lbTime.Location = new System.Drawing.Point(30, 56);
            this.lbTime.Name = "lbTime";
            this.lbTime.Size = new System.Drawing.Size(29, 12);
            this.lbTime.TabIndex = 4;
            this.lbTime.Text = "用时";
            // 
            // btnGetData
            // 
            this.btnGetData.Location = new System.Drawing.Point(211, 23);
            this.btnGetData.Name = "btnGetData";
            this.btnGetData.Size = new System.Drawing.Size(75, 23);
            this.btnGetData.TabIndex = 3;
            this.btnGetData.Text = "获取数据";
            this.btnGetData.UseVisualStyleBackColor = true;
            this.btnGetData.Click += new System.EventHandler(this.btnGetData_Click);
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // ShenZenA
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(337, 124);
            this.Controls.Add(this.lbJD);
            this.Controls.Add(this.lbTime);
            this.Controls.Add(this.btnGetData);
            this.Name = "ShenZenA";
            this.Text = "深市A股";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lbJD;
        private System.Windows.Forms.Label lbTime;
        private System.Windows.Forms.Button btnGetData;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.Timer timer1;
    }
}

namespace TaxiTerminal
{
    partial class DetailForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            this.detailView = new Resco.Controls.DetailView.DetailView();
            this.addressItem = new Resco.Controls.DetailView.ItemTextBox();
            this.destinationItem = new Resco.Controls.DetailView.ItemTextBox();
            this.timeItem = new Resco.Controls.DetailView.ItemTextBox();
            this.luggageItem = new Resco.Controls.DetailView.ItemTextBox();
            this.priceItem = new Resco.Controls.DetailView.ItemTextBox();
            this.distanceItem = new Resco.Controls.DetailView.ItemTextBox();
            this.routeTimeItem = new Resco.Controls.DetailView.ItemTextBox();
            this.waitTimeItem = new Resco.Controls.DetailView.ItemTextBox();
            this.summaryItem = new Resco.Controls.DetailView.ItemTextBox();
            this.mainBtn = new System.Windows.Forms.Button();
            this.secondBtn = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // detailView
            // 
            this.detailView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.detailView.BackColor = System.Drawing.SystemColors.Window;
            this.detailView.Items.Add(this.addressItem);
            this.detailView.Items.Add(this.destinationItem);
            this.detailView.Items.Add(this.timeItem);
            this.detailView.Items.Add(this.luggageItem);
            this.detailView.Items.Add(this.priceItem);
            this.detailView.Items.Add(this.distanceItem);
            this.detailView.Items.Add(this.routeTimeItem);
            this.detailView.Items.Add(this.waitTimeItem);
            this.detailView.Items.Add(this.summaryItem);
            this.detailView.LabelWidth = 79;
            this.detailView.Location = new System.Drawing.Point(0, 0);
            this.detailView.Name = "detailView";
            this.detailView.Size = new System.Drawing.Size(240, 227);
            this.detailView.TabIndex = 0;
            this.detailView.TabStop = false;
            // 
            // addressItem
            // 
            this.addressItem.AutoHeight = true;
            this.addressItem.Enabled = false;
            this.addressItem.Height = 23;
            this.addressItem.Label = "Откуда";
            this.addressItem.LabelFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.addressItem.MultiLine = true;
            this.addressItem.Name = "addressItem";
            this.addressItem.Tag = null;
            this.addressItem.TextFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.addressItem.WordWrap = true;
            // 
            // destinationItem
            // 
            this.destinationItem.AutoHeight = true;
            this.destinationItem.Enabled = false;
            this.destinationItem.Height = 23;
            this.destinationItem.Label = "Куда";
            this.destinationItem.LabelFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.destinationItem.MultiLine = true;
            this.destinationItem.Name = "destinationItem";
            this.destinationItem.Tag = null;
            this.destinationItem.TextFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.destinationItem.WordWrap = true;
            // 
            // timeItem
            // 
            this.timeItem.Enabled = false;
            this.timeItem.Height = 20;
            this.timeItem.Label = "Время";
            this.timeItem.LabelFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.timeItem.Name = "timeItem";
            this.timeItem.Tag = null;
            this.timeItem.TextFont = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular);
            // 
            // luggageItem
            // 
            this.luggageItem.Enabled = false;
            this.luggageItem.Height = 20;
            this.luggageItem.Label = "Багаж";
            this.luggageItem.LabelFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.luggageItem.Name = "luggageItem";
            this.luggageItem.TextFont = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular);
            // 
            // priceItem
            // 
            this.priceItem.AutoHeight = true;
            this.priceItem.Enabled = false;
            this.priceItem.Height = 25;
            this.priceItem.Label = "Стоимость";
            this.priceItem.LabelFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.priceItem.MultiLine = true;
            this.priceItem.Name = "priceItem";
            this.priceItem.Tag = null;
            this.priceItem.TextFont = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular);
            this.priceItem.WordWrap = true;
            // 
            // distanceItem
            // 
            this.distanceItem.Enabled = false;
            this.distanceItem.Height = 20;
            this.distanceItem.Label = "Расстояние";
            this.distanceItem.LabelFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.distanceItem.Name = "distanceItem";
            this.distanceItem.Tag = null;
            this.distanceItem.TextFont = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular);
            // 
            // routeTimeItem
            // 
            this.routeTimeItem.Enabled = false;
            this.routeTimeItem.Height = 20;
            this.routeTimeItem.Label = "В пути";
            this.routeTimeItem.LabelFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.routeTimeItem.Name = "routeTimeItem";
            this.routeTimeItem.TextFont = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular);
            // 
            // waitTimeItem
            // 
            this.waitTimeItem.Enabled = false;
            this.waitTimeItem.Height = 20;
            this.waitTimeItem.Label = "Простой";
            this.waitTimeItem.LabelFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.waitTimeItem.Name = "waitTimeItem";
            this.waitTimeItem.Tag = null;
            this.waitTimeItem.TextFont = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular);
            // 
            // summaryItem
            // 
            this.summaryItem.Enabled = false;
            this.summaryItem.Height = 26;
            this.summaryItem.Label = "Итого";
            this.summaryItem.LabelFont = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.summaryItem.Name = "summaryItem";
            this.summaryItem.Tag = null;
            this.summaryItem.Text = "1020р";
            this.summaryItem.TextFont = new System.Drawing.Font("Tahoma", 17F, System.Drawing.FontStyle.Bold);
            // 
            // mainBtn
            // 
            this.mainBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.mainBtn.Location = new System.Drawing.Point(3, 251);
            this.mainBtn.Name = "mainBtn";
            this.mainBtn.Size = new System.Drawing.Size(110, 40);
            this.mainBtn.TabIndex = 1;
            this.mainBtn.Text = "Принять";
            this.mainBtn.Click += new System.EventHandler(this.mainBtn_Click);
            // 
            // secondBtn
            // 
            this.secondBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.secondBtn.Location = new System.Drawing.Point(127, 251);
            this.secondBtn.Name = "secondBtn";
            this.secondBtn.Size = new System.Drawing.Size(110, 40);
            this.secondBtn.TabIndex = 2;
            this.secondBtn.Text = "Закрыть";
            this.secondBtn.Click += new System.EventHandler(this.secondBtn_Click);
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(3, 240);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(234, 5);
            this.progressBar.Visible = false;
            // 
            // DetailForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.secondBtn);
            this.Controls.Add(this.mainBtn);
            this.Controls.Add(this.detailView);
            this.Name = "DetailForm";
            this.Text = "Заказ";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.DetailForm_Closing);
            this.ResumeLayout(false);

        }

        #endregion

        private Resco.Controls.DetailView.DetailView detailView;
        private Resco.Controls.DetailView.ItemTextBox addressItem;
        private Resco.Controls.DetailView.ItemTextBox destinationItem;
        private Resco.Controls.DetailView.ItemTextBox timeItem;
        private Resco.Controls.DetailView.ItemTextBox priceItem;
        private Resco.Controls.DetailView.ItemTextBox distanceItem;
        private Resco.Controls.DetailView.ItemTextBox waitTimeItem;
        private Resco.Controls.DetailView.ItemTextBox summaryItem;
        private System.Windows.Forms.Button mainBtn;
        private System.Windows.Forms.Button secondBtn;
        private System.Windows.Forms.ProgressBar progressBar;
        private Resco.Controls.DetailView.ItemTextBox luggageItem;
        private Resco.Controls.DetailView.ItemTextBox routeTimeItem;
    }
}

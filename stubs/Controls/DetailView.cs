// Stand-in for the Resco DetailView control: label and text pairs, one under another. Only the
// members that the terminal's forms use are here.
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace Resco.Controls.DetailView
{
    public class ItemTextBox
    {
        private string label;
        private string text;
        private bool visible = true;
        internal DetailView owner;

        public string Name { get; set; }
        public object Tag { get; set; }
        public bool Enabled { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// The item grows to the height of its wrapped text.
        /// </summary>
        public bool AutoHeight { get; set; }
        public bool MultiLine { get; set; }
        public bool WordWrap { get; set; }
        public Font LabelFont { get; set; }
        public Font TextFont { get; set; }

        public string Label
        {
            get { return label; }
            set { label = value; Changed(); }
        }

        public string Text
        {
            get { return text; }
            set { text = value; Changed(); }
        }

        /// <summary>
        /// A hidden item takes no room.
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set { visible = value; Changed(); }
        }

        private void Changed()
        {
            if (owner != null)
            {
                owner.Invalidate();
            }
        }
    }

    public class ItemCollection : Collection<ItemTextBox>
    {
        private DetailView owner;

        internal ItemCollection(DetailView owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, ItemTextBox item)
        {
            base.InsertItem(index, item);
            item.owner = owner;
            owner.Invalidate();
        }
    }

    /// <summary>
    /// Shows each visible item in order: its Label in LabelWidth, its Text beside it.
    /// </summary>
    public class DetailView : ScrollableControl
    {
        public DetailView()
        {
            Items = new ItemCollection(this);
            DoubleBuffered = true;
        }

        public ItemCollection Items { get; private set; }
        public int LabelWidth { get; set; }

        /// <summary>
        /// This stub only paints, so its items cannot be edited, unlike Resco's ItemTextBox, which
        /// takes input.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int top = 0;
            int textWidth = ClientSize.Width - LabelWidth;
            foreach (ItemTextBox item in Items)
            {
                if (!item.Visible)
                {
                    continue;
                }
                Font labelFont = item.LabelFont ?? Font;
                Font textFont = item.TextFont ?? Font;
                TextFormatFlags wrap = item.WordWrap ? TextFormatFlags.WordBreak : TextFormatFlags.EndEllipsis;
                int height = item.Height;
                if (item.AutoHeight)
                {
                    height = System.Math.Max(height, TextRenderer.MeasureText(item.Text ?? "", textFont, new Size(textWidth, 0), wrap).Height);
                }
                TextRenderer.DrawText(e.Graphics, item.Label, labelFont, new Rectangle(0, top, LabelWidth, height), Color.DimGray, TextFormatFlags.Left);
                TextRenderer.DrawText(e.Graphics, item.Text, textFont, new Rectangle(LabelWidth, top, textWidth, height), ForeColor, TextFormatFlags.Left | wrap);
                top += height;
            }
        }
    }
}

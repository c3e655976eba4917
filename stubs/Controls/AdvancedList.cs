// Stand-in for the Resco AdvancedList control: a list that draws its data rows with their row
// templates. Only the members that the terminal's forms use are here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace Resco.Controls.AdvancedList
{
    public enum Alignment
    {
        TopCenter,
        BottomCenter
    }

    public delegate void RowEventHandler(object sender, RowEventArgs e);
    public delegate void CellEventHandler(object sender, CellEventArgs e);

    public class RowEventArgs : EventArgs
    {
        public Row DataRow { get; private set; }

        public RowEventArgs(Row row)
        {
            DataRow = row;
        }
    }

    public class CellEventArgs : RowEventArgs
    {
        public CellEventArgs(Row row) : base(row)
        {
        }
    }

    /// <summary>
    /// Where a cell takes its text from: a field of the row, or a constant.
    /// </summary>
    public class CellSource
    {
        public int ColumnIndex { get; set; } = -1;
        public string ConstantData { get; set; }
    }

    public class Cell
    {
        public string Name { get; set; }
        public Point Location { get; set; }
        /// <summary>
        /// A width of -1 fills the row.
        /// </summary>
        public Size Size { get; set; }
        public AnchorStyles Anchor { get; set; }
        public bool Selectable { get; set; }
        public CellSource CellSource { get; } = new CellSource();
        public Font TextFont { get; set; }

        internal virtual void Draw(Graphics graphics, Rectangle bounds, Row row, Font font)
        {
        }
    }

    public class TextCell : Cell
    {
        internal override void Draw(Graphics graphics, Rectangle bounds, Row row, Font font)
        {
            object text = CellSource.ColumnIndex >= 0 ? row[CellSource.ColumnIndex] : CellSource.ConstantData;
            TextRenderer.DrawText(graphics, Convert.ToString(text), TextFont ?? font, bounds, Color.Black,
                TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
        }
    }

    public class ButtonCell : Cell
    {
        public string Text { get; set; }
        public Image ImageDefault { get; set; }
        /// <summary>
        /// The pressed image is never drawn in this stub, unlike the Resco control, which shows it
        /// while the cell is held down.
        /// </summary>
        public Image ImagePressed { get; set; }
        public Point ImagePosition { get; set; }
        public Alignment ImageAlignment { get; set; }
        public Alignment TextAlignment { get; set; }

        internal override void Draw(Graphics graphics, Rectangle bounds, Row row, Font font)
        {
            if (ImageDefault != null)
            {
                graphics.DrawImage(ImageDefault, bounds.X + ImagePosition.X, bounds.Y + ImagePosition.Y);
            }
            TextRenderer.DrawText(graphics, Text, TextFont ?? font, bounds, Color.Black,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.Bottom);
        }
    }

    public class RowTemplate
    {
        public string Name { get; set; }
        public Color BackColor { get; set; }
        public int Height { get; set; }
        public List<Cell> CellTemplates { get; } = new List<Cell>();
    }

    public class Row
    {
        private object[] fields;

        public Row(int templateIndex, int selectedTemplateIndex, int fieldCount)
        {
            TemplateIndex = templateIndex;
            SelectedTemplateIndex = selectedTemplateIndex;
            fields = new object[fieldCount];
        }

        public int TemplateIndex { get; private set; }
        public int SelectedTemplateIndex { get; private set; }
        public object Tag { get; set; }

        public object this[int index]
        {
            get { return fields[index]; }
            set { fields[index] = value; }
        }
    }

    public class RowCollection : Collection<Row>
    {
        private AdvancedList owner;

        internal RowCollection(AdvancedList owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, Row item)
        {
            base.InsertItem(index, item);
            owner.RowsChanged();
        }

        protected override void SetItem(int index, Row item)
        {
            base.SetItem(index, item);
            owner.RowsChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            owner.RowsChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            owner.RowsChanged();
        }
    }

    /// <summary>
    /// Draws the DataRows one under another, each with its template, the selected one with its
    /// selected template; a scroll bar reaches the rows that do not fit. A click selects the row
    /// under it and raises MouseDown, then RowSelect, then CellClick when the cell under it is
    /// Selectable.
    /// </summary>
    public class AdvancedList : ScrollableControl
    {
        private Row selected;

        public AdvancedList()
        {
            DataRows = new RowCollection(this);
            AutoScroll = true;
            DoubleBuffered = true;
        }

        public event RowEventHandler RowSelect;
        public event CellEventHandler CellClick;

        public RowCollection DataRows { get; private set; }
        public List<RowTemplate> Templates { get; } = new List<RowTemplate>();
        public int ActiveTemplateIndex { get; set; }
        public int AlternateTemplateIndex { get; set; }
        public int SelectedTemplateIndex { get; set; }
        public int ScrollbarWidth { get; set; }
        public bool TouchScrolling { get; set; }
        /// <summary>
        /// The source is only stored; this stub builds no rows from it, unlike the Resco control,
        /// which fills DataRows from a bound DataSource.
        /// </summary>
        public object DataSource { get; set; }

        internal void RowsChanged()
        {
            if (!DataRows.Contains(selected))
            {
                selected = null;
            }
            int height = 0;
            foreach (Row row in DataRows)
            {
                height += TemplateOf(row).Height;
            }
            AutoScrollMinSize = new Size(0, height);
            Invalidate();
        }

        private RowTemplate TemplateOf(Row row)
        {
            return Templates[row == selected ? row.SelectedTemplateIndex : row.TemplateIndex];
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int top = AutoScrollPosition.Y;
            foreach (Row row in DataRows)
            {
                RowTemplate template = TemplateOf(row);
                using (Brush back = new SolidBrush(template.BackColor))
                {
                    e.Graphics.FillRectangle(back, 0, top, ClientSize.Width, template.Height);
                }
                foreach (Cell cell in template.CellTemplates)
                {
                    cell.Draw(e.Graphics, CellBounds(cell, top), row, Font);
                }
                top += template.Height;
            }
        }

        private Rectangle CellBounds(Cell cell, int top)
        {
            int width = cell.Size.Width < 0 ? ClientSize.Width - cell.Location.X : cell.Size.Width;
            return new Rectangle(cell.Location.X, top + cell.Location.Y, width, cell.Size.Height);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            int top = AutoScrollPosition.Y;
            foreach (Row row in DataRows)
            {
                int height = TemplateOf(row).Height;
                if (e.Y >= top && e.Y < top + height)
                {
                    selected = row;
                    RowsChanged();
                    if (RowSelect != null)
                    {
                        RowSelect(this, new RowEventArgs(row));
                    }
                    foreach (Cell cell in TemplateOf(row).CellTemplates)
                    {
                        if (cell.Selectable && CellBounds(cell, top).Contains(e.Location) && CellClick != null)
                        {
                            CellClick(this, new CellEventArgs(row));
                        }
                    }
                    return;
                }
                top += height;
            }
        }
    }
}

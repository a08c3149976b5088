using System.Collections.Generic;
using System.Drawing;

namespace DF
{
    /// <summary>
    /// One axis label: its text, where it is drawn and the room it takes.
    /// </summary>
    public class LabelWidget
    {
        public string mText;
        public Point mLocation;
        public Size mSize;

        public LabelWidget(string inText, Point inLocation, Size inSize)
        {
            mText = inText;
            mLocation = inLocation;
            mSize = inSize;
        }

        public float FontSize { get; set; } = 8f;
    }

    public class LabelWidgetList : List<LabelWidget>
    {
    }
}

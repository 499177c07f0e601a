/*
 * Records one run of RichTextBox text to format: its start offset, the text, a color and a font.
 * Length is taken from Text, so a run can be selected by Start and Length.
 */
using System.Drawing;

namespace AutoUpdateClient
{
    class TextColor
    {
        private int start = 0;
        private string text = string.Empty;
        public Color Color;
        public Font Font;
        public TextColor(int _start, string _text, Color _color, Font _font)
        {
            start = _start;
            text = _text;
            Color = _color;
            Font = _font;
        }
        public int Start
        {
            set { start = value; }
            get { return start; }
        }
        public string Text
        {
            set { text = value; }
            get { return text; }
        }
        public int Length
        {
            get { return Text.Length; }
        }
    }
}

/*
 * Button for choosing a font and a color. A click opens a font dialog that shows color and effects
 * and starts at the current font and color; on OK it stores both and repaints. Setting
 * SelectedFont also sets the caption to the family name and rounded point size, and gives the
 * button's own font the chosen style while keeping its family and size. OnPaint draws a 10 by 10
 * swatch of the selected color.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace alleNor.Common.UserControls {
    public class FontDialogButton : Button {

        private Font _selectedFont;
        private Color _selectedColor;

        public FontDialogButton() {
            // This starts from the button's own font, so the caption describes it until another
            // font is chosen.
            _selectedFont = Font;
            Text = ToString(_selectedFont);
        }

        [Category("Data"),
        Description("The selected Font")]
        public Font SelectedFont {
            get { return _selectedFont; }
            set {
                _selectedFont = value;
                Text = ToString(value);
                // A null font keeps the family and size but resets the style to Regular.
                Font = new Font(Font, value == null ? FontStyle.Regular : value.Style);
            }
        }

        private string ToString(Font font) {
            if(font == null) {
                return UIResources.NoFontSelected;
            } else {
                // Example: Math.Round rounds halves to even by default, so 10.5 points shows as 10
                // and 11.5 points as 12.
                return String.Format("{0}, {1} pt", font.FontFamily.Name, Math.Round(font.SizeInPoints));
            }
        }

        [Category("Data"),
        Description("The selected Color"),
        RefreshProperties(RefreshProperties.Repaint)]
        public Color SelectedColor {
            get { return _selectedColor; }
            set { _selectedColor = value; }
        }

        [Browsable(false)]
        public override string Text {
            get {
                return base.Text;
            }
        }
        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);

            // Same swatch placement as in ColorDialogButton: client height 23 gives offset 6.
            int offset = (ClientRectangle.Y + ClientRectangle.Height - 10) / 2;
            using (var brush = new SolidBrush(_selectedColor))
                e.Graphics.FillRectangle(brush,
                    ClientRectangle.X + offset, ClientRectangle.Y + offset,
                    10, 10);
        }

        protected override void OnClick(System.EventArgs e) {
            FontDialog dlg = new FontDialog();
            dlg.Font = SelectedFont;
            dlg.Color = _selectedColor;
            dlg.ShowApply = false;
            dlg.ShowColor = true;
            dlg.ShowEffects = true;
            dlg.FontMustExist = true;
            if(dlg.ShowDialog() == DialogResult.OK) {
                SelectedFont = dlg.Font;
                SelectedColor = dlg.Color;
                Invalidate();
            }
            base.OnClick(e);
        }
    }
}

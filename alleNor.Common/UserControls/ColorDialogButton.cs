/*
 * Button that lets the user pick a color. A click opens a color dialog that starts at
 * SelectedColor; on OK it stores the choice and repaints, so OnPaint draws a 10 by 10 swatch of
 * the new color. Text always returns the localized ChooseColor string, because the override only
 * supplies a getter.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace alleNor.Common.UserControls {
    public class ColorDialogButton : Button {
        public ColorDialogButton() {
        }

        [Category("Data"),
        Description("The selected Color"),
        RefreshProperties(RefreshProperties.Repaint)]
        public Color SelectedColor { get; set; }

        [Browsable(false)]
        public override string Text {
            get {
                return UIResources.ChooseColor;
            }
        }


        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);

            // Example: a client height of 23 gives offset 6, so the 10 by 10 swatch sits 6
            // pixels in from the top and left.
            int offset = (ClientRectangle.Y + ClientRectangle.Height - 10) / 2;
            using (var brush = new SolidBrush(SelectedColor))
                e.Graphics.FillRectangle(brush,
                    ClientRectangle.X + offset, ClientRectangle.Y + offset,
                    10, 10);

        }

        protected override void OnClick(System.EventArgs e) {
            ColorDialog dlg = new ColorDialog();
            dlg.Color = SelectedColor;
            if(dlg.ShowDialog() == DialogResult.OK) {
                SelectedColor = dlg.Color;
                Invalidate();
            }
            // The base click handlers run after the dialog closes, whether or not a color was
            // chosen.
            base.OnClick(e);
        }
    }
}

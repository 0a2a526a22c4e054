using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DupliCasa
{
    // A small centralized theming layer so every window/dialog shares one look.
    // Palette = dark theme with cool-blue primary, purple accent and white text.
    internal static class Theme
    {
        // --- Palette -------------------------------------------------------
        public static readonly Color Background   = FromHex("#171A24"); // main window background
        public static readonly Color Panel        = FromHex("#232734"); // primary panels
        public static readonly Color PanelAlt     = FromHex("#2B3040"); // secondary panels / alternate rows
        public static readonly Color ControlBg    = FromHex("#1D212D"); // dark surface for controls
        public static readonly Color Primary      = FromHex("#3A8DFF"); // cool blue primary button
        public static readonly Color PrimaryHover = FromHex("#5AA0FF"); // lighter blue hover state
        public static readonly Color Accent       = FromHex("#6C5CE7"); // purple accent
        public static readonly Color Success      = FromHex("#4CD964"); // green success state
        public static readonly Color Error        = FromHex("#FF5E5E"); // soft red
        public static readonly Color ErrorHover   = FromHex("#FF7373"); // lighter red hover state
        public static readonly Color Warning      = FromHex("#FFB84D"); // orange
        public static readonly Color Text         = FromHex("#FFFFFF"); // clean white text on dark
        public static readonly Color MutedText    = FromHex("#BFC7D5"); // bluish-gray muted text
        public static readonly Color BorderColor  = FromHex("#343A4D"); // subtle dark divider/border
        public static readonly Color GridLine     = FromHex("#303649"); // dark grid line
        public static readonly Color Selection    = FromHex("#214B82"); // muted blue selection
        public static readonly Color NeutralButton = FromHex("#3A4050"); // dark gray neutral button
        public static readonly Color NeutralButtonBorder = FromHex("#4A5266"); // neutral button border
        public static readonly Color DarkOnLight  = FromHex("#1B2330"); // text that stays dark (buttons)

        /// <summary>
        /// FromHtml throws on text it cannot parse. A bad palette entry would then make the Theme
        /// type fail to initialise.
        /// </summary>
        public static Color FromHex(string hex)
        {
            return ColorTranslator.FromHtml(hex);
        }

        // --- Button factories ----------------------------------------------
        public static void StylePrimaryButton(Button b)
        {
            // The border uses the hover shade so the outline stays visible against the blue fill.
            StyleButton(b, Primary, PrimaryHover, DarkOnLight);
            b.FlatAppearance.BorderColor = PrimaryHover;
        }

        public static void StyleNeutralButton(Button b)
        {
            StyleButton(b, NeutralButton, Selection, Text);
            b.FlatAppearance.BorderColor = NeutralButtonBorder;
        }

        public static void StyleDangerButton(Button b)
        {
            // Soft red danger: flat red button with dark text.
            StyleButton(b, Error, ErrorHover, DarkOnLight);
            b.FlatAppearance.BorderColor = Error;
        }

        private static void StyleButton(Button b, Color back, Color hover, Color fore)
        {
            b.FlatStyle = FlatStyle.Flat;
            b.BackColor = back;
            b.ForeColor = fore;
            b.UseVisualStyleBackColor = false;
            b.FlatAppearance.BorderSize = 1;
            b.FlatAppearance.MouseOverBackColor = hover;
            b.FlatAppearance.MouseDownBackColor = hover;
            // A bold Font is built only once, so restyling a button keeps it bold without a new
            // Font each time.
            if (!b.Font.Bold) b.Font = new Font(b.Font, FontStyle.Bold);
            b.Cursor = Cursors.Hand;
        }

        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        private static extern int SetWindowTheme(IntPtr hWnd, string appName, string idList);

        // Recursively re-color a form's controls to the dark theme. Buttons that
        // were explicitly styled (Tag == "styled") are left untouched so primary
        // and danger buttons keep their accent colors.
        public static void Apply(Control root)
        {
            // Skipping null lets callers pass any control reference. Apply revisits every child on
            // each call, so it can be run again after controls are added.
            if (root == null) return;
            ApplyToControl(root);
            foreach (Control c in root.Controls) Apply(c);
        }

        private static void ApplyToControl(Control c)
        {
            // Returning early skips only this control's other cases. Apply still recurses into the
            // form's children.
            if (c is Form form)
            {
                form.BackColor = Background;
                form.ForeColor = Text;
                return;
            }

            if (c is Button b)
            {
                // Only a Tag that is exactly the string "styled" protects a button. The factories
                // above never set Tag, so callers must set it themselves, or the next Apply turns
                // primary and danger buttons neutral.
                if (b.Tag as string != "styled") StyleNeutralButton(b);
                return;
            }

            if (c is TextBox tb)
            {
                tb.BackColor = ControlBg;
                tb.ForeColor = Text;
                tb.BorderStyle = BorderStyle.FixedSingle;
                return;
            }

            if (c is CheckedListBox clb)
            {
                clb.BackColor = ControlBg;
                clb.ForeColor = Text;
                clb.BorderStyle = BorderStyle.FixedSingle;
                return;
            }

            if (c is ComboBox cb)
            {
                cb.BackColor = ControlBg;
                cb.ForeColor = Text;
                cb.FlatStyle = FlatStyle.Flat;
                return;
            }

            if (c is LinkLabel ll)
            {
                ll.BackColor = Color.Transparent;
                return;
            }

            if (c is GroupBox gb)
            {
                gb.BackColor = Background;
                gb.ForeColor = MutedText;
                return;
            }

            if (c is CheckBox ck)
            {
                ck.BackColor = Color.Transparent;
                ck.ForeColor = Text;
                return;
            }

            // This is checked after LinkLabel, which derives from Label, so link labels never
            // reach the colour remapping below.
            if (c is Label lb)
            {
                // Leave color-marker cells alone
                if (IsColorDot(lb)) return;

                // Color equality also compares name state, so an unnamed colour with the same ARGB
                // as Red or Gray falls through to the brightness test.
                lb.BackColor = Color.Transparent;

                // Remap hardcoded light-theme colors to the dark palette
                if (lb.ForeColor == Color.Red) lb.ForeColor = Error;
                else if (lb.ForeColor == Color.Gray) lb.ForeColor = MutedText;
                else if (lb.ForeColor.GetBrightness() < 0.35f) lb.ForeColor = Text;
                return;
            }

            if (c is ProgressBar pb)
            {
                // Empty theme names switch off visual styles for this bar so BackColor and
                // ForeColor are drawn. Reading Handle creates the window handle if needed. Any
                // failure is ignored and the colours are still assigned.
                try { SetWindowTheme(pb.Handle, "", ""); } catch { }
                pb.BackColor = ControlBg;
                pb.ForeColor = Success;
                return;
            }

            // These derive from Panel, so they must be tested before the Panel case or they would
            // get the Background fill instead of transparency.
            if (c is FlowLayoutPanel || c is TableLayoutPanel)
            {
                c.BackColor = Color.Transparent;
                return;
            }

            if (c is Panel p)
            {
                // Only panels still at a default white or control colour are repainted, so panels
                // given a custom colour keep it.
                if (p.BackColor == Color.White || p.BackColor == SystemColors.Control)
                    p.BackColor = Background;
                return;
            }
        }

        private static bool IsColorDot(Label lbl)
        {
            // A colour marker is a bordered, empty label no larger than 16x16. A 16x16 box with
            // text is styled as a normal label.
            return lbl.BorderStyle == BorderStyle.FixedSingle
                && lbl.Width <= 16 && lbl.Height <= 16
                && string.IsNullOrEmpty(lbl.Text);
        }
    }
}

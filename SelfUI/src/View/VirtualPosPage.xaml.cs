/*
 * Card entry page for a virtual POS. PreviewTextInput handlers reject typed characters that don't
 * fit a field, and TextChanged handlers rewrite the text into its display form. On-screen keys
 * edit whichever TextBox holds keyboard focus. The card number is kept as up to 16 digits grouped
 * by dashes. The CVV's real digits live in _cvvReal while the box shows all but the last as
 * asterisks, and the expiry box gets a slash after two characters. Setting Text from the virtual
 * keys raises TextChanged but not PreviewTextInput, so the character filters do not apply to those
 * keys.
 */
using SelfUI.Utilities;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelfUI.View
{
    public partial class VirtualPosPage : Page
    {
        /// <summary>
        /// Holds the CVV digits as entered, since the box only shows the masked form; it is kept in
        /// step with the box by comparing lengths alone.
        /// </summary>
        private string _cvvReal = "";

        public VirtualPosPage()
        {
            InitializeComponent();
        }

        // --- ÖZEL VALİDATIONLAR ---

        private void CardHolderTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Allows ASCII letters, Turkish letters and whitespace; a rejected chunk is marked
            // Handled so it never reaches the box.
            e.Handled = !Regex.IsMatch(e.Text, @"^[a-zA-ZçÇğĞıİöÖüÜşŞ\s]+$");
        }

        private void CardNumberTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Regex.IsMatch(e.Text, @"^[0-9]+$");
        }

        private void CardNumberTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // The caret is read before reformatting so it can be moved by the number of dashes
            // added or removed ahead of it.
            int caretIndex = tb.CaretIndex;

            // Sadece rakamları al
            string raw = Regex.Replace(tb.Text, "[^0-9]", "");
            // En fazla 16 rakam
            if (raw.Length > 16) raw = raw.Substring(0, 16);

            // Her 4 hanede bir tire ekle
            string formatted = "";
            for (int i = 0; i < raw.Length; i++)
            {
                // A dash goes before indexes 4, 8 and 12, so raw "123456789" becomes "1234-5678-9"
                // and 16 digits make 19 characters.
                if (i > 0 && i % 4 == 0) formatted += "-";
                formatted += raw[i];
            }

            // Caret pozisyonunu tire eklemeye göre ayarla
            int dashBeforeCaret = tb.Text.Substring(0, caretIndex).Count(c => c == '-');
            // Counts dashes in the new text up to the old caret shifted by the change in length.
            // For example, typing a 5th digit into "1234" leaves the caret at 5 in "12345". The
            // formatted "1234-5" is one character longer, so its 6-character prefix holds one dash
            // against none before, and the caret moves to 6.
            int newDashBeforeCaret = formatted.Substring(0, Math.Max(0, caretIndex + (formatted.Length - tb.Text.Length))).Count(c => c == '-');
            int caretShift = newDashBeforeCaret - dashBeforeCaret;

            // Assigning Text can re-enter this handler, but the text is then already formatted, so
            // any second pass leaves it unchanged.
            tb.Text = formatted;
            // Clamped at 0 so a negative shift never sets an invalid caret index.
            tb.CaretIndex = Math.Max(0, caretIndex + caretShift);
        }

        private void CVVTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Regex.IsMatch(e.Text, @"^[0-9]+$");
        }

        private void CVVTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Length alone decides the sync: a shorter box drops the tail of _cvvReal, and a
            // longer one appends the box's characters past the old length. For example, _cvvReal
            // "12" is shown as "*2"; typing 3 gives "*23", and _cvvReal becomes "123".
            int caret = tb.CaretIndex;

            // Silindiyse _cvvReal'dan çıkar
            if (tb.Text.Length < _cvvReal.Length)
                _cvvReal = _cvvReal.Substring(0, tb.Text.Length);
            else if (tb.Text.Length > _cvvReal.Length)
                _cvvReal += tb.Text.Substring(_cvvReal.Length);

            string masked = "";
            // Every digit but the last is shown as '*', so "123" displays as "**3". The re-entry
            // caused by setting Text sees equal lengths and leaves _cvvReal as it is.
            for (int i = 0; i < _cvvReal.Length; i++)
                masked += (i < _cvvReal.Length - 1) ? "*" : _cvvReal[i].ToString();

            tb.Text = masked;
            // Puts back the caret position saved before the mask replaced the text.
            tb.CaretIndex = caret;
        }

        private void SKTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Regex.IsMatch(e.Text, @"^[0-9]+$");
            if (!e.Handled)
            {
                TextBox tb = sender as TextBox;
                // This runs before the typed digit is inserted, so with two characters already
                // there the slash is appended first and the caret is moved to the end. The digit
                // then lands after the slash: "12" plus "3" becomes "12/3".
                if (tb.Text.Length == 2)
                {
                    tb.Text += "/";
                    tb.CaretIndex = tb.Text.Length;
                }
            }
        }

        // --- SANAL KLAVYE İŞLEMLERİ ---

        private void VirtualKey_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button == null) return;
            // The key's value comes from its Tag, not its Content; keys with a missing or empty
            // Tag do nothing.
            string value = button.Tag?.ToString();
            if (string.IsNullOrEmpty(value)) return;

            var tb = Keyboard.FocusedElement as TextBox;
            if (tb == null) return;

            // Inserts at SelectionStart without removing any selected text, then puts the caret
            // after the inserted value.
            int caret = tb.SelectionStart;
            tb.Text = tb.Text.Insert(caret, value);
            tb.SelectionStart = caret + value.Length;
            // Focus is given back to the box so it is still the focused element the next key press
            // reads.
            tb.Focus();
        }

        private void VirtualKey_Delete_Click(object sender, RoutedEventArgs e)
        {
            var tb = Keyboard.FocusedElement as TextBox;
            if (tb == null) return;

            int caret = tb.SelectionStart;
            if (caret > 0)
            {
                // Removes the character before the caret, like Backspace; when the caret is at 0
                // nothing is removed.
                tb.Text = tb.Text.Remove(caret - 1, 1);
                tb.SelectionStart = caret - 1;
            }
            tb.Focus();
        }

        private void VirtualKey_Space_Click(object sender, RoutedEventArgs e)
        {
            var tb = Keyboard.FocusedElement as TextBox;
            if (tb == null) return;
            int caret = tb.SelectionStart;
            // Same insertion as VirtualKey_Click but with a fixed space, which reaches the focused
            // field without passing its preview filter.
            tb.Text = tb.Text.Insert(caret, " ");
            tb.SelectionStart = caret + 1;
            tb.Focus();
        }


    }
}

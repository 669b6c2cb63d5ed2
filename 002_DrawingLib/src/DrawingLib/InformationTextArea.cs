/*
 * A templated control shows the InfoText string in a TextBlock and edits it through a TextBox that
 * appears on demand. OnApplyTemplate finds both parts, hooking the block's left-button release and
 * the box's LostFocus. A release on the block or the chrome shows and focuses the box, but only
 * when SetMouseTime returns true. When the box loses focus, its text is copied into InfoText and
 * into the block, and the box collapses. ArrangeOverride also copies InfoText into the block on
 * every arrange pass, so a value set from code or a binding appears after the next layout.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DrawingLib
{
    [TemplatePart(Name = "PART_text", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_edit", Type = typeof(TextBox))]
    public class InformationTextArea : InformationBase
    {
        public TextBlock TextAreaBox;
        public TextBox TextEditBox;

        public InformationTextArea()
        {
        }

        static InformationTextArea()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(InformationTextArea), new FrameworkPropertyMetadata(typeof(InformationTextArea)));
        }

        /// <summary>
        /// Defaults to an empty string rather than null, so the block starts out blank.
        /// </summary>
        public static readonly DependencyProperty InfoTextProperty =
            DependencyProperty.Register("InfoText", typeof(string), typeof(InformationTextArea),
            new PropertyMetadata(""));

        public string InfoText
        {
            get { return (string)GetValue(InfoTextProperty); }
            set { SetValue(InfoTextProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            TextAreaBox = GetTemplateChild("PART_text") as TextBlock;

            if (TextAreaBox != null)
            {
                TextAreaBox.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(TextAreaBox_PreviewMouseLeftButtonUp);
            }

            TextEditBox = GetTemplateChild("PART_edit") as TextBox;

            if (TextEditBox != null)
            {
                TextEditBox.ContextMenu = null;
                TextEditBox.LostFocus += new RoutedEventHandler(TextEditBox_LostFocus);
            }
        }

        void TextAreaBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (SetMouseTime() == true)
            {
                if (TextEditBox != null)
                {
                    TextEditBox.Visibility = Visibility.Visible;
                    // Focusing the box matters because the commit happens in its LostFocus
                    // handler, which fires only after the box has held focus.
                    TextEditBox.Focus();
                }
            }
        }

        void TextEditBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Every focus loss commits the typed text, so clicking elsewhere saves the edit, and
            // nothing here discards it.
            InfoText = TextEditBox.Text;
            // Updates the block at once instead of waiting for the next arrange pass.
            ReRenderText(InfoText, RenderSize);
            // Collapsing, unlike hiding, also removes the box from layout so only the block is
            // seen.
            TextEditBox.Visibility = Visibility.Collapsed;
        }

        public override void Chrome_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (SetMouseTime() == true)
            {
                if (TextEditBox != null)
                {
                    TextEditBox.Visibility = Visibility.Visible;
                    TextEditBox.Focus();
                }
            }
            base.Chrome_PreviewMouseLeftButtonUp(sender, e);
        }

        void TextAreaBox_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (TextEditBox != null)
            {
                TextEditBox.Visibility = Visibility.Visible;
                TextEditBox.Focus();
            }

            e.Handled = true;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // Refreshes the displayed text before the base arrange and returns the base result
            // unchanged.
            ReRenderText(InfoText, arrangeBounds);

            return base.ArrangeOverride(arrangeBounds);
        }

        private void ReRenderText(string text, Size size)
        {
            // TextAreaBox is null before OnApplyTemplate or without a PART_text; the write is then
            // skipped, and a later arrange fills it in.
            if (TextAreaBox != null)
            {
                TextAreaBox.Text = text;
            }
        }
    }
}

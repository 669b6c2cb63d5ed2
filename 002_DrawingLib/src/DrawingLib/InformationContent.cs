/*
 * A templated WPF control, derived from InformationBase, hosts any FrameworkElement and toggles
 * IsEditing. OnApplyTemplate looks up the rectangle and content-presenter parts. It hooks the
 * rectangle's left-button release and the presenter's LostFocus. A release on the rectangle or the
 * chrome sets IsEditing to true, but only when SetMouseTime returns true and the presenter part
 * exists. Losing focus sets IsEditing back to false unless keyboard focus is still inside the
 * presenter. If the template lacks a part, that field stays null and its handler is never
 * attached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace DrawingLib
{
    [TemplatePart(Name = "PART_rect", Type = typeof(Rectangle))]
    [TemplatePart(Name = "PART_edit", Type = typeof(ContentPresenter))]
    public class InformationContent : InformationBase
    {
        public Rectangle ContentRect;
        public ContentPresenter ContentEdit;

        public InformationContent()
        {
        }

        static InformationContent()
        {
            // Points WPF at the default style keyed by this type instead of InformationBase's, so
            // the template supplying PART_rect and PART_edit comes from InformationContent's own
            // style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(InformationContent), new FrameworkPropertyMetadata(typeof(InformationContent)));
        }

        public static readonly DependencyProperty ContentProperty =
        DependencyProperty.Register("Content", typeof(FrameworkElement), typeof(InformationContent),
            new PropertyMetadata(null, new PropertyChangedCallback(OnContentChanged)));

        public FrameworkElement Content
        {
            get { return (FrameworkElement)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public override void OnApplyTemplate()
        {
            // The as-cast yields null when the part is missing or of another type, and every later
            // use of these fields checks for null.
            ContentRect = GetTemplateChild("PART_rect") as Rectangle;
            if (ContentRect != null)
            {
                ContentRect.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(ContentRect_PreviewMouseLeftButtonUp);
            }

            ContentEdit = GetTemplateChild("PART_edit") as ContentPresenter;

            if (ContentEdit != null)
            {
                // Drops any context menu assigned to the presenter by the template.
                ContentEdit.ContextMenu = null;
                ContentEdit.LostFocus += new RoutedEventHandler(ContentEdit_LostFocus);
            }
        }

        void ContentRect_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Editing starts only when SetMouseTime returns true, so a release it rejects leaves
            // IsEditing unchanged.
            if (SetMouseTime() == true)
            {
                if (ContentEdit != null)
                {
                    IsEditing = true;
                }
            }


        }

        public override void Chrome_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (SetMouseTime() == true)
            {
                if (ContentEdit != null)
                {
                    IsEditing = true;
                }
            }
            // The editing flag is set before the base handler runs, so the base logic already sees
            // IsEditing as true.
            base.Chrome_PreviewMouseLeftButtonUp(sender, e);
        }


        void ContentRect_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ContentEdit != null)
            {
                IsEditing = true;
            }

            e.Handled = true;
        }

        void ContentEdit_LostFocus(object sender, RoutedEventArgs e)
        {
            // 焦点换到框内另一个输入框时仍在编辑
            if (!ContentEdit.IsKeyboardFocusWithin)
            {
                IsEditing = false;
            }
        }
    }
}

/*
 * Placeholder label control with a Text property, styled by its own default style.
 */
using System.Windows;

namespace DrawingLib
{
    /// <summary>
    /// 模板位置的占位标签。
    /// </summary>
    public class InformationTag : InformationBase
    {
        static InformationTag()
        {
            // Gives the tag its own default style rather than the base box's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(InformationTag), new FrameworkPropertyMetadata(typeof(InformationTag)));
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(InformationTag), new PropertyMetadata(""));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}

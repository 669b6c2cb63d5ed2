/*
 * Code-behind for an editor of the bound ReportPage. Toolbar buttons choose what the page's
 * drawing canvas draws next, canvas callbacks finish newly drawn or edited elements, and
 * context-menu items delete or reorder them. Setting CurrentPage attaches this editor's handlers
 * and context menus to the page once, resets the tool to pointer and copies the draw-once checkbox
 * state. Every edit raises the bubbling PdfContentChanged routed event, with the editor as old
 * value and null as new value. SetPageSize shows the page either at 1:1 or fitted to the container
 * height.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using DrawingLib;
using messenger;

using IrAnalysisTools.Models;

using ReportingLib;

namespace IrAnalysisTools
{
    /// <summary>
    /// Interaction logic for ReportPagesEditor.xaml
    /// </summary>
    public partial class ReportPagesEditor : UserControl
    {
        /// <summary>
        /// Every change of the value runs OnCurrentPageChanged, which wires the new page to this
        /// editor.
        /// </summary>
        public static readonly DependencyProperty CurrentPageProperty =
          DependencyProperty.Register(
            "CurrentPage", //属性名 
            typeof(ReportPage), //属性类型
            typeof(ReportPagesEditor),  //属性所有者
            new PropertyMetadata(null, OnCurrentPageChanged) ); //metadata ，默认值为null 

        /// <summary>
        /// Bubbles, so any ancestor element can handle content changes without a direct reference
        /// to the editor.
        /// </summary>
        public static readonly RoutedEvent PdfContentChangedEvent
            = EventManager.RegisterRoutedEvent("PdfContentChanged",
             RoutingStrategy.Bubble,
             typeof(RoutedPropertyChangedEventHandler<object>),
              typeof(ReportPagesEditor));
        public ReportPagesEditor()
        {
            InitializeComponent();
            this.SizeChanged += new SizeChangedEventHandler(ReportPagesEditor_SizeChanged);
        }

        private void ReportPagesEditor_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        /// <summary>
        /// Holds the last value passed to SetPageSize; it is -1 until that method is called.
        /// </summary>
        int sizetype = -1;
        #region Event handlers
        /// <summary>
        /// An InformationImage sender gets a file picked through a dialog and becomes fully opaque.
        /// A sender equal to the string "ICON" is forwarded through Messenger with the
        /// OnIconChanged token. PdfContentChanged is raised in every case, including a cancelled
        /// dialog.
        /// </summary>
        private void DrawingCanvas_OnToEdit(object sender, System.EventArgs e)
        {



            if (sender is InformationImage)
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.Filter = @"jpg|*.jpg|lcr|*.lcr|png|*.png";
                var result = openFileDialog.ShowDialog();
                if (result == true)
                {
                    var fileName = openFileDialog.FileName;
                    (sender as InformationImage).SetImage(fileName);
                   
                    (sender as InformationImage).Opacity = 1d;
                }
            }
            else if (sender is string && (sender as string) == "ICON")
            {
                Messenger.Default.Send<object>(sender, MessengerTokens.OnIconChanged);
            }
            this.OnPdfContentChanged(this, null);
        }

        /// <summary>
        /// A newly drawn InformationContent loses its border and gets a ParamView as content. In
        /// draw-once mode, the pointer toggle is shown checked afterwards.
        /// </summary>
        private void DrawingCanvas_OnDrawUp(object sender, System.EventArgs e)
        {

          


            if (sender is InformationContent)
            {
                (sender as InformationContent).BorderThickness = new Thickness(0);
                (sender as InformationContent).Content = new ParamView() {Margin=new Thickness(1) };
            }
            this.OnPdfContentChanged(this, null);

            if (CurrentPage == null)
                return;
            if (CurrentPage.drawingCanvas.IsDrawOnce)
            {
                // Only the toggle state is set here; SetDraw is not called, so the canvas itself
                // switches modes through its draw-once handling.
                this.pointer.IsChecked = true;
            }

        }

        /// <summary>
        /// Mirrors the checkbox into the current page's canvas; with no page bound, nothing
        /// happens.
        /// </summary>
        private void chk_Checked(object sender, RoutedEventArgs e)
        {
            if (CurrentPage == null)
                return;
            CurrentPage.drawingCanvas.IsDrawOnce = true;

        }

        private void chk_Unchecked(object sender, RoutedEventArgs e)
        {
            if (CurrentPage == null)
                return;
            CurrentPage.drawingCanvas.IsDrawOnce = false;

        }

        /// <summary>
        /// Turns drawing off and unchecks every other tool toggle so only the pointer appears
        /// selected.
        /// </summary>
        private void pointer_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentPage == null)
                return;
            CurrentPage.SetDraw(false, GrapicsTypes.Rectangle);

            this.pointer.IsChecked = true;
            this.arrow.IsChecked = false;
            this.pictureBox.IsChecked = false;
            this.textArea.IsChecked = false;
            this.content.IsChecked = false;
        }

        /// <summary>
        /// Unlike pointer_Click, the tool buttons below do not uncheck their sibling toggles.
        /// </summary>
        private void arrow_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentPage == null)
                return;
            CurrentPage.SetDraw(true, GrapicsTypes.Arrow);
        }

        private void pictureBox_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentPage == null)
                return;
            CurrentPage.SetDraw(true, GrapicsTypes.InformationImage);

        }

        private void textArea_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentPage == null)
                return;
            CurrentPage.SetDraw(true, GrapicsTypes.InformationArea);
        }
        private void content_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentPage == null)
                return;
            CurrentPage.SetDraw(true, GrapicsTypes.InformationContent);
        }

        /// <summary>
        /// The Tag chooses the action: "sel" and "all" call DeleteInfos with true and false, and
        /// "btf" calls BringToFront. Any other tag changes nothing but still raises
        /// PdfContentChanged.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentPage == null)
                return;
            var t = (sender as MenuItem).Tag.ToString();
            if (t == "sel")
            {
                CurrentPage.drawingCanvas.DeleteInfos(true);
            }
            else if (t == "all")
            {
                CurrentPage.drawingCanvas.DeleteInfos(false);
            }
            else if (t == "btf")
            {
                CurrentPage.drawingCanvas.BringToFront();
            }

            this.OnPdfContentChanged(this, null);
        }
        #endregion

        #region Properties



        public ReportPage CurrentPage
        {
            get { return (ReportPage)GetValue(CurrentPageProperty); }
            set { SetValue(CurrentPageProperty, value); }
        }

        /// <summary>
        /// The cast is checked because the callback receives the owner as a plain DependencyObject.
        /// </summary>
        private static void OnCurrentPageChanged(DependencyObject d
            , DependencyPropertyChangedEventArgs e)
        {
            var rpe = d as ReportPagesEditor;
            if (rpe != null)
                rpe.SetDrawingCanvas();
        }

        #region Methods
        /// <summary>
        /// Each handler and menu is attached only when the page has none yet, so a page set
        /// repeatedly is not wired twice. A page that already has handlers keeps them, even if
        /// another editor attached them.
        /// </summary>
        private void SetDrawingCanvas()
        {
            if (CurrentPage == null)
                return;

            try
            {
                if (CurrentPage.DrawingCanvasOnDrawUpHandler == null)
                {
                    CurrentPage.DrawingCanvasOnDrawUpHandler += this.DrawingCanvas_OnDrawUp;
                }

                if (CurrentPage.DrawingCanvasOnToEditHandler == null)
                {
                    CurrentPage.DrawingCanvasOnToEditHandler += this.DrawingCanvas_OnToEdit;
                }

                if (CurrentPage.DrawingCanvasMenu == null)
                {
                    CurrentPage.DrawingCanvasMenu = (ContextMenu)this.FindResource("canvasMenu");
                     
                }

                if(CurrentPage.InformationMenu == null)
                {
                    CurrentPage.InformationMenu = (ContextMenu)this.FindResource("informationMenu");
                }

            
                // Every newly bound page starts with the pointer tool and drawing off.
                pointer_Click(pointer, null);
                


                // The checkbox state goes to the page, and also to its canvas when one exists.
                if (CurrentPage.drawingCanvas == null)
                {
                    CurrentPage.IsDrawOnce = chk.IsChecked == true ? true : false;
                }
                else
                {
                    CurrentPage.IsDrawOnce = chk.IsChecked == true ? true : false;

                    CurrentPage.drawingCanvas.IsDrawOnce = chk.IsChecked == true ? true : false;
                }
            }
            catch (Exception)
            {
            }

        }

        #endregion

        /// <summary>
        /// The PdfContent changed event.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<object> PdfContentChanged
        {
            add { this.AddHandler(PdfContentChangedEvent, value); }
            remove { this.RemoveHandler(PdfContentChangedEvent, value); }
        }

        /// <summary>
        /// This method raises the PdfContentChanged event
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        public virtual void OnPdfContentChanged(object oldValue, object newValue)
        {
            RoutedPropertyChangedEventArgs<object> args = new RoutedPropertyChangedEventArgs<object>(oldValue, newValue, ReportPagesEditor.PdfContentChangedEvent);
            this.RaiseEvent(args);
        }

        #endregion

        /// <summary>
        /// A size_type of 0 means 1:1. Any other value fits the height: scale = box.ActualHeight /
        /// page.ActualHeight on both axes, keeping the aspect ratio. For example, page 1123 and box
        /// 800 give about 0.712. ActualHeight values are layout results, so this is meant to run
        /// after layout.
        /// </summary>
        public void SetPageSize(int size_type)
        {
            sizetype = size_type;
            if (size_type == 0)//1:1
            {
                this.page.LayoutTransform = new ScaleTransform(1,1);
            }
            else
            {
                var height = this.page.ActualHeight;
                var boxHeight = this.box.ActualHeight;
                
                var scale = new ScaleTransform();
                scale.ScaleX = boxHeight / height;
                scale.ScaleY = boxHeight / height;
                this.page.LayoutTransform = scale;
            }

        }
    }
}

/*
 * Keeps the ordered list of report pages for the editor, tracks which one is selected and edited,
 * and offers commands to add, delete and step through pages. A page created here receives the
 * shared title, footer and icon settings; templated pages also get four tag labels from
 * application resources and a handler that redraws deleted template frames. A new page is inserted
 * after the selection or appended. UpdateItemsIndex then renumbers all items from 1, and the
 * selection advances onto the new page. Setting an in-range SelectedIndex also sets CurrentPage,
 * which keeps the list selection and the edited page in step.
 */
using IrAnalysisTools.Models;
using mvvm;
using ReportingLib;
using ReportingLib.Model;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace IrAnalysisTools.ViewModels
{
    public class ReportContentViewModel : ViewModelBase
    { public string Title { get; set; }

        /// <summary>
        /// Title, Footer and the icon settings are applied to a page only at the moment this class
        /// creates it.
        /// </summary>
        public string Footer { get; set; }

        public bool IconVisible { get; set; }
        public byte[] IconBytes { get; set; }
        public IconType IconType { get; set; }
        #region PdfCollection
        private ObservableCollection<PDFItemViewModel> pdfCollection = new ObservableCollection<PDFItemViewModel>();
        /// <summary>
        /// Replacing the whole collection renumbers it before notifying the view; Add and Insert do
        /// not pass through this setter, so the add paths call UpdateItemsIndex themselves.
        /// </summary>
        public ObservableCollection<PDFItemViewModel> PdfCollection
        {
            get { return pdfCollection; }
            set
            {
                if (pdfCollection != value)
                {
                    pdfCollection = value;
                    UpdateItemsIndex();
                    OnPropertyChanged("PdfCollection");
                }
            }
        }
        #endregion

        /// <summary>
        /// -1 means no page is selected; any other value is a zero-based position in PdfCollection.
        /// </summary>
        private int selectIndex = -1;
        public int SelectedIndex
        {
            get { return selectIndex; }
            // The page sync below runs even when the index is unchanged, so reassigning the same
            // index fetches its page again; an out-of-range value such as -1 is stored but leaves
            // CurrentPage as it was.
            set
            {
                if (selectIndex != value)
                {
                    selectIndex = value;
                    OnPropertyChanged("SelectedIndex");
                }
                // 选中的页就是编辑器的当前页
                if (value >= 0 && value < PdfCollection.Count)
                    CurrentPage = PdfCollection[value].Page;
            }
        }

        private ReportPage currentPage;

        public ReportPage CurrentPage
        {
            get { return currentPage; }
            set
            {
                if (currentPage != value)
                {
                    currentPage = value;
                    OnPropertyChanged("CurrentPage");
                }
            }
        }

        public ReportContentViewModel()
        {
            UpdateItemsIndex();
        }

        private RelayCommand nextPdfCommand;
        /// <summary>
        /// The command parameter is expected to be the page ListBox; after the index moves, the
        /// ListBox is scrolled to its selected item, and any other parameter simply skips the
        /// scrolling.
        /// </summary>
        public RelayCommand NextPdfCommand
        {
            get
            {
                if (nextPdfCommand == null)
                {
                    nextPdfCommand = new RelayCommand(s =>
                    {
                        ExeNextCommand();
                        SetScrollPosition(s);
                    });
                }
                return nextPdfCommand;
            }
        }


        private RelayCommand prePdfCommand;
        public RelayCommand PrePdfCommand
        {
            get
            {
                if (prePdfCommand == null)
                {
                    prePdfCommand = new RelayCommand(s =>
                    {
                        ExePreCommand();
                        SetScrollPosition(s);
                    });
                }
                return prePdfCommand;
            }
        }

        /// <summary>
        /// AddPageCommand uses this template, and AddTemplatedPage overwrites it, so the command
        /// repeats whichever template was chosen there last.
        /// </summary>
        public TemplateType CurrentTemplateType = TemplateType.SingleTemplate;

        private RelayCommand addPageCommand;
        public RelayCommand AddPageCommand
        {
            get
            {
                if (addPageCommand == null)
                {
                    // With 3 pages and SelectedIndex 1, the page is inserted at position 2,
                    // renumbering gives 1 to 4, and SelectedIndex++ selects index 2, the new page;
                    // on an empty list with no selection it is appended and -1 advances to 0.
                    addPageCommand = new RelayCommand((s) =>
                    {
                        ReportPage page = new ReportPage();
                        // This page number is provisional; UpdateItemsIndex below replaces it with
                        // the page's real position.
                        page.CurrentPage = PdfCollection.Count + 1;
                        page.drawingCanvas.OnSelectionChanged += DrawingCanvas_OnSelectionChanged;
                        // The delete handler is what redraws a template frame after the user
                        // removes it from this page's canvas.
                        page.drawingCanvas.OnDeleteRect+= DrawingCanvas_OnDeleteRect; ;

                        page.SetTitle(Title);
                        page.SetFooter(Footer);
                        page.IconVisible = IconVisible ? Visibility.Visible : Visibility.Collapsed;
                        page.SetIconByBytes(IconBytes, IconType);
                        // The resource keys IrTag, HdTag, PmTag and ArTag are read in this fixed
                        // order, and DrawingCanvas_OnDeleteRect depends on positions 0 and 1;
                        // FindResource throws if a key is missing.
                        string[] tags = new string[] { Application.Current.FindResource("IrTag").ToString(),
                            Application.Current.FindResource("HdTag").ToString(),
                            Application.Current.FindResource("PmTag").ToString(),
                            Application.Current.FindResource("ArTag").ToString()};
                        page.SetTemplate(CurrentTemplateType, tags);
                        if (SelectedIndex != -1)
                        {
                            if(PdfCollection.Count ==0)
                            {
                                page.CurrentPage = SelectedIndex + 1;
                                PdfCollection.Add(new PDFItemViewModel { Page = page });
                            }
                            else
                            PdfCollection.Insert(SelectedIndex + 1, new PDFItemViewModel { Page = page });

                        }
                        else
                        {
                            page.CurrentPage = SelectedIndex + 1;
                            PdfCollection.Add(new PDFItemViewModel { Page = page });
                        }

                        CurrentPage = page;

                        // Renumbering comes before the selection moves so that each item's Index
                        // and page number already reflect the insertion when the new index is
                        // selected.
                        UpdateItemsIndex();
                        SelectedIndex++;
                    });
                }
                return addPageCommand;
            }
        }

        private void DrawingCanvas_OnSelectionChanged(object sender, EventArgs e)
        {
            // The sending canvas is broadcast under the OnPageCanvasSelectionChanged token, which
            // lets other parts of the program react without a reference to the page.
            messenger.Messenger.Default.Send<object>(sender, MessengerTokens.OnPageCanvasSelectionChanged);
        }

        private RelayCommand deletePageCommand;
        public RelayCommand DeletePageCommand
        {
            get
            {
                if (deletePageCommand == null)
                {
                    // After removal the same position stays selected when it still exists,
                    // otherwise the new last page: deleting index 2 of 3 selects index 1, deleting
                    // index 0 of 3 keeps 0 (the former second page), and deleting the only page
                    // gives -1 and clears CurrentPage.
                    deletePageCommand = new RelayCommand(s =>
                    {
                        if (selectIndex == -1)
                            return;
                        int temp = selectIndex;
                        PdfCollection.RemoveAt(selectIndex);
                        SelectedIndex = temp < PdfCollection.Count - 1 ? temp : PdfCollection.Count - 1;

                        if (SelectedIndex == -1)
                            CurrentPage = null;
                            UpdateItemsIndex();
                    });
                }
                return deletePageCommand;
            }
        }

        /// <summary>
        /// Stops at the last page instead of wrapping around.
        /// </summary>
        private void ExeNextCommand()
        {
            if (selectIndex < pdfCollection.Count - 1)
                SelectedIndex++;
        }
        /// <summary>
        /// Stops at the first page; with no selection (-1) nothing happens.
        /// </summary>
        private void ExePreCommand()
        {
            if (selectIndex > 0)
                SelectedIndex--;
        }

        private RelayCommand pdfPageSelectedChangedCmd;
        public RelayCommand PdfPageSelectedChangedCmd
        {
            get
            {
                if (pdfPageSelectedChangedCmd == null)
                {
                    // Changes only CurrentPage from the clicked item and leaves SelectedIndex as
                    // it is; a parameter of any other type is ignored.
                    pdfPageSelectedChangedCmd = new RelayCommand(s => {
                        if (s != null && s is PDFItemViewModel)
                        {
                            this.CurrentPage = (s as PDFItemViewModel).Page;
                        }
                    });
                }
                return pdfPageSelectedChangedCmd;
            }
        }

        /// <summary>
        /// Scrolls using the ListBox's own SelectedIndex, not this view model's, so the ListBox has
        /// to show the new selection already for the right item to come into view.
        /// </summary>
        private void SetScrollPosition(object obj)
        {
            ListBox listBox = obj as ListBox;
            if (listBox != null && listBox.SelectedIndex != -1)
            {
                listBox.ScrollIntoView(listBox.Items[listBox.SelectedIndex]);
            }
        }

        /// <summary>
        /// Walks the collection in order and gives each item a 1-based Index, copying it to the
        /// page number; three items become 1, 2 and 3 whatever their previous numbers were.
        /// </summary>
        public void UpdateItemsIndex()
        {
            int i = 1;
            foreach (var item in PdfCollection)
            {
                item.Index = i++;
                item.Page.CurrentPage = item.Index;
            }
        }


        /// <summary>
        /// Records the type for later AddPageCommand calls; unlike that command, this always
        /// inserts after a valid selection without a separate empty-list case.
        /// </summary>
        public void AddTemplatedPage(TemplateType type)
        {
            CurrentTemplateType = type;
            ReportPage page = new ReportPage();
            page.CurrentPage = PdfCollection.Count + 1;
            page.drawingCanvas.OnSelectionChanged += DrawingCanvas_OnSelectionChanged;
            page.drawingCanvas.OnDeleteRect += DrawingCanvas_OnDeleteRect; ;

            page.SetTitle(Title);
            page.SetFooter(Footer);
            page.IconVisible = IconVisible ? Visibility.Visible : Visibility.Collapsed;
            page.SetIconByBytes(IconBytes, IconType);
            string[] tags = new string[] { Application.Current.FindResource("IrTag").ToString(),
                Application.Current.FindResource("HdTag").ToString(),
                Application.Current.FindResource("PmTag").ToString(),
                Application.Current.FindResource("ArTag").ToString()};
            page.SetTemplate(type, tags);
            if (SelectedIndex != -1)
            {

                    PdfCollection.Insert(SelectedIndex + 1, new PDFItemViewModel { Page = page });

            }
            else
            {
                SelectedIndex = PdfCollection.Count - 1;//新页追加在末尾，下面的SelectedIndex++选中它
                // With 4 pages and no selection, SelectedIndex becomes 3 (briefly showing page 4),
                // the new page is appended as the fifth item, and the final increment selects
                // index 4; with 0 pages the index stays -1 and the increment selects 0.
                page.CurrentPage = SelectedIndex + 1;
                PdfCollection.Add(new PDFItemViewModel { Page = page });
            }

            CurrentPage = page;

            UpdateItemsIndex();
            SelectedIndex++;
        }

        /// <summary>
        /// Creates a page with no template and subscribes only to selection changes, so frames
        /// deleted on this page are not redrawn.
        /// </summary>
        public void AddEmptyPage()
        {
            ReportPage page = new ReportPage();
            page.CurrentPage = PdfCollection.Count + 1;
            page.drawingCanvas.OnSelectionChanged += DrawingCanvas_OnSelectionChanged;

            page.SetTitle(Title);
            page.SetFooter(Footer);
            page.IconVisible = IconVisible ? Visibility.Visible : Visibility.Collapsed;
            page.SetIconByBytes(IconBytes, IconType);
            if (SelectedIndex != -1)
            {
                PdfCollection.Insert(SelectedIndex + 1, new PDFItemViewModel { Page = page });
            }
            else
            {
                SelectedIndex = PdfCollection.Count - 1;//新页追加在末尾，下面的SelectedIndex++选中它
                page.CurrentPage = SelectedIndex + 1;
                PdfCollection.Add(new PDFItemViewModel { Page = page });
            }

            CurrentPage = page;

            UpdateItemsIndex();
            SelectedIndex++;
        }

        public void AddSiglePage()
        {

        }

        public void AddDoubleVertPage()
        {

        }
        public void AddDoubleHorPage()
        {

        }
        /// <summary>
        /// Works only for non-blank templates when the deleted element is an InformationImage. It
        /// takes the template and the target page from CurrentPage, not from the sender. A tag
        /// ending in " --ex" redraws the IR frame, and a tag ending in " --hd" redraws the HD
        /// frame, but only on the double templates.
        /// </summary>
        private void DrawingCanvas_OnDeleteRect(object sender, EventArgs e)
        {
            TemplateType templateType = CurrentPage._type;
            string[] tags = new string[] { Application.Current.FindResource("IrTag").ToString(),
                Application.Current.FindResource("HdTag").ToString(),
                Application.Current.FindResource("PmTag").ToString(),
                Application.Current.FindResource("ArTag").ToString()};
            if(templateType != TemplateType.Blank && sender is DrawingLib.InformationImage)
            {
                string tag = (sender as DrawingLib.InformationImage).Tag.ToString();
                if (tag.EndsWith(" --ex"))
                {
                    // The single-template frame is the starting value, so it also stays for any
                    // template type not matched below.
                    Rect rect = new Rect(20, 20, 710, 502.5);
                    if(templateType == TemplateType.SingleTemplate)
                    {
                        rect = new Rect(20, 20, 710, 502.5);
                    }
                    else if(templateType == TemplateType.DoubleHorTemplate)
                    {
                        // The double horizontal template stacks two 560 by 390 frames, with the IR
                        // frame at y 20 and the HD frame at y 430.
                        rect = new Rect(20, 20, 560, 390);
                    }
                    else if (templateType == TemplateType.DoubleVertTemplate)
                    {
                        // The double vertical template places two 350 by 260 frames side by side,
                        // at x 20 and x 380.
                        rect = new Rect(20, 20, 350, 260);
                    }
                    CurrentPage.AddIrTag(rect, tags[0]);
                }
                else if(tag.EndsWith(" --hd") && templateType != TemplateType.SingleTemplate)
                {
                    if(templateType == TemplateType.DoubleHorTemplate)
                    {
                        Rect rect = new Rect(20, 430, 560, 390);
                        CurrentPage.AddHdTag(rect, tags[1]);
                    }
                    else if(templateType == TemplateType.DoubleVertTemplate)
                    {
                        Rect rect = new Rect(380, 20, 350, 260);
                        CurrentPage.AddHdTag(rect, tags[1]);
                    }
                }
            }
        }
    }
}

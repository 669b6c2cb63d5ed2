/*
 * Pairs a ReportPage with an integer index for binding. PropertyChanged is raised when either is
 * replaced with a different value.
 */
using ReportingLib;
using System;
using mvvm;

namespace IrAnalysisTools.ViewModels
{
    public class PDFItemViewModel : ViewModelBase
    {
        /// <summary>
        /// index starts at 0 and page at null until assigned.
        /// </summary>
        private int index;
        private ReportPage page;

        public int Index
        {
            get { return index; }
            set
            {
                if (index != value)
                {
                    index = value;
                    OnPropertyChanged("Index");
                }
            }
        }

        public ReportPage Page
        {
            get { return page; }
            set
            {
                if (page != value)
                {
                    page = value;
                    OnPropertyChanged("Page");
                }
            }
        }
    }
}

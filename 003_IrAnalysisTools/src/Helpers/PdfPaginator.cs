/*
 * Print paginator that lays out one Image per page at PageSize.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace IrAnalysisTools.Helpers
{
    /// <summary>
    /// 打印分页：每张图片一页
    /// </summary>
    public class PdfPaginator : DocumentPaginator
    {
        private readonly List<Image> images;

        public PdfPaginator(List<Image> images)
        {
            this.images = images;
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            // Page numbers index the list directly, from 0 to PageCount - 1.
            var img = images[pageNumber];
            // The image is measured and arranged at the page size, so it is laid out before being
            // rendered.
            img.Measure(PageSize);
            img.Arrange(new Rect(PageSize));
            return new DocumentPage(img, PageSize, new Rect(PageSize), new Rect(PageSize));
        }

        public override bool IsPageCountValid
        {
            get { return true; }
        }

        public override int PageCount
        {
            get { return images.Count; }
        }

        /// <summary>
        /// Must be set before GetPage; each page uses it for size, bleed and content box.
        /// </summary>
        public override Size PageSize { get; set; }

        public override IDocumentPaginatorSource Source
        {
            get { return null; }
        }
    }
}

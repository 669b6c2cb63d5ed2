/*
 * Reads a little-endian TIFF file into memory, walks its first IFD for width, height and a data
 * block's offset and length, and turns that block into a float temperature array. ReLoadData fills
 * the data grid and a grayscale bitmap from temp2Gray, and keeps the array and dimensions in
 * fields. tiffImage_MouseMove reads those fields to show the temperature under the cursor, so it
 * only gives values after a successful load.
 */
using IrAnalysisTools.Helpers;
using System;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IrAnalysisTools.Controls
{
    /// <summary>
    /// TifViewer.xaml 的交互逻辑
    /// </summary>
    public partial class TifViewer : UserControl
    {
        public TifViewer()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Must be set before ReLoadData; while it is empty the load does nothing.
        /// </summary>
        public string TiffPath = "";
        /// <summary>
        /// Divides both scaled coordinates and the row width in tiffImage_MouseMove; at 1 it
        /// changes nothing.
        /// </summary>
        int kr = 1;

        /// <summary>
        /// Temperatures in row-major order: pixel (x, y) is at y * width + x.
        /// </summary>
        float[] tagTemp;
        int width, height;

        public void ReLoadData()
        {
            if (TiffPath!="")
            {
                try
                {
                    var tempfile = System.IO.File.ReadAllBytes(TiffPath);
                    // Only files starting with the little-endian marker "II" are parsed; any other
                    // file is left without a message.
                    if (tempfile[0] == 0x49 && tempfile[1] == 0x49)
                    {
                        // Bytes 4..7 hold the first IFD offset, read little-endian; bytes 08 00 00
                        // 00 give offset 8.
                        int ifdoffsetlocation = (tempfile[7] << 24) + (tempfile[6] << 16) + (tempfile[5] << 8) + (tempfile[4]);
                        // The IFD starts with a two-byte entry count, then 12-byte entries, so
                        // entry i starts at ifdoffsetlocation + 2 + 12 * i (offset 8, i = 1 gives
                        // 22).
                        int ifdlenth = ((tempfile[ifdoffsetlocation + 1]) << 8) + tempfile[ifdoffsetlocation];
                        // Zero means the tag was not found; the block is parsed only when all four
                        // values are non-zero.
                        int temparrlocation = 0, temparrleth = 0;
                        for (int i = 0; i < ifdlenth; i++)
                        {
                            // Keeps only entries with field type 4 (LONG) and count 1, so the
                            // 32-bit value sits in bytes 8..11 of the entry itself.
                            if (tempfile[ifdoffsetlocation + 0 + 2 + 12 * i + 2] == 0x04 && tempfile[ifdoffsetlocation + 0 + 2 + 12 * i + 3] == 0x00 && tempfile[ifdoffsetlocation + 0 + 2 + 12 * i + 4] == 0x01 && tempfile[ifdoffsetlocation + 0 + 2 + 12 * i + 5] == 0x00 && tempfile[ifdoffsetlocation + 0 + 2 + 12 * i + 6] == 0x00 && tempfile[ifdoffsetlocation + 0 + 2 + 12 * i + 7] == 0x00)
                            {
                                        
                                // Entry byte 1 is the tag's high byte and byte 0 its low byte, so
                                // the checks below match tags 0x0100, 0x0101, 0x0111 and 0x0117
                                // (width, height, strip offset, strip byte count).
                                int ntagType = tempfile[ifdoffsetlocation + 0 + 2 + 12 * i + 1];
                                byte ntagID = tempfile[ifdoffsetlocation + 0 + 2 + 12 * i + 0];
                                int ntagValue = (tempfile[ifdoffsetlocation + 0 + 2 + 12 * i + 11] << 24) + (tempfile[ifdoffsetlocation + 0 + 2 + 12 * i + 10] << 16) + (tempfile[ifdoffsetlocation + 0 + 2 + 12 * i + 9] << 8) + (tempfile[ifdoffsetlocation + 0 + 2 + 12 * i + 8]);

                                if (ntagID == 0x00 && ntagType == 1)//width
                                {
                                    this.width = ntagValue;
                                }
                                if (ntagID == 0x01 && ntagType == 1)//height
                                {
                                    this.height = ntagValue;
                                }
                                if (ntagID == 0x11 && ntagType == 1)
                                {
                                    temparrlocation = ntagValue;
                                }
                                if (ntagID == 0x17 && ntagType == 1)
                                {
                                    temparrleth = ntagValue;
                                }
                            }
                        }
                        //解析温度数据区
                        if (this.width != 0 && this.height != 0 && temparrlocation != 0 && temparrleth != 0)
                        {
                            // A range past the file's end makes BlockCopy throw, which the outer
                            // catch reports.
                            byte[] tempArr = new byte[temparrleth];

                            Buffer.BlockCopy(tempfile, temparrlocation, tempArr, 0, temparrleth);
                            tagTemp = SystemHelper.arrByteToarrFloat(tempArr);

                            // One column per pixel column, named by index; each cell holds a
                            // temperature to two decimals.
                            DataTable dt = new DataTable();
                            for (int j = 0; j < this.width; j++)
                            {
                                dt.Columns.Add(new DataColumn(j.ToString()));
                            }
                            for (int i = 0; i < this.height; i++)
                            {
                                DataRow dr = dt.NewRow();
                                for (int j = 0; j < this.width; j++)
                                {
                                    dr[j] = tagTemp[i * this.width + j].ToString("0.00");
                                }
                                dt.Rows.Add(dr);
                            }
                            dataGrid.ItemsSource=dt.DefaultView;
                            // Removing before adding keeps a single handler when ReLoadData runs
                            // again.
                            dataGrid.LoadingRow -= DataGrid_LoadingRow;
                            dataGrid.LoadingRow += DataGrid_LoadingRow;

                            //transfrom
                            var bArr = temp2Gray(tagTemp, this.width, this.height);

                            //Graphical
                            try
                            {
                                // Rgb24 uses three bytes per pixel, matching temp2Gray's output
                                // and the PixelWidth * 3 stride.
                                WriteableBitmap bmp = new WriteableBitmap(this.width, this.height, 96, 96, PixelFormats.Rgb24, null);
                                bmp.Lock();
                                bmp.WritePixels(new System.Windows.Int32Rect(0, 0, bmp.PixelWidth, bmp.PixelHeight), bArr, bmp.PixelWidth * 3, 0);
                                bmp.Unlock();
                                tiffImage.Source = bmp;
                            }
                            catch (Exception)
                            {
                                MessageBox.Show("解析失败!");
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("解析失败!");
                }
            }
        }

        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var btnSender= e.OriginalSource as Button;
            // The Tag selects the view: "img" shows the image, "dat" the grid, "ext" collapses the
            // whole control.
            if (btnSender.Tag.ToString() == "img")
            {
                imageScroll.Visibility= Visibility.Visible;
                dataGrid.Visibility = Visibility.Collapsed;
            }
            else if (btnSender.Tag.ToString() == "dat")
            {
                imageScroll.Visibility = Visibility.Collapsed;
                dataGrid.Visibility = Visibility.Visible;
            }
            else if (btnSender.Tag.ToString() == "ext")
            {
                this.Visibility = Visibility.Collapsed;
            }
        }

        private void tiffImage_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                var xyPos = Mouse.GetPosition(tiffImage);
                double w = tiffImage.ActualWidth;
                double h = tiffImage.ActualHeight;
                // Displayed-to-pixel scale; a 320-pixel-wide image shown 640 wide gives 2, so
                // cursor x 100 maps to column 50.
                double xyR = w  / this.width;
                double xyR2 = h / this.height;

                // Truncated column plus row times width indexes the array; any exception here,
                // such as before a load, is swallowed below.
                var tempValue = tagTemp[(int)(xyPos.X / xyR / kr) + (int)(xyPos.Y / xyR2 / kr) * this.width / kr];
                tip.Content = tempValue.ToString("0.00") + " ℃\r\n(" + xyPos.X.ToString("0") + "," + xyPos.Y.ToString("0") + ")";

                // The tip sits 15 right of the cursor and, after the adjustment below, 15 below
                // it, or 30 above when 45 below passes tipG's height; cursor y 100 with tipG 140
                // high gives Top 70.
                var tipLoc = Mouse.GetPosition(tipG);
                double x = tipLoc.X + 15;
                tipLoc = Mouse.GetPosition(tipG);
                double y = tipLoc.Y + 45;
                if (y > tipG.ActualHeight)
                {
                    y -= 75;
                }
                else
                {
                    y -= 30;
                }
                tip.Margin = new Thickness() { Left = x, Top = y };

            }
            catch (Exception)
            {
            }
        }

        private void tiffImage_MouseEnter(object sender, MouseEventArgs e)
        {
            tip.Visibility = Visibility.Visible;
            // Raises the tip above the image while hovered; MouseLeave hides and lowers it.
            Panel.SetZIndex(tip, 1);
        }

        private void tiffImage_MouseLeave(object sender, MouseEventArgs e)
        {
            tip.Visibility = Visibility.Collapsed;
            Panel.SetZIndex(tip, 0);
        }


        /// <summary>
        /// 热像图
        /// </summary>
        /// <param name="temp"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <returns></returns>
        private byte[] temp2Gray(float[] temp, int w, int h)
        {
            // Each temperature maps linearly from min..max to 0..255 into R, G and B; min 20, max
            // 30, value 25 gives 127 after truncation.
            byte[] bs = new byte[w * h * 3];
            // Sorting an ArrayList copy leaves temp untouched and puts the minimum first and the
            // maximum last.
            System.Collections.ArrayList al = new System.Collections.ArrayList(temp);
            al.Sort();

            float t1 = (float)al[0];
            float cha = ((float)al[al.Count - 1]) - t1;
            for (int i = 0; i < temp.Length; i++)
            {
                var newTemp = (byte)((temp[i] - t1) / cha * 255);
                bs[i * 3] = bs[i * 3 + 1] = bs[i * 3 + 2] = newTemp;
            }
            return bs;
        }
    }
}

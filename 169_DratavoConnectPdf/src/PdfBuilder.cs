#if MIGRADOC // MigraDoc for PDFsharp 6 is served only as PDFsharp-MigraDoc 6.5.0 (AGPL, not to use); CreateTableUsingDocument (its one user) is called nowhere.
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.Rendering;
#endif
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Snippets.Font;
using System.Text;
namespace Dratavo.Connect.Pdf
{
    /// <summary>
    /// Holds a single PdfDocument for its lifetime, so each Create call appends pages to what
    /// earlier calls produced and both Save methods write everything accumulated.
    /// </summary>
    public class PdfBuilder : IPdfBuilder
    {
        // Base font will support the following chars https://helpx.adobe.com/pdf/times_cn.pdf
        // 37 ℉ and MK⁻¹ ▲ ｢ ｣
        private const string DefaultFontName = "Times New Roman";
        PdfDocument pdfDocument = new PdfDocument();

        public PdfBuilder()
        {
        }

        public static void RegisterExtendedEncodings() {
            // Register encoding provider to be able to use extended encoding
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
        /// <summary>
        /// Runs once per process before any instance exists, so the resolver is in place before the
        /// first XFont or XGraphics is created.
        /// </summary>
        static PdfBuilder()
        {
            // Set the global font resolver before constructing any XGraphics instances Pdf Sharp
            // SegoeWpFontResolver must be before arial due to arial having bad support for some chars.
            // PdfSharp is setting this statically so if multiple PdfBuilder are used then it will be changed.
            GlobalFontSettings.FontResolver = new SegoeWpFontResolver();
            // A family that resolver lacks (Times New Roman, absent off Windows) is drawn in Segoe WP instead of failing.
            GlobalFontSettings.FallbackFontResolver = new FailsafeFontResolver();
        }

#if MIGRADOC
        public void CreateTableUsingDocument(string[] headers, IEnumerable<string[]> data)
        {
            // Headers are checked before data is touched; only the first row is compared against
            // the header count, so later rows of a different length are not rejected here.
            if(!headers.Any() || headers.Any(x=>x == null))
            {
                throw new InvalidOperationException("cannot create table with no headers or null headers");
            }
            
            // An empty data sequence passes and yields a header-only table. The sequence is
            // enumerated several times, so a lazy source runs again on each pass.
            if (data.FirstOrDefault() != null && headers.Length != data.First().Length)
            {
                throw new InvalidOperationException("header count does not match data");
            }

            // Create a MigraDoc document
            Document document = new Document();
            document.Styles.Normal.Font.Size = 8;
            var section = document.AddSection();
            section.PageSetup = document.DefaultPageSetup.Clone();
            section.PageSetup.LeftMargin = XUnit.FromCentimeter(1).Point;
            section.PageSetup.RightMargin = XUnit.FromCentimeter(1).Point;
            section.PageSetup.TopMargin = XUnit.FromCentimeter(1).Point;
            section.PageSetup.BottomMargin = XUnit.FromCentimeter(1).Point;
            // Usable width in whole points, since each operand is truncated to int before
            // subtracting.
            var cellWidth = (int)section.PageSetup.PageWidth - (int)section.PageSetup.LeftMargin - (int)section.PageSetup.RightMargin;
            var table = section.AddTable();
            table.Style = "Table";
            table.Borders = new Borders()
            {
                Color = Colors.Black,
                Width = 0.25,
                Left = { Width = 0.5 },
                Right = { Width = 0.5 },
            };
            table.Rows.LeftIndent = 0;
            table.BottomPadding = 2;
            table.TopPadding = 2;

            // Each column gets an equal share of the usable page width
            foreach(var header in headers)
            {
                // Integer division drops any remainder, so the columns together can be up to
                // headers.Length - 1 points narrower than the usable width.
                table.AddColumn(cellWidth / headers.Length);
            }

            Row row = table.AddRow();
            // Marks the row as a heading so MigraDoc repeats it at the top of each page the table
            // breaks onto.
            row.HeadingFormat = true;
            row.Format.Alignment = ParagraphAlignment.Center;
            row.Format.Font.Bold = true;

            for(var i = 0; i < headers.Length; i++)
            {
                row.Cells[i].AddParagraph(headers[i]);
            }

            // Add data to the sheet first page is headers then data
            // NOTE: Not checking if there are more columns then data but should be fine for a first draft
            foreach(var cellData in data)
            {
                row = table.AddRow();
                for(var i = 0; i < headers.Length; i++)
                {
                    // Indexes by header count, so a row shorter than the headers throws
                    // IndexOutOfRangeException, and extra cells beyond it are ignored.
                    row.Cells[i].AddParagraph(cellData[i] ?? "");
                }
            }

            // Table is currently on the MigraDoc Document needs to be rendered with MigraDoc.Rendering.DocumentRenderer and drawn to PDFSharp.PDFDocument to be output.
            // Table needs to be rendered per page by PdfSharp
            var renderer = new DocumentRenderer(document);
            // The document must be formatted before PageCount is known and before any page can be
            // rendered.
            renderer.PrepareDocument();
            var pageCount = renderer.FormattedDocument.PageCount;
            for (var i = 0; i < pageCount; i++)
            {
                // Add a page to the PDF and draw on it in seperate steps
                XGraphics gfx = XGraphics.FromPdfPage(pdfDocument.AddPage());

                // XRect is the bounding box of a page in XUnit format
                XRect bounds = new XRect(
                    0,
                    0,
                    section.PageSetup.PageWidth.Point,
                    section.PageSetup.PageHeight.Point
                    );

                // Begin a container is a state save where anything you draw on the provided `gfx` object is only drawn 
                //  on the bounding box.
                XGraphicsContainer state = gfx.BeginContainer(
                    bounds,
                    bounds,
                    XGraphicsUnit.Point
                );

                // Draws a very light grey rectangle around the bounding box
                gfx.DrawRectangle(XPens.LightGray, bounds);

                // iterator is zero indexed but im going to assume its ok for them to expect the first page to be one.
                renderer.RenderPage(gfx, i + 1);

                // End the container to resume any drawing to the default unbounded pen.
                gfx.EndContainer(state);
            }
        }

#endif

        /// <summary>
        /// Just used to test unicode fonts with PdfSharp
        /// </summary>
        public void UnicodeFontTest()
        {
            var fonts = new[] { "Courier New", "Verdana", "Times new Roman", "Arial", "Arial Unicode MS", "Invalid Font", "consolas", "Lucida Sans unicode", "Comic Sans MS" };
            var gfx = XGraphics.FromPdfPage(pdfDocument.AddPage());
            XBrush brush = new XSolidBrush();

            var fontSize = 12;
            var fontYInc = fontSize + fontSize;
            var fontYPos = 50;
            foreach (var font in fonts)
            {
                var font1 = new XFont(font, fontSize, XFontStyleEx.Regular);
                gfx.DrawString($"{font}, Size {fontSize}. Some special chars: 37 ℉ and MK⁻¹ ", font1, brush, 20, fontYPos);
                fontYPos = fontYPos + fontYInc;
            }

        }

        /// <summary>
        /// Builds a Table with headers and data and adds it to the PDF as pages. Will output a new page when content reaches the bottom of page
        /// This implementation is primitive with a fixed page orientation (Portrait) but variable page size
        /// Headers and Data must have the same lengths
        /// </summary>
        /// <param name="headers"></param>
        /// <param name="data"></param>
        /// <exception cref="InvalidOperationException"></exception>
        public void CreateTable(string[] headers, IEnumerable<string[]> data)
        {
            // Same guards as CreateTableUsingDocument, so both entry points reject the same input.
            if (headers.Count() == 0 || headers.Any(x => x == null))
            {
                throw new InvalidOperationException("cannot create table with no headers or null headers");
            }

            if (data.FirstOrDefault() != null && headers.Length != data.First().Length)
            {
                throw new InvalidOperationException("header count does not match data");
            }

            var fontData = new XFont(DefaultFontName, 10, XFontStyleEx.Regular);
            var tableBuilder = new TableBuilder(pdfDocument, fontData, marginPts: 10);
            tableBuilder.BuildTable(headers, data);
        }

        /// <summary>
        /// Saves a pdf document to a file path with pdfsharp
        /// </summary>
        /// <param name="filename"></param>
        // File name is the same as what is saved
        public void SavePdfToFile(string filename)
        {
            pdfDocument.Save(filename);
        }

        /// <summary>
        /// Saves a pdf to a new stream.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="IOException"></exception>
        public Stream SavePdfToStream()
        {
            MemoryStream memoryStream = new();
            pdfDocument.Save(memoryStream);
            // Rewound so the caller can read from the start; the caller owns and disposes the
            // stream.
            memoryStream.Seek(0, SeekOrigin.Begin);

            return memoryStream;
        }
    }

    /// <summary>
    /// A table that expands are rows and columns and pages to fit the need.
    /// At the moment the default page orientation is portrait and the size is the only support form of paper.
    /// </summary>
    internal class TableBuilder{
        /// <summary>
        /// Trimmed only from the ends of data cells when drawn; widths are measured on the
        /// untrimmed text, so columns can be wider than the drawn content.
        /// </summary>
        private static readonly char[] BRACKET_CHARS = ['{', '}', '[', ']'];
        private XFont fontData;
        private XFont fontHeader;
        private PdfDocument pdfDocument;
        private XSolidBrush brush;
        /// <summary>
        /// Keyed by horizontal page index within the current band of rows: index 0 is the leftmost
        /// page, higher indices hold columns that spilled to the right.
        /// </summary>
        private Dictionary<int, PdfPage> pages;
        private Dictionary<int, XGraphics> gfxs;
        private int currPage;
        private int marginPts;
        private int xPos;
        private int yPos;
        private int fontHeightTotal;
        private int fontDescent;
        private int[] columnMinSizes;

        public int CellLeftAndRightPaddingPts { get; set; }

        // Initialise representation of table and initial font data.
        public TableBuilder(PdfDocument pdfDocument, XFont font,int marginPts){
            this.pdfDocument = pdfDocument;
            this.fontData = font;
            fontHeader = new XFont(font.FontFamily.Name, font.Size, XFontStyleEx.Bold);
            this.marginPts = marginPts;
            brush = new XSolidBrush();
            CellLeftAndRightPaddingPts = 5;
            pages = new Dictionary<int, PdfPage>();
            gfxs = new Dictionary<int, XGraphics>();
            currPage = 0;

            // Converts the font's descent from design units to points by scaling with the line
            // height over the cell space.
            var cellDescentPts = font.GetHeight() * font.CellDescent / font.CellSpace;
            // Adding as must leave a pixel or two on the top and bottom of each row
            fontHeightTotal = (int)(Math.Ceiling(font.Height + cellDescentPts));
            fontDescent = (int)Math.Ceiling(cellDescentPts);
        }

        public void BuildTable(string[] headers, IEnumerable<string[]> data){
            pages[currPage] = pdfDocument.AddPage();
            gfxs[currPage] = XGraphics.FromPdfPage(pages[currPage]);
            CalculateColumnSizes(headers, data);
            AddHeaders(headers);

            // For each row
            foreach(var row in data){
                // Must run before the row's yPos advance so a full page is replaced by a fresh one
                // with headers before drawing.
                CheckAddNewPageOfRows(headers);

                // reset for new row (top left)
                currPage = 0;
                xPos = marginPts;
                yPos += fontHeightTotal;

                for(int c = 0; c < row.Length; c++){
                    // Stop content from being positioned on brackets
                    gfxs[currPage].DrawString(row[c]?.Trim(BRACKET_CHARS) ?? "", fontData, brush, xPos + CellLeftAndRightPaddingPts, yPos);

                    // Add border to cell (minus the text descent) as odd yPos values get blurry
                    gfxs[currPage].DrawRectangle(XPens.LightGray, xPos, yPos + fontDescent, columnMinSizes[c], -fontHeightTotal);

                    xPos += columnMinSizes[c];
                    //if we havent reached the end of the row
                    // if xPos is greater than the width of the page - margin - width of next cell then add a new page
                    if (c < row.Length - 1 && xPos > pages[currPage].Width - marginPts - columnMinSizes[c+1]){
                        currPage += 1;
                        xPos = marginPts;
                    }
                }
            }

        }
        
                //  columnMinSizes always include the left and right cell padding
        private void CalculateColumnSizes(string[] headers, IEnumerable<string[]> data){
            columnMinSizes = new int[headers.Length];

            // Column widths are the widest of the bold header and every data cell, measured once
            // up front so every row shares the same layout.
            for (var h = 0; h < headers.Length; h++){
                var size = gfxs[currPage].MeasureString(headers[h], fontHeader);
                columnMinSizes[h] = (int)Math.Ceiling(size.Width);
            }

            foreach (var row in data){
                for(int r = 0; r < row.Length; r++){
                    var size = gfxs[currPage].MeasureString(row[r] ?? "", fontData);
                    // get the max size of a column of data
                    columnMinSizes[r] = Math.Max(columnMinSizes[r], (int)Math.Ceiling(size.Width));
                }
            }

            for(int c = 0; c < columnMinSizes.Length; c++){
                columnMinSizes[c] = columnMinSizes[c] + (CellLeftAndRightPaddingPts * 2);
            }
        }

        /// <summary>
        /// Throws data on a new page if required.
        /// </summary>
        /// <param name="headers"></param>
        private void CheckAddNewPageOfRows(string[] headers)
        {
            
            // update page when dropping below page
            if(yPos > pages[currPage].Height - marginPts - fontHeightTotal){
                // Resets to the leftmost page; AddHeaders then adds the spill-over pages to the
                // right and overwrites the old entries for this band.
                currPage = 0;
                pages[currPage] = pdfDocument.AddPage();
                gfxs[currPage] = XGraphics.FromPdfPage(pages[currPage]);
                AddHeaders(headers);
            }
        }

        // Draws text and borders
        // Can also update X and Y and current pages data
        private void AddHeaders(string[] headers)
        {
            xPos = marginPts;
            // Sets yPos to the header baseline, which also restarts row placement at the top of
            // the page.
            yPos = marginPts + fontHeightTotal;
            // Draw text and populate the poistions rectangles need to be drawn
            List<(int index, int page, int xPos)> rectangles = new();

            for (int c = 0; c < columnMinSizes.Length; c++)
            {
                gfxs[currPage].DrawString(headers[c], fontHeader, brush, xPos + CellLeftAndRightPaddingPts, yPos);
                rectangles.Add((c, currPage, xPos));
                xPos += columnMinSizes[c];

                // update page when dropping below page
                // Extra check for the next header as the current header takes up the last of the page but you don't want to start the next header on a new page
                if (c < columnMinSizes.Length - 1 && xPos > pages[currPage].Width - marginPts - columnMinSizes[c+1])
                {
                    currPage += 1;
                    // New pages to the right are created only while laying out headers; the row
                    // loop reuses them by index.
                    pages[currPage] = pdfDocument.AddPage();
                    gfxs[currPage] = XGraphics.FromPdfPage(pages[currPage]);
                    xPos = marginPts;
                }
            }

            // Rectangles are drawn once every header is placed, using the final yPos shared by all
            // header cells.
            foreach(var rectanglePosition in rectangles)
            { 
                // draw rectangles after text
                gfxs[rectanglePosition.page].DrawRectangle(XPens.LightGray, rectanglePosition.xPos, yPos + fontDescent, columnMinSizes[rectanglePosition.index], -fontHeightTotal);
            }
        }
    }
}

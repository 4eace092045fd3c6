/*
 * Writes tabular reports to files. PrepareFilePath builds a timestamped path in a reports folder.
 * ExportToPdf draws headers and rows as a bordered grid on landscape A4 pages, and ExportToExcel
 * puts them on one worksheet. Both exporters take the same header list and string rows, so a
 * caller builds the data once and can write either format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ClosedXML.Excel;
using PdfSharpCore;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace Depo_ve_Üretim_Takip.Services
{
    public static class ReportExporter
    {
        /// <summary>
        /// Both values are in PDF points.
        /// </summary>
        private const double Margin = 30;
        private const double RowHeight = 18;

        // <exe klasörü>/reports/<prefix>_<yyyyMMdd_HHmmss><ext> — Kayıtlı Raporlar sayfaları bu klasörü okur
        public static string PrepareFilePath(string prefix, string extension)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "reports");
            Directory.CreateDirectory(dir);
            // The timestamp has second resolution, so two exports with the same prefix and
            // extension within one second get the same path.
            return Path.Combine(dir, $"{prefix}_{DateTime.Now:yyyyMMdd_HHmmss}{extension}");
        }

        public static void ExportToPdf(string title, List<string> headers, List<IList<string>> rows, string filePath, string subtitle)
        {
            // Unicode kodlama: Türkçe karakterler (ğ, ş, ı, İ...) doğru görünsün
            var options = new XPdfFontOptions(PdfFontEncoding.Unicode);
            var titleFont = new XFont("Arial", 16, XFontStyle.Bold, options);
            var headerFont = new XFont("Arial", 9, XFontStyle.Bold, options);
            var bodyFont = new XFont("Arial", 9, XFontStyle.Regular, options);

            using var document = new PdfDocument();
            document.Info.Title = title;

            // gfx, y and columnWidth are shared by the local functions below. NewPage must run
            // before any DrawRow, because gfx starts out null.
            XGraphics gfx = null!;
            double y = 0, columnWidth = 0;

            void NewPage()
            {
                gfx?.Dispose();
                var page = document.AddPage();
                page.Size = PageSize.A4;
                page.Orientation = PageOrientation.Landscape;
                gfx = XGraphics.FromPdfPage(page);
                // The printable width is split equally, and Max guards against zero headers. A
                // landscape A4 page is about 842 points wide, so five headers give (842 - 60) / 5
                // ≈ 156.4 points per column.
                columnWidth = (page.Width.Point - 2 * Margin) / Math.Max(1, headers.Count);
                y = Margin;
                // Only the first page gets the title and optional subtitle, while every page
                // repeats the header row below.
                if (document.PageCount == 1)
                {
                    gfx.DrawString(title, titleFont, XBrushes.Black, Margin, y + 16);
                    y += 24;
                    if (!string.IsNullOrEmpty(subtitle))
                    {
                        gfx.DrawString(subtitle, bodyFont, XBrushes.Gray, Margin, y + 10);
                        y += 16;
                    }
                    y += 8;
                }
                DrawRow(headers, headerFont, XBrushes.LightGray);
            }

            void DrawRow(IList<string> cells, XFont font, XBrush? background)
            {
                for (int c = 0; c < headers.Count; c++)
                {
                    var rect = new XRect(Margin + c * columnWidth, y, columnWidth, RowHeight);
                    if (background != null) gfx.DrawRectangle(background, rect);
                    gfx.DrawRectangle(XPens.Gray, rect);
                    // Cells past the row's end draw empty, and cells past the header count are
                    // dropped. Three points of padding sit on each side.
                    string text = Fit(gfx, c < cells.Count ? cells[c] ?? "" : "", font, columnWidth - 6);
                    gfx.DrawString(text, font, XBrushes.Black, new XRect(rect.X + 3, rect.Y, rect.Width - 6, rect.Height), XStringFormats.CenterLeft);
                }
                y += RowHeight;
            }

            NewPage();
            // All pages are landscape A4, so the first page's height holds for every page. A row
            // that would cross the bottom margin starts a new page.
            var pageHeight = document.Pages[0].Height.Point;
            foreach (var row in rows)
            {
                if (y + RowHeight > pageHeight - Margin) NewPage();
                DrawRow(row, bodyFont, null);
            }
            // Disposes the last page's graphics before saving; earlier ones are disposed inside
            // NewPage.
            gfx.Dispose();

            document.Save(filePath);
        }

        /// <summary>
        /// Returns the text unchanged if it fits. Otherwise it drops trailing characters one at a
        /// time until the text plus an ellipsis fits, possibly leaving a lone ellipsis.
        /// </summary>
        private static string Fit(XGraphics gfx, string text, XFont font, double width)
        {
            if (gfx.MeasureString(text, font).Width <= width) return text;
            while (text.Length > 0 && gfx.MeasureString(text + "…", font).Width > width)
                text = text[..^1];
            return text + "…";
        }

        /// <summary>
        /// Headers go in bold row 1 and data starts at row 2. Unlike the PDF, every cell of a row
        /// is written even past the header count, and columns are then auto-sized to content.
        /// </summary>
        public static void ExportToExcel(List<string> headers, List<IList<string>> rows, string sheetName, string filePath)
        {
            using var workbook = new XLWorkbook();
            var sheet = workbook.Worksheets.Add(sheetName);

            for (int c = 0; c < headers.Count; c++)
                sheet.Cell(1, c + 1).Value = headers[c];
            sheet.Row(1).Style.Font.Bold = true;

            for (int r = 0; r < rows.Count; r++)
                for (int c = 0; c < rows[r].Count; c++)
                    sheet.Cell(r + 2, c + 1).Value = rows[r][c];

            sheet.Columns().AdjustToContents();
            workbook.SaveAs(filePath);
        }
    }
}

/*
 * Exercises ReportExporter directly, without the stub API. PrepareFilePath builds a prefixed path
 * under a "reports" folder in the base directory, and the export methods then write the same
 * headers and rows as a PDF or a workbook. The PDF test checks the file signature and the font
 * mapping, and the Excel test reads cells back.
 */
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Depo_ve_Üretim_Takip.Services;

namespace DepoUretimTakip.Tests;

// Depo/Üretim/Stok Raporu export, and the folder and prefixes their Kayıtlı Raporlar pages list.
public class ReportTests
{
    private static readonly List<string> Headers = new() { "Tarih", "Ürün", "Üretilen Miktar", "Personel" };
    /// <summary>
    /// Each row holds Turkish letters, so both exports have to keep characters outside ASCII.
    /// </summary>
    private static readonly List<IList<string>> Rows = new()
    {
        new List<string> { "10.12.2026 09:00", "Şeker Çuvalı", "12", "Ayşe Yılmaz" },
        new List<string> { "10.12.2026 10:30", "İplik Göğüs", "3.5", "Ömer Işık" }
    };

    [Fact]
    public void Pdf_report_lands_under_reports_with_its_prefix_and_Turkish_letters_mapped()
    {
        string path = ReportExporter.PrepareFilePath("UretimRaporu", ".pdf");
        ReportExporter.ExportToPdf("Üretim Raporu", Headers, Rows, path, "");

        Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "reports"), Path.GetDirectoryName(path));
        // The name must be the prefix, an underscore, eight digits, an underscore, six digits and
        // the extension.
        Assert.Matches(@"^UretimRaporu_\d{8}_\d{6}\.pdf$", Path.GetFileName(path));

        // The font's ToUnicode map holds ş, ğ, ı and İ: they are drawn, not dropped as with a one-byte encoding.
        byte[] pdf = File.ReadAllBytes(path);
        Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
        // Latin1 maps each byte to one char and back, so stream bodies survive the round trip
        // unchanged. Every stream is inflated and only those holding a CMap are kept.
        var maps = Regex.Matches(Encoding.Latin1.GetString(pdf), "stream\r?\n(.*?)\r?\nendstream", RegexOptions.Singleline)
            .Select(m => Inflate(Encoding.Latin1.GetBytes(m.Groups[1].Value)))
            .Where(s => s.Contains("begincmap"));
        // Hex digits can be written in either case, so the map is upper-cased before searching for
        // the four code points.
        Assert.Contains(maps, map => new[] { "015F", "011F", "0131", "0130" }.All(code => map.ToUpperInvariant().Contains(code)));
    }

    [Fact]
    public void Excel_report_has_the_headers_on_row_one_and_the_rows_below()
    {
        string path = ReportExporter.PrepareFilePath("StokRaporu", ".xlsx");
        ReportExporter.ExportToExcel(Headers, Rows, "Stok Hareketleri", path);

        Assert.StartsWith("StokRaporu_", Path.GetFileName(path));
        using var workbook = new XLWorkbook(path);
        var sheet = workbook.Worksheet("Stok Hareketleri");
        // Headers sit on row 1, so column 3 holds the third header.
        Assert.Equal("Üretilen Miktar", sheet.Cell(1, 3).GetString());
        Assert.Equal("Şeker Çuvalı", sheet.Cell(2, 2).GetString());
        Assert.Equal("Ömer Işık", sheet.Cell(3, 4).GetString());
        // Two data rows fill rows 2 and 3, so row 4 must be empty.
        Assert.True(sheet.Cell(4, 1).IsEmpty());
    }

    /// <summary>
    /// Inflates one PDF stream body. Bodies that are not zlib data throw InvalidDataException and
    /// return an empty string, which the CMap filter then drops.
    /// </summary>
    private static string Inflate(byte[] data)
    {
        try
        {
            using var zlib = new ZLibStream(new MemoryStream(data), CompressionMode.Decompress);
            using var reader = new StreamReader(zlib, Encoding.Latin1);
            return reader.ReadToEnd();
        }
        catch (InvalidDataException)
        {
            return "";
        }
    }
}

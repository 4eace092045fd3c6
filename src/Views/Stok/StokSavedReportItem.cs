/*
 * Holds display data for one saved stock report file: its path, its name, its size as preformatted
 * text and its creation date, with no behaviour of its own.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Depo_ve_Üretim_Takip.Services;
using Depo_ve_Üretim_Takip.Models;
using ClosedXML.Excel;
using PdfSharpCore;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace Depo_ve_Üretim_Takip.Views.Stok
{
    public class StokSavedReportItem
    {
        public string FilePath { get; set; } = "";
        public string FileName { get; set; } = "";
        public string FileSize { get; set; } = "";
        public DateTime CreationDate { get; set; }
    }
}

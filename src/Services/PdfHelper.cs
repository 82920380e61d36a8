/*
 * Builds a PDF report from any list with Syncfusion, saves it to app data and opens it in the
 * device's viewer. Layout runs top to bottom on one shared vertical offset. First comes an
 * optional company line from the first stored settings row, then the title, then a grid whose
 * columns come from T's public properties through reflection, then an optional two-column summary
 * grid. The main grid may spill onto further pages, and the summary is drawn on whichever page the
 * grid ended on.
 */
using System.Reflection;
using Syncfusion.Pdf;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using solver.mandi.app.ui;

namespace solver.mandi.app.ui.Services
{
    public static class PdfHelper
    {
        public static async Task GeneratePdfFromList<T>(
            IEnumerable<T> data,
            string title,
            string fileName,
            List<string>? includedProperties = null,
            Dictionary<string, string>? summaryTotals = null)
        {
            using var document = new PdfDocument();
            var page = document.Pages.Add();

            // Running vertical position; each block advances it by its height plus spacing. The
            // company line adds 20 and the title adds 30, so with settings present the grid starts
            // at 50.
            float yOffset = 0;

            // Fetch settings and show company info only
            var settings = (await App.Database.GetAllAsync<solver.mandi.shared.Models.SettingsModel>()).FirstOrDefault();
            if (settings != null)
            {
                var companyFont = new PdfStandardFont(PdfFontFamily.Helvetica, 10, PdfFontStyle.Bold);
                var companyBrush = new PdfSolidBrush(Syncfusion.Drawing.Color.Black);
                // Missing settings fields print as empty strings but the separators stay, so all
                // three null gives ", - ".
                var companyText = $"{settings.CompanyName ?? ""}, {settings.City ?? ""} - {settings.MobileNumber ?? ""}";
                page.Graphics.DrawString(companyText, companyFont, companyBrush, new PointF(0, yOffset));
                yOffset += 20;
            }

            // Add title
            var textFont = new PdfStandardFont(PdfFontFamily.Helvetica, 14, PdfFontStyle.Bold);
            var textBrush = new PdfSolidBrush(Syncfusion.Drawing.Color.DarkBlue);
            page.Graphics.DrawString(title, textFont, textBrush, new PointF(0, yOffset));
            yOffset += 30;

            // Build grid
            if (data != null && data.Any())
            {
                // When data is null or empty, no grid is drawn and the summary sits directly under
                // the title.
                var grid = new PdfGrid();
                grid.Style.Font = new PdfStandardFont(PdfFontFamily.Helvetica, 11);
                grid.ApplyBuiltinStyle(PdfGridBuiltinStyle.ListTable3Accent6);

                var itemType = typeof(T);
                var allProps = itemType.GetProperties(BindingFlags.Public | BindingFlags.Instance);

                // A null or empty name list turns every public instance property into a column.
                // Otherwise the kept properties follow the order reflection returns, not the order
                // of the list.
                var selectedProps = (includedProperties != null && includedProperties.Any())
                    ? allProps.Where(p => includedProperties.Contains(p.Name)).ToList()
                    : allProps.ToList();

                // Listed names that match no selected property become extra trailing columns. For
                // example, the list Name, Total, GetMargin on a type with Name and Total
                // properties gives two property columns plus a GetMargin column, three in all.
                var includedMethods = includedProperties?
                    .Where(p => selectedProps.All(sp => sp.Name != p))
                    .ToList();

                grid.Columns.Add(selectedProps.Count + (includedMethods?.Count ?? 0));
                grid.Headers.Add(1);

                var headerRow = grid.Headers[0];
                int colIndex = 0;
                foreach (var prop in selectedProps)
                {
                    // A property's header uses its DisplayAttribute Name when present and
                    // otherwise the raw property name; extra columns always use the raw name.
                    var displayAttr = prop.GetCustomAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>();
                    var displayName = displayAttr?.Name ?? prop.Name;
                    headerRow.Cells[colIndex++].Value = displayName;
                }

                if (includedMethods != null)
                {
                    foreach (var methodName in includedMethods)
                    {
                        headerRow.Cells[colIndex++].Value = methodName;
                    }
                }

                foreach (var item in data)
                {
                    PdfGridRow row = grid.Rows.Add();
                    int c = 0;
                    foreach (var prop in selectedProps)
                    {
                        var val = prop.GetValue(item);
                        // A null value prints as an empty cell, and any other value goes through
                        // ToString.
                        row.Cells[c++].Value = val?.ToString() ?? "";
                    }

                    if (includedMethods != null)
                    {
                        foreach (var name in includedMethods)
                        {
                            var miProp = itemType.GetProperty(name);
                            var miMethod = itemType.GetMethod(name);
                            // The property is tried first. The method is invoked, with no
                            // arguments, only when no such property exists or its value is null.
                            var val = miProp?.GetValue(item) ?? miMethod?.Invoke(item, null);
                            row.Cells[c++].Value = val?.ToString() ?? "";
                        }
                    }
                }

                // Draw paginates as needed and returns the last page and the grid's bottom edge on
                // it, so the summary continues on that page 40 units below the grid.
                var layout = grid.Draw(page, new PointF(0, yOffset));
                page = layout.Page;
                yOffset = layout.Bounds.Bottom + 40;
            }


            // === Summary Section ===
            if (summaryTotals != null && summaryTotals.Any())
            {
                // Summary rows follow the dictionary's enumeration order, with keys in the first
                // column and values in the second.
                var summaryGrid = new PdfGrid();
                summaryGrid.Columns.Add(2);
                summaryGrid.Headers.Add(1);
                summaryGrid.Style.Font = new PdfStandardFont(PdfFontFamily.Helvetica, 11);

                var headerRow = summaryGrid.Headers[0];
                headerRow.Cells[0].Value = "Desc.";
                headerRow.Cells[1].Value = "Detail";

                foreach (var kvp in summaryTotals)
                {
                    var row = summaryGrid.Rows.Add();
                    row.Cells[0].Value = kvp.Key;
                    row.Cells[1].Value = kvp.Value;
                }

                summaryGrid.Draw(page, new PointF(0, yOffset));
            }

            // === Save and Share PDF ===
            using var stream = new MemoryStream();
            // The stream is rewound to position 0 after saving; without that, CopyTo would start
            // at the end and write an empty file.
            document.Save(stream);
            stream.Position = 0;

            // fileName is used as given, so it must carry its own extension, and an existing file
            // of that name is overwritten.
            var filePath = Path.Combine(FileSystem.AppDataDirectory, fileName);
            using (var fileStream = File.Create(filePath))
            {
                stream.CopyTo(fileStream);
            }

            // Waits 200 ms after the file is closed before handing it to the system.
            await Task.Delay(200);

            // Launcher asks the platform to open the file in whichever app handles that file type.
            await Launcher.OpenAsync(new OpenFileRequest
            {
                File = new ReadOnlyFile(filePath)
            });

        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using OfficeOpenXml;

namespace AirFlow
{
    public class ExtCmd5
    {
        public static void ErrorMsg(string msg)
        {
            ExtApp.ErrorMsg(msg);
        }

        /// <summary>
        /// shows the AirFlow Schedule (the callers have checked it exists) and writes the counters
        /// just placed, one row each, to "<model name> AirFlow Schedule.xlsx" beside the model file
        /// </summary>
        public static bool MakeXLS(UIApplication uiapp, Document doc, UIDocument uidoc)
        {
            if (doc.PathName == "")
            {
                ErrorMsg("Please save the project before creating the schedule.");
                return false;
            }
            uidoc.ActiveView = ExtCmd3.GetNamedView(doc, "AirFlow Schedule");

            string xlsxfilename = Path.Combine(Path.GetDirectoryName(doc.PathName), Path.GetFileNameWithoutExtension(doc.PathName) + " AirFlow Schedule.xlsx");
            string[] columns = { "MVHR Mark", "ModelReference", "ModelLabel", "Category", "Quantity", "Actual Quantity" };
            List<Element> counters = ExtCmd3.deleteCounters(doc).Select(id => doc.GetElement(id)).ToList();
            try
            {
                using (ExcelPackage xlPackage = new ExcelPackage())
                {
                    ExcelWorksheet workSheet = xlPackage.Workbook.Worksheets.Add("AirFlow Schedule");
                    for (int i = 0; i < columns.Length; i++)
                    {
                        workSheet.Cells[1, i + 1].Value = columns[i];
                    }
                    int row = 2;
                    foreach (Element counter in counters)
                    {
                        for (int i = 0; i < columns.Length; i++)
                        {
                            Parameter p = counter.LookupParameter(columns[i]);
                            if (null == p)
                            {
                                continue;
                            }
                            if (p.StorageType == StorageType.String)
                            {
                                workSheet.Cells[row, i + 1].Value = p.AsString();
                            }
                            else if (p.StorageType == StorageType.Integer)
                            {
                                workSheet.Cells[row, i + 1].Value = p.AsInteger();
                            }
                            else
                            {
                                workSheet.Cells[row, i + 1].Value = p.AsDouble();
                            }
                        }
                        row++;
                    }
                    xlPackage.SaveAs(new FileInfo(xlsxfilename));
                }
            }
            catch (Exception ex)
            {
                ErrorMsg("The schedule could not be written to " + xlsxfilename + ": " + ex.Message);
                return false;
            }
            return true;
        }
    }
}

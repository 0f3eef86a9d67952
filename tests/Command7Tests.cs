/*
 * Tests the static helpers EndUp and tt of Command7, and SORTSIZE and GetParamsFromXLSX of the
 * updaters, on their own without running any command. NewClip places a fresh instance of clip
 * 400's type for tt to orient. Sheet writes a temporary workbook in the catalogue layout so that
 * GetParamsFromXLSX can be fed exact rows, including missing and repeated part numbers.
 */
using System;
using System.IO;
using System.Linq;
using AirFlow;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using OfficeOpenXml;
using Xunit;

namespace Tests
{
    public class Command7Tests
    {
        /// <summary>
        /// Places the clip at the given point in the active view, as a non-structural instance.
        /// </summary>
        static FamilyInstance NewClip(AirFlowModel m, XYZ at)
        {
            return m.Doc.Create.NewFamilyInstance(at, ((FamilyInstance)m[400]).Symbol, m.Doc.ActiveView, StructuralType.NonStructural);
        }

        [Fact]
        public void EndUpPutsTheLowerPointFirst()
        {
            // Assert.Same checks for the very object passed in, not merely an equal point.
            XYZ low = new XYZ(0, 0, 1), high = new XYZ(0, 0, 2), level = new XYZ(5, 0, 1);
            Assert.Same(low, Command7.EndUp(high, low)[0]);
            Assert.Same(low, Command7.EndUp(low, high)[0]);
            // At equal heights, the first argument stays first.
            Assert.Same(level, Command7.EndUp(level, low)[0]);
        }

        [Fact]
        public void TtTiltsAClipOnASlopedDuct()
        {
            AirFlowModel m = new AirFlowModel();
            XYZ start = new XYZ(1, 1, 1);
            FamilyInstance sloped = NewClip(m, start);

            // The duct rises 2 ft over 2 ft along x, a 45 degree slope. The clip's X basis is
            // therefore expected along (1, 0, 1) and its bracket rotation at −π/4, while its
            // location stays at start.
            Command7.tt(start, start, start + new XYZ(2, 0, 2), sloped, m.Doc);

            Assert.Equal(0, sloped.GetTransform().BasisX.DistanceTo(new XYZ(1, 0, 1).Normalize()), 3);
            Assert.Equal(-Math.PI / 4, sloped.LookupParameter("Angle Bracket Rotation").AsDouble(), 6);
            Assert.Equal(0, ((LocationPoint)sloped.Location).Point.DistanceTo(start), 9);
        }

        [Fact]
        public void SortsizeWritesSizesAsTheCatalogueDoes()
        {
            // Each ø becomes D, and each pair joined by x or / is written larger first, so 60x204
            // gives 204x60. Parts split by - keep their order.
            Assert.Equal("125D-125D-75D", ElementUpdater2.SORTSIZE("125ø-125ø-75ø"));
            Assert.Equal("204x60", ElementUpdater2.SORTSIZE("60x204"));
            Assert.Equal("115/51", ElementUpdater2.SORTSIZE("51/115"));
            Assert.Equal("220x90-110x54", ElementUpdater2.SORTSIZE("90x220-54x110"));
        }

        /// <summary>a sheet laid out as AirFlow.xlsx: names, three rows of notes, data types, units, then parts</summary>
        static string Sheet(params object[][] parts)
        {
            // A temporary file name is used as the workbook path, and SaveAs writes over the empty
            // file.
            string path = Path.GetTempFileName();
            using (ExcelPackage package = new ExcelPackage())
            {
                ExcelWorksheet ws = package.Workbook.Worksheets.Add("Sheet1");
                // Parts start on row 7, after these six rows, and a null value leaves its cell
                // empty.
                object[][] head =
                {
                    new object[] { "ModelReference", "ModelLabel", "GasketSeal", "Socket Length", "Category" },
                    new object[] { "note", "note", "note", "note", "note" },
                    new object[] { "note", "note", "note", "note", "note" },
                    new object[] { "note", "note", "note", "note", "note" },
                    new object[] { "String", "String", "Bool", "Number", "Material" },
                    new object[] { null, null, null, "mm", null },
                };
                int r = 1;
                foreach (object[] row in head.Concat(parts))
                {
                    for (int c = 0; c < row.Length; c++)
                    {
                        // EPPlus cells are 1-based, hence c + 1 and r starting at 1.
                        ws.Cells[r, c + 1].Value = row[c];
                    }
                    r++;
                }
                package.SaveAs(new FileInfo(path));
            }
            return path;
        }

        [Fact]
        public void GetParamsFromXlsxSetsEachValueByItsDataTypeAndUnit()
        {
            AirFlowModel m = new AirFlowModel();
            string xlsx = Sheet(new object[] { "P1", "Part one", "Yes", 40, "Steel" }, new object[] { "P2", "Part two", "No", 30, "Steel" });

            // Printing catches any dialog, so an empty Printed shows that P1 was found exactly
            // once.
            m.Printing(() => { ElementUpdater1.GetParamsFromXLSX(xlsx, "P1", "Sheet1", m[206]); return 0; });

            Assert.Equal("", m.Printed);
            Assert.Equal("Part one", AirFlowModel.Text(m[206], "ModelLabel"));
            // "Yes" under the Bool type is stored as 1.
            Assert.Equal(1, m[206].LookupParameter("GasketSeal").AsInteger());
            // 40 under mm becomes 40 / 304.8 ft, Revit's internal length.
            Assert.Equal(40 / 304.8, m[206].LookupParameter("Socket Length").AsDouble(), 9);
            // The Material column is left empty rather than set to "Steel".
            Assert.Equal("", AirFlowModel.Text(m[206], "Category"));
        }

        [Fact]
        public void GetParamsFromXlsxSetsNothingForAMissingOrRepeatedPart()
        {
            AirFlowModel m = new AirFlowModel();
            // P2 appears twice, so the lookup finds it repeated.
            string xlsx = Sheet(new object[] { "P2", "Part two", "Yes", 30, "Steel" }, new object[] { "P2", "Part two again", "Yes", 30, "Steel" });

            m.Printing(() => { ElementUpdater1.GetParamsFromXLSX(xlsx, "P9", "Sheet1", m[206]); return 0; });
            m.Printing(() => { ElementUpdater1.GetParamsFromXLSX(xlsx, "P2", "Sheet1", m[206]); return 0; });
            // Sheet2 does not exist in the workbook.
            m.Printing(() => { ElementUpdater1.GetParamsFromXLSX(xlsx, "P2", "Sheet2", m[206]); return 0; });

            Assert.Contains("ModelReference 'P9' not found", m.Printed);
            Assert.Contains("ModelReference 'P2' found multiple times", m.Printed);
            Assert.Contains("Worksheet 'Sheet2' not found", m.Printed);
            // None of the three calls sets a value, so ModelLabel stays empty.
            Assert.Equal("", AirFlowModel.Text(m[206], "ModelLabel"));
        }
    }
}

/*
 * Debugging helpers for a Revit document: a plain message box, a lookup of family types by family
 * name, and a dump of wall types carrying a manufacturer parameter to a semicolon-separated text
 * file.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;
using Autodesk.Revit.DB;

using System.IO;

namespace RevitValnevoPlugin
{
    public class Output
    {
        public static void box(string msg, string cap = "Output::box")
        { // without context. to be used for debugging only
            MessageBox.Show(msg, cap, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Groups the family types of one category by owning family name. For example, types A and
        /// B of family X give {"X": [A, B]}.
        /// </summary>
        private static Dictionary<string, List<FamilySymbol>>
          FindFamilyTypes(Document doc, BuiltInCategory cat)
        {
            return new FilteredElementCollector(doc)
              .WherePasses(new ElementClassFilter(typeof(FamilySymbol)))
              .WherePasses(new ElementCategoryFilter(cat))
              .Cast<FamilySymbol>().GroupBy(e => e.Family.Name)
              .ToDictionary((e) => e.Key, (e) => e.ToList());
        }

        public static void writeTypeList(Document doc)
        {
            FilteredElementCollector collector
              = new FilteredElementCollector(doc)
                .WhereElementIsElementType();
            
            // Passing false overwrites any existing file, and the c:\temp folder must already
            // exist.
            using (StreamWriter outputFile = new StreamWriter(@"c:\temp\Output.txt", false))
            {
                outputFile.WriteLine("Category;Manufacturer;Type;ID;UniqueID");
                foreach (Element e in collector.ToElements())
                {
                   
                    // Element types without a category are skipped, and the check must come before
                    // reading Category.Name.
                    if (e.Category != null)
                    {
                        // The category is matched by its display name in either English or German.
                        if (e.Category.Name == "Walls" || e.Category.Name == "Wände")
                        {
                            Parameter p = e.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER);

                            if (p != null)
                            {
                                // AsString may return null, and concatenation then writes an empty
                                // manufacturer field.
                                string str = p.AsString();
                                outputFile.WriteLine(e.Category.Name + ";"
                                    + str + ";"
                                    + e.Name + ";"
                                    + e.Id + ";"
                                    + e.UniqueId);
                            }
                        }
                    }
                }
            }
        }
    }
}

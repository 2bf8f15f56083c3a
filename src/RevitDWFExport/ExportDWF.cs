/*
 * Exports the document's active view to a DWF or DWFx file inside a Revit transaction. The two
 * public entry points differ only in the flag they pass to the shared worker. The worker builds
 * one DWFX option object and lets the static type of the options argument choose the
 * Document.Export overload, which decides the output format.
 */
using Autodesk.Revit.DB;

namespace RevitDWFExport
{
    public class ExportDWF
    {
        /// <summary>
        /// Writes the DWF format. Room areas and textures are included or left out according to the
        /// two flags.
        /// </summary>
        public static void exportDwfFile(
            string folder, 
            string filename, 
            Document document,
            bool exportRoomObjects,
            bool exportTextures)
        {
            _exportFile(folder, filename, document, exportRoomObjects, exportTextures, false);
        }

        public static void exportDwfxFile(
            string folder,
            string filename,
            Document document,
            bool exportRoomObjects,
            bool exportTextures)
        {
            _exportFile(folder, filename, document, exportRoomObjects, exportTextures, true);
        }

        private static void _exportFile(
            string folder, 
            string filename, 
            Document document,
            bool exportRoomObjects,
            bool exportTextures, 
            bool dwfX)
        {
            // The transaction is committed in the finally block, so it is closed whether Export
            // succeeds or throws. An exception still reaches the caller.
            Transaction valnevoExportTransaction = new Transaction(document, "valnevo Plugin: Export to DWF/x");
            valnevoExportTransaction.Start();

            try
            {
                // store views in view set: only the active view
                ViewSet viewsToExport = new ViewSet();
                // Only the active view goes into the set, so no other view or sheet of the
                // document is exported.
                viewsToExport.Insert(document.ActiveView);

                DWFXExportOptions openDesignExportOptions = new DWFXExportOptions();
                openDesignExportOptions.ExportObjectData = true;
                openDesignExportOptions.ExportingAreas = exportRoomObjects;
                openDesignExportOptions.MergedViews = true;
                openDesignExportOptions.ImageFormat = DWFImageFormat.Lossless;
                openDesignExportOptions.ImageQuality = (DWFImageQuality)10;
                openDesignExportOptions.ExportTexture = exportTextures;

                if (!dwfX)
                {
                    // Assigning the object to a DWFExportOptions variable makes the compiler pick
                    // the DWF overload of Export. The object still carries every setting made
                    // above.
                    DWFExportOptions nDWFExportOptions = openDesignExportOptions;
                    document.Export(
                        folder,
                        filename,
                        viewsToExport,
                        nDWFExportOptions);
                }
                else
                {
                    document.Export(
                        folder,
                        filename,
                        viewsToExport,
                        openDesignExportOptions);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                valnevoExportTransaction.Commit();
            }
        }
    }
}

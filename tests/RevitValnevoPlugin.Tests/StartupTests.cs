/*
 * Checks plugin startup in the test host: OnStartup builds its ribbon panel but still reports
 * failure, and IfcGuid turns a GUID into the 22-character IFC form.
 */
using System.Linq;
using Autodesk.Revit.UI;
using Xunit;

namespace RevitValnevoPlugin.Tests
{
    public class StartupTests
    {
        [Fact]
        public void OnStartupCreatesThePanelAndReportsTheMissingIconsAsFailed()
        {
            // Under Mono the WPF icons cannot load: OnStartup shows its message box and answers Failed.
            var uiApp = new UIControlledApplication(new Autodesk.Revit.ApplicationServices.Application());
            var app = new MainApplication();
            // Armed before OnStartup because the message box is modal and blocks OnStartup until
            // WhenShown closes it.
            var text = Ui.AnswerMessageBox();
            Result result = app.OnStartup(uiApp);

            Assert.Equal(Result.Failed, result);
            Assert.StartsWith("Init App", text());
            Assert.Equal("  valnevo  ", uiApp.GetRibbonPanels().Single().Name);
            Assert.Equal(Result.Succeeded, app.OnShutdown(uiApp));
        }

        [Fact]
        public void IfcGuidCompressesTheGuidInItsCanonicalByteOrder()
        {
            Assert.Equal("0000000000000000000000", IfcGuid.IfcGuid.ToIfcGuid(System.Guid.Empty));
            Assert.Equal("0000010000000000000000", IfcGuid.IfcGuid.ToIfcGuid(new System.Guid("00000001-0000-0000-0000-000000000000")));
            // With every bit set, the first of the 22 characters holds only 2 of the 128 bits, so
            // it can reach no higher than 3.
            Assert.Equal("3$$$$$$$$$$$$$$$$$$$$$", IfcGuid.IfcGuid.ToIfcGuid(new System.Guid("ffffffff-ffff-ffff-ffff-ffffffffffff")));
            Assert.Equal(22, IfcGuid.IfcGuid.ToIfcGuid(System.Guid.NewGuid()).Length);
        }
    }
}

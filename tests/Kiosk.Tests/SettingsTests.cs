using GalneRa.Recover.Classes;
using GalneRa.Recover.Services;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void FirstRunShowsConfigPanelAndSaveStoresClubAndLoadsTheSite()
    {
        Assert.NotNull(Kiosk.Form);
        Assert.True(Kiosk.ConfigPanelShownOnFirstRun);

        using (FileStream file = File.OpenRead(Path.Combine(Kiosk.BaseDir, "RecoverConfig.xml")))
        {
            RecoverConfig stored = (RecoverConfig)new XmlSerializer(typeof(RecoverConfig)).Deserialize(file);
            Assert.Equal(101, stored.ClubID);
            Assert.Equal("DK", stored.CountryISOCode);
            Assert.Equal(Kiosk.Printer, stored.TerminalPrinter);
            Assert.Equal("localhost", stored.Host);
        }
        Kiosk.WaitUntil(() => Kiosk.ServerLog("requests.log").Contains("/touch/initTouch.asp?club_id=101&samewindow=1&country=DK"));
    }
}

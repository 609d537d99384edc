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

        // The heartbeat may be saving the file at the same moment, so it is read until it parses.
        RecoverConfig stored = null;
        Kiosk.WaitUntil(() =>
        {
            try
            {
                using (FileStream file = File.OpenRead(Path.Combine(Kiosk.BaseDir, "RecoverConfig.xml")))
                {
                    stored = (RecoverConfig)new XmlSerializer(typeof(RecoverConfig)).Deserialize(file);
                    return true;
                }
            }
            catch (System.InvalidOperationException)
            {
                return false;
            }
        });
        Assert.Equal(101, stored.ClubID);
        Assert.Equal("DK", stored.CountryISOCode);
        Assert.Equal(Kiosk.Printer, stored.TerminalPrinter);
        Assert.Equal("localhost", stored.Host);
        Kiosk.WaitUntil(() => Kiosk.ServerLog("requests.log").Contains("/touch/initTouch.asp?club_id=101&samewindow=1&country=DK"));

        // A club that is not a number shows the error label, keeps the panel open and saves nothing.
        Kiosk.OnUi(() => Kiosk.Call(Kiosk.Form, "configService_ToggleConfigPanel"));
        Kiosk.FillConfigPanel("10l", "NO", Kiosk.Printer);
        Assert.True(Kiosk.OnUi(() => Kiosk.Get<Label>("lblConfigErrorMsg").Visible && Kiosk.Get<Panel>("pnlConfig").Visible));
        Assert.Equal("DK", RecoverConfig.Instance.CountryISOCode);
        Kiosk.OnUi(() =>
        {
            Kiosk.Get<Label>("lblConfigErrorMsg").Visible = false;
            Kiosk.Call(Kiosk.Form, "configService_ToggleConfigPanel");
        });
    }
}

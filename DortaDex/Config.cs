namespace DortaDex
{
    /// <summary>
    /// The update server the updater asks: the host and the https choice from the settings file
    /// GalneRaRecover keeps in the same folder (RecoverConfig.xml), else the fall-back host over
    /// https.
    /// </summary>
    public class Config
    {
        public string hostname = "touch.vendor.example";
        public bool useHttps = true;

        public Config()
        {
            string _path = global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, "RecoverConfig.xml");
            if (!global::System.IO.File.Exists(_path))
            {
                return;
            }
            try
            {
                global::System.Xml.XmlDocument _doc = new global::System.Xml.XmlDocument();
                _doc.Load(_path);
                global::System.Xml.XmlNode _host = _doc.SelectSingleNode("/RecoverConfig/Host");
                if (_host != null && _host.InnerText.Length > 0)
                {
                    this.hostname = _host.InnerText;
                }
                global::System.Xml.XmlNode _https = _doc.SelectSingleNode("/RecoverConfig/UseHttps");
                if (_https != null)
                {
                    this.useHttps = global::System.Xml.XmlConvert.ToBoolean(_https.InnerText);
                }
            }
            catch (global::System.Exception)
            {
            }
        }
    }
}

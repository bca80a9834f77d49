// log4netの設定はApp.configから読み込む
[assembly: log4net.Config.XmlConfigurator(Watch = true)]
